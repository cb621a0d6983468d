using System.ComponentModel;
using System.Windows.Forms;
using Xunit;

namespace Dalvedex.Tests
{
    public class TalteZoForm1Tests
    {
        [Fact]
        public void StatusBoxesShowWhatTheChecksFind()
        {
            using (var form = new TalteZo.Form1())
            {
                // 非 Windows 上系统版本走 Win8 以上分支：前四项直接视为已装，.NET 4.8 与 SQL Server 的注册表键不存在
                Assert.True(Ui.Field<CheckBox>(form, "chkkb976932").Checked);
                Assert.True(Ui.Field<CheckBox>(form, "chkkb4474419").Checked);
                Assert.False(Ui.Field<CheckBox>(form, "cheKB3063858").Checked);
                Assert.False(Ui.Field<CheckBox>(form, "chkWebView2").Checked);
                Assert.False(Ui.Field<CheckBox>(form, "chkDalvedex").Checked);
            }
        }

        [Fact]
        public void NextStepAndInstallButtonStartTheirInstallers()
        {
            using (var form = new TalteZo.Form1())
            {
                // 下一步启动第一个缺少的步骤（wusa.exe 安装 KB3063858），安装按钮启动 setup.exe；两者在这里都不存在
                Assert.Throws<Win32Exception>(() => Ui.Invoke(form, "btnStart_Click"));
                Assert.Throws<Win32Exception>(() => Ui.Invoke(form, "btnInstallDalvedex_Click"));
            }
        }
    }
}
