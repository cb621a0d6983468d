using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Com.Dalvedex.API.KouBei;
using Com.Dalvedex.Business;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Com.Dalvedex.Handlers;
using Com.Dalvedex.Print;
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

        /// <summary>
        /// 付现金（收到 paid 元）并结账：账单移进历史表
        /// </summary>
        internal static void PayCashAndClose(string orderID, decimal paid)
        {
            Assert.Equal(0, Call("PayHandler", "AddPay", orderID, Lib.CashID, Order(orderID).OrderShiJiMoney, paid).Value<int>("ResultCode"));
            Assert.True(QianTai.CheckJieSuan(orderID, out string message), message);
            Assert.True(BusinessFacade.FinishOrderAndContinuation(orderID));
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

        [Fact]
        public void DiscountTemplateIsAppliedAndRevoked()
        {
            DateTime now = DateTime.Now;
            Assert.True(new BaseZheKouTemplate { UID = "zk01", TempName = "八折", TempCode = "01", Parameters = 80, IsEnable = true, StoreID = 1, CanBieID = "", AddUser = "", UpdateUser = "", Memo = "", CaiPuIDs = "", ZongBuUID = "", AddTime = now, UpdateTime = now }.Insert());
            Cache.ClearAll();
            string orderID = QuickMeal(2);
            Assert.Equal(0, Call("ZheKouHandler", "ApplyZheKou", orderID, "zk01", 0, "", 0).Value<int>("ResultCode"));
            Assert.Equal(20m, Order(orderID).OrderShiJiMoney);
            Assert.Equal("八折", EntityTool.GetEntity<OrderZheKou>("OrderID='" + orderID + "'").ZKName);

            Assert.Equal(0, Call("ZheKouHandler", "DeleteZheKou", orderID).Value<int>("ResultCode"));
            Assert.Equal(25m, Order(orderID).OrderShiJiMoney);
            Assert.Null(EntityTool.GetEntity<OrderZheKou>("OrderID='" + orderID + "'"));
        }

        /// <summary>
        /// 套菜明细设配菜：配菜行在套菜明细表，明细金额含配菜金额（10 + 3）
        /// </summary>
        [Fact]
        public void PackageItemTotalIncludesItsSideDishes()
        {
            DateTime now = DateTime.Now;
            Assert.True(new BaseDish { UID = "pei01", TypeID = "type01", DishCode = "pei01", DishName = "加蛋", UnitName = "份", SalePrice = 3m, VipPrice = 3m, IsEnable = true, AddTime = now, UpdateTime = now }.Insert());
            Cache.ClearAll();
            Assert.True(new OrderPackageDishDetail { UID = "pkd01", OrderID = "pkorder01", DishID = Lib.DishID, DishName = "宫保鸡丁", UnitName = "份", DishNum = 1, DishPrice = 10m, DishStatusID = 2, AddTime = now, UpdateTime = now }.Insert());
            JObject set = Call("OperationHandler", "SetPackageMultiPeiCai", "pkd01", JsonTool.Serialize(new[] { new { PeiDishID = "pei01", DishNum = 1 } }));
            Assert.True(set.Value<int>("ResultCode") == 0, set.ToString());
            Assert.Equal(13m, set["Data"].Value<decimal>("DishTotalMoney"));
        }

        /// <summary>
        /// 套餐明细换成称重菜（ConfirmSelectPackageDish）：新明细和加称重菜一样记为数量未确认
        /// </summary>
        [Fact]
        public void PackageItemReplacedByAWeighedDishIsLeftUnconfirmed()
        {
            DateTime now = DateTime.Now;
            Assert.True(new BaseDish { UID = "wrep01", TypeID = "type01", DishCode = "wrep01", DishName = "称重鲈鱼", UnitName = "千克", SalePrice = 60m, ChangeWeight = true, IsEnable = true, AddTime = now, UpdateTime = now }.Insert());
            Assert.True(DataManager.Instance.ExecuteNonQuery("INSERT INTO BasePackageReplaceDish (UID, PackageID, PackageDishID, ReplaceDishID, DishNumber) VALUES ('rep01', 'tc01', ?, 'wrep01', 1)", new object[] { Lib.DishID }));
            Cache.ClearAll();
            Assert.True(new OrderPackageDishDetail { UID = "pkd02", OrderID = "pkorder02", OrderZhuoTaiDishID = "pkz02", PackageID = "tc01", DishID = Lib.DishID, DishName = "宫保鸡丁", UnitName = "份", DishNum = 1, IsSelect = true, DishNumOK = true, DishPrice = 12.5m, DishStatusID = 2, AddTime = now, UpdateTime = now }.Insert());
            string group = JsonTool.Serialize(new[] { new[] { new { UID = "rep01", UnitNum = 1, DishID = "wrep01", DefaultDishID = Lib.DishID, DishNumber = 1, ZuoFaIDs = "", ZuoFaNames = "", KouWeiIDS = "", KouWeiNames = "" } } });
            JObject confirmed = Call("OperationHandler", "ConfirmSelectPackageDish", "pkz02", "[]", group, "");
            Assert.True(confirmed.Value<int>("ResultCode") == 0, confirmed.ToString());
            Assert.False(EntityTool.GetEntity<OrderPackageDishDetail>("OrderZhuoTaiDishID='pkz02'").DishNumOK);
        }

        /// <summary>
        /// 沽清：按天限量 2 份，快餐单点到第 3 份被拒；退菜原因“沽清”把余量设成 0；删除沽清后又能点；沽清上传到产品服务器
        /// </summary>
        [Fact]
        public void SoldOutDishIsRefusedUntilItsLimitIsDeleted()
        {
            DateTime now = DateTime.Now;
            Assert.True(new BaseDish { UID = "dish02", TypeID = "type01", DishCode = "02", DishName = "鱼香肉丝", UnitName = "份", SalePrice = 10m, IsEnable = true, AddTime = now, UpdateTime = now }.Insert());
            Assert.True(DataManager.Instance.ExecuteNonQuery("INSERT INTO BaseSystemConfig(SystemConfigID,StoreID,SystemConfigName,SystemConfigValue,Memo) VALUES (9002,1,'IsNeedUploadGuQingData','1','')"));
            Cache.ClearAll();
            using (var server = new ProductServer())
            {
                Assert.Equal(0, Call("GuQing", "SetGuQing", JsonTool.Serialize(new[] { new { DishID = "dish02", DishName = "鱼香肉丝", DishNum = 2, GuQingType = 1 } })).Value<int>("ResultCode"));
                JObject added = Call("OperationHandler", "AddOrderDishForQuickMealAuotKaiTai", "dish02", 1, Lib.UserID, 1);
                OrderZhuoTaiDish dish = added["Data"]["Dish"].ToObject<OrderZhuoTaiDish>();
                Func<JObject> addOne = () => Call("OperationHandler", "AddOrderDishForQuickMeal", dish.OrderID, dish.OrderZhuoTaiID, "dish02", 1, Lib.UserID, 1, 0);
                Assert.Equal(0, addOne().Value<int>("ResultCode"));
                Assert.Equal("鱼香肉丝数量不够，仅剩2份", addOne().Value<string>("Message"));

                Assert.Equal(0, Call("OperationHandler", "TuiCai", dish.UID, 1, "沽清", Lib.UserID, false).Value<int>("ResultCode"));
                OrderGuQing guQing = EntityTool.GetEntity<OrderGuQing>("DishID='dish02'");
                Assert.Equal(0m, guQing.DishNumber);
                Assert.Equal("鱼香肉丝已被沽清", addOne().Value<string>("Message"));
                // 每次改动都另起线程上传，先到后到不定：同步再传一次，直到服务器上是最后的 0 份
                Assert.True(SpinWait.SpinUntil(() => { BusinessFacade.UploadGuQingData(); return (server.Get("uploads/OrderGuQing.json") ?? "").Contains("\"DishNumber\": 0"); }, 10000));

                Assert.Equal(0, Call("GuQing", "DeleteGuQing", guQing.UID).Value<int>("ResultCode"));
                Assert.Equal(0, addOne().Value<int>("ResultCode"));
            }
        }

        /// <summary>
        /// 沽清 3 份：单上直接点 2 份、套餐里又有 2 份，送单前的检查合计 4 份，不放行
        /// </summary>
        [Fact]
        public void SoldOutCheckCountsDishesInPackagesToo()
        {
            DateTime now = DateTime.Now;
            Assert.True(new BaseDish { UID = "dish07", TypeID = "type01", DishCode = "07", DishName = "回锅肉", UnitName = "份", SalePrice = 10m, IsEnable = true, AddTime = now, UpdateTime = now }.Insert());
            Cache.ClearAll();
            OrderZhuoTaiDish dish = Call("OperationHandler", "AddOrderDishForQuickMealAuotKaiTai", "dish07", 2, Lib.UserID, 1)["Data"]["Dish"].ToObject<OrderZhuoTaiDish>();
            // 两行都还没送单（状态 0）
            Assert.True(DataManager.Instance.ExecuteNonQuery("UPDATE OrderZhuoTaiDish SET DishStatusID = 0 WHERE UID = ?", new object[] { dish.UID }));
            Assert.True(DataManager.Instance.ExecuteNonQuery("INSERT INTO OrderPackageDishDetail (UID, OrderID, OrderZhuoTaiDishID, OrderZhuoTaiID, DishID, UnitName, DishNum, DishStatusID) VALUES (?, ?, ?, ?, 'dish07', '份', 1, 0)", new object[] { Guid.NewGuid().ToString("N"), dish.OrderID, dish.UID, dish.OrderZhuoTaiID }));
            Assert.Equal(0, Call("GuQing", "SetGuQing", JsonTool.Serialize(new[] { new { DishID = "dish07", DishName = "回锅肉", DishNum = 3, GuQingType = 1 } })).Value<int>("ResultCode"));
            Assert.Equal("回锅肉数量不够，仅剩3份", Call("GuQing", "JudgeGuQingBeforeSongDan", dish.OrderZhuoTaiID, true).Value<string>("Message"));
        }

        /// <summary>
        /// 沽清查看：菜名带英文双引号（12"披萨）时也列出，名称原样
        /// </summary>
        [Fact]
        public void SoldOutListShowsADishWhoseNameHasAQuote()
        {
            DateTime now = DateTime.Now;
            Assert.True(new BaseDish { UID = "dish08", TypeID = "type01", DishCode = "08", DishName = "12\"披萨", UnitName = "份", SalePrice = 30m, IsEnable = true, AddTime = now, UpdateTime = now }.Insert());
            Cache.ClearAll();
            Assert.Equal("12\"披萨", GuQing.Instance.SearchDishAndGuQingStatus("-1", "披萨").Single()["DishName"]);
        }

        /// <summary>
        /// 数据库比对（SQL Server）：标准文件里 5 字节的 decimal（如 decimal(5,2) 的服务费）补列为 decimal(9,2)，存储仍是 5 字节，下次比对不再改
        /// </summary>
        [Fact]
        public void FiveByteDecimalOfTheStandardFileIsAddedWithPrecisionNine()
        {
            var column = new Com.Dalvedex.Business.Comparison.DataColumns { ColumnName = "ServiceCharge", DataType = "decimal", Length = "5", Scale = "2", IsNullable = "1", DefaultValue = "" };
            Assert.Contains("decimal(9,2)", new Com.Dalvedex.Business.Comparison.SQLComparison().GetAddColumnByTable("OrderInfo", column));
        }

        /// <summary>
        /// 页面登录：密码带英文单引号（it's）的用户输对密码能登录；手机端改成带单引号的密码后按它找得到操作员
        /// </summary>
        [Fact]
        public void UserWhosePasswordHasAnApostropheLogsIn()
        {
            DateTime now = DateTime.Now;
            Assert.True(new SysGroupUser { UID = "user04", GroupID = 1, StoreID = 1, UserID = "0004", TrueName = "服务员", Password = EncryptorManager.RSAEncrypt("it's"), Telephone = "", PasswordBak = "", LastCheckTime = now, AddTime = now, AddUser = "", UpdateTime = now, UpdateUser = "", IsEnable = true }.Insert());
            Assert.True(JavaScriptInterop.Instance.login("0004", "it's"));
            // 手机端改密码、按密码找操作员也一样
            Assert.Equal("true", Com.Dalvedex.Service.Interface.FlowInterface.Instance.ResetGroupUserPassWord("user04", "o'k"));
            Assert.NotEqual("", Com.Dalvedex.Service.Interface.FlowInterface.Instance.GetOperatorByPwd("0004", "o'k"));
        }

        /// <summary>
        /// 满额赠菜（活动类型 2）：满 20 元送一份，快餐单 25 元时列出并应用；点到 50 元再应用，赠菜换成两份，账单上只留一条活动记录
        /// </summary>
        [Fact]
        public void FullAmountGiftIsListedAppliedAndReplacedWhenTheBillGrows()
        {
            DateTime now = DateTime.Now;
            Assert.True(DataManager.Instance.ExecuteNonQuery("INSERT INTO BaseSystemConfig(SystemConfigID,StoreID,SystemConfigName,SystemConfigValue,Memo) VALUES (9001,1,'IsUseActivity','1','')"));
            Assert.True(new BaseCanBie { UID = "cb01", SeqID = 1, StoreID = 1, CBName = "全天", StartTime = DateTime.Today, EndTime = DateTime.Today.AddSeconds(86399), AddUser = "", UpdateUser = "", Memo = "", IsEnable = true, CanPreordain = true, AddTime = now, UpdateTime = now }.Insert());
            Assert.True(new BaseActivity { UID = "act01", ActivityName = "满20送菜", ActivityType = 2, IsOverLay = true, IsEnable = true, StoreID = 1, AddUser = "", UpdateUser = "", AddTime = now, UpdateTime = now, StartTime = now.AddDays(-1), EndTime = now.AddDays(1), IsLongTerm = true, DishTypeIDs = "", DishIDs = "", CanBieIDs = "", Weeks = "", ActivityPrice = 20, ZongBuUID = "" }.Insert());
            Assert.True(new BaseActivityDetail { UID = "actd01", ActivityID = "act01", ActivityDishID1 = "", ActivityDishID2 = Lib.DishID, ActivityNum1 = 0, ActivityNum2 = 1, StoreID = 1, AddUser = "", UpdateUser = "", AddTime = now, UpdateTime = now, StartTime = now, EndTime = now, BAK1 = "", BAK2 = "", BAK3 = "", ZongBuUID = "" }.Insert());
            Cache.ClearAll();

            string orderID = QuickMeal(2);
            string zhuoTaiID = EntityTool.GetEntity<OrderZhuoTai>("OrderID='" + orderID + "'").UID;
            JObject listed = Call("ActivityHandler", "GetManZengActivities", zhuoTaiID);
            Assert.Equal("满赠活动【满20送菜】,送宫保鸡丁1份", listed["Data"].Single().Value<string>("ActivityInfo"));
            Assert.Equal(0, Call("ActivityHandler", "ApplyActivity", zhuoTaiID, "act01").Value<int>("ResultCode"));

            Assert.Equal(0, Call("OperationHandler", "AddOrderDishForQuickMeal", orderID, zhuoTaiID, Lib.DishID, 2, Lib.UserID, 1, 0).Value<int>("ResultCode"));
            Assert.Equal(0, Call("ActivityHandler", "ApplyActivity", zhuoTaiID, "act01").Value<int>("ResultCode"));
            Assert.Equal(2m, EntityTool.GetEntityList<OrderZhuoTaiDish>("OrderID='" + orderID + "' AND ActivityParam='act01'").Single().DishNum);
            Assert.Equal(2, EntityTool.GetEntityList<OrderActivity>("OrderID='" + orderID + "'").Single().Times);

            // 买 2 送 1（买菜同送）：另一单点 2 份应用，再点 2 份重新应用，赠菜行改成 2 份、2 次，桌台的菜仍读得出
            Assert.True(new BaseActivity { UID = "act02", ActivityName = "买2送1", ActivityType = 0, IsOverLay = true, IsEnable = true, StoreID = 1, AddUser = "", UpdateUser = "", AddTime = now, UpdateTime = now, StartTime = now.AddDays(-1), EndTime = now.AddDays(1), IsLongTerm = true, DishTypeIDs = "", DishIDs = "", CanBieIDs = "", Weeks = "", ZongBuUID = "" }.Insert());
            Assert.True(new BaseActivityDetail { UID = "actd02", ActivityID = "act02", ActivityDishID1 = Lib.DishID, ActivityDishID2 = Lib.DishID, ActivityNum1 = 2, ActivityNum2 = 1, StoreID = 1, AddUser = "", UpdateUser = "", AddTime = now, UpdateTime = now, StartTime = now, EndTime = now, BAK1 = "", BAK2 = "", BAK3 = "", ZongBuUID = "" }.Insert());
            Cache.ClearAll();
            orderID = QuickMeal(2);
            zhuoTaiID = EntityTool.GetEntity<OrderZhuoTai>("OrderID='" + orderID + "'").UID;
            // 单品活动只算未送单（状态 0）的菜，如堂食点了还没送单
            string unsent = "UPDATE OrderZhuoTaiDish SET DishStatusID = 0 WHERE OrderID = '" + orderID + "'";
            Assert.True(DataManager.Instance.ExecuteNonQuery(unsent));
            Assert.Equal(0, Call("ActivityHandler", "ApplyDishActivity", zhuoTaiID, "act02", Lib.DishID).Value<int>("ResultCode"));
            Assert.Equal(0, Call("OperationHandler", "AddOrderDishForQuickMeal", orderID, zhuoTaiID, Lib.DishID, 2, Lib.UserID, 1, 0).Value<int>("ResultCode"));
            Assert.True(DataManager.Instance.ExecuteNonQuery(unsent));
            JObject reapplied = Call("ActivityHandler", "ApplyDishActivity", zhuoTaiID, "act02", Lib.DishID);
            Assert.True(reapplied.Value<int>("ResultCode") == 0, reapplied.ToString());
            OrderZhuoTaiDish gift = BusinessHandler.Instance.GetOrderZhuoTaiDishesBaseZhuoTai(zhuoTaiID).Single(o => o.Memo5 == "2,actd02");
            Assert.Equal(2m, gift.DishNum);
            Assert.Equal(2, gift.ActivityTimes);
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

        /// <summary>
        /// 菜谱下单到空桌台，所点的菜基础数据里都没有：下单失败，桌台不被空账单占用
        /// </summary>
        [Fact]
        public void CaiPuOrderWithOnlyUnknownDishesLeavesTheTableFree()
        {
            DateTime now = DateTime.Now;
            Assert.True(new BaseZhuoTai { UID = "zt10", ZTCode = "zt10", ZTName = "zt10", TMLCID = "", DisplayID = 1, StoreID = 1, IsEnable = true, AddTime = now, UpdateTime = now }.Insert());
            string dishes = JsonTool.Serialize(new[] { new { BillDishID = "nodish", DishID = "nodish", Name = "无此菜", Unit = "份", Price = "10", Amount = "1" } });
            string answer = Com.Dalvedex.Service.Interface.FlowInterface.Instance.OrderWithLSH("lsh10", JsonTool.Serialize(new { TableID = "zt10", Person = "2", Comment = "", OrderPerson = Lib.UserID, Dishes = dishes }));
            Assert.Equal("0", JObject.Parse(answer).Value<string>("ResultType"));
            Assert.Empty(EntityTool.GetEntityList<OrderZhuoTai>("ZhuoTaiID='zt10'"));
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

        /// <summary>
        /// 手机送单（SongDan）在未开台时失败；开台后用同一流水号重发，菜照常点上
        /// </summary>
        [Fact]
        public void SongDanRetriedWithTheSameLshAfterAFailureIsSent()
        {
            DateTime now = DateTime.Now;
            Assert.True(new BaseZhuoTai { UID = "zt11", ZTCode = "zt11", ZTName = "zt11", TMLCID = "", DisplayID = 1, StoreID = 1, IsEnable = true, AddTime = now, UpdateTime = now }.Insert());
            Cache.ClearAll();
            string content = JsonTool.Serialize(new { deskId = "zt11", items = new[] { new { ID = Lib.DishID, isTaoCan = "0", name = "宫保鸡丁", num = "1", numOK = "1", tzs = "0", price = "12.5", zzkouweiid = "", kouweiname = "", zuofaid = "", zuofaname = "", ccfsID = "", operatorID = Lib.UserID, ifadddish = "0" } } });
            var mobile = Com.Dalvedex.Service.Interface.FlowInterface.Instance;
            Assert.Contains("尚未开台", mobile.SongDan("lsh11", content, Lib.UserID, "0"));
            Flow("PadKaiTai", "zt11", "2", Lib.UserID);
            string sent = mobile.SongDan("lsh11", content, Lib.UserID, "0");
            Assert.Contains("success:true", sent);
            string orderID = EntityTool.GetEntity<OrderZhuoTai>("ZhuoTaiID='zt11'").OrderID;
            Assert.Equal(1m, EntityTool.GetEntityList<OrderZhuoTaiDish>("OrderID='" + orderID + "'").Single().DishNum);
        }

        /// <summary>
        /// 整单退（手持机的 Flow 调用 setOrderRefund）：已结账的快餐单反结算、作废付款、退掉全部菜品，以 0 元重新结账
        /// </summary>
        [Fact]
        public void PaidQuickMealIsRefundedWhole()
        {
            string orderID = QuickMeal(2);
            PayCashAndClose(orderID, 25);
            Flow("setOrderRefund", orderID);

            HisOrderInfo his = EntityTool.GetEntity<HisOrderInfo>("UID='" + orderID + "'");
            Assert.Equal(0m, his.OrderShiJiMoney);
            Assert.Equal(1, his.FanJieSuanNum);
            Assert.False(EntityTool.GetEntity<HisOrderJieSuan>("OrderID='" + orderID + "'").IsValid);
            Assert.Equal(2m, EntityTool.GetEntity<HisOrderZhuoTaiDish>("OrderID='" + orderID + "'").DishTuiCaiNum);
        }

        /// <summary>
        /// 销售单选了餐别（下午的时段也行）：按结算时间、按开台时间都只比时刻，当天这个时段结的单都在
        /// </summary>
        [Fact]
        public void SalesReportOfAMealPeriodListsTheDishesSoldInIt()
        {
            PayCashAndClose(QuickMeal(1), 12.5m);
            DateTime now = DateTime.Now;
            Assert.True(new BaseCanBie { UID = "cb90", SeqID = 90, StoreID = 1, CBName = "本时段", StartTime = DateTime.Today + now.AddHours(-1).TimeOfDay, EndTime = DateTime.Today + now.AddHours(1).TimeOfDay, AddUser = "", UpdateUser = "", Memo = "", IsEnable = false, CanPreordain = false, AddTime = now, UpdateTime = now }.Insert());
            foreach (XiaoShouReport report in new XiaoShouReport[] { new XiaoShouReport58(), new XiaoShouReport80(), new XiaoShouTextFenTan(E_PAPER_TYPE.八十毫米) })
            {
                foreach (string condition in new[] { "0", "1" })
                {
                    string text = report.Generate(DateTime.Today, DateTime.Today.AddDays(1).AddSeconds(-1), "cb90", "0", condition, new List<string> { "type01" }, null, out bool hasData);
                    Assert.True(hasData, report.GetType().Name + " " + condition);
                    Assert.Contains("宫保鸡丁", text);
                }
            }
        }

        /// <summary>
        /// 营业报表的“所有付款方式合计”在没有会员数据时（会员接口不通）照样印出账单的结算方式：实收的在实收下，非实收的在非实收下
        /// </summary>
        [Fact]
        public void AllPaymentTotalOfTheDailyReportListsBillPaymentsWithoutMemberData()
        {
            Assert.True(Settings.SetSystemConfig("showAllPaymentTotal", "1"));
            try
            {
                var data = new YingYeData { showAllPaymentTotalJson = EncryptorManager.EncodeBase64("[{\"CWKMName\":\"现金\",\"totalMoney\":25},{\"CWKMName\":\"挂账\",\"totalMoney\":5}]") };
                var reports = new Func<YingYeData, string>[] { new YingYeReport58().GetYingYeDataForAllPaymentTotalText, new YingYeReport58ForFenTan().GetYingYeDataForAllPaymentTotalText,
                    new YingYeReport80().GetYingYeDataForAllPaymentTotalText, new YingYeReport80ForFenTan().GetYingYeDataForAllPaymentTotalText };
                foreach (var report in reports)
                {
                    string text = report(data);
                    int shiShou = text.IndexOf("现金:"), feiShiShou = text.IndexOf("非实收");
                    Assert.True(shiShou >= 0 && shiShou < feiShiShou && text.IndexOf("挂账:") > feiShiShou, report.Target.GetType().Name + "\n" + text);
                }
            }
            finally
            {
                Settings.SetSystemConfig("showAllPaymentTotal", "0");
            }
        }

        /// <summary>
        /// 反结算：菜名带单引号的已结账单也能反结算回到在开账单
        /// </summary>
        [Fact]
        public void PaidOrderWithAnApostropheInADishNameIsReversed()
        {
            DateTime now = DateTime.Now;
            Assert.True(new BaseDish { UID = "dish03", TypeID = "type01", DishCode = "03", DishName = "Chef's 炒饭", UnitName = "份", SalePrice = 8m, IsEnable = true, AddTime = now, UpdateTime = now }.Insert());
            Cache.ClearAll();
            string orderID = Call("OperationHandler", "AddOrderDishForQuickMealAuotKaiTai", "dish03", 1, Lib.UserID, 1)["Data"]["Dish"].Value<string>("OrderID");
            Assert.Equal(0, Call("OperationHandler", "UpdateOrderReturnOrderInfo", orderID).Value<int>("ResultCode"));
            PayCashAndClose(orderID, 8);
            Assert.True(QianTai.FanJieSuan(orderID, "重新结账", out string error), error);
            Assert.Equal(0, Order(orderID).OrderStatus);
        }

        /// <summary>
        /// 最低消费（按低消菜品范围算、餐台没有消费类型）：消费 25 元已过 20 元低消，不再加收
        /// </summary>
        [Fact]
        public void SpendAboveTheMinimumIsNotChargedExtraWithTheDishFilterOn()
        {
            string orderID = QuickMeal(2);
            DateTime now = DateTime.Now;
            Assert.True(DataManager.Instance.ExecuteNonQuery("UPDATE OrderZhuoTai SET ZhuoTaiID = 'zt09' WHERE OrderID = '" + orderID + "'"));
            Assert.True(new BaseZhuoTai { UID = "zt09", ZTCode = "zt09", ZTName = "zt09", TMLCID = "", MinMoney = 20, DisplayID = 1, StoreID = 1, IsEnable = true, AddTime = now, UpdateTime = now }.Insert());
            Assert.True(Settings.SetSystemConfig("IsDesktopMinConsumeSelectDish", "1"));
            try
            {
                Assert.Equal(0d, JavaScriptInterop.Instance.getRemainMinConsume(orderID));
                Assert.Equal(25d, JavaScriptInterop.Instance.getOrderMoneyRelatedMinConsume(orderID));
            }
            finally
            {
                Settings.SetSystemConfig("IsDesktopMinConsumeSelectDish", "0");
            }
        }

        /// <summary>
        /// 页面排队的 POST 请求不带内容类型：按默认的表单类型发出
        /// </summary>
        [Fact]
        public void QueuedPostWithoutContentTypeIsSentAsAForm()
        {
            string contentType = null;
            using (Lib.Serve(context => { contentType = context.Request.ContentType; context.Response.Close(); }, out string url))
            {
                JavaScriptInterop.Instance.addRequestToQueue(url + "/queue", "POST", "", "a=1");
                RequestQueue.GetInstance.CallInterface();
            }
            Assert.Equal("application/x-www-form-urlencoded", contentType);
        }

        [Fact]
        public void RefusedKoubeiSyncReturnsThePlatformError()
        {
            Assert.False(KouBeiAfterPayManager.Instance.AcceptOrder("kb0001", "1", "order01", out string error));
            Assert.Contains("koubei.catering.order.info.sync", error);
        }

        /// <summary>
        /// 按厅面价格方案取菜的价格（9 元）：缓存里的菜仍是原价 12.5 元
        /// </summary>
        [Fact]
        public void FloorPlanPriceDoesNotLeakIntoTheCachedDish()
        {
            DateTime now = DateTime.Now;
            Assert.True(new BaseTMLCDish { TMLCID = "plan01", DishID = Lib.DishID, StoreID = 1, DishPrice = 9m, AddTime = now, AddUser = "", UpdateTime = now, UpdateUser = "" }.Insert());
            Cache.ClearAll();
            Assert.Equal(9m, BaseDataHandler.Instance.GetBaseDishRelatedTingMian("plan01", Lib.DishID).SalePrice);
            Assert.Equal(12.5m, BaseDataHandler.Instance.GetBaseDishList().First(d => d.UID == Lib.DishID).SalePrice);
        }

        /// <summary>
        /// 页面经 callBaseDataHandler 调用带 int 参数的方法，传来的数字照样接受
        /// </summary>
        [Fact]
        public void CallBaseDataHandlerTakesNumbersForIntParameters()
        {
            JObject result = JObject.Parse(JavaScriptInterop.Instance.callBaseDataHandler("HasUserRight", JsonTool.Serialize(new object[] { Lib.UserID, 1 })));
            Assert.True(result.Value<int>("ResultCode") == 0, result.ToString());
        }

        /// <summary>
        /// 还没有当前台卡时，客人报的台卡号带“号”字：下一个台卡是报的号加一
        /// </summary>
        [Fact]
        public void NextTaiKaAfterAReportedNumberWithHaoSuffixIsThatNumberPlusOne()
        {
            Settings.SetLocalSettings("curtaikahao", "");
            Assert.Equal(6, TaiKaHandler.Instance.SetNextTaiKaHao("5号").Data);
        }
    }
}
