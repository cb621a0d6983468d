using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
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

        private static JObject WinRemote(string method, params object[] args)
        {
            return Request(StartServer() + "/WinRemote?methodName=" + method, JsonTool.Serialize(args));
        }

        [Fact]
        public void CallHandler_SetDishZuoFa_AnswersTheDishWithItsZuoFaMoney()
        {
            // 实体没有 UID 时序列化不碰 UpdateSql（[NoSerialize]）
            Lib.Seed();
            string zuoFaID = Guid.NewGuid().ToString("N");
            Assert.True(new BaseZuoFa { UID = zuoFaID, ZuoFaName = "加辣", QuickCode = "JL", IsEnable = true, AddTime = DateTime.Now, UpdateTime = DateTime.Now, AddPriceTypeID = 3, AddMoneyPer = 2 }.Insert());
            Cache.ClearAll();
            var answer = WinRemote("callHandler", "PaiCaiHandler", "SetDishZuoFa", JsonTool.Serialize(new object[] { Lib.DishID, 12.5, 2, zuoFaID }));
            var result = JObject.Parse((string)answer["Data"]);
            Assert.Equal(0, (int)result["ResultCode"]);
            Assert.Equal(4m, (decimal)result["Data"]["DishZuoFaMoney"]);
            Assert.Equal(Lib.DishID, (string)result["Data"]["DishID"]);
        }

        [Fact]
        public void AjaxHandler_GetEntity_WithFieldsWithoutUID_AnswersTheRows()
        {
            Lib.Seed();
            var result = Request(StartServer() + "/AjaxHandler.ashx?methodName=GetEntity&entityName=BaseDish&fields=DishName", null);
            Assert.Equal(0, (int)result["ResultCode"]);
            Assert.Contains("宫保鸡丁", ((JArray)result["Data"]).Select(o => (string)o["DishName"]));
        }

        [Fact]
        public void WinRemote_InsertWithEntityObjects_InsertsThem()
        {
            string time = "2024-01-02T03:04:05";
            string first = Guid.NewGuid().ToString("N"), second = Guid.NewGuid().ToString("N");
            var tables = new[] { new { TableName = "BaseDishType", Entities = new[] { new { UID = first, TypeName = "汤", IsEnable = 1, AddTime = time, UpdateTime = time } } } };
            Assert.True((bool)WinRemote("insertEntities", JsonTool.Serialize(tables))["Data"]);
            // insert 有两个重载，WinRemote 按名字找不到唯一的方法：页面经宿主对象直接调用，数组参数是 JArray
            Assert.True(JavaScriptInteropWithForm.Instance.insert("BaseDishType", JArray.FromObject(new[] { new { UID = second, TypeName = "面", IsEnable = 1, AddTime = time, UpdateTime = time } })));
            Assert.Equal("汤", EntityTool.GetEntity<BaseDishType>("UID='" + first + "'").TypeName);
            Assert.Equal("面", EntityTool.GetEntity<BaseDishType>("UID='" + second + "'").TypeName);
        }

        [Fact]
        public void WinRemote_ArrayArguments_ReachTheMethodsAsArrays()
        {
            // 参数中的 JSON 数组交给 object[] 或 dynamic 参数时是数组：要插入的表、查询变量、远程调用的参数、要备份的账单号
            string time = "2024-01-02T03:04:05";
            string soup = Guid.NewGuid().ToString("N"), noodle = Guid.NewGuid().ToString("N"), order = Guid.NewGuid().ToString("N");
            var types = new[] { new { UID = soup, TypeName = "汤", IsEnable = 1, AddTime = time, UpdateTime = time }, new { UID = noodle, TypeName = "面", IsEnable = 1, AddTime = time, UpdateTime = time } };
            Assert.True((bool)WinRemote("insertEntities", (object)new[] { new { TableName = "BaseDishType", Entities = types } })["Data"]);
            var rows = JArray.Parse((string)WinRemote("executeQuery", "SELECT TypeName FROM BaseDishType WHERE UID=? OR UID=? ORDER BY TypeName", new[] { soup, noodle })["Data"]);
            Assert.Equal(new[] { "汤", "面" }, rows.Select(o => (string)o["TypeName"]).OrderBy(s => s));
            // 远程收银机是本机的本地服务（/sqlliteremote）
            var remote = WinRemote("ExecuteRemote", new Uri(StartServer()).Authority, "executeQuery", new object[] { "SELECT TypeName FROM BaseDishType WHERE UID=?", new[] { soup } });
            Assert.Equal("汤", (string)Assert.Single(JArray.Parse((string)remote["Data"]))["TypeName"]);
            // 备份文件写在当前目录的 bak\ 下
            Assert.True(DataManager.Instance.ExecuteNonQuery("INSERT INTO HisOrderInfo (UID, OrderCode) VALUES (?, 'A001')", new object[] { order }));
            string backup = Path.Combine(Directory.GetCurrentDirectory(), "bak", order + ".cmmdata");
            try
            {
                Assert.True((bool)WinRemote("backUpBusinessData", new[] { order }, order)["Data"]);
                Assert.Contains(order, EncryptorManager.DecodeBase64(File.ReadAllText(backup)));
                Assert.Equal(0, Convert.ToInt32(DataManager.Instance.ExecuteScalar("SELECT count(*) FROM HisOrderInfo WHERE UID = '" + order + "'")));
            }
            finally
            {
                File.Delete(backup);
            }
        }

        [Fact]
        public void WinRemote_RemoveSystemConfig_AnswersTrueAndTheKeyIsGone()
        {
            Assert.True((bool)WinRemote("setSystemConfig", "FaultTestConfig", "1")["Data"]);
            Assert.True((bool)WinRemote("removeSystemConfig", "FaultTestConfig")["Data"]);
            Assert.Equal("none", Settings.GetSystemConfig("FaultTestConfig", "none"));
        }

        [Fact]
        public void WinRemote_WriteOpLog_LandsInTheOperationLog()
        {
            string message = "页面操作 " + Guid.NewGuid().ToString("N");
            Assert.Equal(0, (int)WinRemote("writeOpLog", message)["ResultCode"]);
            // 操作日志在线程池上写进本地日志表
            Assert.True(SpinWait.SpinUntil(() => Convert.ToInt32(DataManager.Instance.ExecuteScalar("SELECT count(*) FROM SysLocalLog WHERE Content = '" + message + "'")) == 1, 5000));
        }

        /// <summary>
        /// 页面经本地服务打开、切换、关闭选项卡和弹出消息框，主窗口处理 DesktopInterop 的事件
        /// </summary>
        [Fact]
        public void MainWindow_OpensSwitchesAndClosesTabs_AndShowsMessageBoxes()
        {
            StartServer();
            MainForm form = null;
            var shown = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                using (form = new MainForm())
                {
                    form.Shown += (s, e) => shown.Set();
                    Application.Run(form);
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(shown.Wait(30000));
            var tabs = Ui.Field<TabControl>(form, "tabMain");
            // 事件转到界面线程执行，之后的 Invoke 排在它们后面
            Func<string> pages = () => (string)form.Invoke(new Func<string>(() => string.Join(",", tabs.TabPages.Cast<TabPage>().Select(p => p.Text + (p == tabs.SelectedTab ? "*" : "")))));
            // 按文字找消息框（null 为最后弹出的一个，先关它）：其他测试留下的后台工作也可能经 ShowMessage 弹出消息框
            Func<string, Form> box = text => (Form)form.Invoke(new Func<Form>(() => Application.OpenForms.Cast<Form>().LastOrDefault(f => f.GetType().Name == "MessageBoxForm" && (text == null || Ui.Field<string>(f, "msgbox_text") == text))));
            try
            {
                WinRemote("addTab", (int)E_TAB_TYPE.MEMBER, "会员", "about:blank");
                WinRemote("addTab", (int)E_TAB_TYPE.KAITAI, "开台", "about:blank");
                Assert.Equal("主页,会员,开台*", pages());
                WinRemote("switchTab", (int)E_TAB_TYPE.MEMBER);
                Assert.Equal("主页,会员*,开台", pages());
                WinRemote("closeTab", (int)E_TAB_TYPE.KAITAI);
                Assert.Equal("主页,会员*", pages());
                WinRemote("closeAllTab");
                Assert.Equal("主页*", pages());
                foreach (var call in new[] { new[] { "showMsg", "会员卡已挂失" }, new[] { "showMessageBox", "打印失败", "提示" } })
                {
                    WinRemote(call[0], call.Skip(1).ToArray<object>());
                    Form message = null;
                    Assert.True(SpinWait.SpinUntil(() => (message = box(call[1])) != null, 5000));
                    Assert.Equal(call.Length == 3 ? call[2] : form.Text, (string)message.Invoke(new Func<string>(() => message.Text)));
                }
            }
            finally
            {
                for (Form message; (message = box(null)) != null; Thread.Sleep(100))
                {
                    message.Invoke((Action)message.Close);
                }
                form.Invoke((Action)form.Close);
                Assert.True(thread.Join(10000));
                // 主窗口关闭时停止了本地服务；其他测试还要用
                HttpServer.Instance.Start();
            }
            // 停下的本地服务的监听线程已结束，不在空转中写日志
            Thread.Sleep(500);
            Assert.DoesNotContain("HttpServer Listen()", File.ReadAllText(Log.GetLogFile(DateTime.Now)));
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
