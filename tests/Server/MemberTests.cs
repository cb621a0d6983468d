using System;
using System.IO;
using System.Threading;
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
    /// 会员卡、次卡和移动支付经客户端自己的入口（callHandler、页面调用的 JavaScriptInterop 方法）走到产品服务器的替身
    /// </summary>
    public class MemberTests
    {
        private const string Card = "[{\"mcardno\":\"8001\",\"mcardmemberid\":\"m01\",\"mcardmemtruename\":\"张三\",\"mcardphone\":\"13800000001\",\"mcardmembirth\":\"1990-01-01\",\"mcardzhekoutemid\":\"-1\",\"memberDeskTagLevel\":0,\"Password\":\"123456\",\"Balance\":100,\"JiFen\":0}]";

        public MemberTests()
        {
            Lib.Seed();
        }

        /// <summary>
        /// 本店的一个财务科目（没有时加上，并像下载基础数据后一样清缓存）；typeID 为它的财务科目类型
        /// </summary>
        internal static void Subject(string uid, string name, string typeID = null)
        {
            if (BaseDataHandler.Instance.GetBaseCaiWuKeMu(uid) != null) { return; }
            DateTime now = DateTime.Now;
            Assert.True(new BaseCaiWuKeMu { UID = uid, CWKMName = name, CWKMCode = uid, CWKMTypeID = typeID, IsEnable = true, StoreID = 1, AddUser = "", UpdateUser = "", Memo = "", IfShiShou = true, AddTime = now, UpdateTime = now }.Insert());
            Cache.ClearAll();
        }

        [Fact]
        public void SearchedMemberIsBoundToTheBillAndItsPointsReachTheCard()
        {
            string orderID = LibraryTests.QuickMeal(1);
            using (var server = new ProductServer())
            {
                server.Put("members/cards.json", Card);
                JObject found = LibraryTests.Call("PayHandler", "SearchMember", orderID, "138000", "", "", "");
                Assert.True(found.Value<int>("ResultCode") == 0, found.ToString());
                Assert.Null(found["Data"][0]["Password"]);
                JObject bound = LibraryTests.Call("OperationHandler", "UpdateRelatedMember", orderID, found["Data"][0].ToString());
                Assert.True(bound.Value<int>("ResultCode") == 0, bound.ToString());
                Assert.Equal("8001", EntityTool.GetEntity<OrderInfo>("UID='" + orderID + "'").MemberID);

                // 结账时积分；页面的 postJiFenAsync 再提交同一张单时不重复积分
                LibraryTests.PayCashAndClose(orderID, 12.5m);
                Assert.Equal("0.00,12.00,12.00", EntityTool.GetEntity<HisOrderInfo>("UID='" + orderID + "'").BAK1);
                Assert.True(DataManager.Instance.ExecuteNonQuery("UPDATE HisOrderInfo SET BAK1 = '' WHERE UID = ?", new object[] { orderID }));
                JavaScriptInterop.Instance.postJiFenAsync(orderID, "");
                Assert.True(SpinWait.SpinUntil(() => EntityTool.GetEntity<HisOrderInfo>("UID='" + orderID + "'").BAK1 == "0.00,12.00,12.00", 10000));
                Assert.Equal(12m, JArray.Parse(server.Get("members/cards.json"))[0].Value<decimal>("JiFen"));
            }
        }

        /// <summary>
        /// 反结算（手持机的 Flow 调用 FanJieSuan）：绑定会员结账的单回到未结账单，积分从卡上收回；作废原付款、重新付款结账后再积分
        /// </summary>
        [Fact]
        public void ReverseSettledMemberBillGivesBackItsPointsAndIsClosedAgain()
        {
            string orderID = LibraryTests.QuickMeal(1);
            using (var server = new ProductServer())
            {
                server.Put("members/cards.json", Card);
                Func<decimal> points = () => JArray.Parse(server.Get("members/cards.json"))[0].Value<decimal>("JiFen");
                JObject found = LibraryTests.Call("PayHandler", "SearchMember", orderID, "138000", "", "", "");
                Assert.Equal(0, LibraryTests.Call("OperationHandler", "UpdateRelatedMember", orderID, found["Data"][0].ToString()).Value<int>("ResultCode"));
                LibraryTests.PayCashAndClose(orderID, 12.5m);
                Assert.Equal(12m, points());

                LibraryTests.Flow("FanJieSuan", orderID, "点错");
                OrderInfo reopened = EntityTool.GetEntity<OrderInfo>("UID='" + orderID + "'");
                Assert.Equal(1, reopened.FanJieSuanNum);
                Assert.Null(EntityTool.GetEntity<HisOrderInfo>("UID='" + orderID + "'"));
                Assert.Equal(0m, points());

                Assert.Equal(0, LibraryTests.Call("PayHandler", "Refund", EntityTool.GetEntity<OrderJieSuan>("OrderID='" + orderID + "'").UID).Value<int>("ResultCode"));
                LibraryTests.PayCashAndClose(orderID, 20);
                Assert.Equal(7.5m, EntityTool.GetEntity<HisOrderJieSuan>("OrderID='" + orderID + "' AND IsValid=1").ZhaoLingMoney);
                Assert.Equal(12m, points());
            }
        }

        [Fact]
        public void MemberPayIsBookedAndTakenOffTheCardAndAWrongPasswordIsRefused()
        {
            Subject("member01", "会员卡");
            string orderID = LibraryTests.QuickMeal(1);
            using (var server = new ProductServer())
            {
                server.Put("members/cards.json", Card);
                JObject refused = LibraryTests.Call("PayHandler", "MemberPay", "member01", "8001", 12.5, orderID, "000000", "");
                Assert.Equal("会员卡密码错误", refused.Value<string>("Message"));

                JObject paid = LibraryTests.Call("PayHandler", "MemberPay", "member01", "8001", 12.5, orderID, "123456", "");
                Assert.True(paid.Value<int>("ResultCode") == 0, paid.ToString());
                OrderJieSuan jieSuan = EntityTool.GetEntity<OrderJieSuan>("OrderID='" + orderID + "' AND CWKMID='member01'");
                Assert.Equal(12.5m, jieSuan.ShiShouMoney);
                Assert.Equal("8001", jieSuan.Memo3);
                Assert.Equal(87.5m, JArray.Parse(server.Get("members/cards.json"))[0].Value<decimal>("Balance"));
            }
        }

        /// <summary>
        /// 小程序的会员卡付款（Flow addJieSuan）带同一交易号重发：只记一笔
        /// </summary>
        [Fact]
        public void MobileMemberPayResentWithTheSameTradeNoIsBookedOnce()
        {
            Subject("member01", "会员卡");
            string orderID = LibraryTests.QuickMeal(1);
            LibraryTests.Flow("addJieSuan", orderID, "2", "trade07", "5", "8001", "", "5");
            LibraryTests.Flow("addJieSuan", orderID, "2", "trade07", "5", "8001", "", "5");
            Assert.Single(EntityTool.GetEntityList<OrderJieSuan>("OrderID='" + orderID + "' AND CWKMID='member01'"));
        }

        /// <summary>
        /// 自助称重：点菜、称重、改数量、删称重项后，账单合计与付款金额跟着变；扫会员码付款不带密码，从卡上扣款后结账
        /// </summary>
        [Fact]
        public void SelfWeighBillFollowsChangesAndIsPaidByMemberCodeWithoutPassword()
        {
            Subject("member01", "会员卡");
            DateTime now = DateTime.Now;
            Assert.True(new BaseDish { UID = "weigh01", TypeID = "type01", DishCode = "w1", DishName = "称重自助", UnitName = "千克", SalePrice = 40m, IsEnable = true, AddTime = now, UpdateTime = now }.Insert());
            Assert.True(Settings.SetSystemConfig("BindSelfWeighedDishID", "weigh01"));
            Cache.ClearAll();
            Func<JObject, JToken> bill = r => JArray.Parse(r.Value<string>("Data"));
            using (var server = new ProductServer())
            {
                server.Put("members/cards.json", Card);
                Assert.Equal(0, LibraryTests.Call("SelfWeightHandler", "Init").Value<int>("ResultCode"));
                LibraryTests.Call("SelfWeightHandler", "SaveOrderDish", "[{\"UID\":\"" + Lib.DishID + "\",\"DishNum\":2}]");
                JToken weighed = bill(LibraryTests.Call("SelfWeightHandler", "SetWeight", 0.5, false));
                Assert.Equal(45m, weighed.Last.Value<decimal>("Money"));
                Assert.Equal(57.5m, bill(LibraryTests.Call("SelfWeightHandler", "SaveOrderDish", "[{\"UID\":\"" + Lib.DishID + "\",\"DishNum\":3}]")).Last.Value<decimal>("Money"));
                Assert.Equal(37.5m, bill(LibraryTests.Call("SelfWeightHandler", "DeleteOrderDish", weighed[1].Value<string>("UID"))).Last.Value<decimal>("Money"));

                JObject paid = LibraryTests.Call("SelfWeightHandler", "Pay", "8001");
                Assert.True(paid.Value<int>("ResultCode") == 0, paid.ToString());
                Assert.Equal(62.5m, JArray.Parse(server.Get("members/cards.json"))[0].Value<decimal>("Balance"));
                JObject finished = LibraryTests.Call("SelfWeightHandler", "FinishOrder");
                Assert.True(finished.Value<int>("ResultCode") == 0, finished.ToString());
            }
        }

        /// <summary>
        /// 自助称重改菜：同一请求里有一道找不到的菜时报失败，前面的菜也不存
        /// </summary>
        [Fact]
        public void SelfWeighChangeWithAnUnknownDishFailsAndSavesNothing()
        {
            LibraryTests.Call("SelfWeightHandler", "Init");
            JObject saved = LibraryTests.Call("SelfWeightHandler", "SaveOrderDish", "[{\"UID\":\"" + Lib.DishID + "\",\"DishNum\":2},{\"UID\":\"nodish\",\"DishNum\":1}]");
            Assert.Equal("未找到品项！", saved.Value<string>("Message"));
            Assert.Equal(1, saved.Value<int>("ResultCode"));
            Assert.DoesNotContain(SelfWeightHandler.Instance.GetBillInfo(), b => b.DishID == Lib.DishID);
        }

        [Fact]
        public void TimeCardIsReadAndUsedOnce()
        {
            using (var server = new ProductServer())
            {
                server.Put("members/timecards.json", "[{\"TimeCardNo\":\"T001\",\"CardName\":\"洗车十次卡\",\"LeftTimes\":3}]");
                JObject card = JObject.Parse(JavaScriptInterop.Instance.getTimeCardIdea("{\"TimeCardNo\":\"T001\"}"));
                Assert.True(card.Value<int>("ResultCode") == 0, card.ToString());
                Assert.Equal(3, JObject.Parse(card.Value<string>("Data")).Value<int>("LeftTimes"));

                JObject used = JObject.Parse(JavaScriptInterop.Instance.useTimeCard("{\"TimeCardNo\":\"T001\"}"));
                Assert.True(used.Value<int>("ResultCode") == 0, used.ToString());
                Assert.Equal(2, JArray.Parse(server.Get("members/timecards.json"))[0].Value<int>("LeftTimes"));
            }
        }

        /// <summary>
        /// 页面的发短信（sendSms）到 SendSms；发券（sendCouponImmediately）把待发的活动券推给微信（CouponForQianTai）并标为已发
        /// </summary>
        [Fact]
        public void PageSendsSmsAndPushesWaitingCoupons()
        {
            using (var server = new ProductServer())
            {
                JavaScriptInterop.Instance.sendSms("13800000001", "取餐提醒");
                Assert.True(SpinWait.SpinUntil(() => (server.Get("sms/sent.json") ?? "").Contains("13800000001"), 10000));

                string now = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                Assert.True(DataManager.Instance.ExecuteNonQuery("INSERT INTO ActivityQuanList VALUES ('aq01',1,1,'o1','a1','满100送券','m01','quan01',2,0,?,?,?,'',?,'')", new object[] { now, now, now, now }));
                JavaScriptInterop.Instance.sendCouponImmediately();
                Assert.True(SpinWait.SpinUntil(() => DataManager.Instance.ExecuteQuery("SELECT Status FROM ActivityQuanList WHERE UID = 'aq01'", null) == "[{\"Status\":2}]", 10000));
                Assert.Equal("quan01", JArray.Parse(server.Get("uploads/ActivityQuanList.json"))[0].Value<string>("QuanID"));
            }
        }

        [Fact]
        public void ClosingAZaiHuiBillTheServiceRefusesGivesItsMessage()
        {
            string group = Settings.GetLocalParamValue("ZaiHuiGroupID", ""), store = Settings.GetLocalParamValue("ZaiHuiStoreID", "");
            Settings.SetLocalParam("ZaiHuiGroupID", "g01");
            Settings.SetLocalParam("ZaiHuiStoreID", "s01");
            try
            {
                using (new ProductServer())
                {
                    JObject closed = JObject.Parse(JavaScriptInterop.Instance.closeHuiPayOrder("o01"));
                    Assert.Equal(1, closed.Value<int>("ResultCode"));
                    Assert.StartsWith("未开通再惠服务", closed.Value<string>("Message"));
                }
            }
            finally
            {
                Settings.SetLocalParam("ZaiHuiGroupID", group);
                Settings.SetLocalParam("ZaiHuiStoreID", store);
            }
        }

        [Fact]
        public void MobilePayAnswersUnpaid()
        {
            string orderID = LibraryTests.QuickMeal(1);
            string previous = Settings.GetLocalSetting<string>("mobilepaymanner", "0");
            string finished = null;
            PayFinishedHandler onFinish = (id, result, message) => { if (id == orderID) { finished = result + " " + message; } };
            MobilePay.PayFinishEvent += onFinish;
            Settings.SetLocalSettings("mobilepaymanner", "1");
            try
            {
                using (new ProductServer())
                {
                    JObject started = LibraryTests.Call("PayHandler", "MobilePay", orderID, (int)E_MOBILE_PAY_TYPE.微信支付, Lib.CashID, 12.5, "134567890123456789");
                    Assert.True(started.Value<int>("ResultCode") == 0, started.ToString());
                    Assert.True(SpinWait.SpinUntil(() => finished != null, 5000));
                    Assert.Equal("FAIL 0 : 订单未支付", finished);
                    Assert.Empty(BusinessHandler.Instance.GetOrderJieSuanList(orderID));
                    // 支付已有结果：不再向支付中心轮询（查询间隔 5 秒）
                    Thread.Sleep(6000);
                    string log = Log.GetLogFile(DateTime.Now);
                    Assert.DoesNotContain("methodName=PayQuery&storeid=1&orderid=" + orderID, File.Exists(log) ? File.ReadAllText(log) : "");
                }
            }
            finally
            {
                MobilePay.PayFinishEvent -= onFinish;
                Settings.SetLocalSettings("mobilepaymanner", previous);
            }
        }
    }
}
