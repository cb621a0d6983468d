using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace Dalvedex.Tests
{
    /// <summary>
    /// HelpTools：程序目录是临时文件夹，由那里生成的 Driver.exe 运行 HelpTools 的 Main，父窗口出现后由菜单完成一件事
    /// </summary>
    public class HelpToolsTests
    {
        static readonly string OutDir = Path.GetDirectoryName(new Uri(typeof(HelpToolsTests).Assembly.CodeBase).LocalPath);

        [Fact]
        public void ParentWindow_OpensTheFourForms_AndHoldsTheKeys()
        {
            Assert.Equal("FormAppver,FormBaoBiao,FormComparsionFile,FormLoadKey;16", Run("forms", null, null));
        }

        [Fact]
        public void FormAppver_SavesTheEditionAsAppverInConfigIni()
        {
            string app = Path.Combine(Path.GetTempPath(), "ht" + Guid.NewGuid().ToString("N"));
            Run("appver", app, null);
            Assert.Contains("appver=3", File.ReadAllText(Path.Combine(app, "Config.ini")));
        }

        [Fact]
        public void FormBaoBiao_ListsTheOrdersOfTheDateRange()
        {
            string orders = "[" + Order("a1", "A001") + "," + Order("b2", "B002") + "," + Order("c3", "C003") + "]";
            Assert.Equal("A001,B002", Run("baobiao", null, orders));
        }

        [Fact]
        public void FileRecovery_FetchesEveryMissingOrChangedFile_ByteForByte_IntoSubfolders()
        {
            string app = Path.Combine(Path.GetTempPath(), "ht" + Guid.NewGuid().ToString("N"));
            string[] names = { "a.txt", "b.txt", "c.txt", "html/menu.html", "plugins/extra.dll" };
            // 不是有效 UTF-8 的字节
            byte[] dll = { 0x4D, 0x5A, 0x90, 0x00, 0xFF, 0xFE, 0xC3, 0x28, 0x80 };
            Directory.CreateDirectory(app);
            File.WriteAllText(Path.Combine(app, "a.txt"), "local a.txt");
            using (var server = new ProductServer())
            {
                foreach (string name in names)
                {
                    server.Put("QiantaiWeb/ClientFile/soft/" + name, "standard " + name);
                }
                File.WriteAllBytes(Path.Combine(server.Folder, "QiantaiWeb/ClientFile/soft/plugins/extra.dll"), dll);
                Run("recover", app, null, server.Url);
            }
            foreach (string name in names)
            {
                Assert.Equal(name.EndsWith(".dll") ? dll : Encoding.UTF8.GetBytes("standard " + name), File.ReadAllBytes(Path.Combine(app, name)));
            }
        }

        static string Order(string uid, string code)
        {
            return "{\"UID\":\"" + uid + "\",\"OrderCode\":\"" + code + "\",\"TotalPeopleNum\":2,\"OrderYuanShiMoney\":12.5,\"OrderShiJiMoney\":10.5,\"JieSuanTime\":\"2024-03-01 12:00:00\"}";
        }

        /// <summary>
        /// 准备程序目录（Config.ini、HelpTools 的配置、CanYin.db），本机服务器回答 orders，运行 job 后返回 result.txt
        /// </summary>
        static string Run(string job, string app, string orders, string url = null)
        {
            app = app ?? Path.Combine(Path.GetTempPath(), "ht" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(app);
            var server = url != null ? null : Lib.Serve(context =>
            {
                byte[] body = Encoding.UTF8.GetBytes(context.Request.Url.Query.Contains("GetOrderDel") ? orders ?? "[]" : "");
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }, out url);
            File.WriteAllText(Path.Combine(app, "Config.ini"), "[Setting]\r\ndefaulturl=" + url + "\r\n");
            File.WriteAllText(Path.Combine(app, "Driver.exe.config"), Regex.Replace(File.ReadAllText(Path.Combine(OutDir, "HelpTools.exe.config")),
                "key=\"defaulturl\" value=\"[^\"]*\"", "key=\"defaulturl\" value=\"" + url + "\""));
            using (var conn = new SQLiteConnection("Data Source=" + Path.Combine(app, "CanYin.db")))
            {
                conn.Open();
                new SQLiteCommand("CREATE TABLE SysStoreInfo(UID INTEGER, GroupID INTEGER); INSERT INTO SysStoreInfo VALUES(5, 7);" +
                    "CREATE TABLE HisOrderInfo(UID TEXT, AddTime DATETIME); INSERT INTO HisOrderInfo VALUES('a1','2024-03-01 10:00:00'),('b2','2024-03-02 20:00:00'),('c3','2024-03-05 10:00:00');", conn).ExecuteNonQuery();
            }

            Ui.SaveDriver(app, typeof(HelpToolsDriver).GetMethod("Drive"));

            try
            {
                Assert.True(Ui.RunDriver(app, job, 120000).HasValue, "HelpTools did not end");
            }
            finally
            {
                server?.Stop();
            }
            return job == "recover" ? "" : File.ReadAllText(Path.Combine(app, "result.txt"));
        }
    }

    /// <summary>
    /// 由测试生成的 Driver.exe 调用
    /// </summary>
    public static class HelpToolsDriver
    {
        /// <summary>
        /// 运行 HelpTools 的 Main；父窗口出现后经菜单做 args[0] 这件事，结果写入 result.txt；提示框一出现就关掉
        /// </summary>
        public static void Drive(string[] args)
        {
            bool started = false;
            Application.Idle += (s, e) =>
            {
                var boxes = Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList();
                if (started && args[0] == "recover" && boxes.Count > 0)
                {
                    // 文件恢复结束时出现提示框
                    Environment.Exit(0);
                }
                foreach (Form box in boxes)
                {
                    box.Close();
                }
                HelpTools.MDIParent parent = Application.OpenForms.OfType<HelpTools.MDIParent>().FirstOrDefault(f => f.Visible);
                if (started || parent == null)
                {
                    return;
                }
                started = true;
                if (args[0] == "recover")
                {
                    parent.MainMenuStrip.Items[2].PerformClick();
                    return;
                }
                File.WriteAllText(Path.Combine(Application.StartupPath, "result.txt"), Job(parent, args[0]));
                Environment.Exit(0);
            };
            typeof(HelpTools.MDIParent).Assembly.EntryPoint.Invoke(null, new object[0]);
        }

        static string Job(HelpTools.MDIParent parent, string job)
        {
            ToolStripItemCollection menu = parent.MainMenuStrip.Items;
            if (job == "forms")
            {
                foreach (ToolStripItem item in menu)
                {
                    item.PerformClick();
                }
                ((Button)parent.MdiChildren.OfType<HelpTools.FormLoadKey>().First().Controls["btnOk"]).PerformClick();
                return string.Join(",", parent.MdiChildren.Select(f => f.GetType().Name).OrderBy(n => n)) + ";" + parent.m1Card.secKeyList.Count;
            }
            if (job == "appver")
            {
                menu[0].PerformClick();
                Form appver = parent.MdiChildren.Single();
                ((ComboBox)appver.Controls["comAppver"]).SelectedIndex = 2;
                ((Button)appver.Controls["btnOk"]).PerformClick();
                return "";
            }
            menu[1].PerformClick();
            Form baobiao = parent.MdiChildren.Single();
            ((DateTimePicker)baobiao.Controls["dt_Begin"]).Value = new DateTime(2024, 3, 1);
            ((DateTimePicker)baobiao.Controls["dt_End"]).Value = new DateTime(2024, 3, 2);
            ((Button)baobiao.Controls["btn_Query"]).PerformClick();
            return string.Join(",", ((ListView)baobiao.Controls["listOrder"]).Items.Cast<ListViewItem>().Select(i => i.SubItems[2].Text));
        }
    }
}
