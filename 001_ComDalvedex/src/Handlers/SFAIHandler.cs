/*
 * Turns a dish-recognition scan result into order detail rows for one table record. AddDishes
 * decodes the base64 JSON into SFDish items. For each item with a code, NewOrderDish builds an
 * OrderZhuoTaiDish from base dish data and the current store and user. AddDishes collects each
 * row's insert SQL, plus package sub-item SQL, and runs the whole list as one batch. Codes with no
 * matching base dish are logged, shown as a toast and left out, while the other items still go in.
 */
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Com.Dalvedex.Business;
using System.Collections.Generic;
using System;

namespace Com.Dalvedex.Handlers
{
    public class SFAiHandler
    {

        /// <summary>
        /// Shared instance used by callers; the handler has no instance fields, so nothing is kept
        /// between calls.
        /// </summary>
        public static SFAiHandler Instance = new SFAiHandler();

        /// <summary>
        /// 按照识别结果的品项编码生成订单明细
        /// </summary>
        /// <param name="orderID">主单ID</param>
        /// <param name="orderZhuoTaiID">订台记录ID</param>
        /// <param name="scanResult">扫描结果：
        /// base64编码的json字符串， 数据结构：
        /// [
        /// {
        /// "page": 0,
        /// "code": "品项编码",
        /// "name": "品项名称",
        /// "price": 99.0,
        /// "type": "凉菜"
        ///}, ......]
        ///</param>
        public bool AddDishes(string orderID, string orderZhuoTaiID, string scanResult)
        {
            // The scan arrives base64-encoded, so it is decoded to JSON text before binding; only
            // code, name, price and type map onto SFDish, and the page key is not bound.
            List<SFDish> dishList = JsonTool.Deserialize<List<SFDish>>(EncryptorManager.DecodeBase64(scanResult));

            // An empty list returns false without touching the database.
            if (dishList.Count <= 0)
            {
                return false;
            }
            List<string> sqls = new List<string>();
            // index becomes DishDisplayOrder and only advances when a row is actually added, so
            // skipped items leave no gaps: items with codes A, blank, B get orders 1 and 2.
            int index = 1;
            foreach (SFDish item in dishList)
            {
                if (string.IsNullOrWhiteSpace(item.code))
                {
                    continue;
                }
                OrderZhuoTaiDish orderDish = NewOrderDish(orderID, orderZhuoTaiID, item, index);
                if (orderDish == null)
                {
                    continue;
                }
                // The main row's insert goes in first, so the package detail rows built from the
                // same OrderZhuoTaiDish follow it in the batch.
                sqls.Add(orderDish.InsertSql);
                if (orderDish.IsPackage)
                {
                    sqls.AddRange(QianTai.GetInsertPackageDishDetailSql(orderDish));
                }
                index++;
            }

            // All inserts run in one ExecuteBatch call, and its outcome is the return value; if
            // every item was skipped, the list is empty when it gets there.
            return DataManager.Instance.ExecuteBatch(sqls);
        }


        /// <param name="sfDish">食方结果集项中的单一品项</param>
        /// <param name="displayOrder">顺序id</param>
        OrderZhuoTaiDish? NewOrderDish(string orderID, string orderZhuoTaiID, SFDish sfDish, int displayOrder)
        {
            // Only the scanned code and price are used; the scanned name and type play no part in
            // the row.
            BaseDish? baseDish = BaseDataHandler.Instance.GetBaseDishBaseCode(sfDish.code);
            if (baseDish == null)
            {
                Log.WriteLog("食方识别的品项编码" + sfDish.code + "无效");
                DesktopInterop.ShowToast("食方识别的品项编码" + sfDish.code + "无效");
                return null;
            }
            OrderZhuoTaiDish dish = new OrderZhuoTaiDish();
            // The "N" format gives a 32-character hex GUID without dashes.
            dish.UID = Guid.NewGuid().ToString("N");
            dish.StoreID = UserManager.CurrentStoreID;
            dish.OrderID = orderID;
            dish.OrderZhuoTaiID = orderZhuoTaiID;
            dish.DishID = baseDish.UID;

            string dishName = baseDish.DishName;
            if (baseDish.SpecsDishUID != null && string.IsNullOrWhiteSpace(baseDish.SpecsDishUID) && !string.IsNullOrWhiteSpace(baseDish.SpecsName))
            {
                dishName += "(" + baseDish.SpecsName + ")";
            }
            dish.DishName = dishName;
            dish.DishTypeID = baseDish.TypeID;
            dish.DishTypeName = baseDish.TypeName;
            dish.UnitID = baseDish.UnitID;
            dish.UnitName = baseDish.UnitName;
            // Each recognised item becomes one unit; returned and gifted counts start at zero.
            dish.DishNum = 1M;
            dish.DishTuiCaiNum = 0M;
            dish.DishZengSongNum = 0;
            // Dishes with ChangeWeight set get DishNumOK false, leaving the quantity unconfirmed;
            // all others are marked confirmed.
            if (baseDish.ChangeWeight)
            {
                dish.DishNumOK = false;
            }
            else
            {
                dish.DishNumOK = true;
            }
            dish.DishTZS = 0M;
            // The scanned price is used for the original, web, current and VIP price alike, with
            // no discount, so for a price of 38.5 all four are 38.5 and the paid money equals the
            // total.
            dish.OriginPrice = sfDish.price;//记录原始单价
            dish.DishWebPrice = sfDish.price;
            dish.DishZheKouMoney = 0M;
            dish.DishPrice = sfDish.price;
            dish.DishVIPPrice = dish.DishPrice;
            dish.IsTeJia = false;
            dish.ShiTeJiaParam = "";
            dish.ActivityMode = 1;
            dish.ActivityParam = "";
            dish.ActivityTimes = 0;
            dish.DishZuoFaMoney = 0;
            // The total is price times quantity plus the cooking-method surcharge, formatted, then
            // passed with the unit name to GetMoneyBaseUnit; with price 38.5, quantity 1 and
            // surcharge 0, the formatted input is 38.5.
            decimal totalMoney = QianTai.GetMoneyBaseUnit(Formatter.GetMoneyFormatter(dish.DishPrice * dish.DishNum + dish.DishZuoFaMoney), baseDish.UnitName);
            dish.DishTotalMoney = totalMoney;
            dish.DishPaidMoney = dish.DishTotalMoney - dish.DishZheKouMoney;
            dish.DishCostMoney = baseDish.CostMoney;
            dish.DishTiChengMoney = baseDish.TiChengPrice;
            dish.DishStatusDesc = "";
            dish.DishStatusID = 2;
            dish.WaiterID = UserManager.CurrentUserID;
            dish.WaiterName = UserManager.CurrentUserName;
            dish.IsPackage = baseDish.IsPackage;
            dish.BatchID = 1;
            dish.DishDisplayOrder = displayOrder;
            dish.ShangCaiShiJian = DateTime.Now;
            dish.IsHuaCai = false;
            // If no number can be generated, the row falls back to "0000"; the inner number output
            // is not used here.
            dish.HuaCaiNum = QianTai.GenerateHuaCaiNum(out string huaCaiNum, out string innerNum) ? huaCaiNum : "0000";
            dish.IsTemp = baseDish.IsTemp;//标记是否时价菜
            dish.ZuoFaIDs = "";
            dish.ZuoFaNames = "";
            dish.KouWeiIDS = "";
            dish.KouWeiNames = "";
            // Memo1 records the order source as the numeric enum value in decimal text.
            dish.Memo1 = ((int)E_ORDER_DISH_SOURCE.食方AI).ToString("d");
            dish.Memo2 = "0"; //Memo2 代表点餐结束后是否有改动 （0无改动，其他有改动
            dish.Memo3 = "";
            dish.Memo4 = "";
            dish.Memo5 = "";
            dish.Memo6 = "";
            dish.ParentID = "";
            dish.AddUser = UserManager.CurrentUserID;
            dish.AddTime = DateTime.Now;
            dish.UpdateUser = UserManager.CurrentUserID;
            dish.UpdateTime = DateTime.Now;
            dish.SongDanUserName = UserManager.CurrentUserName;
            dish.SongDanTime = DateTime.Now;
            dish.ZheKouParam = 100;
            dish.Memo7 = "";
            dish.Memo8 = "";
            dish.Spec = baseDish.SpecsName;
            return dish;
        }


        #region Classes
        /// <summary>
        /// Binds one element of the decoded scan JSON; property names are lower case to match its
        /// keys.
        /// </summary>
        public class SFDish
        {
            public string code { get; set; }
            public string name { get; set; }
            public decimal price { get; set; }
            public string type { get; set; }
        }
        #endregion
    }
}
