using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Com.Dalvedex.Common;
using Com.Dalvedex.Windows.Forms;
using Com.Dalvedex.Windows.Modle;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dalvedex.Tests
{
    /// <summary>
    /// AlsaTec：程序目录是临时文件夹，本地服务按 Program.Main 的方式启动（HttpServer.Instance + JavaScriptInteropWithForm.Instance）
    /// </summary>
    public class AlsaTecTests
    {
        private static readonly object locker = new object();
        private static string baseUrl;

        private static string StartServer()
        {
            lock (locker)
            {
                if (baseUrl == null)
                {
                    // 程序目录与库的测试共用（Settings 是静态的）
                    Settings.ApplicationRootPath = Lib.Root;
                    // 端口取本机设置 portnum：用一个空闲端口，不与正在运行的客户端冲突
                    Settings.SetLocalSettings("portnum", Lib.FreePort().ToString());
                    HttpServer.Instance.RemoteObj = JavaScriptInteropWithForm.Instance;
                    HttpServer.Instance.Start();
                    baseUrl = "http://localhost:" + Settings.GetLocalSetting<string>("portnum", "8090");
                }
                return baseUrl;
            }
        }

        private static JObject Request(string url, string body)
        {
            using (var client = new WebClient())
            {
                client.Encoding = System.Text.Encoding.UTF8;
                return JObject.Parse(body == null ? client.DownloadString(url) : client.UploadString(url, body));
            }
        }

        [Fact]
        public void WinRemote_GetGuid_AnswersANewGuid()
        {
            var first = Request(StartServer() + "/WinRemote?methodName=getGuid", "[]");
            var second = Request(StartServer() + "/WinRemote?methodName=getGuid", "[]");
            Assert.Equal(0, (int)first["ResultCode"]);
            Assert.Matches("^[0-9a-f]{32}$", (string)first["Data"]);
            Assert.NotEqual((string)first["Data"], (string)second["Data"]);
        }

        [Fact]
        public void AjaxHandler_GetEntity_AnswersTheRowsOfBaseDish()
        {
            string url = StartServer();
            string uid = Guid.NewGuid().ToString("N");
            Assert.True(DataManager.Instance.ExecuteNonQuery("INSERT INTO BaseDish (UID, DishName, CostMoney, WebPrice, AddTime, UpdateTime) VALUES (?, ?, 0, 0, ?, ?)", new object[] { uid, "测试菜品", DateTime.Now, DateTime.Now }));
            var result = Request(url + "/AjaxHandler.ashx?methodName=GetEntity&entityName=BaseDish", null);
            Assert.Equal(0, (int)result["ResultCode"]);
            var rows = ((JArray)result["Data"]).Where(o => (string)o["UID"] == uid).ToList();
            Assert.Equal("测试菜品", (string)Assert.Single(rows)["DishName"]);
        }

        [Fact]
        public void Start_ShowsInitSettingForm_ThenTheMainWindow()
        {
            string url = StartServer();
            string title = null;
            DialogResult result = DialogResult.None;
            var thread = new Thread(() =>
            {
                result = new InitSettingForm().ShowDialog();
                using (var form = new MainForm())
                {
                    form.Shown += (s, e) => form.Close();
                    Application.Run(form);
                    title = form.Text;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(60000));
            Assert.Equal(DialogResult.OK, result);
            Assert.Equal("好味道餐饮管理系统", title);
            // 主窗口关闭时停止本地服务；其他测试还要用，重新启动
            Assert.Throws<WebException>(() => Request(url + "/WinRemote?methodName=getGuid", "[]"));
            HttpServer.Instance.Start();
        }
    }
}
