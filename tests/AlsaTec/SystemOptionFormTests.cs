using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AlsaTec;
using Xunit;

namespace Dalvedex.Tests
{
    /// <summary>
    /// 系统维护选项（主窗口状态栏菜单打开）：在自己的进程里运行，进程崩溃不影响其他测试
    /// </summary>
    public class SystemOptionFormTests
    {
        /// <summary>
        /// 一键优化网络失败（云端域名在这里解析不了）后关掉窗口，进度线程的 10 秒结束时程序还在运行
        /// </summary>
        [Fact]
        public void WebOptimize_Fails_AndTheClosedWindowLeavesTheProgramRunning()
        {
            string app = Path.Combine(Path.GetTempPath(), "sysopt" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(app);
            Ui.SaveDriver(app, typeof(SystemOptionFormTests).GetMethod("Drive"));
            Assert.Equal(0, Ui.RunDriver(app, "", 60000));
            Assert.Equal("网络优化失败！", File.ReadAllText(Path.Combine(app, "result.txt")));
        }

        /// <summary>
        /// 由测试生成的 Driver.exe 调用：按一键优化网络，关掉结果提示框（记下其文字）和窗口，再等过进度的 10 秒
        /// </summary>
        public static void Drive(string[] args)
        {
            var form = new SystemOptionForm(null);
            form.Shown += (s, e) => Ui.Invoke(form, "btnWebOptimize_Click");
            Application.Idle += (s, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                if (box != null)
                {
                    File.WriteAllText("result.txt", Ui.Field<string>(box, "msgbox_text"));
                    box.Close();
                }
                else if (File.Exists("result.txt"))
                {
                    form.Close();
                }
            };
            Application.Run(form);
            form.Dispose();
            Thread.Sleep(12000);
        }
    }
}
