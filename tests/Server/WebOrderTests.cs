using System;
using System.Data;
using System.Linq;
using System.Threading;
using System.Xml;
using Com.Dalvedex.API.KouBei;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Com.Dalvedex.Handlers;
using Com.Dalvedex.Service;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dalvedex.Tests
{
    /// <summary>
    /// 线上账单：在线登录（useweixin=1）后锁定侦听、开始轮询，服务器文件夹里的账单进到本地账单表
    /// </summary>
    public class WebOrderTests
    {
        public WebOrderTests()
        {
            Lib.Seed();
        }

        /// <summary>
        /// 口碑订单已完成（FINISH）后又来一条状态通知：照常处理，订单仍为已完成
        /// </summary>
        [Fact]
        public void KoubeiNotifyForAFinishedOrderIsHandled()
        {
            string[] columns = "UID OrderCode StoreID BusinessType DinnerType OrderStyle PayStyle Channel PeopleNum TakeStyle TakeNo BillAmount ReceiptAmount TradeAmount PayAmount ServiceAmount PackingAmount OtherAmount TableTime OrderTime UserMobile Memo DishDetail MemberFlag PayChannels ExtInfo ActionRemark OrderState PayState NeedSupplement RelatedOrderID Bak1 Bak2 AddUser AddTime UpdateUser UpdateTime".Split(' ');
            Assert.True(DataManager.Instance.ExecuteNonQuery("INSERT INTO KouBeiOrder(" + string.Join(",", columns) + ") VALUES (" + string.Join(",", columns.Select(c => c == "UID" ? "'kbf01'" : c == "OrderState" ? "'FINISH'" : c.EndsWith("Time") ? "'2026-01-01 00:00:00'" : "'0'")) + ")"));
            var notify = new XmlDocument();
            notify.LoadXml("<N><Notify_id>{\"Notify_id\":\"nf01\"}</Notify_id><KouBei_Status>{\"KouBei_Status\":\"FINISH\"}</KouBei_Status><OrderInfo>{\"OrderId\":\"kbf01\"}</OrderInfo></N>");
            using (new ProductServer())
            {
                KouBeiOrderHandler.Instance.HandleOrderNow(notify.DocumentElement);
            }
            Assert.Equal("FINISH", DataManager.Instance.ExecuteScalar("SELECT OrderState FROM KouBeiOrder WHERE UID = 'kbf01'"));
        }

        /// <summary>
        /// 在线登录成功后（loginSuccess）：useweixin=1 时锁定侦听，再开始轮询线上账单（首次立即查询）；之后停下轮询，恢复设置
        /// </summary>
        private static void PollAfterOnlineLogin()
        {
            string loginMode = Settings.GetLocalSetting<string>("LoginMode", "-1"), useWeiXin = Settings.GetLocalSetting<string>("useweixin", "0");
            Settings.SetLocalSettings("LoginMode", "0");
            Settings.SetLocalSettings("useweixin", "1");
            try
            {
                Assert.True(OperationHandler.Instance.LockWeiXinListener(1, 1).CompleteSuccess);
                TimerEvent.Instance.StartWeiXinTimer();
            }
            finally
            {
                TimerEvent.Instance.StopWeiXinTimer();
                Settings.SetLocalSettings("LoginMode", loginMode);
                Settings.SetLocalSettings("useweixin", useWeiXin);
            }
        }

        [Fact]
        public void PollAfterOnlineLoginTakesTheServersOrderIntoTheClient()
        {
            string orderID = Guid.NewGuid().ToString("N"), zhuoTaiID = Guid.NewGuid().ToString("N"), now = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            var tables = new JObject
            {
                ["OrderInfo"] = new JArray(new JObject { ["UID"] = orderID, ["StoreID"] = 1, ["OrderCode"] = "WX001", ["IsFromWeb"] = 1, ["TotalPeopleNum"] = 2, ["BeginTime"] = now, ["AddTime"] = now }),
                ["OrderZhuoTai"] = new JArray(new JObject { ["UID"] = orderID + "zt", ["StoreID"] = 1, ["OrderID"] = orderID, ["ZhuoTaiID"] = zhuoTaiID, ["ZhuoTaiName"] = "微信桌", ["AddTime"] = now }),
                ["OrderZhuoTaiDish"] = new JArray(new JObject { ["UID"] = orderID + "d1", ["StoreID"] = 1, ["OrderID"] = orderID, ["OrderZhuoTaiID"] = orderID + "zt", ["DishID"] = Lib.DishID, ["DishName"] = "宫保鸡丁", ["UnitName"] = "份", ["DishNum"] = 2, ["DishPrice"] = 12.5, ["IsPackage"] = 0, ["DishStatusID"] = 0, ["DishStatusDesc"] = "", ["OriginPrice"] = 12.5, ["BatchID"] = 1, ["AddTime"] = now })
            };
            using (var server = new ProductServer())
            {
                server.Put("weborders.json", new JArray(new JObject { ["OrderID"] = orderID, ["Handled"] = false, ["Tables"] = tables }).ToString());
                PollAfterOnlineLogin();

                DataTable dishes = DataManager.Instance.ExecuteQueryReturnTable("SELECT d.DishNum, o.OrderCode FROM OrderZhuoTaiDish d JOIN OrderInfo o ON o.UID = d.OrderID WHERE d.OrderID = ?", new object[] { orderID });
                Assert.Equal(1, dishes.Rows.Count);
                Assert.Equal("WX001", dishes.Rows[0]["OrderCode"]);
                Assert.Equal(2.0, Convert.ToDouble(dishes.Rows[0]["DishNum"]));
                // 客户端告诉服务器已处理：下次轮询不再取
                Assert.True(JArray.Parse(server.Get("weborders.json"))[0].Value<bool>("Handled"));
                Assert.Equal("1", JArray.Parse(server.Get("weixinlistener.json"))[0].Value<string>("StoreID"));
            }
        }

        /// <summary>
        /// 待确认的线上账单（OrderStatus 0）：开了“确认未付款账单”和“推送给手机端”时，经本机消息中心（LocalMessageCenterUrl）告诉与该桌关联的服务员
        /// </summary>
        [Fact]
        public void UnconfirmedOrderIsPushedToTheTablesWaiterThroughTheLocalMessageCenter()
        {
            string orderID = Guid.NewGuid().ToString("N"), zhuoTaiID = Guid.NewGuid().ToString("N"), now = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            Assert.True(DataManager.Instance.Insert("BaseZhuoTai", new[] { JsonTool.Serialize(new { UID = zhuoTaiID, ZTName = "A9", TMLCID = "lc9", MinMoney = 0, DisplayID = 9, StoreID = 1 }) }));
            Assert.True(DataManager.Instance.Insert("BaseZhuoTaiRelatedUser", new[] { JsonTool.Serialize(new { UID = orderID, ZhuoTaiIDs = zhuoTaiID, TMLCIDs = "", UserID = Lib.UserID, StoreID = 1, AddTime = now, AddUser = "", UpdateTime = now, UpdateUser = "" }) }));
            JavaScriptInterop.Instance.clearCache("BaseZhuoTai");
            var tables = new JObject
            {
                ["OrderInfo"] = new JArray(new JObject { ["UID"] = orderID, ["StoreID"] = 1, ["OrderCode"] = "WX009", ["IsFromWeb"] = 1, ["OrderStatus"] = 0, ["AddTime"] = now }),
                ["OrderZhuoTai"] = new JArray(new JObject { ["UID"] = orderID + "zt", ["StoreID"] = 1, ["OrderID"] = orderID, ["ZhuoTaiID"] = zhuoTaiID, ["ZhuoTaiName"] = "A9", ["AddTime"] = now })
            };
            string pushed = null, center;
            using (var server = new ProductServer())
            using (Lib.Serve(c => { pushed = c.Request.Url.PathAndQuery + " " + new System.IO.StreamReader(c.Request.InputStream).ReadToEnd(); c.Response.Close(); }, out center))
            {
                server.Put("weborders.json", new JArray(new JObject { ["OrderID"] = orderID, ["Handled"] = false, ["Tables"] = tables }).ToString());
                Settings.SetLocalSettings("LocalMessageCenterUrl", center.Replace("http://", ""));
                // 新配置行的编号取当时的时分秒毫秒：同一毫秒里第二行插不进，稍后再写
                Assert.True(SpinWait.SpinUntil(() => Settings.SetSystemConfig("IsConfirmNoCashedWXOrder", "1"), 1000));
                Assert.True(SpinWait.SpinUntil(() => Settings.SetSystemConfig("IsPushToAppWhenReceivedNoConfirmedOrder", "1"), 1000));
                try
                {
                    PollAfterOnlineLogin();
                }
                finally
                {
                    Settings.SetSystemConfig("IsConfirmNoCashedWXOrder", "0");
                    Settings.SetSystemConfig("IsPushToAppWhenReceivedNoConfirmedOrder", "0");
                }
            }
            Assert.Equal("/?methodName=SendMessage&userID=0001 {\"Item1\":\"neworder \",\"Item2\":\"" + orderID + "\"}", pushed);
        }
    }
}
