using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Dalvedex.Tests
{
    /// <summary>
    /// UpgradeTool.exe 进程名 对本地 UpgradeServer：程序目录是临时文件夹（Application.StartupPath 取自启动程序的路径，
    /// 所以由临时文件夹里生成的 Driver.exe 启动 UpgradeTool 的 Main，并在窗口出现时按“升级”）
    /// </summary>
    public class UpgradeToolTests
    {
        static readonly string OutDir = Path.GetDirectoryName(typeof(UpgradeToolTests).Assembly.Location);

        [Fact]
        public void NoNewerVersion_EndsWithoutUpgrading()
        {
            string app = Run("1.0.0;update.zip;1.0.0;UpgradeTool.exe", null);
            Assert.Equal("1.0.0", File.ReadAllText(Path.Combine(app, "version.ini")));
            Assert.False(File.Exists(Path.Combine(app, "new.txt")));
        }

        [Fact]
        public void NewerVersion_DownloadsUnzipsCopiesPatchesAndWritesVersion()
        {
            string app = Run("1.0.1;update.zip;1.0.0;UpgradeTool.exe", zip =>
            {
                Directory.CreateDirectory(Path.Combine(zip, "patches"));
                File.WriteAllText(Path.Combine(zip, "new.txt"), "new");
                File.WriteAllText(Path.Combine(zip, "patches", "1.0.1.sql"), "ALTER TABLE Dish ADD COLUMN price REAL;\r\nINSERT INTO Dish(name, price) VALUES('a', 1.5);\r\n");
            });
            Assert.Equal("1.0.1", File.ReadAllText(Path.Combine(app, "version.ini")));
            Assert.Equal("new", File.ReadAllText(Path.Combine(app, "new.txt")));
            using (var conn = new SQLiteConnection("Data Source=" + Path.Combine(app, "CanYin.db")))
            {
                conn.Open();
                Assert.Equal(1.5, Convert.ToDouble(new SQLiteCommand("SELECT price FROM Dish WHERE name='a'", conn).ExecuteScalar()));
            }
        }

        [Fact]
        public void FourPartServerVersion_UpgradesAndEnds()
        {
            string app = Run("1.0.0.1;update.zip;1.0.0;UpgradeTool.exe", zip => File.WriteAllText(Path.Combine(zip, "new.txt"), "new"));
            Assert.Equal("1.0.0.1", File.ReadAllText(Path.Combine(app, "version.ini")));
        }

        /// <summary>
        /// SQL Server 模式（Config.ini deviceactor=1）下小写的 substr 改成 SUBSTRING
        /// </summary>
        [Fact]
        public void SqlServerMode_ChangeSqlTurnsSubstrIntoSubstring()
        {
            string app = Path.Combine(Path.GetTempPath(), "upg" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(app);
            File.WriteAllText(Path.Combine(app, "Config.ini"), "[Setting]\r\ndeviceactor=1\r\n");
            Ui.SaveDriver(app, typeof(UpgradeToolDriver).GetMethod("ChangeSql"));
            Assert.Equal(0, Ui.RunDriver(app, "\"SELECT substr(name, 1, 2) FROM Dish\"", 60000));
            Assert.Equal("SELECT SUBSTRING(name, 1, 2) FROM Dish", File.ReadAllText(Path.Combine(app, "sql.txt")));
        }

        /// <summary>
        /// 准备程序目录（Config.ini、version.ini、CanYin.db）和服务器目录（版本回答、升级包），运行升级工具后返回程序目录
        /// </summary>
        static string Run(string versionAnswer, Action<string> fillZip)
        {
            string root = Path.Combine(Path.GetTempPath(), "upg" + Guid.NewGuid().ToString("N"));
            string app = Path.Combine(root, "app"), zip = Path.Combine(root, "zip");
            Directory.CreateDirectory(app);
            Directory.CreateDirectory(zip);
            using (var server = new ProductServer())
            {
                File.WriteAllText(Path.Combine(app, "Config.ini"), "[Setting]\r\ndefaulturl=" + server.Url + "\r\ndeviceactor=0\r\n");
                File.WriteAllText(Path.Combine(app, "version.ini"), "1.0.0");
                using (var conn = new SQLiteConnection("Data Source=" + Path.Combine(app, "CanYin.db")))
                {
                    conn.Open();
                    new SQLiteCommand("CREATE TABLE Dish(id INTEGER PRIMARY KEY, name TEXT)", conn).ExecuteNonQuery();
                }
                server.Put("clientversion.txt", versionAnswer);
                if (fillZip != null)
                {
                    fillZip(zip);
                    new ICSharpCode.SharpZipLib.Zip.FastZip().CreateZip(Path.Combine(server.Folder, "update.zip"), zip, true, null);
                }

                // Driver.exe：入口调用本类的 Drive
                Ui.SaveDriver(app, typeof(UpgradeToolDriver).GetMethod("Drive"));

                Process tool = Start("\"" + Path.Combine(app, "Driver.exe") + "\" AlsaTec", app);
                bool ended = tool.WaitForExit(120000);
                if (!ended)
                {
                    tool.Kill();
                }
                Assert.True(ended, "UpgradeTool did not end");
            }
            return app;
        }

        static Process Start(string arguments, string workingDirectory)
        {
            var info = new ProcessStartInfo("mono", arguments) { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = workingDirectory };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["MONO_PATH"] = OutDir;
            info.EnvironmentVariables["HOME"] = workingDirectory;
            info.EnvironmentVariables["TMPDIR"] = workingDirectory;
            return Process.Start(info);
        }
    }

    /// <summary>
    /// 由测试生成的 Driver.exe 调用
    /// </summary>
    public static class UpgradeToolDriver
    {
        /// <summary>
        /// 在 Driver.exe 进程里运行：启动 UpgradeTool 的 Main，升级窗口出现时按“升级”
        /// </summary>
        public static void Drive(string[] args)
        {
            Application.Idle += (s, e) =>
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form is UpgradeTool.Form1 && form.Visible && form.Controls["btnUpgrade"].Visible)
                    {
                        ((Button)form.Controls["btnUpgrade"]).PerformClick();
                        return;
                    }
                }
            };
            typeof(UpgradeTool.Form1).Assembly.EntryPoint.Invoke(null, new object[] { args });
        }

        /// <summary>
        /// 在 Driver.exe 进程里运行：把 args[0] 经 Common.ChangeSql 转换后写到程序目录的 sql.txt
        /// </summary>
        public static void ChangeSql(string[] args)
        {
            string sql = args[0];
            UpgradeTool.Common.ChangeSql(ref sql);
            File.WriteAllText(Path.Combine(Application.StartupPath, "sql.txt"), sql);
        }
    }
}
