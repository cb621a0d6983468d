using System;
using System.IO;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Dalvedex.Tests
{
    /// <summary>
    /// 客显复屏：显示 C:\Caip.txt、C:\Cash.txt 的内容；经命名管道 ViceScreen 显示、隐藏。
    /// Mono 下须以 MONO_IOMAP=all 运行（C:\ 即当前目录下的 C: 目录）。
    /// </summary>
    public class FastExtTests
    {
        // 即 C:\Caip.txt、C:\Cash.txt；写在被监视的目录里，少了 MONO_IOMAP 时测试失败而不是卡在 Load
        private static readonly string CaipFile = Path.Combine(Path.GetFullPath(@"C:\"), "Caip.txt");
        private static readonly string CashFile = Path.Combine(Path.GetFullPath(@"C:\"), "Cash.txt");

        /// <summary>
        /// 按客户端的格式（GB2312）写两个文件，再显示窗体；Load 要等到文件改动才返回，所以另一线程不停改写
        /// </summary>
        private static ViceScreen.MainForm ShowForm()
        {
            // Mono 默认（inotify）的 WaitForChanged 不返回，改用轮询的监视器
            Environment.SetEnvironmentVariable("MONO_MANAGED_WATCHER", "1");
            Directory.CreateDirectory(Path.GetFullPath(@"C:\"));
            var gb2312 = Encoding.GetEncoding("GB2312");
            string[] caip = { "Name=宫保鸡丁,Price=28,Qty=1,Total=28,SubTotal=28,ID=101,Camera=0", "Name=米饭,Price=2,Qty=2,Total=4,SubTotal=4,ID=102,Camera=0" };
            File.WriteAllLines(CashFile, new[] { "现金=10", "_QRCODE=https://pay.example/qr" }, gb2312);
            var form = new ViceScreen.MainForm();
            var loaded = false;
            new Thread(() =>
            {
                while (!loaded)
                {
                    File.WriteAllLines(CaipFile, caip, gb2312);
                    Thread.Sleep(300);
                }
            }) { IsBackground = true }.Start();
            form.Show();
            loaded = true;
            return form;
        }

        /// <summary>
        /// 管道调用等服务端在窗体线程上回应，所以在另一线程上调用，同时让窗体线程处理消息
        /// </summary>
        private static T RunOffUiThread<T>(Func<T> call)
        {
            var task = System.Threading.Tasks.Task.Run(call);
            PumpUntil(() => task.IsCompleted);
            return task.Result;
        }

        private static bool PumpUntil(Func<bool> done)
        {
            for (var end = DateTime.Now.AddSeconds(10); !done() && DateTime.Now < end; Thread.Sleep(50))
            {
                Application.DoEvents();
            }

            return done();
        }

        [Fact]
        public void DishAndCashFilesAppearOnScreen()
        {
            using (var form = ShowForm())
            {
                var total = Ui.Field<Label>(form, "lblTotalMoney");
                Assert.True(PumpUntil(() => total.Text == "32" && Ui.Field<Panel>(form, "panelQR").Visible), total.Text);
                Assert.Equal("22", Ui.Field<Label>(form, "lblLeftMoney").Text);
                Assert.Equal("共2条记录", Ui.Field<Label>(form, "lblDishCount").Text);
                Assert.Equal("米饭", Ui.Field<DataGridView>(form, "dataGridViewCaip").Rows[0].Cells[0].Value);
                Assert.Equal("现金", Ui.Field<DataGridView>(form, "dataGridViewCash").Rows[0].Cells[0].Value);
            }
        }

        [Fact]
        public void ShowAndHideThroughThePipe()
        {
            using (var form = ShowForm())
            {
                // 库的 ViceScreen 先按进程名找客显程序：这里客显窗体就在测试进程里（Mono 下进程名是 mono-sgen）
                var viceScreen = new Com.Dalvedex.Service.NamePipe.ViceScreen { ProcessName = Process.GetCurrentProcess().ProcessName };
                Assert.Equal(0, RunOffUiThread(() => viceScreen.Hide<string>().ResultCode));
                Assert.True(PumpUntil(() => !form.Visible));
                Assert.Equal(0, RunOffUiThread(() => viceScreen.Show<string>().ResultCode));
                Assert.True(PumpUntil(() => form.Visible));
            }
        }
    }
}
