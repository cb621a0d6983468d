using System;
using System.IO;
using System.Diagnostics;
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
        /// <summary>
        /// 客户端（JavaScriptInteropWithForm）为一张快餐单写两个文件，再显示窗体；Load 要等到文件改动才返回，所以另一线程不停改写
        /// </summary>
        private static ViceScreen.MainForm ShowForm()
        {
            // Mono 默认（inotify）的 WaitForChanged 不返回，改用轮询的监视器
            Environment.SetEnvironmentVariable("MONO_MANAGED_WATCHER", "1");
            Directory.CreateDirectory(Path.GetFullPath(@"C:\"));
            Lib.Seed();
            string orderID = LibraryTests.QuickMeal(2);
            Assert.Equal(0, LibraryTests.Call("PayHandler", "AddPay", orderID, Lib.CashID, 10, 10).Value<int>("ResultCode"));
            var client = Com.Dalvedex.Windows.Forms.JavaScriptInteropWithForm.Instance;
            client.writeKXJieSuanFileWithQR(orderID, "https://pay.example/qr");
            var form = new ViceScreen.MainForm();
            var loaded = false;
            new Thread(() =>
            {
                while (!loaded)
                {
                    client.writeKXDishFile(orderID);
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
                Assert.True(PumpUntil(() => total.Text == "25" && Ui.Field<Panel>(form, "panelQR").Visible), total.Text);
                Assert.Equal("15", Ui.Field<Label>(form, "lblLeftMoney").Text);
                Assert.Equal("共1条记录", Ui.Field<Label>(form, "lblDishCount").Text);
                Assert.Equal("宫保鸡丁", Ui.Field<DataGridView>(form, "dataGridViewCaip").Rows[0].Cells[0].Value);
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
