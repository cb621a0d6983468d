/*
 * Runs a self-service weighing checkout for the current user. It keeps one open order of source 称重
 * in SelfOrder and OrderZhuoTaiID, opens it on the first weight or dish change, and Init can
 * resume it from the database. Scale readings become OrderZhuoTaiDish rows tagged 称重自助 in Memo1,
 * while hand-picked dishes arrive through SaveOrderDish tagged pc, so weighed rows can be cleared
 * and replaced without touching the others. After each dish change QianTai.CalculateOrder
 * recomputes totals and SelfOrder is reloaded, so GetBillInfo and the payment methods see current
 * amounts; Pay records the chosen method in fields that Supplement reuses, and FinishOrder settles
 * the order, clears that state and prints in the background.
 */
using Com.Dalvedex.Business;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Com.Dalvedex.Print;
using Com.Dalvedex.Service;
using Com.Dalvedex.Windows;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Com.Dalvedex.Handlers
{
    /// <summary>
    /// All state lives in instance members (SelfOrder, OrderZhuoTaiID, cwkm, isMobilePay,
    /// mobilePayType), and the static Instance field shares one object, so every user of Instance
    /// sees and changes the same open order.
    /// </summary>
    public class SelfWeightHandler
    {
        //单例模式
        public static SelfWeightHandler Instance = new SelfWeightHandler();

        /// <summary>
        /// Row sent to the UI by GetBillInfo: one per order dish, plus a final total row whose Type
        /// is 合计.
        /// </summary>
        public class BillInfo
        {
            /// <summary>
            /// Holds an E_BIll_TYPE value cast to int, chosen from the dish row's Memo1 source tag.
            /// </summary>
            public int Type { get; set; }

            public string Item { get; set; }

            /// <summary>
            /// Amount after discounts: DishPaidMoney for a dish row, OrderShiJiMoney for the total
            /// row.
            /// </summary>
            public decimal Money { get; set; }

            public decimal DishNum { get; set; }

            /// <summary>
            /// Order dish row UID, which DeleteOrderDish accepts; empty on the total row.
            /// </summary>
            public string UID { get; set; }

            public string DishID { get; set; }

            /// <summary>
            /// Amount before discounts: DishTotalMoney for a dish row, OrderYuanShiMoney for the
            /// total row.
            /// </summary>
            public decimal OriginalMoney { get; set; }
        }

        /// <summary>
        /// Payload serialized into HandleResult.Data after a successful Pay or Supplement.
        /// </summary>
        private class PayStatus
        {
            /// <summary>
            /// Name of the E_MOBILE_PAY_TYPE value for scan payments, or the literal 会员卡 for member
            /// card payments.
            /// </summary>
            public string Type { get; set; }

            /// <summary>
            /// Set to 2 after a successful mobile payment and 1 after a successful member card
            /// payment; 0 is assigned on failure, but failed results are returned before this
            /// object is serialized.
            /// </summary>
            public int Status { get; set; }
        }

        /// <summary>
        /// Bill row categories; their numeric values are what BillInfo.Type carries, with 合计
        /// marking the closing total row.
        /// </summary>
        private enum E_BIll_TYPE
        {
            合计 = 0,

            称重 = 1,

            开单必选 = 2,

            其它品项 = 3,
        }

        #region 业务处理

        /// <summary>
        /// 获取所有非绑定的称重的品项
        /// </summary>
        /// <param name="dishTypeID"></param>
        /// <returns></returns>
        public List<BaseDish> GetDishes(string dishTypeID)
        {
            // An empty setting matches no dish with a non-empty UID, so the whole list comes back;
            // otherwise the bound weighed dish is left out and reaches the bill through SetWeight
            // instead.
            var bindDishID = Settings.GetSystemConfig("BindSelfWeighedDishID", "");

            return BaseDataHandler.Instance.GetDishesToOrder(dishTypeID).Where(o => !string.Equals(bindDishID, o.UID)).ToList();
        }

        /// <summary>
        /// 启动称重
        /// </summary>
        public bool BeginWeigh()
        {
            // The scale is not started when the local setting ebbrand equals 6, and the caller
            // gets false just as if Start had failed.
            var ebBrand = Com.Dalvedex.Common.Settings.GetLocalSetting<int>("ebbrand",0);
            if (ebBrand == 6)
            {
                return false;
            }

            // Otherwise the result of WeightManager's Start is passed back unchanged.
            return WeightManager.GetInstance().Start();
        }

        /// <summary>
        /// 停止称重
        /// </summary>
        public bool StopWeigh()
        {
            // Stop is called without checking its outcome, so this method always reports true.
            WeightManager.GetInstance().Stop();
            return true;
        }

        /// <summary>
        /// 初始化，获取当前账单
        /// </summary>
        /// <returns></returns>
        public HandleResult Init()
        {
            // State is cleared first, so if no unsettled order is found, or its cleanup batch
            // fails, the handler holds no order and the next SetWeight or SaveOrderDish opens a
            // new one.
            SelfOrder = null;
            OrderZhuoTaiID = "";

            HandleResult result = new HandleResult();

            // Finds the newest order opened by the current user with source 称重 that has no
            // OrderJieSuan row, that is, the newest one not yet settled.
            var lastOrder = EntityTool.GetEntityListExtra<OrderInfo>("SELECT * FROM OrderInfo WHERE Source = " + ((int)OrderInfo.E_ORDER_SOURCE.称重).ToString() + " AND AddUser = '" + UserManager.CurrentUserID + "' AND UID NOT IN (SELECT OrderID FROM OrderJieSuan) ORDER BY AddTime  desc").FirstOrDefault();
            if (lastOrder != null)
            {
                // Only the first table row of that order is used; if none exists, the order is not
                // resumed.
                var oder = BusinessHandler.Instance.GetOrderZhuoTais(lastOrder.UID).FirstOrDefault();
                if (oder != null)
                {
                    // Weighed rows from the earlier session are dropped so the scale must be read
                    // again, while rows with any other Memo1 tag stay on the bill.
                    List<string> sqlArray = new List<string>();

                    //清除称重项
                    sqlArray.Add("DELETE FROM OrderZhuoTaiDish WHERE OrderID = '" + oder.OrderID + "' AND Memo1 = '" + ((int)E_ORDER_DISH_SOURCE.称重自助).ToString("d") + "'");

                    DateTime startTime;
                    DateTime endTime;
                    // Fills in the bounds of the current business-day interval from CanBieHandler;
                    // only startTime is used below.
                    CanBieHandler.Instance.GetDayIntervalBaseCanBie(out startTime, out endTime);
                    // A table opened before that interval, on an order never reverse-settled
                    // (FanJieSuanNum at or below 0), gets a fresh AddTime, a new order code and an
                    // auto-assigned table card name, so the order is dated inside the current
                    // interval.
                    if ((oder.AddTime.CompareTo(startTime) < 0) && (lastOrder.FanJieSuanNum <= 0))
                    {
                        // Kept as text because it is spliced straight into both UPDATE statements,
                        // giving the order and its table the same timestamp.
                        string addTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                        sqlArray.Add("UPDATE OrderInfo SET AddTime = '" + addTime + "',OrderCode = '" + QianTai.GenOrderCode() + "' WHERE UID = '" + lastOrder.UID + "'");
                        sqlArray.Add("UPDATE OrderZhuoTai SET ZhuoTaiName = '" + TaiKaHandler.Instance.GetAutoTaiKa() + "',AddTime = '" + addTime + "' WHERE UID = '" + oder.UID + "'");
                    }

                    // The resumed order is kept only if the whole batch succeeds; on failure
                    // SelfOrder and OrderZhuoTaiID stay cleared.
                    if (DataManager.Instance.ExecuteBatch(sqlArray.ToArray()))
                    {
                        SelfOrder = lastOrder;

                        OrderZhuoTaiID = oder.UID;
                    }
                }
            }
            // The settings check runs whether or not an order was resumed, and only its result is
            // returned, so callers read the resumed bill through GetBillInfo.
            return CheckSetting();
        }

        /// <summary>
        /// 初始化_检查设置
        /// </summary>
        /// <returns></returns>
        private HandleResult CheckSetting()
        {
            HandleResult result = new HandleResult();

            //称重品项检查
            var bindDishID = Settings.GetSystemConfig("BindSelfWeighedDishID", "");
            // Checks run in order and stop at the first failure: a bound dish ID must be
            // configured, the dish must exist, and its unit must be a weight unit. SetWeight and
            // GetDishMoney repeat the same three checks.
            if (string.IsNullOrWhiteSpace(bindDishID))
            {
                result.SetFail("未绑定称重品项！");
                return result;
            }
            var dish = BaseDataHandler.Instance.GetBaseDish(bindDishID);
            if (object.Equals(null,dish))
            {
                result.SetFail("未找到绑定的称重品项！");
                return result;
            }

            if (!CommonTool.IsWeightUnit(dish.UnitName))
            {
                result.SetFail("请检查绑定的称重品项的单位，必须是称重单位！");
                return result;
            }

            // CompleteSuccess is set only after all three checks pass.
            result.CompleteSuccess = true;

            return result;
        }

        /// <summary>
        /// 获取菜金额
        /// </summary>
        /// <param name="weightValue"></param>
        /// <param name="unitName"></param>
        /// <returns></returns>
        public decimal GetDishMoney(decimal weightValue, string unitName)
        {
            //称重品项检查
            var bindDishID = Settings.GetSystemConfig("BindSelfWeighedDishID", "");
            // -1 marks any of the three configuration failures that CheckSetting reports with
            // messages; otherwise the amount comes from the price formula below.
            if (string.IsNullOrWhiteSpace(bindDishID))
            {
                return -1;
            }

            var dish = BaseDataHandler.Instance.GetBaseDish(bindDishID);
            if (object.Equals(null, dish))
            {
                return -1;
            }

            if (!CommonTool.IsWeightUnit(dish.UnitName))
            {
                return -1;
            }

            // The scale value is taken as 千克 and converted into the bound dish's own weight unit,
            // so SalePrice applies per unit of that dish.
            decimal dishNum = CommonTool.ConvertWeight(weightValue, "千克", dish.UnitName);
            // Price times converted quantity is money-formatted and then adjusted for the dish
            // unit by GetMoneyBaseUnit; for example, a SalePrice of 40 and a converted quantity of
            // 0.25 give 10 before those two steps.
            return QianTai.GetMoneyBaseUnit(Formatter.GetMoneyFormatter(dish.SalePrice * dishNum), dish.UnitName);
        }

        /// <summary>
        /// 新增账单
        /// isAddBindSelfWeighedZhuoTaiType     设置为true时，将设置的关联的桌台类型自动消费
        /// </summary>
        /// <returns></returns>
        private HandleResult NewOrder(bool isAddBindSelfWeighedZhuoTaiType = true)
        {
            HandleResult result = new HandleResult();

            // Order and table IDs are 32-character hex GUIDs (format N) used directly as UIDs.
            string orderID = Guid.NewGuid().ToString("N");
            List<string> sqlArray = new List<string>();
            #region 新建流水

            // The order starts empty: one guest, status 已点单, all money fields 0 and source 称重,
            // which is the source Init searches for when resuming.
            OrderInfo orderInfo = new OrderInfo();
            orderInfo.UID = orderID;
            orderInfo.StoreID = UserManager.CurrentStoreID;
            orderInfo.OrderCode = QianTai.GenOrderCode();
            orderInfo.TMLCID = "";
            orderInfo.IsMember = false;
            orderInfo.IsFromWeb = false;
            orderInfo.PriceType = 1;
            orderInfo.TotalPeopleNum = 1;
            orderInfo.MemberID = "";
            orderInfo.MemberName = "";
            orderInfo.MemberLevel = 0;
            orderInfo.OrderStatus = (byte)(OrderInfo.E_ORDER_STATUS.已点单);
            orderInfo.PreordainTypeID = "";
            orderInfo.PreordainID = "";
            orderInfo.OrderYuanShiMoney = 0;
            orderInfo.OrderCostMoney = 0;
            orderInfo.OrderShiJiMoney = 0;
            orderInfo.OrderZheKouMoney = 0;
            orderInfo.OrderYouMianMoney = 0;
            orderInfo.OrderMoLingMoney = 0;
            orderInfo.OrderMemberMoney = 0;
            orderInfo.FaPiaoMoney = 0;
            orderInfo.OrderDesc = "";
            orderInfo.IsMerge = false;
            orderInfo.MergeTag = "";
            orderInfo.BeginTime = DateTime.Now;
            orderInfo.EndTime = DateTime.Now;
            orderInfo.FanJieSuanNum = 0;
            orderInfo.SongDanNum = 0;
            orderInfo.Source = (int)OrderInfo.E_ORDER_SOURCE.称重;
            // Init's lookup matches AddUser, so an order can only be resumed by the user who
            // opened it.
            orderInfo.AddUser = UserManager.CurrentUserID;
            orderInfo.AddTime = DateTime.Now;
            orderInfo.AddName = UserManager.CurrentUserName;
            orderInfo.UpdateUser = orderInfo.AddUser;
            orderInfo.UpdateTime = orderInfo.AddTime;
            orderInfo.Memo = "";
            orderInfo.TaiKaHao = "";
            orderInfo.JieSuanUserID = "";
            orderInfo.JieSuanUserName = "";
            orderInfo.BanCiHaoID = "";
            orderInfo.LianTaiMark = "";

            sqlArray.Add(orderInfo.InsertSql);
            #endregion

            #region 开台

            OrderZhuoTai orderZhuoTai = new OrderZhuoTai();
            // Stored on the handler here so that every dish row added later points at this table
            // row.
            OrderZhuoTaiID = Guid.NewGuid().ToString("N");
            orderZhuoTai.UID = OrderZhuoTaiID;
            orderZhuoTai.StoreID = UserManager.CurrentStoreID;
            orderZhuoTai.OrderID = orderInfo.UID;
            orderZhuoTai.ZhuoTaiID = "";
            // The table name comes from TaiKaHandler's auto table card, the same source Init uses
            // when it refreshes an older order.
            orderZhuoTai.ZhuoTaiName = TaiKaHandler.Instance.GetAutoTaiKa();
            orderZhuoTai.ZTPeopleNum = 1;
            orderZhuoTai.ZhuoTaiDishOrder = 0;
            orderZhuoTai.Memo = "0";
            orderZhuoTai.AddUser = UserManager.CurrentUserID;
            orderZhuoTai.AddTime = DateTime.Now;
            orderZhuoTai.UpdateUser = orderZhuoTai.AddUser;
            orderZhuoTai.UpdateTime = orderZhuoTai.AddTime;
            orderZhuoTai.WaiterID = UserManager.CurrentUserID;
            orderZhuoTai.WaiterName = UserManager.CurrentUserName;

            sqlArray.Add(orderZhuoTai.InsertSql);

            //开台消费
            if (isAddBindSelfWeighedZhuoTaiType)
            {
                // The BindSelfWeighedZhuoTaiType setting is handed to
                // QianTai.GetKaiTaiAutoConsumeSql along with the new table row; an empty setting
                // skips this step.
                var consumeSql = Settings.GetSystemConfig("BindSelfWeighedZhuoTaiType", "");
                if (!string.IsNullOrWhiteSpace(consumeSql))
                {
                    var sqlArrayTaiShiXiaoFei = QianTai.GetKaiTaiAutoConsumeSql(orderZhuoTai, UserManager.CurrentUser, consumeSql);

                    if (sqlArrayTaiShiXiaoFei.Count > 0)
                    {
                        sqlArray.AddRange(sqlArrayTaiShiXiaoFei);
                    }
                }
            }
            #endregion

            #region 自动优惠

            bool newAutoZheKouObjTag = false;
            // The automatic discount is decided from the in-memory order, and when one applies,
            // its row joins the same batch.
            OrderZheKou newAutoZheKouObj = BusinessHandler.Instance.GetNewAutoZheKouObj(orderInfo);

            if (!object.Equals(null, newAutoZheKouObj))
            {
                sqlArray.Add(newAutoZheKouObj.InsertSql);

                newAutoZheKouObjTag = true;
            }

            #endregion

            // Order, table, consumption and discount rows are written in one batch, and SelfOrder
            // is set only after that batch succeeds.
            if (DataManager.Instance.ExecuteBatch(sqlArray.ToArray()))
            {
                // Totals are recalculated only when a discount row was added, and the order is
                // then reloaded so SelfOrder carries the computed amounts; without a discount the
                // in-memory order with zero totals is kept.
                if (newAutoZheKouObjTag)
                {
                    QianTai.CalculateOrder(orderInfo.UID, false);
                    orderInfo = QianTai.GetOrderInfoEntity(orderInfo.UID);
                }

                // This must come before the next lines, because OrderID reads SelfOrder.UID and
                // would throw on null.
                SelfOrder = orderInfo;

                result.ResultCode = 0;
                // Data carries the new order's UID through OrderID.
                result.Data = OrderID;
            }
            else
            {
                result.Message = "开台操作失败！";
            }

            return result;
        }

        /// <summary>
        /// 保存菜品信息
        /// </summary>
        /// <param name="jsonDishes"></param>
        /// <returns></returns>
        public HandleResult SaveOrderDish(string jsonDishes)
        {
            HandleResult result = new HandleResult();

            //开台检查
            if (object.Equals(null, SelfOrder))
            {
                // With no open order, one is opened without automatic table consumption before any
                // dish change is applied; if that fails, its result is returned as is.
                result = NewOrder(false);

                if (!result.CompleteSuccess)
                {
                    return result;
                }
            }

            // Second guard, so OrderID below is never read while SelfOrder is null.
            if (null == SelfOrder)
            {
                result.SetFail("尚未创建账单！");
                return result;
            }

            //菜品修改请求检查
            var changedDishes = JsonTool.Deserialize<List<ChangedBaseDish>>(jsonDishes);
            // jsonDishes holds pairs of base dish UID and wanted quantity; each pair is matched
            // against the order's current rows by DishID.
            var orderDishes = BusinessHandler.Instance.GetOrderZhuoTaiDishes(OrderID);

            // All statements are collected first and run in one batch only after every entry has
            // built its SQL, so an error on any entry leaves the order's dishes untouched.
            List<string> sqlArray = new List<string>();

            foreach (var changedDish in changedDishes)
            {
                // When several rows share a DishID, only the first one found is updated or
                // deleted.
                var orderDish = orderDishes.Where(o => string.Equals(o.DishID, changedDish.UID)).ToList();

                //新增
                if (orderDish.Count() <= 0)
                {
                    // A quantity of 0 for a dish not on the bill needs no work.
                    if (changedDish.DishNum == 0)
                    {
                        continue;
                    }

                    string errorMsg;
                    var sqlAdd = GetAddOrderDishSql(changedDish.UID, changedDish.DishNum, out errorMsg);

                    // An empty list means the base dish was not found; the whole request then
                    // fails before anything is written.
                    if (sqlAdd.Count <= 0)
                    {
                        result.SetFail(errorMsg);

                        return result;
                    }

                    sqlArray.AddRange(sqlAdd);

                    continue;
                }
                else
                {
                    var dish = orderDish[0];

                    //删除
                    if (changedDish.DishNum == 0)
                    {
                        // Quantity 0 on an existing row deletes it, and a package row also loses
                        // its detail rows.
                        sqlArray.Add("DELETE FROM OrderZhuoTaiDish WHERE UID = '" + dish.UID + "'");

                        if (dish.IsPackage)
                        {
                            sqlArray.Add("DELETE FROM OrderPackageDishDetail WHERE OrderZhuoTaiDishID = '" + dish.UID + "'");
                        }
                        continue;
                    }

                    //更新
                    string errorMsg;
                    // The existing row takes the sent quantity as its new absolute value; the
                    // quantity is not added to the old one.
                    var sqlUpdate = GetUpdateOrderDishSql(dish, changedDish.DishNum, out errorMsg);

                    if (string.IsNullOrWhiteSpace(sqlUpdate))
                    {
                        result.SetFail(errorMsg);

                        return result;
                    }

                    sqlArray.Add(sqlUpdate);
                }
            }

            // After the batch, totals are recalculated and SelfOrder is reloaded so the returned
            // bill reflects the change; the recalculation's own return value is not checked here.
            if (DataManager.Instance.ExecuteBatch(sqlArray))
            {
                QianTai.CalculateOrder(OrderID,false);
                //重新赋值
                SelfOrder = BusinessHandler.Instance.GetOrderInfo(OrderID);
                result.CompleteSuccess = true;

                // Data is the JSON of GetBillInfo's rows, with the total row last.
                result.Data = JsonTool.Serialize(GetBillInfo());
            }
            else
            {
                result.SetFail("数据库操作失败");
            }

            return result;
        }

        /// <summary>
        /// 获取加菜Sql
        /// </summary>
        /// <param name="dishID"></param>
        /// <param name="dishNum"></param>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        private List<string> GetAddOrderDishSql(string dishID, decimal dishNum, out string errorMsg)
        {
            // Collects the statements that insert one order dish, plus package detail rows for a
            // package; an empty list with errorMsg set means failure.
            List<string> result = new List<string>();
            errorMsg = "";

            var dish = BaseDataHandler.Instance.GetBaseDish(dishID);
            if (dish == null)
            {
                errorMsg = "未找到品项！";
                return result;
            }

            #region 新建订单菜品
            OrderZhuoTaiDish orderZhuoTaiDish = new OrderZhuoTaiDish();
            orderZhuoTaiDish.UID = Guid.NewGuid().ToString("N");
            orderZhuoTaiDish.StoreID = UserManager.CurrentStoreID;
            orderZhuoTaiDish.OrderID = OrderID;
            orderZhuoTaiDish.OrderZhuoTaiID = OrderZhuoTaiID;
            orderZhuoTaiDish.DishID = dishID;
            string dishName = dish.DishName;

            // A spec suffix is added only when SpecsDishUID is non-null yet blank and SpecsName is
            // not blank, so a DishName A with SpecsName B becomes A(B).
            dishName += (dish.SpecsDishUID != null) && string.IsNullOrWhiteSpace(dish.SpecsDishUID.Trim()) && (dish.SpecsName != null) && !string.IsNullOrWhiteSpace(dish.SpecsName.Trim()) ? "(" + dish.SpecsName + ")" : "";

            orderZhuoTaiDish.DishName = dishName;
            orderZhuoTaiDish.DishTypeID = dish.TypeID;
            orderZhuoTaiDish.DishTypeName = dish.TypeName;
            orderZhuoTaiDish.UnitID = dish.UnitID;
            orderZhuoTaiDish.UnitName = dish.UnitName;
            orderZhuoTaiDish.DishNum = dishNum;
            orderZhuoTaiDish.DishTuiCaiNum = 0;
            orderZhuoTaiDish.DishZengSongNum = 0;
            // Dishes flagged ChangeWeight are stored with DishNumOK false, and all others with
            // true.
            if (dish.ChangeWeight)
            {
                orderZhuoTaiDish.DishNumOK = false;
            }
            else
            {
                orderZhuoTaiDish.DishNumOK = true;
            }

            orderZhuoTaiDish.DishTZS = 0;
            orderZhuoTaiDish.OriginPrice = dish.SalePrice;
            orderZhuoTaiDish.DishWebPrice = dish.WebPrice;
            orderZhuoTaiDish.DishZheKouMoney = 0;
            orderZhuoTaiDish.DishPrice = dish.SalePrice;
            //特价处理
            var shiTeJia = BaseDataHandler.Instance.GetBaseDishCuXiao(dish.CuXiaoUID);
            // The special price applies only when IsUseShiTeJia is 1 and the dish has a promotion
            // record.
            if (Settings.GetSystemConfig("IsUseShiTeJia", "0") == "1" && !object.Equals(null, shiTeJia))
            {
                // In the new mode the sale price stays and the difference goes into
                // DishZheKouMoney: price 30, VIP 25 and quantity 2 give a discount of 10, a total
                // formatted from 60, and paid equal to that total minus 10. In the old mode the
                // price itself becomes 25, the total is built from 50 and the discount stays 0.
                if (Settings.GetSystemConfig("IsUseShiTeJiaNewMode", "0") == "1")
                {
                    orderZhuoTaiDish.DishVIPPrice = dish.VipPrice;
                    orderZhuoTaiDish.DishZheKouMoney = (orderZhuoTaiDish.DishPrice - orderZhuoTaiDish.DishVIPPrice) * orderZhuoTaiDish.DishNum;
                }
                else
                {
                    orderZhuoTaiDish.DishPrice = dish.VipPrice;
                    orderZhuoTaiDish.DishVIPPrice = orderZhuoTaiDish.DishPrice;
                }

                orderZhuoTaiDish.IsTeJia = true;
                orderZhuoTaiDish.ShiTeJiaParam = shiTeJia.UID;
                orderZhuoTaiDish.ActivityMode = shiTeJia.ActivityShare;
            }
            else
            {
                orderZhuoTaiDish.DishVIPPrice = orderZhuoTaiDish.DishPrice;
                orderZhuoTaiDish.IsTeJia = false;
                orderZhuoTaiDish.ShiTeJiaParam = "";
                orderZhuoTaiDish.ActivityMode = 1;
            }

            orderZhuoTaiDish.ActivityParam = "";
            orderZhuoTaiDish.ActivityTimes = 0;

            orderZhuoTaiDish.DishZuoFaMoney = 0;
            // The total is price times quantity plus method money (0 here), money-formatted and
            // adjusted for the unit; the paid amount subtracts the discount and is formatted
            // again.
            decimal dishTotalMoney = QianTai.GetMoneyBaseUnit(Formatter.GetMoneyFormatter(orderZhuoTaiDish.DishPrice * orderZhuoTaiDish.DishNum + orderZhuoTaiDish.DishZuoFaMoney), dish.UnitName);
            orderZhuoTaiDish.DishTotalMoney = dishTotalMoney;
            orderZhuoTaiDish.DishPaidMoney = Formatter.GetMoneyFormatter(orderZhuoTaiDish.DishTotalMoney - orderZhuoTaiDish.DishZheKouMoney);
            orderZhuoTaiDish.DishCostMoney = dish.CostMoney;
            orderZhuoTaiDish.DishTiChengMoney = dish.TiChengPrice;
            orderZhuoTaiDish.DishStatusDesc = "";
            orderZhuoTaiDish.DishStatusID = (byte)OrderZhuoTaiDish.E_DISH_STATUS.未作法;
            orderZhuoTaiDish.WaiterID = UserManager.CurrentUserID;
            orderZhuoTaiDish.WaiterName = UserManager.CurrentUserName;
            orderZhuoTaiDish.IsPackage = dish.IsPackage;
            orderZhuoTaiDish.BatchID = 1;
            orderZhuoTaiDish.DishDisplayOrder = 1;
            orderZhuoTaiDish.ShangCaiShiJian = DateTime.Now;
            orderZhuoTaiDish.IsHuaCai = false;
            string huaCaiNum;
            // If no HuaCai number can be generated, 0000 is used and errorMsg keeps
            // GenerateHuaCaiNum's message even though the dish is still returned; SaveOrderDish
            // reads errorMsg only when the list is empty.
            orderZhuoTaiDish.HuaCaiNum = QianTai.GenerateHuaCaiNum(out huaCaiNum, out errorMsg) ? huaCaiNum : "0000";
            orderZhuoTaiDish.IsTemp = dish.IsTemp;
            orderZhuoTaiDish.ZuoFaIDs = "";
            orderZhuoTaiDish.ZuoFaNames = "";
            orderZhuoTaiDish.KouWeiIDS = "";
            orderZhuoTaiDish.KouWeiNames = "";
            // Tagged pc rather than 称重自助, so these rows survive the weighed-row deletes in Init
            // and SetWeight and are listed as 其它品项 by GetBillInfo.
            orderZhuoTaiDish.Memo1 = ((int)(E_ORDER_DISH_SOURCE.pc)).ToString("d");
            orderZhuoTaiDish.Memo2 = dish.ChangeZuofa ? "1" : "0";
            orderZhuoTaiDish.Memo3 = "";
            orderZhuoTaiDish.Memo4 = "";
            orderZhuoTaiDish.Memo5 = "";
            orderZhuoTaiDish.Memo6 = "";
            orderZhuoTaiDish.ParentID = "";
            orderZhuoTaiDish.AddUser = UserManager.CurrentUserID;
            orderZhuoTaiDish.AddTime = DateTime.Now;
            orderZhuoTaiDish.UpdateUser = UserManager.CurrentUserID;
            orderZhuoTaiDish.UpdateTime = DateTime.Now;
            orderZhuoTaiDish.SongDanUserName = UserManager.CurrentUserName;
            orderZhuoTaiDish.SongDanTime = DateTime.Now;
            orderZhuoTaiDish.ZheKouParam = 100;
            orderZhuoTaiDish.Memo7 = "";
            orderZhuoTaiDish.Memo8 = "";
            orderZhuoTaiDish.Spec = dish.SpecsName;

            result.Add(orderZhuoTaiDish.InsertSql);

            #region 套餐操作
            if (orderZhuoTaiDish.IsPackage)
            {
                // QianTai generates the package detail rows for this new row's UID and tags them
                // with 称重自助 as their source.
                result.AddRange(QianTai.GetInsertPackageDishDetailSql(OrderID, OrderZhuoTaiID,orderZhuoTaiDish.UID, dishID, orderZhuoTaiDish.DishStatusDesc, E_ORDER_DISH_SOURCE.称重自助));
            }
            #endregion

            #endregion

            return result;
        }

        /// <summary>
        /// 获取加菜修改菜品Sql
        /// </summary>
        /// <param name="orderZhuoTaiDish"></param>
        /// <param name="dishNum"></param>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        private string GetUpdateOrderDishSql(OrderZhuoTaiDish orderZhuoTaiDish, decimal dishNum, out string errorMsg)
        {
            List<string> result = new List<string>();
            errorMsg = "";

            // Builds the UPDATE text for the changed row, or returns an empty string with errorMsg
            // set when its base dish is gone; the passed entity is modified in place.
            var dish = BaseDataHandler.Instance.GetBaseDish(orderZhuoTaiDish.DishID);
            if (dish == null)
            {
                errorMsg = "未找到品项！";
                return "";
            }

            // The quantity is rounded to 3 decimal places before any money is computed from it.
            orderZhuoTaiDish.DishNum = Formatter.GetFormattedNum(dishNum, 3);
            orderZhuoTaiDish.DishZheKouMoney = 0;

            //特价处理
            var shiTeJia = BaseDataHandler.Instance.GetBaseDishCuXiao(dish.CuXiaoUID);
            // The special-price rules repeat those in GetAddOrderDishSql, but they start from the
            // row's stored DishPrice rather than the base sale price.
            if (Settings.GetSystemConfig("IsUseShiTeJia", "0") == "1" && !object.Equals(null, shiTeJia))
            {
                if (Settings.GetSystemConfig("IsUseShiTeJiaNewMode", "0") == "1")
                {
                    orderZhuoTaiDish.DishVIPPrice = dish.VipPrice;
                    orderZhuoTaiDish.DishZheKouMoney = (orderZhuoTaiDish.DishPrice - orderZhuoTaiDish.DishVIPPrice) * orderZhuoTaiDish.DishNum;
                }
                else
                {
                    orderZhuoTaiDish.DishPrice = dish.VipPrice;
                    orderZhuoTaiDish.DishVIPPrice = orderZhuoTaiDish.DishPrice;
                }
                orderZhuoTaiDish.IsTeJia = true;
                orderZhuoTaiDish.ShiTeJiaParam = shiTeJia.UID;
                orderZhuoTaiDish.ActivityMode = shiTeJia.ActivityShare;
            }
            else
            {
                orderZhuoTaiDish.DishVIPPrice = orderZhuoTaiDish.DishPrice;
                orderZhuoTaiDish.IsTeJia = false;
                orderZhuoTaiDish.ShiTeJiaParam = "";
                orderZhuoTaiDish.ActivityMode = 1;
            }
            // Method money is reset to 0, and the total and paid amounts are rebuilt as in
            // GetAddOrderDishSql.
            orderZhuoTaiDish.DishZuoFaMoney = 0;
            decimal dishTotalMoney = QianTai.GetMoneyBaseUnit(Formatter.GetMoneyFormatter(orderZhuoTaiDish.DishPrice * orderZhuoTaiDish.DishNum + orderZhuoTaiDish.DishZuoFaMoney), dish.UnitName);
            orderZhuoTaiDish.DishTotalMoney = dishTotalMoney;
            orderZhuoTaiDish.DishPaidMoney = Formatter.GetMoneyFormatter(orderZhuoTaiDish.DishTotalMoney - orderZhuoTaiDish.DishZheKouMoney);
            orderZhuoTaiDish.UpdateUser = UserManager.CurrentUserID;
            orderZhuoTaiDish.UpdateTime = DateTime.Now;

            return orderZhuoTaiDish.UpdateSql;
        }

        /// <summary>
        /// 删除菜品
        /// </summary>
        /// <param name="orderDishUID"></param>
        /// <returns></returns>
        public HandleResult DeleteOrderDish(string orderDishUID)
        {
            HandleResult result = new HandleResult();

            // Requires an open order; unlike SaveOrderDish, this method never opens one.
            if (null == SelfOrder)
            {
                result.SetFail("尚未创建账单！");
                return result;
            }

            // The row is looked up first to report a missing dish and to learn whether it is a
            // package.
            var dish = BusinessHandler.Instance.GetOrderZhuoTaiDish(orderDishUID);
            if (object.Equals(null, dish))
            {
                result.SetFail("未找到品项！");
                return result;
            }

            // Single quotes in the UID are doubled so the value stays one SQL string literal.
            string safeOrderDishUID = (orderDishUID ?? "").Replace("'", "''");

            List<string> sqlArray = new List<string>();

            sqlArray.Add("DELETE FROM OrderZhuoTaiDish WHERE UID = '" + safeOrderDishUID + "'");

            if (dish.IsPackage)
            {
                sqlArray.Add("DELETE FROM OrderPackageDishDetail WHERE OrderZhuoTaiDishID = '" + safeOrderDishUID + "'");
            }

            // On success, totals are recalculated and the bill is returned as JSON; on failure
            // only Message is set.
            if (DataManager.Instance.ExecuteBatch(sqlArray))
            {
                QianTai.CalculateOrder(OrderID,false);

                //重新赋值
                SelfOrder = BusinessHandler.Instance.GetOrderInfo(OrderID);

                result.ResultCode = 0;

                result.Data = JsonTool.Serialize(GetBillInfo());
            }
            else
            {
                result.Message = "数据库操作失败";
            }

            return result;
        }

        /// <summary>
        /// 设置称重品项的菜的称重
        /// </summary>
        /// <param name="weight"></param>
        /// <param name="isContinue"></param>
        /// <returns></returns>
        public HandleResult SetWeight(decimal weightValue, bool isContinue)
        {
            HandleResult result = new HandleResult();

            //开台检查
            if (object.Equals(null, SelfOrder))
            {
                // A first weighing opens the order with the configured automatic table
                // consumption.
                result = NewOrder();//自助点餐机开单优化，自动使用了桌台类型（对应需求桌台类型）
                if (!result.CompleteSuccess)
                {
                    return result;
                }
            }

            //称重品项检查
            var bindDishID = Settings.GetSystemConfig("BindSelfWeighedDishID", "");
            // The same three checks as CheckSetting, run on every call so a weight is never
            // recorded against a missing or non-weight dish.
            if (string.IsNullOrWhiteSpace(bindDishID))
            {
                result.SetFail("未绑定称重品项！");
                return result;
            }
            var dish = BaseDataHandler.Instance.GetBaseDish(bindDishID);
            if (object.Equals(null, dish))
            {
                result.SetFail("未找到绑定的称重品项！");
                return result;
            }

            if (!CommonTool.IsWeightUnit(dish.UnitName))
            {
                result.SetFail("请检查绑定的称重品项的单位，必须是称重单位！");
                return result;
            }

            //计算加菜数量
            decimal dishNum = CommonTool.ConvertWeight(weightValue, "千克", dish.UnitName);


            //构建品项
            OrderZhuoTaiDish orderZhuoTaiDish = new OrderZhuoTaiDish();
            // The new row prices the converted quantity at the plain sale price with no special
            // price, and its 称重自助 tag lets later calls find and clear it.
            orderZhuoTaiDish.UID = Guid.NewGuid().ToString("N");
            orderZhuoTaiDish.StoreID = UserManager.CurrentStoreID;
            orderZhuoTaiDish.OrderID = OrderID;
            orderZhuoTaiDish.OrderZhuoTaiID = OrderZhuoTaiID;
            orderZhuoTaiDish.DishID = dish.UID;
            string dishName = dish.DishName;
            dishName += (dish.SpecsDishUID != null) && string.IsNullOrWhiteSpace(dish.SpecsDishUID.Trim()) && (dish.SpecsName != null) && !string.IsNullOrWhiteSpace(dish.SpecsName.Trim()) ? "(" + dish.SpecsName + ")" : "";
            orderZhuoTaiDish.DishName = dishName;
            orderZhuoTaiDish.DishTypeID = dish.TypeID;
            orderZhuoTaiDish.DishTypeName = dish.TypeName;
            orderZhuoTaiDish.UnitID = dish.UnitID;
            orderZhuoTaiDish.UnitName = dish.UnitName;
            orderZhuoTaiDish.DishNum = dishNum;
            orderZhuoTaiDish.DishTuiCaiNum = 0;
            orderZhuoTaiDish.DishZengSongNum = 0;
            orderZhuoTaiDish.DishNumOK = true; //重量不可更改的品项
            orderZhuoTaiDish.DishTZS = 0;
            orderZhuoTaiDish.OriginPrice = dish.SalePrice;
            orderZhuoTaiDish.DishWebPrice = dish.WebPrice;
            orderZhuoTaiDish.DishZheKouMoney = 0;
            orderZhuoTaiDish.DishPrice = dish.SalePrice;
            orderZhuoTaiDish.DishVIPPrice = orderZhuoTaiDish.DishPrice;
            orderZhuoTaiDish.IsTeJia = false;
            orderZhuoTaiDish.ShiTeJiaParam = "";
            orderZhuoTaiDish.ActivityMode = 1;
            orderZhuoTaiDish.ActivityParam = "";
            orderZhuoTaiDish.ActivityTimes = 0;

            orderZhuoTaiDish.DishZuoFaMoney = 0;
            decimal dishTotalMoney = QianTai.GetMoneyBaseUnit(Formatter.GetMoneyFormatter(orderZhuoTaiDish.DishPrice * orderZhuoTaiDish.DishNum + orderZhuoTaiDish.DishZuoFaMoney), dish.UnitName);
            orderZhuoTaiDish.DishTotalMoney = dishTotalMoney;
            // The paid amount here is not formatted again after subtracting the discount, which is
            // 0 on this path.
            orderZhuoTaiDish.DishPaidMoney = orderZhuoTaiDish.DishTotalMoney - orderZhuoTaiDish.DishZheKouMoney;
            orderZhuoTaiDish.DishCostMoney = dish.CostMoney;
            orderZhuoTaiDish.DishTiChengMoney = dish.TiChengPrice;
            orderZhuoTaiDish.DishStatusDesc = "";
            // The row starts with status 已做法, and the UPDATE queued below then sets status 1 on
            // every row of the order.
            orderZhuoTaiDish.DishStatusID = (byte)OrderZhuoTaiDish.E_DISH_STATUS.已做法;
            orderZhuoTaiDish.WaiterID = UserManager.CurrentUserID;
            orderZhuoTaiDish.WaiterName = UserManager.CurrentUserName;
            orderZhuoTaiDish.IsPackage = dish.IsPackage;
            orderZhuoTaiDish.BatchID = 1;
            orderZhuoTaiDish.DishDisplayOrder = 1;
            orderZhuoTaiDish.ShangCaiShiJian = DateTime.Now;
            orderZhuoTaiDish.IsHuaCai = false;
            string huaCaiNum;
            string errorMsg;
            // A failed HuaCai number falls back to 0000, and errorMsg is not used afterwards.
            orderZhuoTaiDish.HuaCaiNum = QianTai.GenerateHuaCaiNum(out huaCaiNum, out errorMsg) ? huaCaiNum : "0000";
            orderZhuoTaiDish.IsTemp = dish.IsTemp;
            orderZhuoTaiDish.ZuoFaIDs = "";
            orderZhuoTaiDish.ZuoFaNames = "";
            orderZhuoTaiDish.KouWeiIDS = "";
            orderZhuoTaiDish.KouWeiNames = "";
            orderZhuoTaiDish.Memo1 = ((int)(E_ORDER_DISH_SOURCE.称重自助)).ToString("d");
            orderZhuoTaiDish.Memo2 = dish.ChangeZuofa ? "1" : "0";
            orderZhuoTaiDish.Memo3 = "";
            orderZhuoTaiDish.Memo4 = "";
            orderZhuoTaiDish.Memo5 = "";
            orderZhuoTaiDish.Memo6 = "";
            orderZhuoTaiDish.ParentID = "";
            orderZhuoTaiDish.AddUser = UserManager.CurrentUserID;
            orderZhuoTaiDish.AddTime = DateTime.Now;
            orderZhuoTaiDish.UpdateUser = UserManager.CurrentUserID;
            orderZhuoTaiDish.UpdateTime = DateTime.Now;
            orderZhuoTaiDish.SongDanUserName = UserManager.CurrentUserName;
            orderZhuoTaiDish.SongDanTime = DateTime.Now;
            orderZhuoTaiDish.ZheKouParam = 100;
            orderZhuoTaiDish.Memo7 = "";
            orderZhuoTaiDish.Memo8 = "";
            orderZhuoTaiDish.Spec = dish.SpecsName;

            List<string> sqlArray = new List<string>();

            // Without isContinue, the earlier weighed rows are deleted first so this reading
            // replaces them; with it, the new row is added beside them. The delete is queued
            // before the insert so it does not remove the row added by this call.
            if (!isContinue)
            {
                //清除称重项
                sqlArray.Add("DELETE FROM OrderZhuoTaiDish WHERE OrderID = '" + OrderID + "' AND Memo1 = '" + ((int)E_ORDER_DISH_SOURCE.称重自助).ToString("d") + "'");
            }

            // A zero or negative converted weight adds no row, so weight 0 with isContinue false
            // just clears the weighed rows.
            if (dishNum > 0)
            {
                sqlArray.Add(orderZhuoTaiDish.InsertSql);
            }


            //账单重出
            sqlArray.Add("UPDATE OrderZhuoTaiDish SET DishStatusID = 1 WHERE OrderID = '" + OrderID + "'");

            //提交DB
            if (DataManager.Instance.ExecuteBatch(sqlArray.ToArray()) && QianTai.CalculateOrder(OrderID,false))
            {
                // Success needs both the batch and the recalculation, and && skips CalculateOrder
                // when the batch fails.
                result.CompleteSuccess = true;

                //重新赋值
                SelfOrder = BusinessHandler.Instance.GetOrderInfo(OrderID);

                //返回账单信息
                result.Data = JsonTool.Serialize(GetBillInfo());
            }
            else
            {
                result.SetFail("加菜失败！");
            }

            return result;
        }

        /// <summary>
        /// 获取账单信息
        /// </summary>
        /// <returns></returns>
        public List<BillInfo> GetBillInfo()
        {
            // With no order the bill is an empty list, without even a total row.
            if (null == SelfOrder)
            {
                return new List<BillInfo>();
            }

            // Only the columns used below are selected; with(nolock) lets the read proceed without
            // waiting on locks held by other transactions.
            var dishes = EntityTool.GetEntityListExtra<OrderZhuoTaiDish>("SELECT UID,DishID,DishName,DishNum,DishPaidMoney,DishTotalMoney,Memo1 FROM OrderZhuoTaiDish with(nolock) WHERE OrderID = '" + OrderID + "'");

            List<BillInfo> result = new List<BillInfo>();

            decimal weightDishNum = 0;

            foreach (var dish in dishes)
            {
                string memo1 = dish.Memo1;

                // Memo1 decides the row type: 称重自助 rows appear under the fixed name 称重项, 开台消费 rows
                // appear as 开单必选 with their own name, and all others, such as pc rows, appear as
                // 其它品项.
                if (memo1 == ((int)E_ORDER_DISH_SOURCE.称重自助).ToString("d"))
                {
                    result.Add(new BillInfo() { UID = dish.UID, DishID = dish.DishID, Item = "称重项", Type = (int)E_BIll_TYPE.称重, DishNum = dish.DishNum, Money = Formatter.GetMoneyFormatter(dish.DishPaidMoney),OriginalMoney = Formatter.GetMoneyFormatter(dish.DishTotalMoney) });
                }
                else if (memo1 == ((int)E_ORDER_DISH_SOURCE.开台消费).ToString("d"))
                {
                    result.Add(new BillInfo() { UID = dish.UID, DishID = dish.DishID, Item = dish.DishName, Type = (int)E_BIll_TYPE.开单必选, DishNum = dish.DishNum, Money = Formatter.GetMoneyFormatter(dish.DishPaidMoney), OriginalMoney = Formatter.GetMoneyFormatter(dish.DishTotalMoney) });
                }
                else
                {
                    result.Add(new BillInfo() { UID = dish.UID, DishID = dish.DishID, Item = dish.DishName, Type = (int)E_BIll_TYPE.其它品项, DishNum = dish.DishNum, Money = Formatter.GetMoneyFormatter(dish.DishPaidMoney), OriginalMoney = Formatter.GetMoneyFormatter(dish.DishTotalMoney) });
                }

                // The quantity sum spans every row, weighed or not, so 0.35 of the weighed dish
                // plus one drink gives 1.35 in the total row, rounded to 3 decimals.
                weightDishNum += dish.DishNum;
            }

            //存放合计行
            result.Add(new BillInfo() { UID = "", Item = "合计", Type = (int)E_BIll_TYPE.合计, DishNum = Formatter.GetFormattedNum(weightDishNum,3), Money = SelfOrder.OrderShiJiMoney, OriginalMoney = SelfOrder.OrderYuanShiMoney });

            // The total row's amounts come from SelfOrder, so they are only as current as its last
            // reload.
            return result;
        }

        /// <summary>
        /// 获取剩余金额
        /// </summary>
        /// <returns></returns>
        public decimal GetLeftMoney()
        {
            // Returns 0 when no order is open, the same value a fully paid order gives.
            if (null == SelfOrder)
            {
                return 0;
            }

            return QianTai.GetOrderLeftMoney(OrderID);
        }

        /// <summary>
        /// 现金添单
        /// </summary>
        /// <param name="shouDaoMoney"></param>
        /// <returns></returns>
        public HandleResult AddCash(decimal shouDaoMoney)
        {
            HandleResult result = new HandleResult();

            if (null == SelfOrder)
            {
                result.SetFail("尚未创建账单！");
                return result;
            }

            // The remaining amount is read from QianTai rather than from SelfOrder.
            decimal leftMoney = QianTai.GetOrderLeftMoney(OrderID);
            if (leftMoney == 0)
            {
                result.SetFail("账单已付清！");
                return result;
            }

            // Cash must cover the whole remainder: with 36.5 left, 30 fails, while 50 goes on with
            // 36.5 due and 50 received.
            if (shouDaoMoney < leftMoney)
            {
                result.SetFail("支付金额不足" + leftMoney.ToString() + "元！");
                return result;
            }

            // The cash payment method is looked up by the name 现金 among the front-desk payment
            // methods.
            BaseCaiWuKeMu caiWuKeMu = QianTai.GetQianTaiPayManner("现金");
            if (object.Equals(null,caiWuKeMu))
            {
                result.SetFail("未维护付款方式！");
                return result;
            }

            result = PayHandler.Instance.AddPay(OrderID, caiWuKeMu.UID, leftMoney, shouDaoMoney);
            // OperationHandler's OpenQianXiang runs only after the payment has succeeded.
            if (result.CompleteSuccess)
            {
                OperationHandler.Instance.OpenQianXiang();
            }

            return result;
        }

        /// <summary>
        /// 读卡
        /// </summary>
        /// <returns></returns>
        public HandleResult ReadCard()
        {
            HandleResult result = new HandleResult();
            string strMsg = "";
            bool hasError = true;

            // The reader returns either one of the status codes listed below or, on success, the
            // card data itself, which is passed back in Data.
            string resultString = JavaScriptInterop.Instance.readM1CardRelatedBeep("9600", true);
            switch (resultString)
            {
                case "1":
                    strMsg = "端口初始化失败, 请检查读卡设备接口线是否连接正确";
                    break;
                case "2":
                    strMsg = "读卡设备当前状态错误";
                     break;
                case "3":
                    strMsg = "请检查会员卡是否放好";
                    break;
                case "4":
                    strMsg = "数据读取失败";
                     break;
                case "5":
                    strMsg = "请检查系统是否缺少dll文件";
                    break;
                case "6":
                    strMsg = "卡密码校验错误，该卡非本系统卡";
                    break;
                default:
                    // Any other string, including an empty one, counts as a successful read.
                    hasError = false;
                    break;
            }

            if (hasError)
            {
                // Fallback message in case a failure case leaves strMsg blank.
                if (string.IsNullOrWhiteSpace(strMsg))
                {
                    strMsg = "读卡失败";
                }

                result.SetFail(strMsg);
            }
            else
            {
                result.Data = resultString;
                result.CompleteSuccess = true;
            }

            return result;
        }
        
        /// <summary>
        /// 搜索会员
        /// </summary>
        public HandleResult SearchMember(string keyWord)
        {
            HandleResult result = new HandleResult();

            if (null == SelfOrder)
            {
                result.SetFail("尚未创建账单！");
                return result;
            }

            // Searches by keyword only, passing empty strings for the remaining three parameters,
            // and returns the result unchanged.
            return PayHandler.Instance.SearchMember(OrderID, keyWord,"","","");
        }

        /// <summary>
        /// 通过会员卡完成支付
        /// </summary>
        /// <param name="cardNo"></param>
        /// <returns></returns>
        public HandleResult MemberCardPay(string cardNo,string cardInfo)
        {
            HandleResult result = new HandleResult();

            if (null == SelfOrder)
            {
                result.SetFail("尚未创建账单！");
                return result;
            }

            //检查是否需要支付
            if (QianTai.GetOrderLeftMoney(OrderID) == 0)
            {
                result.SetFail("账单已付清！");
                return result;
            }

            //获取会员卡财务科目
            BaseCaiWuKeMu caiWuKeMu = BaseDataHandler.Instance.GetMemberCaiWuKeMu();
            // The member card payment account comes from BaseDataHandler; without one, nothing is
            // linked or charged.
            if (object.Equals(null,caiWuKeMu))
            {
                result.SetFail("未维护付款方式！");
                return result;
            }

            //会员卡关联账单
            result = OperationHandler.Instance.UpdateRelatedMember(OrderID,cardInfo);
            // The card is linked to the order before paying, and if linking fails, no payment is
            // attempted.
            if (!result.CompleteSuccess)
            {
                return result;
            }

            // The charge is the order's whole OrderShiJiMoney from SelfOrder rather than the
            // remaining amount, with a fresh GUID as the last argument.
            return PayHandler.Instance.MemberPay(caiWuKeMu.UID, cardNo, SelfOrder.OrderShiJiMoney, OrderID, "", CommonTool.GetGuid());
        }

        /// <summary>
        /// 扫码支付
        /// </summary>
        /// <param name="scanCode"></param>
        /// <returns></returns>
        public HandleResult Pay(string scanCode)
        {
            // scanCode is trimmed before the blank check, so a code of only spaces is rejected.
            scanCode = scanCode.Trim();

            HandleResult result = new HandleResult();

            if (null == SelfOrder)
            {
                result.SetFail("尚未创建账单！");
                return result;
            }

            #region 获取支付方式
            if (string.IsNullOrWhiteSpace(scanCode))
            {
                result.SetFail("请先扫码！");
                return result;
            }

            //默认微信支付
            cwkm = null;
            // These fields are reset on every call and outlive it, so Supplement later works on
            // whatever this call chose, even when the payment failed.
            isMobilePay = true;
            mobilePayType = Common.E_MOBILE_PAY_TYPE.微信支付;

            // Code formats are tested in a fixed order: 支付宝, then 微信, then 银联; a code matching
            // none is used as a member card search key with the member payment account.
            if (PayHandler.Instance.IsZhiFuBaoPayCode(scanCode))
            {
                mobilePayType = Common.E_MOBILE_PAY_TYPE.支付宝支付;
            }
            else if (PayHandler.Instance.IsWeiXinPayCode(scanCode))
            {
                mobilePayType = Common.E_MOBILE_PAY_TYPE.微信支付;
            }
            else if (PayHandler.Instance.IsYinLianPayCode(scanCode))
            {
                mobilePayType = Common.E_MOBILE_PAY_TYPE.银联扫码支付;
            }
            else
            {
                cwkm = BaseDataHandler.Instance.GetMemberCaiWuKeMu();
                isMobilePay = false;
            }
            #endregion

            //为扫码支付时，获取财务科目
            if (isMobilePay)
            {
                // Mobile payments take their account from MobilePay for the detected type.
                cwkm = MobilePay.GetCaiWuKeMu(mobilePayType);
            }

            if (object.Equals(null, cwkm))
            {
                result.SetFail("未找到合适的财务科目！");
                return result;
            }

            PayStatus payStatus = new PayStatus();

            if (isMobilePay)
            {
                // A mobile payment charges the whole OrderShiJiMoney against the scanned code.
                result = PayHandler.Instance.MobilePay(OrderID, (int)mobilePayType, cwkm.UID, SelfOrder.OrderShiJiMoney, scanCode);

                payStatus.Type = mobilePayType.ToString();

                if (result.CompleteSuccess)
                {
                    payStatus.Status = 2;
                }
                else
                {
                    payStatus.Status = 0;
                }
            }
            else
            {
                #region 会员卡支付

                List<Dictionary<string, object>> resultList = new List<Dictionary<string, object>>();

                // The scanned code serves as the member search keyword and must match exactly one
                // card.
                result = PayHandler.Instance.SearchMember(OrderID, scanCode, "","","");
                if (!result.CompleteSuccess)
                {
                    result.SetFail(result.Message);
                    return result;
                }

                // Data is expected as a list of dictionaries; any other type becomes null and is
                // reported as no card found.
                resultList = result.Data as List<Dictionary<string, object>>;
                if (object.Equals(null, resultList) || resultList.Count <= 0)
                {
                    result.SetFail("未搜索到会员卡");
                    return result;
                }

                if (resultList.Count > 1)
                {
                    result.SetFail("搜索到多张会员卡");
                    return result;
                }

                // The found card, serialized to JSON, is linked to the order before its mcardno
                // entry is checked and used for payment.
                result = OperationHandler.Instance.UpdateRelatedMember(OrderID, JsonTool.Serialize(resultList[0]));
                    
                if (!result.CompleteSuccess)
                {
                    return result;
                }

                if (!resultList[0].ContainsKey("mcardno"))
                {
                    result.SetFail("未找到该卡号");
                    return result;
                }

                result = PayHandler.Instance.MemberPay(cwkm.UID,
                    (string)resultList[0]["mcardno"],
                    SelfOrder.OrderShiJiMoney,
                    OrderID,
                    "",
                    CommonTool.GetGuid());

                payStatus.Type = "会员卡";

                if (result.CompleteSuccess)
                {
                    payStatus.Status = 1;
                }
                else
                {
                    payStatus.Status = 0;
                }
                #endregion
            }

            // On failure, the payment handler's own result is returned without a PayStatus
            // payload.
            if (!result.CompleteSuccess)
            {
                return result;
            }

            result.Data = JsonTool.Serialize(payStatus);

            return result;
        }

        /// <summary>
        /// 补偿
        /// </summary>
        /// <returns></returns>
        public HandleResult Supplement()
        {
            HandleResult result = new HandleResult();

            // Relies on cwkm, isMobilePay and mobilePayType left by the last Pay; with no Pay
            // since startup or since FinishOrder, cwkm is null and the call fails.
            if (object.Equals(null,cwkm))
            {
                result.SetFail("订单不存在！");
                return result;
            }

            if (object.Equals(null, cwkm))
            {
                result.SetFail("订单未支付！");
                return result;
            }

            PayStatus payStatus = new PayStatus();

            if (isMobilePay)
            {
                // A mobile supplement needs only the order ID, while a member supplement also
                // needs the account UID.
                result = PayHandler.Instance.MobileSupplement(OrderID);

                payStatus.Type = mobilePayType.ToString();

                if (result.CompleteSuccess)
                {
                    payStatus.Status = 2;
                }
                else
                {
                    payStatus.Status = 0;
                }
            }
            else
            {
                result = PayHandler.Instance.MemberSupplement(cwkm.UID, OrderID);

                payStatus.Type = "会员卡";

                if (result.CompleteSuccess)
                {
                    payStatus.Status = 1;
                }
                else
                {
                    payStatus.Status = 0;
                }
            }


            if (!result.CompleteSuccess)
            {
                return result;
            }

            result.Data = JsonTool.Serialize(payStatus);

            return result;
        }

        /// <summary>
        /// 结账
        /// </summary>
        /// <returns></returns>
        public HandleResult FinishOrder()
        {
            HandleResult result = new HandleResult();

            if (null == SelfOrder)
            {
                result.SetFail("尚未创建账单！");
                return result;
            }

            string errorMsg;
            // QianTai.CheckJieSuan must pass first, and its message is returned on failure.
            if (!QianTai.CheckJieSuan(OrderID,out errorMsg))
            {
                result.SetFail(errorMsg);

                return result;
            }

            // Settlement runs through QianTai, and handler state is cleared only when it succeeds.
            if (QianTai.FinishOrderAndContinuation(OrderID, "", true))
            {

                result.CompleteSuccess = true;

                // The ID is copied before SelfOrder is cleared because OrderID reads SelfOrder.UID
                // and would throw once it is null, and the print task runs after that.
                string finishedOrderID = OrderID;

                //清空账单
                SelfOrder = null;

                //重置订单关键点
                OrderZhuoTaiID = "";
                // Payment state is reset too, so Supplement fails until the next Pay.
                isMobilePay = false;
                cwkm = null;

                //打印
                Task.Factory.StartNew(() => {
                    // Printing runs on a background task started with Task.Factory.StartNew; the
                    // method returns without waiting, and a print error is not reported in its
                    // result.
                    PrintMethod print = new PrintMethod();
                    print.GenerateJieZhangDan(finishedOrderID, false, false, false, false, false);
                    print.PrintIt();
                });

            }
            else
            {
                result.SetFail("结算操作失败");
            }

            return result;
        }

        #endregion


        #region 杂项

        /// <summary>
        /// 账单ID
        /// </summary>
        private string OrderID => SelfOrder.UID;

        /// <summary>
        /// 账单关联的桌台ID
        /// </summary>
        private string OrderZhuoTaiID { get; set; }

        /// <summary>
        /// 账单
        /// </summary>
        private OrderInfo SelfOrder { get; set; }

        /// <summary>
        /// 菜金额-数据结构
        /// </summary>
        private class ChangedBaseDish
        {
            /// <summary>
            /// Base dish ID, matched against OrderZhuoTaiDish.DishID.
            /// </summary>
            public string UID { get; set; }

            /// <summary>
            /// Wanted quantity for that dish, where 0 removes it.
            /// </summary>
            public decimal DishNum { get; set; }
        }

        /// <summary>
        /// Set by Pay: true for 支付宝, 微信 or 银联 codes and false for member card codes; Supplement
        /// reads it.
        /// </summary>
        private bool isMobilePay = false;

        /// <summary>
        /// Payment account chosen by the last Pay; null means there is no payment to supplement.
        /// </summary>
        private BaseCaiWuKeMu cwkm;

        /// <summary>
        /// Scan payment type chosen by the last Pay, reported by name in PayStatus.Type.
        /// </summary>
        E_MOBILE_PAY_TYPE mobilePayType = E_MOBILE_PAY_TYPE.微信支付;

        #endregion
    }
}
