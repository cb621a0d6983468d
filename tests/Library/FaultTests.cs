using System;
using System.Data.SQLite;
using System.IO;
using System.Text;
using Com.Dalvedex.Business;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Com.Dalvedex.Service;
using Com.Dalvedex.Service.Interface;
using Xunit;

namespace Dalvedex.Tests
{
    /// <summary>
    /// 库：下载基础数据中途失败、修复损坏的数据库（修好的错），推送的 Flow 调用手机端接口
    /// </summary>
    public class FaultTests
    {
        public FaultTests()
        {
            Lib.Seed();
        }

        private static int Count(string sql)
        {
            return Convert.ToInt32(DataManager.Instance.ExecuteScalar(sql));
        }

        [Fact]
        public void DownloadWithABadRowLeavesTheEarlierUsers()
        {
            // 第一行完整，第二行缺必填的 TrueName：整个下载回滚，原来的用户还在，离线登录不落空
            string row = "{\"UID\":\"{0}\",\"GroupID\":1,\"StoreID\":1,\"UserID\":\"0002\",\"TrueName\":{1},\"Password\":\"\",\"Telephone\":\"\",\"PasswordBak\":\"\","
                + "\"LastCheckTime\":\"2024-01-02T03:04:05\",\"AddTime\":\"2024-01-02T03:04:05\",\"AddUser\":\"\",\"UpdateTime\":\"2024-01-02T03:04:05\",\"UpdateUser\":\"\"}";
            byte[] answer = Encoding.UTF8.GetBytes("{\"ResultCode\":0,\"Message\":\"\",\"Data\":{\"SysGroupUser\":["
                + row.Replace("{0}", "user02").Replace("{1}", "\"店长\"") + "," + row.Replace("{0}", "user03").Replace("{1}", "null") + "]}}");
            string serverUrl = Settings.ServerUrl;
            using (Lib.Serve(context => { context.Response.OutputStream.Write(answer, 0, answer.Length); context.Response.Close(); }, out string url))
            {
                Settings.ServerUrl = url;
                try
                {
                    Assert.False(UpdateBaseData.UpdateRightData());
                }
                finally
                {
                    Settings.ServerUrl = serverUrl;
                }
            }
            Assert.Equal(1, Count("SELECT count(*) FROM SysGroupUser WHERE UID = '" + Lib.UserID + "'"));
            Assert.Equal(0, Count("SELECT count(*) FROM SysGroupUser WHERE UID = 'user02'"));
        }

        [Fact]
        public void RepairMovesTheDamagedDatabaseIntoDbbakAndImportsItsRows()
        {
            // 修复的是程序目录下的 canyin.db（Windows 上即 CanYin.db；这里大小写不同是两个文件）：
            // 一张表完好，另一张表的末尾几页写坏
            string damaged = Lib.Root + "canyin.db";
            string backup = Lib.Root + "dbbak" + Path.DirectorySeparatorChar + "canyin" + DateTime.Now.ToString("yyyyMMdd") + ".db";
            using (var conn = new SQLiteConnection("Data Source=" + damaged + ";Version=3;"))
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "CREATE TABLE BaseDishType (UID VARCHAR(32), TypeName NVARCHAR(100), IsEnable BOOLEAN, AddTime DATETIME, UpdateTime DATETIME);"
                        + "INSERT INTO BaseDishType VALUES ('repair01', '汤', 1, '2024-01-02T03:04:05', '2024-01-02T03:04:05');"
                        + "CREATE TABLE Filler (Text VARCHAR(600));"
                        + "WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 100) INSERT INTO Filler SELECT printf('%.500c', 'x') FROM n;";
                    cmd.ExecuteNonQuery();
                }
            }
            using (var file = new FileStream(damaged, FileMode.Open))
            {
                file.Seek(-8192, SeekOrigin.End);
                byte[] garbage = new byte[8192];
                for (int i = 0; i < garbage.Length; i++) { garbage[i] = 0xFF; }
                file.Write(garbage, 0, garbage.Length);
            }
            // 启动窗口登记的进度显示不在这里
            SQLiteDatabaseRepair.Changed = null;

            Assert.True(SQLiteDatabaseRepair.RepairDatabase());
            Assert.False(File.Exists(damaged));
            Assert.True(File.Exists(backup));
            Assert.Equal("汤", EntityTool.GetEntity<BaseDishType>("UID='repair01'").TypeName);
        }

        [Fact]
        public void FlowMessageWithInvokeType1RunsAMobileInterfaceMethodOnAnOrder()
        {
            string orderID = LibraryTests.QuickMeal(1);
            OrderZhuoTai zhuoTai = EntityTool.GetEntity<OrderZhuoTai>("OrderID='" + orderID + "'");
            var invoke = new InvokeObj { methodName = "updateOrderZTPeopleNum", invokeType = 1 };
            invoke.AddParam(zhuoTai.UID);
            invoke.AddParam("5");
            invoke.AddParam(Lib.UserID);
            // 与消息监听收到推送时一样交给消息处理；FlowInterface 继承 MobileInterface，方法在 FlowInterface.Instance 上执行
            MessageListenerFactory.HandleMessage(new ReceivedMessage { MessageType = 1, Data = "Flow:" + JsonTool.Serialize(new SendContent { Content = invoke.ToJSON() }) }, E_MESSAGE_LISTENER_TYPE.SiganlR);

            Assert.Equal(5, EntityTool.GetEntity<OrderZhuoTai>("UID='" + zhuoTai.UID + "'").ZTPeopleNum);
            Assert.Equal(5, EntityTool.GetEntity<OrderInfo>("UID='" + orderID + "'").TotalPeopleNum);
        }

        /// <summary>
        /// 手机端查角色权限：RightIds 里整项比较，权限号是别的权限号的一部分时不算有权限
        /// </summary>
        [Fact]
        public void RightByUserIDMatchesWholeRightIdsOfTheRole()
        {
            DateTime now = DateTime.Now;
            Assert.True(new SysGroupUser { UID = "user06", GroupID = 1, StoreID = 1, UserID = "0006", TrueName = "服务员", Password = "", Telephone = "", PasswordBak = "", LastCheckTime = now, AddTime = now, AddUser = "", UpdateTime = now, UpdateUser = "", IsEnable = true }.Insert());
            Assert.True(new BaseJueSe { UID = "juese06", Name = "服务员", StoreID = 1, RightIds = "2001,2002", AddUser = "", AddTime = now, UpdateUser = "", UpdateTime = now }.Insert());
            Assert.True(new BaseUserJueSe { UID = "userjuese06", UserID = "user06", JueSeUID = "juese06", StoreID = 1, AddUser = "", AddTime = now, UpdateUser = "", UpdateTime = now }.Insert());

            Assert.Equal("true", FlowInterface.Instance.GetRightByUserID("user06", "2002"));
            Assert.Equal("false", FlowInterface.Instance.GetRightByUserID("user06", "200"));
        }
    }
}
