using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Com.Dalvedex.API.KouBei;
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
    /// 库：本地数据库、本机设置、快餐点单结算、折扣、口碑，都经页面调用的入口（callHandler、本机 HTTP 的 AjaxHandler）
    /// </summary>
    public class LibraryTests
    {
        public LibraryTests()
        {
            Lib.Seed();
        }

        /// <summary>
        /// 页面的 callHandler：返回 HandleResult 的 JSON
        /// </summary>
        internal static JObject Call(string handler, string method, params object[] args)
        {
            return JObject.Parse(JavaScriptInterop.Instance.callHandler(handler, method, JsonTool.Serialize(args)));
        }

        private static OrderInfo Order(string orderID)
        {
            return EntityTool.GetEntity<OrderInfo>("UID='" + orderID + "'");
        }

        /// <summary>
        /// 开一张快餐单：点 num 份基础菜，重算金额（点菜页的做法），返回账单号
        /// </summary>
        internal static string QuickMeal(decimal num)
        {
            JObject added = Call("OperationHandler", "AddOrderDishForQuickMealAuotKaiTai", Lib.DishID, num, Lib.UserID, 1);
            Assert.True(added.Value<int>("ResultCode") == 0, added.ToString());
            string orderID = added["Data"]["Dish"].Value<string>("OrderID");
            Assert.Equal(0, Call("OperationHandler", "UpdateOrderReturnOrderInfo", orderID).Value<int>("ResultCode"));
            return orderID;
        }

        [Fact]
        public void NewDatabaseHasSchemaAndEntityComesBackThroughGetEntity()
        {
            Assert.Equal(Lib.Root + "CanYin.db", SqlLiteHelper.DataFile);
            Assert.True(DataManager.Instance.ExistTable("HisOrderInfo"));
            // 新库的第一次连接（建表那次）也不出错
            string log = Log.GetLogFile(DateTime.Now);
            Assert.DoesNotContain("SqlLiteHelper.GetConnection", File.Exists(log) ? File.ReadAllText(log) : "");
            string row = JsonTool.Serialize(new { UID = "type02", TypeName = "凉菜", IsEnable = 1, AddTime = "2024-01-02T03:04:05", UpdateTime = "2024-01-02T03:04:05" });
            Assert.True(DataManager.Instance.Insert("BaseDishType", new[] { row }));

            string url;
            using (Lib.Serve(AjaxHandler.ProcessRequest, out url))
            using (var web = new WebClient { Encoding = Encoding.UTF8 })
            {
                JObject result = JObject.Parse(web.DownloadString(url + "/AjaxHandler.ashx?methodName=GetEntity&entityName=BaseDishType&condition=" + Uri.EscapeDataString("UID='type02'")));
                Assert.Equal(0, result.Value<int>("ResultCode"));
                Assert.Equal("凉菜", result["Data"][0].Value<string>("TypeName"));
                // 实体名只许标识符：拼进 SQL 之前就拒绝
                Assert.Equal(-1, JObject.Parse(web.DownloadString(url + "/AjaxHandler.ashx?methodName=GetEntity&entityName=" + Uri.EscapeDataString("BaseDish;DROP"))).Value<int>("ResultCode"));
            }
        }

        [Fact]
        public void FirstStartCopiesAppConfigIntoConfigIni()
        {
            File.Delete(Settings.InitFilePath);
            File.WriteAllText(Lib.Root + "AlsaTec.exe.Config", "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings>"
                + "<add key=\"usejiaohao\" value=\"0\" /><add key=\"serveraddr\" value=\"localhost:8090/\" /></appSettings></configuration>");
            Assert.True(Settings.InitLocalSettings(out string error), error);
            string ini = File.ReadAllText(Settings.InitFilePath);
            Assert.Contains("usejiaohao=0", ini);
            // 地址末尾的斜杠去掉
            Assert.Contains("serveraddr=localhost:8090\r\n", ini + "\r\n");
            Assert.Equal("localhost:8090", Settings.GetLocalSetting<string>("serveraddr", ""));
        }

        [Fact]
        public void QuickMealIsPaidInCashAndMovesToHistory()
        {
            string orderID = QuickMeal(2);
            Assert.Equal(25m, Order(orderID).OrderShiJiMoney);

            Assert.Equal(0, Call("PayHandler", "AddPay", orderID, Lib.CashID, 25, 25).Value<int>("ResultCode"));
            Assert.True(QianTai.CheckJieSuan(orderID, out string message), message);
            Assert.True(BusinessFacade.FinishOrderAndContinuation(orderID));

            Assert.Null(Order(orderID));
            HisOrderInfo his = EntityTool.GetEntity<HisOrderInfo>("UID='" + orderID + "'");
            Assert.Equal(1, his.OrderStatus);
            Assert.Equal(25m, his.OrderShiJiMoney);
            Assert.Equal("现金", EntityTool.GetEntity<HisOrderJieSuan>("OrderID='" + orderID + "'").CWKMName);
            // 结算的操作日志在结算事务之外写进本地日志表
            Assert.True(SpinWait.SpinUntil(() => Convert.ToInt32(DataManager.Instance.ExecuteScalar("SELECT count(*) FROM SysLocalLog WHERE Content = '账单【" + his.OrderCode + "】结算完成'")) == 1, 5000));
        }

        [Fact]
        public void UnderpaidOrderIsNotSettled()
        {
            string orderID = QuickMeal(1);
            Assert.Equal(0, Call("PayHandler", "AddPay", orderID, Lib.CashID, 10, 10).Value<int>("ResultCode"));
            Assert.False(QianTai.CheckJieSuan(orderID, out string message));
            Assert.NotNull(Order(orderID));
        }

        [Fact]
        public void FreeDiscountTakesItsPercentOffTheOrder()
        {
            string orderID = QuickMeal(2);
            JObject applied = Call("ZheKouHandler", "ApplyZheKou", orderID, "", 80, "", 0);
            Assert.True(applied.Value<int>("ResultCode") == 0, applied.ToString());
            OrderInfo order = Order(orderID);
            Assert.Equal(20m, order.OrderShiJiMoney);
            Assert.Equal(5m, order.OrderZheKouMoney);
        }

        [Fact]
        public void NegativeFreeDiscountIsRefused()
        {
            string orderID = QuickMeal(1);
            Assert.NotEqual(0, Call("ZheKouHandler", "ApplyZheKou", orderID, "", -10, "", 0).Value<int>("ResultCode"));
            Assert.Equal(12.5m, Order(orderID).OrderShiJiMoney);
        }

        /// <summary>
        /// 手持机经云端推送的 Flow 调用（invokeType 1，MobileInterface 的方法），与消息监听收到推送时一样交给消息处理
        /// </summary>
        internal static void Flow(string method, params string[] args)
        {
            var invoke = new InvokeObj { methodName = method, invokeType = 1 };
            foreach (string arg in args) { invoke.AddParam(arg); }
            MessageListenerFactory.HandleMessage(new ReceivedMessage { MessageType = 1, Data = "Flow:" + JsonTool.Serialize(new SendContent { Content = invoke.ToJSON() }) }, E_MESSAGE_LISTENER_TYPE.SiganlR);
        }

        [Fact]
        public void DineInTableIsOpenedOrderedMovedAndSettledIntoHistory()
        {
            DateTime now = DateTime.Now;
            Assert.True(new SysGroupUser { UID = "mgr01", GroupID = 1, StoreID = 1, UserID = "0009", TrueName = "店长", Password = "", Telephone = "", PasswordBak = "", LastCheckTime = now, AddTime = now, AddUser = "", UpdateTime = now, UpdateUser = "", IsEnable = true, IsManager = true }.Insert());
            foreach (string id in new[] { "zt01", "zt02" })
            {
                Assert.True(new BaseZhuoTai { UID = id, ZTCode = id, ZTName = id, TMLCID = "", DisplayID = 1, StoreID = 1, IsEnable = true, AddTime = now, UpdateTime = now }.Insert());
            }
            Cache.ClearAll();

            // 开台、点两份菜送单、换到 zt02、现金结算（付款带流水号，按它防重复）
            Flow("PadKaiTai", "zt01", "2", "mgr01");
            string orderID = EntityTool.GetEntity<OrderZhuoTai>("ZhuoTaiID='zt01'").OrderID;
            Flow("PadSongDan", "lsh01", "zt01", "mgr01", JsonTool.Serialize(new[] { new { UID = "ozd01", DishID = Lib.DishID, DishName = "宫保鸡丁", DishTypeID = "type01", DishTypeName = "热菜", UnitID = "", UnitName = "份", DishNum = 2, DishNumOK = true,
                DishPrice = 12.5, DishVIPPrice = 12.5, DishWebPrice = 12.5, DishZuoFaMoney = 0, DishTotalMoney = 25, DishZheKouMoney = 0, DishPaidMoney = 25, DishCostMoney = 0, DishStatusDesc = "", IsPackage = false } }), "[]");
            Assert.Equal(25m, Order(orderID).OrderShiJiMoney);
            Flow("HuanTai", "zt01", "zt02", "mgr01", "lsh02");
            Assert.Equal(orderID, EntityTool.GetEntity<OrderZhuoTai>("ZhuoTaiID='zt02'").OrderID);
            Flow("addJieSuan", orderID, "3", "pay01", "25", "", "", "25");
            Flow("finishOrderNew", orderID, "1", "mgr01");

            Assert.Null(Order(orderID));
            Assert.Equal(1, EntityTool.GetEntity<HisOrderInfo>("UID='" + orderID + "'").OrderStatus);
            Assert.Equal("zt02", EntityTool.GetEntity<HisOrderZhuoTai>("OrderID='" + orderID + "'").ZhuoTaiID);
            Assert.Equal(25m, EntityTool.GetEntity<HisOrderJieSuan>("OrderID='" + orderID + "'").ShiShouMoney);
            Assert.Empty(EntityTool.GetEntityList<OrderZhuoTai>("ZhuoTaiID IN ('zt01','zt02')"));
        }

        [Fact]
        public void RefusedKoubeiSyncReturnsThePlatformError()
        {
            Assert.False(KouBeiAfterPayManager.Instance.AcceptOrder("kb0001", "1", "order01", out string error));
            Assert.Contains("koubei.catering.order.info.sync", error);
        }
    }
}
