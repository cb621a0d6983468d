using System;
using System.Data.SQLite;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Com.Dalvedex.Business;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Com.Dalvedex.Handlers;
using Com.Dalvedex.Service;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dalvedex.Tests
{
    /// <summary>
    /// 产品服务器的替身：登录、机器授权、基础数据下载、营业数据上传与下载、HelpTools 的报表，都经客户端自己的代码
    /// </summary>
    public class SignInTests
    {
        static readonly string OutDir = Path.GetDirectoryName(new Uri(typeof(SignInTests).Assembly.CodeBase).LocalPath);

        public SignInTests()
        {
            Lib.Seed();
        }

        /// <summary>
        /// 种子里的收银员（按服务器数据的样子），和照它写的一个店长 0009（密码 123）
        /// </summary>
        static string Users()
        {
            string cashier = JsonTool.Serialize(EntityTool.GetEntity<SysGroupUser>("UID='" + Lib.UserID + "'"));
            JObject manager = JObject.Parse(cashier);
            manager["UID"] = "u09";
            manager["UserID"] = "0009";
            manager["TrueName"] = "店长";
            manager["Password"] = "123";
            return "[" + cashier + "," + manager + "]";
        }

        [Fact]
        public void LoginOnline_AnswersTheUserForTheRightPasswordAndRefusesAWrongOneOrADisabledUser()
        {
            using (var server = new ProductServer())
            {
                server.Put("basedata/SysGroupUser.json", Users());
                JObject right = JObject.Parse(LoginHandler.Instance.LoginOnline(1, "0009", "123", "", ""));
                Assert.Equal(0, (int)right["ResultCode"]);
                Assert.Equal("店长", (string)right["Data"]["TrueName"]);
                JObject wrong = JObject.Parse(LoginHandler.Instance.LoginOnline(1, "0009", "124", "", ""));
                Assert.NotEqual(0, (int)wrong["ResultCode"]);
                // 停用的用户按密码、按授权卡都登录不了
                JArray disabled = JArray.Parse(Users());
                foreach (JToken user in disabled) { user["IsEnable"] = false; user["ShouQuanCode"] = "card09"; }
                server.Put("basedata/SysGroupUser.json", disabled.ToString());
                Assert.NotEqual(0, (int)JObject.Parse(LoginHandler.Instance.LoginOnline(1, "0009", "123", "", ""))["ResultCode"]);
                Assert.NotEqual(0, (int)JObject.Parse(LoginHandler.Instance.LoginOnline(1, "", "", "card09", ""))["ResultCode"]);
            }
        }

        [Fact]
        public void JudgeMachineAuth_IsRefusedWithAMessage()
        {
            using (new ProductServer())
            {
                HandleResult result = LoginHandler.Instance.JudgeMachineAuth(1, 1, "0001");
                Assert.NotEqual(0, result.ResultCode);
                Assert.False(string.IsNullOrEmpty(result.Message));
            }
        }

        [Fact]
        public void UpdateBaseData_FillsTheUsers_AndOfflineLoginFindsTheNewOne()
        {
            using (var server = new ProductServer())
            {
                // 表整张换掉：种子里的收银员也在服务器的数据里
                server.Put("basedata/SysGroupUser.json", Users());
                Assert.True(JavaScriptInterop.Instance.updateBaseData(""));
            }
            HandleResult login = LoginHandler.Instance.LoginOffLine("0009", "123");
            Assert.True(login.CompleteSuccess, login.Message);
            Assert.Equal("店长", ((SysGroupUser)login.Data).TrueName);
        }

        [Fact]
        public void UploadBusinessData_LandsTheShiftsOrders_AndTheReportDownloadBringsOneBack()
        {
            string noUpload = Settings.GetLocalSetting<string>("noupload", "1");
            Settings.SetLocalSettings("noupload", "0");
            try
            {
                using (var server = new ProductServer())
                {
                    string orderID = LibraryTests.QuickMeal(1);
                    LibraryTests.PayCashAndClose(orderID, 12.5m);
                    string banCiID = EntityTool.GetEntity<HisOrderInfo>("UID='" + orderID + "'").BanCiHaoID;

                    JavaScriptInterop.Instance.uploadBusinessData(banCiID);
                    Assert.True(SpinWait.SpinUntil(() => JavaScriptInterop.Instance.getJiaoZhangState() != 0, 30000));
                    Assert.Equal(1, JavaScriptInterop.Instance.getJiaoZhangState());
                    Assert.Contains(orderID, server.Get("uploads/1/HisOrderInfo.json"));

                    DataManager.Instance.ExecuteNonQuery("DELETE FROM HisOrderInfo WHERE UID = ?", new object[] { orderID });
                    Assert.Equal("", JavaScriptInterop.Instance.printJieZhangDanByYingYeReport(orderID));
                    Assert.Equal(12.5m, EntityTool.GetEntity<HisOrderInfo>("UID='" + orderID + "'").OrderShiJiMoney);
                }
            }
            finally
            {
                Settings.SetLocalSettings("noupload", noUpload);
            }
        }

        [Fact]
        public void HelpToolsReport_ListsAnUploadedOrder()
        {
            string app = Path.Combine(Path.GetTempPath(), "ht" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(app);
            using (var server = new ProductServer())
            {
                var xml = new XmlDocument();
                xml.LoadXml("<root><HisOrderInfo><![CDATA[[{\"UID\":\"a1\",\"StoreID\":1,\"OrderCode\":\"A001\",\"TotalPeopleNum\":2,\"OrderYuanShiMoney\":12.5,\"OrderShiJiMoney\":10.5,\"JieSuanTime\":\"2024-03-01 12:00:00\",\"Memo\":null}]]]></HisOrderInfo></root>");
                Assert.True(DataUpload.UploadData(xml, "bc01").CompleteSuccess);

                File.WriteAllText(Path.Combine(app, "Config.ini"), "[Setting]\r\ndefaulturl=" + server.Url + "\r\n");
                File.WriteAllText(Path.Combine(app, "Driver.exe.config"), Regex.Replace(File.ReadAllText(Path.Combine(OutDir, "HelpTools.exe.config")),
                    "key=\"defaulturl\" value=\"[^\"]*\"", "key=\"defaulturl\" value=\"" + server.Url + "\""));
                using (var conn = new SQLiteConnection("Data Source=" + Path.Combine(app, "CanYin.db")))
                {
                    conn.Open();
                    new SQLiteCommand("CREATE TABLE SysStoreInfo(UID INTEGER, GroupID INTEGER); INSERT INTO SysStoreInfo VALUES(1, 1);" +
                        "CREATE TABLE HisOrderInfo(UID TEXT, AddTime DATETIME); INSERT INTO HisOrderInfo VALUES('a1','2024-03-01 10:00:00');", conn).ExecuteNonQuery();
                }
                Ui.SaveDriver(app, typeof(HelpToolsDriver).GetMethod("Drive"));
                Assert.True(Ui.RunDriver(app, "baobiao", 120000).HasValue, "HelpTools did not end");
            }
            Assert.Equal("A001", File.ReadAllText(Path.Combine(app, "result.txt")));
        }
    }
}
