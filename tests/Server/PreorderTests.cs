using System;
using System.Threading;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Com.Dalvedex.Service;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dalvedex.Tests
{
    /// <summary>
    /// 预订：预订记录上传到产品服务器的替身，开台后预点菜、它的配菜和套餐明细转成账单品项（页面的 callHandler）
    /// </summary>
    public class PreorderTests
    {
        public PreorderTests()
        {
            Lib.Seed();
        }

        [Fact]
        public void UploadPreorder_LandsOnTheServer_AndItsDishesBecomeBillItemsOfTheOpenedTable()
        {
            DateTime now = DateTime.Now;
            Assert.True(new HisPreordain { UID = "pre01", GroupID = 1, StoreID = 1, Contact = "李四", Tel2 = "13900000000", PeopleNum = 4, Status = 0, ZhuoTaiUIDs = "ztpre", ZhuoTaiNames = "包间", ManagerUID = "", ManagerName = "", AddTime = now, AddUser = Lib.UserID, UpdateTime = now, UpdateUser = Lib.UserID, PreordainDate = now }.Insert());
            Assert.True(new PreorderDish { UID = "pd01", PreorderID = "pre01", DishID = Lib.DishID, DishName = "宫保鸡丁", DishNum = 3, UnitID = "", UnitName = "份", ZuoFaIDs = "", ZuoFaNames = "", KouWeiIDs = "", KouWeiNames = "", DishPrice = 12.5m, DishTotalMoney = 37.5m, DishStatusDesc = "", AddUser = Lib.UserID, AddTime = now, Memo1 = "", Memo2 = "", Memo3 = "", ParentID = "" }.Insert());
            // 挂在它下面的配菜，每份主菜加一份
            Assert.True(new PreorderDish { UID = "pd02", PreorderID = "pre01", DishID = Lib.DishID, DishName = "宫保鸡丁", DishNum = 1, UnitID = "", UnitName = "份", ZuoFaIDs = "", ZuoFaNames = "", KouWeiIDs = "", KouWeiNames = "", DishPrice = 12.5m, DishTotalMoney = 12.5m, DishStatusDesc = "", AddUser = Lib.UserID, AddTime = now, Memo1 = "", Memo2 = "", Memo3 = "", ParentID = "pd01" }.Insert());
            using (var server = new ProductServer())
            {
                JavaScriptInterop.Instance.uploadPreorder("pre01");
                Assert.True(SpinWait.SpinUntil(() => (server.Get("uploads/HisPreordain.json") ?? "").Contains("13900000000"), 10000));
            }

            Assert.True(new BaseTingMianLouCeng { UID = "lcpre", TMLCName = "包间区", Description = "", IsEnable = true, StoreID = 1, AddTime = now, UpdateTime = now }.Insert());
            Assert.True(new BaseZhuoTai { UID = "ztpre", ZTCode = "bj1", ZTName = "包间", TMLCID = "lcpre", DisplayID = 1, StoreID = 1, IsEnable = true, AddTime = now, UpdateTime = now }.Insert());
            Assert.True(new SysGroupUser { UID = "mgrpre", GroupID = 1, StoreID = 1, UserID = "0019", TrueName = "领班", Password = "", Telephone = "", PasswordBak = "", LastCheckTime = now, AddTime = now, AddUser = "", UpdateTime = now, UpdateUser = "", IsEnable = true, IsManager = true }.Insert());
            Cache.ClearAll();
            LibraryTests.Flow("PadKaiTai", "ztpre", "4", "mgrpre");
            OrderZhuoTai table = EntityTool.GetEntity<OrderZhuoTai>("ZhuoTaiID='ztpre'");

            JObject converted = LibraryTests.Call("OperationHandler", "ConvertFromPreordainDish", table.UID, "pre01");
            Assert.True(converted.Value<int>("ResultCode") == 0, converted.ToString());
            JToken dish = Assert.Single(converted["Data"]["orderZhuoTaiDishes"]);
            Assert.Equal(table.OrderID, (string)dish["OrderID"]);
            Assert.Equal(3m, (decimal)dish["DishNum"]);
            Assert.Equal(75m, (decimal)dish["DishTotalMoney"]);
            Assert.Equal((string)dish["UID"], (string)Assert.Single(converted["Data"]["orderZhuoTaiDishesInPackage"])["ParentID"]);
        }

        /// <summary>
        /// 预点了两份套餐：每份只带上自己的套餐明细（按 PreorderDishID）；明细的金额按明细自己的单价和数量（12.5 × 1），提成按明细自己的菜品，都不按套餐的
        /// </summary>
        [Fact]
        public void EachPreorderedPackageGetsOnlyItsOwnDetailsPricedByTheirOwnDish()
        {
            DateTime now = DateTime.Now;
            Assert.True(new BaseDish { UID = "tcpre01", TypeID = "type01", DishCode = "tcpre01", DishName = "双人套餐", UnitName = "份", SalePrice = 50m, TiChengPrice = 5m, IsPackage = true, IsEnable = true, AddTime = now, UpdateTime = now }.Insert());
            Assert.True(new BaseTingMianLouCeng { UID = "lcpre2", TMLCName = "包间二区", Description = "", IsEnable = true, StoreID = 1, AddTime = now, UpdateTime = now }.Insert());
            Assert.True(new BaseZhuoTai { UID = "ztpre2", ZTCode = "bj2", ZTName = "包间二", TMLCID = "lcpre2", DisplayID = 2, StoreID = 1, IsEnable = true, AddTime = now, UpdateTime = now }.Insert());
            Cache.ClearAll();
            Assert.True(new OrderZhuoTai { UID = "ozpre2", StoreID = 1, OrderID = "opre2", ZhuoTaiID = "ztpre2", ZhuoTaiName = "包间二", ZTPeopleNum = 2, Memo = "", BAK1 = "", BAK2 = "", AddUser = Lib.UserID, AddTime = now, UpdateUser = Lib.UserID, UpdateTime = now }.Insert());
            foreach (string uid in new[] { "pd11", "pd12" })
            {
                Assert.True(new PreorderDish { UID = uid, PreorderID = "pre02", DishID = "tcpre01", DishName = "双人套餐", DishNum = 2, UnitID = "", UnitName = "份", ZuoFaIDs = "", ZuoFaNames = "", KouWeiIDs = "", KouWeiNames = "", DishPrice = 50m, DishTotalMoney = 100m, DishStatusDesc = "", AddUser = Lib.UserID, AddTime = now, Memo1 = "", Memo2 = "", Memo3 = "", ParentID = "" }.Insert());
                Assert.True(new PreorderPackageDish { UID = "p" + uid, PreorderID = "pre02", PreorderDishID = uid, PackageID = "tcpre01", DishID = Lib.DishID, DishName = "宫保鸡丁", DishNum = 1, UnitID = "", UnitName = "份", IsSelect = 0, ZuoFaIDs = "", ZuoFaNames = "", KouWeiIDs = "", KouWeiNames = "", DishPrice = 12.5m, DishTotalMoney = 12.5m, DishStatusDesc = "", AddUser = Lib.UserID, AddTime = now, Memo1 = "", Memo2 = "", Memo3 = "", BasePackageDishUID = "", GroupID = 1, StoreID = 1 }.Insert());
            }

            JObject converted = LibraryTests.Call("OperationHandler", "ConvertFromPreordainDish", "ozpre2", "pre02");
            Assert.True(converted.Value<int>("ResultCode") == 0, converted.ToString());
            JArray details = (JArray)converted["Data"]["orderPackageDishDetails"];
            Assert.Equal(2, details.Count);
            Assert.All(details, detail =>
            {
                Assert.Equal(12.5m, (decimal)detail["DishTotalMoney"]);
                Assert.Equal(0m, (decimal)detail["DishTiChengMoney"]);
            });
        }
    }
}
