/*
 * Applies, recalculates and removes order-level discounts, and prices cooking-method surcharges
 * for each ordered dish. ApplyZheKou either inserts or updates the order's OrderZheKou row,
 * recalculates the order in the same transaction, and raises OrderChangedEvent only after the
 * commit. ApplyZheKouToDish reads the active discount row and passes it to ApplySpecialZheKou.
 * That method loads the order's dish rows, has UpdateZheKouDishes work out each dish's discount,
 * VIP price and paid money in memory, and writes those three columns back. The transactional paths
 * hold the lock from DataManager.GetLockedTransObject and share one IDbCommand. DelZheKou undoes a
 * discount in a single SQL batch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using Com.Dalvedex.Data;
using Com.Dalvedex.Common;

namespace Com.Dalvedex.Business
{
    public partial class QianTai
    {
        public delegate void OrderChangedHandler(string orderID, bool isFinishOrder);

        /// <summary>
        /// The event is static, so handlers are held by the class itself and stay registered until
        /// they are removed. Every order in the process raises through this one event.
        /// </summary>
        public static event OrderChangedHandler OrderChangedEvent;

        /// <summary>
        /// Raises OrderChangedEvent after an order's stored data has changed. The discount methods
        /// here pass false for isFinishOrder.
        /// </summary>
        public static void OnOrderChanged(string orderID, bool isFinishOrder)
        {
            // Skips raising when no handler is attached, so calling this with no subscribers is a
            // no-op.
            if (!object.Equals(null, OrderChangedEvent))
            {
                OrderChangedEvent(orderID, isFinishOrder);
            }
        }

        public delegate void AfterSongDanHandler(OrderInfo orderInfo, string batchNo, List<Dictionary<string, object>> orderZhuoTaiDishs, List<Dictionary<string, object>> orderPackageDishDetails);

        /// <summary>
        /// Like OrderChangedEvent, this event is static and shared by every order in the process.
        /// </summary>
        public static event AfterSongDanHandler AfterSongDanEvent;

        /// <summary>
        /// 程序内产生点菜单成功时触发
        /// </summary>
        /// <param name="orderInfo"></param>
        /// <param name="batchNo"></param>
        /// <param name="orderZhuoTaiDishs"></param>
        /// <param name="orderPackageDishDetails"></param>
        public static void OnAfterSongDan(OrderInfo orderInfo, string batchNo, List<Dictionary<string, object>> orderZhuoTaiDishs, List<Dictionary<string, object>> orderPackageDishDetails)
        {
            // Skips raising when nothing has subscribed. Handlers receive the same list instances
            // the caller passed in.
            if (!object.Equals(null, AfterSongDanEvent))
            {
                AfterSongDanEvent(orderInfo, batchNo, orderZhuoTaiDishs, orderPackageDishDetails);
            }
        }

        /// <summary>
        /// 判断菜品是否计算作法价格
        /// </summary>
        /// <param name="orderDish"></param>
        /// <param name="zuoFaIDs"></param>
        /// <returns></returns>
        public static decimal CalPriceBaseZuoFa(OrderZhuoTaiDish orderDish, string zuoFaIDs)
        {
            // When the method list is null, empty or whitespace, the result is 0 and no base data
            // is loaded.
            if (string.IsNullOrWhiteSpace(zuoFaIDs))
            {
                return 0;
            }

            var result = 0.0M;

            // Dish-specific method settings for this dish. GroupBy keeps the first entry per
            // method ID, so duplicate settings cannot break ToDictionary. The Contains filter is a
            // substring test on the whole ID string; the loop below still matches keys exactly.
            var relationZuoFasDict = BaseDataHandler.Instance.GetRelatedZuoFas(orderDish.DishID)
                .Where<BaseDishZuoFa>(o => zuoFaIDs.Contains(o.ZuoFaID)).GroupBy(m => m.ZuoFaID)
                .Select<IGrouping<string, BaseDishZuoFa>, BaseDishZuoFa>(o => o.First())
                .ToDictionary(o => o.ZuoFaID);

            // Generic method settings, keyed by UID. They are used only for IDs that have no
            // dish-specific entry.
            var commonZuoFasDict = BaseDataHandler.Instance.GetBaseZuoFaList().Where(o => zuoFaIDs.Contains(o.UID)).ToDictionary(o => o.UID);

            var dishNum = orderDish.DishNum;

            // When this setting is "1", a fractional quantity between -1 and 1 counts as a whole
            // unit. For example, 0.5 becomes 1 and -0.3 becomes -1, so a half portion pays the
            // full per-unit surcharge.
            if (string.Equals(Settings.GetSystemConfig("LessThanOneCountedAsOneWhenCalZuoFa", "0"), "1"))
            {
                if (dishNum > 0 && dishNum < 1)
                {
                    dishNum = 1;
                }
                else if (dishNum > -1 && dishNum < 0)
                {
                    dishNum = -1;
                }
            }

            // IDs may be separated by an ASCII comma or a full-width comma. Each piece is trimmed
            // before lookup.
            foreach (var zuofaID in zuoFaIDs.Split(',', '，'))
            {
                var addPriceTypeID = 0;

                var addMoneyPer = 0.0M;

                // A dish-specific setting takes precedence over the generic one for the same
                // method ID.
                if (relationZuoFasDict.ContainsKey(zuofaID.Trim()))
                {
                    var relationZuoFa = relationZuoFasDict[zuofaID.Trim()];

                    addPriceTypeID = relationZuoFa.AddPriceTypeID;
                    addMoneyPer = relationZuoFa.AddMoneyPer;
                }
                else if (commonZuoFasDict.ContainsKey(zuofaID.Trim()))
                {
                    var commonZuoFa = commonZuoFasDict[zuofaID.Trim()];

                    addPriceTypeID = commonZuoFa.AddPriceTypeID;
                    addMoneyPer = commonZuoFa.AddMoneyPer;
                }
                else
                {
                    // IDs found in neither dictionary add nothing.
                    continue;
                }

                //按份单价
                if (addPriceTypeID == 1)
                {
                    // 统一点菜： 菜品数量为0时不计算作法价格
                    if (dishNum != 0)
                    {
                        // Type 1 adds the flat amount once, whatever the quantity, but only when
                        // the quantity is not zero.
                        result += addMoneyPer;
                    }
                }
                //按占比
                else if (addPriceTypeID == 2)
                {
                    // Type 2 is a percentage of the dish line. With price 20, quantity 2 and 10,
                    // it adds 20*2*10/100 = 4.
                    result += orderDish.DishPrice * dishNum * addMoneyPer / 100;
                }//按数量
                else if (addPriceTypeID == 3)
                {
                    // Type 3 is per unit. With quantity 2 and 10 it adds 20, and a negative
                    // quantity gives a negative surcharge.
                    result += dishNum * addMoneyPer;
                }
            }

            // The sum is passed through the money formatter once, after all methods are added.
            return Formatter.GetMoneyFormatter(result);
        }

        /// <summary>
        /// 判断菜品是否计算作法价格
        /// </summary>
        /// <param name="orderDish"></param>
        /// <param name="zuoFaIDs"></param>
        /// <returns></returns>
        public static decimal CalPriceBaseZuoFa(DataRow drOrderDish, string zuoFaIDs)
        {
            // Converts the row to an OrderZhuoTaiDish and uses the entity overload, so both
            // overloads price alike.
            return CalPriceBaseZuoFa(EntityTool.ToEntity<OrderZhuoTaiDish>(drOrderDish), zuoFaIDs);
        }

        /// <summary>
        /// 应用折扣到订单
        /// </summary>
        /// <param name="orderInfo"></param>
        /// <param name="zheKouTempleteID"></param>
        /// <param name="isAppyToWebOrder">input parameter, whether to apply zheKou to web order too, default to false</param>
        /// <returns></returns>
        public static bool ApplyZheKou(OrderInfo orderInfo, string zheKouTempleteID, bool isAppyToWebOrder = false)
        {
            // Stays false when the template is missing or when the insert or update path fails.
            var result = false;
            var baseZheKou = BaseDataHandler.Instance.GetBaseZheKou(zheKouTempleteID);
            if (!object.Equals(null, baseZheKou))
            {
                // An order keeps one discount row. Whether one already exists decides between
                // inserting a new row and overwriting the existing one.
                var orderZheKou = GetOrderZheKou(orderInfo.UID);
                if (object.Equals(null, orderZheKou))
                {
                    result = AddZheKou(baseZheKou, orderInfo, isAppyToWebOrder);
                }
                else
                {
                    result = UpdateZheKou(baseZheKou, orderZheKou, isAppyToWebOrder);
                }
            }
            else
            {
                // A missing template is only logged, and the caller gets false.
                Log.WriteLog("QianTai ApplyZheKou():\r\n未找到指定折扣" + zheKouTempleteID);
            }
            return result;
        }

        /// <summary>
        /// 添加折扣到订单
        /// </summary>
        /// <returns></returns>
        public static bool AddZheKou(BaseZheKouTemplate baseZheKou, OrderInfo orderInfo, bool isApplyToWebOrder = false)
        {
            var result = false;
            var orderID = orderInfo.UID;
            // The new row stores ZKZiDingYi and ZheKouType as 0 and ZheKouSource as 1. BAK1 is
            // '1', and BAK2, ShouQuanRenID and AttachZheKouID are empty. UpdateUser and UpdateTime
            // reuse the add user and add time. Text values are escaped with SqlValue before being
            // placed in quotes.
            var sql = string.Format("INSERT  INTO OrderZheKou(UID, StoreID, OrderID, OrderCode, ZKID, ZKName, ZKZiDingYi, ZheKouType, AddUser, AddUserName, ShouQuanRenID, AddTime, UpdateUser, UpdateTime, ZheKouSource, BAK1, BAK2, AttachZheKouID)  VALUES  ('{0}',{1},'{2}','{3}','{4}','{5}',{6},{7},'{8}','{9}','{10}','{11}','{8}','{11}',{12},'{13}','{14}','{15}')",
                Guid.NewGuid().ToString("N"), UserManager.CurrentStoreID, SqlValue(orderID), SqlValue(orderInfo.OrderCode), SqlValue(baseZheKou.UID), SqlValue(baseZheKou.TempName), 0, 0, SqlValue(UserManager.CurrentUserID), SqlValue(UserManager.CurrentUserName), "", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"), "1", "1", "", "");
            // The shared lock serializes this transaction with the other code that locks on the
            // same object.
            lock (DataManager.GetLockedTransObject())
            {
                var con = DataManager.Instance.GetConnection();
                var tran = DataManager.Instance.BeginTrans(con);
                var cmd = con.CreateCommand();
                cmd.Transaction = tran;
                try
                {
                    // The insert and CalculateOrder run on the same command and transaction. Both
                    // must succeed before the commit, so a failed recalculation also discards the
                    // inserted row.
                    if (DataManager.Instance.ExecuteNonQuery(cmd, sql) && CalculateOrder(cmd, orderID, isApplyToWebOrder))
                    {
                        DataManager.Instance.CommitTrans(tran);
                        // Listeners are told only after the commit, so they read the new discount.
                        OnOrderChanged(orderID, false);
                        result = true;
                    }
                    else
                    {
                        // A false result from either step rolls back and returns false without
                        // raising the event.
                        DataManager.Instance.RollbackTrans(tran);
                    }
                }
                catch (Exception ex)
                {
                    DataManager.Instance.RollbackTrans(tran);
                    Log.WriteLog("QianTai AddZheKou():应用折扣\r\n" + ex.ToString());
                }
                finally
                {
                    // The connection is closed on every path, including after an exception has
                    // been logged.
                    DataManager.Instance.CloseConnection(con);
                }
            }
            return result;
        }


        /// <summary>
        /// 修改折扣到订单
        /// </summary>
        /// <returns></returns>
        public static bool UpdateZheKou(BaseZheKouTemplate baseZheKou, OrderZheKou orderZheKou, bool isApplyToWebOrder = false)
        {
            var result = false;
            // Overwrites the existing row by its UID with the template's ID and name. The custom
            // value and type are reset to 0 and AttachZheKouID is cleared, so ApplyZheKouToDish
            // will not run an attached pass for this row afterwards. BAK2 becomes empty, which
            // passes that method's BAK2 <> '0' filter.
            var sql = "UPDATE OrderZheKou SET ZKID = '" + SqlValue(baseZheKou.UID) + "',ZKName='" + SqlValue(baseZheKou.TempName) + "',ZKZiDingYi=0,ZheKouType=0,UpdateUser = '" + SqlValue(UserManager.CurrentUserID) + "',UpdateTime='" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "',ZheKouSource=1,BAK1='1',BAK2='',AttachZheKouID='' WHERE UID = '" + SqlValue(orderZheKou.UID) + "'";
            lock (DataManager.GetLockedTransObject())
            {
                var con = DataManager.Instance.GetConnection();
                var tran = DataManager.Instance.BeginTrans(con);
                var cmd = con.CreateCommand();
                cmd.Transaction = tran;
                try
                {
                    // As in AddZheKou, the update and the order recalculation commit together or
                    // roll back together.
                    if (DataManager.Instance.ExecuteNonQuery(cmd, sql) && CalculateOrder(cmd, orderZheKou.OrderID, isApplyToWebOrder))
                    {
                        DataManager.Instance.CommitTrans(tran);
                        // The order ID comes from the stored discount row, not from an OrderInfo.
                        OnOrderChanged(orderZheKou.OrderID, false);
                        result = true;
                    }
                    else
                    {
                        DataManager.Instance.RollbackTrans(tran);
                    }
                }
                catch (Exception ex)
                {
                    DataManager.Instance.RollbackTrans(tran);
                    Log.WriteLog("QianTai AddZheKou():应用折扣\r\n" + ex.ToString());
                }
                finally
                {
                    DataManager.Instance.CloseConnection(con);
                }
            }
            return result;
        }

        /// <summary>
        /// 应用订单折扣到菜品
        /// </summary>
        /// <param name="orderInfo"></param>
        /// <returns></returns>
        public static bool ApplyZheKouToDish(string orderID, bool hasSongDan = true)
        {
            // Wraps the command-based overload in its own locked connection and transaction.
            // Callers that already hold a transaction should call that overload directly.
            lock (DataManager.GetLockedTransObject())
            {
                IDbConnection con = null;
                IDbTransaction tran = null;

                try
                {
                    con = DataManager.Instance.GetConnection();
                    var cmd = con.CreateCommand();
                    tran = con.BeginTransaction();
                    cmd.Transaction = tran;

                    // Commits only when the whole per-dish application reports success. Otherwise
                    // every dish update is rolled back.
                    var result = ApplyZheKouToDish(cmd, orderID, hasSongDan);

                    if (result)
                    {
                        DataManager.Instance.CommitTrans(tran);
                    }
                    else
                    {
                        DataManager.Instance.RollbackTrans(tran);
                    }

                    return result;
                }
                catch (Exception ex)
                {
                    Log.WriteLog("QianTai applyZheKouToDish() : \r\n" + ex.ToString());
                    DataManager.Instance.RollbackTrans(tran);
                    // An exception is logged, the transaction is rolled back, and the caller
                    // receives false.
                    return false;
                }
                finally
                {
                    DataManager.Instance.CloseConnection(con);
                }
            }
        }

        /// <summary>
        /// 应用订单折扣到菜品
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="orderInfo"></param>
        /// <returns></returns>
        public static bool ApplyZheKouToDish(IDbCommand cmd, string orderID, bool hasSongDan = true)
        {
            // Rows whose BAK2 is '0' are skipped. DelZheKou marks rows that way instead of
            // deleting them when the order has been re-settled.
            var sql = "SELECT * FROM OrderZheKou WHERE OrderID='" + SqlValue(orderID) + "' AND BAK2 <> '0'";
            DataTable dt = DataManager.Instance.ExecuteQuery(cmd, sql, null);
            if (object.Equals(null, dt))
            {
                // A null table means the query failed, which counts as failure. An order with no
                // active discount row returns true because there is nothing to apply.
                return false;
            }

            if (dt.Rows.Count <= 0)
            {
                return true;
            }

            // Only the first matching row is used, even if several exist.
            var drOrderZheKou = dt.Rows[0];

            if (!string.IsNullOrWhiteSpace(drOrderZheKou["AttachZheKouID"].ToString()))
            {
                // The copy lets the attached pass change ZKID and ZheKouType without changing the
                // main row's values.
                var newOrderZheKouDict = EntityTool.ToDictionary(dt.Rows[0]).Clone();

                newOrderZheKouDict["ZKID"] = drOrderZheKou["AttachZheKouID"];

                newOrderZheKouDict["ZheKouType"] = 1;

                // The attached template is applied first as a plain pass, with its ZKID
                // substituted and ZheKouType set to 1. The main record then runs with isAttach
                // set, which stacks onto the discount and DishVIPPrice left by that first pass.
                // If the first pass fails, false is returned and the second pass does not run.
                if (!ApplySpecialZheKou(orderID, false, cmd, EntityTool.ToEntity<OrderZheKou>(newOrderZheKouDict), hasSongDan))
                {
                    return false;
                }

                return ApplySpecialZheKou(orderID, true, cmd, EntityTool.ToEntity<OrderZheKou>(drOrderZheKou), hasSongDan);
            }
            else
            {
                // With no attached template, the main row is applied once as a plain pass, so
                // prices start from DishPrice.
                return ApplySpecialZheKou(orderID, false, cmd, EntityTool.ToEntity<OrderZheKou>(drOrderZheKou), hasSongDan);
            }
        }

        /// <summary>
        /// 应用折扣到菜品
        /// </summary>
        /// <param name="dtOrderZheKou"></param>
        /// <param name="dtOrderDish"></param>
        /// <returns></returns>
        public static bool ApplySpecialZheKou(string orderID, bool isAttach, IDbCommand cmd, OrderZheKou orderZheKou, bool hasSongDan = true)
        {
            // Dish rows are read and written through the caller's command, so the changes join the
            // caller's transaction.
            var currUser = UserManager.CurrentUser;

            var sqlList = new ArrayList();//用于存储要执行的sql语句
            // When hasSongDan is true, rows with DishStatusID 0 are left out. When it is false,
            // the status filter is dropped and those rows are discounted too.
            string daPenStatusConstion = " and a.DishStatusID <> 0 ";
            if (!hasSongDan)
            {
                daPenStatusConstion = "";
            }
            // Only non-special-price rows with a nonzero total and an empty Memo7, or a Memo7
            // equal to the quoted literal, are selected. sumNum multiplies the row's quantity by
            // its parent row's quantity, using 1 when there is no parent. For example, a child of
            // quantity 2 under a parent of quantity 3 gives 6. AddTime ordering decides which dish
            // is last and takes the rounding remainder.
            var sql = "SELECT a.*,IFNULL(c.DishNum, 1) * (a.DishNum) AS sumNum,b.MinZheKou FROM OrderZhuoTaiDish AS a" +
                " LEFT OUTER JOIN OrderZhuoTaiDish AS c ON c.UID = a.ParentID INNER" +
                " JOIN BaseDish AS b ON b.UID = a.DishID " +
                " WHERE a.IsTeJia = 0 " + daPenStatusConstion + " AND (IFNULL(a.Memo7,'') = '' OR IFNULL(a.Memo7,'') = '('''')') AND a.OrderID='" + SqlValue(orderID) + "' AND (a.DishTotalMoney <> 0) Order By a.AddTime";

            string isApplyZheKouToZuoFa = Settings.GetSystemConfig("IsApplyZheKouToZuoFa", "0");
            if (isApplyZheKouToZuoFa == "1")
            {
                // When the discount also covers method surcharges, rows with Memo3 '1' use their
                // own quantity alone. Child rows are kept even when their total is 0.
                sql = "SELECT a.*,(case when a.Memo3 = '1' then a.DishNum else IFNULL(c.DishNum, 1) * (a.DishNum) end) AS sumNum,b.MinZheKou FROM OrderZhuoTaiDish AS a" +
                    " LEFT OUTER JOIN OrderZhuoTaiDish AS c ON c.UID = a.ParentID INNER" +
                    " JOIN BaseDish AS b ON b.UID = a.DishID " +
                    " WHERE a.IsTeJia = 0 " + daPenStatusConstion + " AND (IFNULL(a.Memo7,'') = '' OR IFNULL(a.Memo7,'') = '('''')') AND a.OrderID='" + SqlValue(orderID) + "' AND (a.DishTotalMoney <> 0 OR a.ParentID <> '') Order By a.AddTime";
            }

            var orderDishList = DataManager.Instance.ExecuteQuery(cmd, sql, null).ToDictionaryList();
            // An order with no matching dishes succeeds without writing anything.
            if (orderDishList.Count <= 0) return true;
            decimal realOrderZheKouMoney = 0;
            // UpdateZheKouDishes changes the dictionaries in orderDishList in place. The loop
            // below writes those changed values back.
            if (!UpdateZheKouDishes(cmd, orderDishList, orderZheKou, isAttach, out realOrderZheKouMoney))
            {
                return false;
            }

            foreach (var orderDish in orderDishList)
            {
                // Every selected row is written back, including rows whose values were reset to no
                // discount. Numbers are formatted directly into the SQL.
                var s = string.Format("UPDATE OrderZhuoTaiDish SET DishZheKouMoney = {0},DishPaidMoney = {1},DishVIPPrice = {2} WHERE UID = '{3}'", orderDish["DishZheKouMoney"], orderDish["DishPaidMoney"], orderDish["DishVIPPrice"], SqlValue(orderDish["UID"]));

                sqlList.Add(s);
            }

            // The whole set of updates goes in one batch on the shared command, so a failure
            // surfaces as false to the caller's transaction.
            return sqlList.Count <= 0 || DataManager.Instance.ExecuteBatch(cmd, sqlList.ToArray(typeof(string)));
        }

        /// <summary>
        /// Computes DishZheKouMoney, DishVIPPrice and DishPaidMoney for each row in memory.
        /// Discounts of child rows are rolled into their parent rows, and realOrderZheKouMoney
        /// returns the sum of the parent-level discounts. It returns false only when a
        /// template-based discount's template cannot be found.
        /// </summary>
        private static bool UpdateZheKouDishes(IDbCommand cmd, List<Dictionary<string, object>> orderDishList, OrderZheKou orderZheKou, bool isAttach, out decimal realOrderZheKouMoney)
        {
            var isApplyZheKouToZuoFa = Settings.GetSystemConfig("IsApplyZheKouToZuoFa", "0") == "1";

            decimal totalZheKouMoney = 0;

            realOrderZheKouMoney = 0;

            // Collects only the rows with a nonzero discount. The discount limit and the rounding
            // spread below apply to these rows alone.
            var zheKouOrderDishList = new List<Dictionary<string, object>>();
            //普通菜和平菜详细
            var ptcOrderDishs = new List<Dictionary<string, object>>();
            //配菜
            var pcOrderDishs = new List<Dictionary<string, object>>();

            var isDisplaySongTai = string.Equals(Settings.GetSystemConfig("ZheKouIsDisplaySystemType", "0"), "1");

            // Rows of the system dish type are reset to undiscounted unless
            // ZheKouIsDisplaySystemType is "1".
            var sysDishTypeID = GetSystemDishTypeID();

            // ZheKouType 2 uses the custom percentage stored on the order's discount row instead
            // of a template.
            if (orderZheKou.ZheKouType == 2)
            {
                foreach (var orderDish in orderDishList)
                {
                    if (!isDisplaySongTai && string.Equals(orderDish["DishTypeID"].ToString().Trim(), sysDishTypeID))
                    {
                        orderDish["DishZheKouMoney"] = 0;
                        orderDish["DishVIPPrice"] = orderDish["DishPrice"];
                        orderDish["DishPaidMoney"] = orderDish["DishTotalMoney"];
                    }
                    else
                    {
                        // In the attached pass, the price starts from the DishVIPPrice left by the
                        // earlier pass, so the two discounts compound.
                        var orderDishPrice = isAttach ? Convert.ToDecimal(orderDish["DishVIPPrice"]) : Convert.ToDecimal(orderDish["DishPrice"]);

                        var orderDishTotalMoney = isApplyZheKouToZuoFa ? orderDishPrice * Convert.ToDecimal(orderDish["sumNum"]) + Convert.ToDecimal(orderDish["DishZuoFaMoney"]) : orderDishPrice * Convert.ToDecimal(orderDish["sumNum"]);

                        decimal zkZiDingYi = orderZheKou.ZKZiDingYi;

                        // The dish's MinZheKou sets a floor on the percentage paid. For example, a
                        // custom value of 80 with a MinZheKou of 90 uses 90.
                        if (Convert.ToDecimal(orderDish["MinZheKou"]) > zkZiDingYi)
                        {
                            zkZiDingYi = Convert.ToDecimal(orderDish["MinZheKou"]);
                        }

                        // The percentage is the share paid. At 90 on a line total of 100, the
                        // discount is (100-90)*100/100 = 10.
                        var realZheKouPrice = (100 - zkZiDingYi) * orderDishTotalMoney / 100;

                        var paidDishPrice = zkZiDingYi * orderDishPrice / 100;

                        // An attached pass adds to the discount already stored on the row instead
                        // of replacing it.
                        var originalZheKouMoney = isAttach ? decimal.Parse(Formatter.DecimalFormatter(Convert.ToDecimal(orderDish["DishZheKouMoney"]) + realZheKouPrice)) : decimal.Parse(Formatter.DecimalFormatter(realZheKouPrice));

                        orderDish["DishVIPPrice"] = Formatter.GetMoneyFormatter(paidDishPrice);

                        if (originalZheKouMoney != 0)
                        {
                            totalZheKouMoney += originalZheKouMoney;

                            orderDish["DishZheKouMoney"] = originalZheKouMoney;

                            zheKouOrderDishList.Add(orderDish);
                        }
                        else
                        {
                            orderDish["DishZheKouMoney"] = 0;
                            // Undiscounted rows pay their full total. Child rows pay 0, because
                            // their amounts are settled through the parent row.
                            if (!IsPeiCai(orderDish))
                            {
                                orderDish["DishPaidMoney"] = orderDish["DishTotalMoney"];
                            }
                            else
                            {
                                orderDish["DishPaidMoney"] = 0;
                            }
                        }
                        if (IsPeiCai(orderDish))
                        {
                            pcOrderDishs.Add(orderDish);
                        }
                        else
                        {
                            ptcOrderDishs.Add(orderDish);
                        }
                    }
                }

                // The custom branch passes a limit of 0 to HandleZheKouLimit, and its return value
                // replaces the running total.
                totalZheKouMoney = HandleZheKouLimit(totalZheKouMoney, 0, zheKouOrderDishList);
            }
            else
            {
                var baseZheKou = BaseDataHandler.Instance.GetBaseZheKou(orderZheKou.ZKID);
                if (object.Equals(null, baseZheKou))
                {
                    // A missing template fails the whole application, so the caller rolls back.
                    return false;
                }

                var zkDetails = BaseDataHandler.Instance.GetRelatedZheKouDetails(baseZheKou.UID);

                foreach (var orderDish in orderDishList)
                {
                    if (!isDisplaySongTai && string.Equals(orderDish["DishTypeID"].ToString().Trim(), sysDishTypeID))
                    {
                        orderDish["DishZheKouMoney"] = 0;
                        orderDish["DishVIPPrice"] = orderDish["DishPrice"];
                        orderDish["DishPaidMoney"] = orderDish["DishTotalMoney"];
                    }
                    else
                    {
                        // Lookup order: a detail for this exact dish (XXType 0), then a detail for
                        // its dish type (XXType 3), then the template's own percentage.
                        var zkDetail = zkDetails.Where(o => string.Equals(o.XXID, orderDish["DishID"].ToString()) && o.XXType == 0);

                        var orderDishPrice = isAttach ? Convert.ToDecimal(orderDish["DishVIPPrice"]) : Convert.ToDecimal(orderDish["DishPrice"]);

                        var orderDishTotalMoney = isApplyZheKouToZuoFa ? orderDishPrice * Convert.ToDecimal(orderDish["sumNum"]) + Convert.ToDecimal(orderDish["DishZuoFaMoney"]) : orderDishPrice * Convert.ToDecimal(orderDish["sumNum"]);

                        decimal realZheKouMoney = 0;

                        decimal paidDishPrice = 0;

                        if (zkDetail.Count() > 0)
                        {
                            var zkDtl = zkDetail.First();

                            if (zkDtl.IsRefParameters)
                            {
                                // A dish detail that refers to parameters applies its own
                                // percentage in the same way as the template.
                                realZheKouMoney = Formatter.GetMoneyFormatter((100 - zkDtl.Parameters) * orderDishTotalMoney / 100);
                                paidDishPrice = Formatter.GetMoneyFormatter(zkDtl.Parameters * orderDishPrice / 100);
                            }
                            else
                            {
                                // Otherwise the detail sets a fixed unit price. The discount is
                                // (price - DiscountPrice) * sumNum, so method surcharges are not
                                // included here. For example, (30 - 25) * 2 = 10.
                                realZheKouMoney = Formatter.GetMoneyFormatter((orderDishPrice - zkDtl.DiscountPrice) * Convert.ToDecimal(orderDish["sumNum"]));
                                paidDishPrice = zkDtl.DiscountPrice;
                            }
                        }
                        else
                        {
                            zkDetail = zkDetails.Where(o => string.Equals(o.XXID, orderDish["DishTypeID"].ToString()) && o.XXType == 3);
                            if (zkDetail.Count() > 0)
                            {
                                var zkDtl = zkDetail.First();
                                realZheKouMoney = Formatter.GetMoneyFormatter((100 - zkDtl.Parameters) * orderDishTotalMoney / 100);
                                paidDishPrice = Formatter.GetMoneyFormatter(zkDtl.Parameters * orderDishPrice / 100);
                            }
                            else
                            {
                                realZheKouMoney = Formatter.GetMoneyFormatter((100 - baseZheKou.Parameters) * orderDishTotalMoney / 100);
                                paidDishPrice = Formatter.GetMoneyFormatter(baseZheKou.Parameters * orderDishPrice / 100);
                            }
                        }

                        orderDish["DishVIPPrice"] = Formatter.GetMoneyFormatter(paidDishPrice);

                        // As in the custom branch, an attached pass accumulates onto the discount
                        // already stored on the row.
                        var originalZheKouMoney = isAttach ? Formatter.GetMoneyFormatter(Convert.ToDecimal(orderDish["DishZheKouMoney"]) + realZheKouMoney) : realZheKouMoney;

                        if (originalZheKouMoney != 0)
                        {
                            totalZheKouMoney = Formatter.GetMoneyFormatter(totalZheKouMoney + originalZheKouMoney);

                            orderDish["DishZheKouMoney"] = originalZheKouMoney;

                            zheKouOrderDishList.Add(orderDish);
                        }
                        else
                        {
                            orderDish["DishZheKouMoney"] = 0;
                            if (!IsPeiCai(orderDish))
                            {
                                orderDish["DishPaidMoney"] = orderDish["DishTotalMoney"];
                            }
                            else
                            {
                                orderDish["DishPaidMoney"] = 0;
                            }
                        }
                        if (IsPeiCai(orderDish))
                        {
                            pcOrderDishs.Add(orderDish);
                        }
                        else
                        {
                            ptcOrderDishs.Add(orderDish);
                        }
                    }
                }

                // The template's ZheKouLimit is passed to HandleZheKouLimit, and its return value
                // becomes the total to round.
                totalZheKouMoney = HandleZheKouLimit(totalZheKouMoney, baseZheKou.ZheKouLimit, zheKouOrderDishList);
            }
            int zheKouPrecision = 0;

            int zheKouMode = 0;

            int.TryParse(Settings.GetSystemConfig("ZheKouPrecision", "0"), out zheKouPrecision);

            int.TryParse(Settings.GetSystemConfig("ZheKouMode", "0"), out zheKouMode);

            // The rounded total comes from the configured precision and mode. Any difference from
            // the exact total is spread across the discounted rows below.
            decimal realZheKouTotal = CommonTool.HandleNum(totalZheKouMoney, zheKouPrecision, zheKouMode);

            decimal overMoney = 0;

            if (realZheKouTotal != totalZheKouMoney)
            {
                overMoney = Formatter.GetMoneyFormatter(totalZheKouMoney - realZheKouTotal);
            }

            if (overMoney != 0)
            {
                //当前累计菜品折扣金额
                decimal totalDishZheKouMoney = 0;

                // Each row except the last gives up a share of the difference in proportion to its
                // discount. The last row takes whatever is left, so the rows sum exactly to the
                // rounded total. For example, with rows of 6.03 and 4.02 and a total of 10.05
                // rounded to 10: the first becomes 6.03 - 0.6*0.05 = 6.00, and the last becomes 10
                // - 6.00 = 4.00.
                for (int i = 0; i < zheKouOrderDishList.Count; i++)
                {
                    Dictionary<string, object> orderDish = zheKouOrderDishList[i];

                    decimal dishZheKouMoney = Convert.ToDecimal(orderDish["DishZheKouMoney"]);

                    if (i < zheKouOrderDishList.Count - 1)
                    {
                        decimal dishOverMoney = (dishZheKouMoney / totalZheKouMoney) * overMoney;

                        if (dishOverMoney != 0)
                        {
                            dishZheKouMoney = Formatter.GetMoneyFormatter(dishZheKouMoney - dishOverMoney);
                        }

                        totalDishZheKouMoney = Formatter.GetMoneyFormatter(totalDishZheKouMoney + dishZheKouMoney);
                    }
                    else
                    {
                        dishZheKouMoney = Formatter.GetMoneyFormatter(realZheKouTotal - totalDishZheKouMoney);
                    }

                    orderDish["DishZheKouMoney"] = dishZheKouMoney;
                }
            }

            // Each non-child row gathers the discounts of the child rows whose ParentID equals its
            // UID. Those child rows are then set to 0 discount and 0 paid.
            foreach (var ptc in ptcOrderDishs)
            {
                var ptcTotalZheKouMoney = Formatter.GetMoneyFormatter(Convert.ToDecimal(ptc["DishZheKouMoney"]));

                foreach (var pc in pcOrderDishs)
                {
                    if (string.Equals(pc["ParentID"].ToString(), ptc["UID"].ToString()))
                    {
                        ptcTotalZheKouMoney = Formatter.GetMoneyFormatter(ptcTotalZheKouMoney + Convert.ToDecimal(pc["DishZheKouMoney"]));

                        pc["DishZheKouMoney"] = 0;

                        pc["DishPaidMoney"] = 0;
                    }
                }

                // Parent rows with a zero total keep their own values and are left out of
                // realOrderZheKouMoney. Their child rows have already been zeroed above.
                if (Convert.ToDecimal(ptc["DishTotalMoney"]) != 0)
                {
                    ptc["DishZheKouMoney"] = ptcTotalZheKouMoney;
                    // Paid money is the line total minus the combined parent and child discount.
                    ptc["DishPaidMoney"] = Formatter.GetMoneyFormatter(Convert.ToDecimal(ptc["DishTotalMoney"]) - ptcTotalZheKouMoney);

                    realOrderZheKouMoney = Formatter.GetMoneyFormatter(realOrderZheKouMoney + ptcTotalZheKouMoney);
                }
            }

            return true;
        }

        /// <summary>
        /// A row counts as a child row when ParentID is present and not blank. A DBNull value
        /// converts to an empty string, so it does not count.
        /// </summary>
        public static bool IsPeiCai(Dictionary<string, object> orderZhuoTaiDish)
        {
            return orderZhuoTaiDish.ContainsKey("ParentID") && !object.Equals(orderZhuoTaiDish["ParentID"], null) && !string.IsNullOrWhiteSpace(orderZhuoTaiDish["ParentID"].ToString().Trim());
        }

        /// <summary>
        /// 取消折扣
        /// </summary>
        /// <param name="orderInfo"></param>
        /// <returns></returns>
        public static bool DelZheKou(OrderInfo orderInfo, bool hasSongDan = true)
        {
            // This filter limits which rows are summed into OrderZheKouMoney. Every row of the
            // order is still reset regardless of status.
            string daPenStatusConstion = " AND OrderZhuoTaiDish.DishStatusID <> 0 ";
            if (!hasSongDan)
            {
                daPenStatusConstion = "";
            }

            var currUser = UserManager.CurrentUser;
            var currDateStr = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            var orderID = SqlValue(orderInfo.UID);
            var currUserID = SqlValue(currUser.UID);
            //更新订单菜品折扣金额
            var sql = "SELECT * FROM OrderZhuoTaiDish WHERE OrderID='" + orderID + "'";
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
            List<string> sqlList = new List<string>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow drOrderDish = dt.Rows[i];
                // Each non-special-price row goes back to its base price and full total. Rows with
                // IsTeJia set are left unchanged by the condition.
                sqlList.Add("UPDATE OrderZhuoTaiDish SET DishVIPPrice=DishPrice," +
                    "DishZheKouMoney = 0,DishPaidMoney=DishTotalMoney,UpdateUser='" + currUserID + "',UpdateTime='" + currDateStr + "' WHERE UID='" + SqlValue(drOrderDish["UID"]) + "' AND IsTeJia = 0");
            }
            //更新订单折扣总金额
            //修改SQL查询影响订单折扣：IsDaPen=1 改成DishStatusID <> 0 ，修改原因：下单后退菜  （退掉所有菜品）  ，折扣没有变成为0
            sqlList.Add("UPDATE OrderInfo SET OrderZheKouMoney = IFNULL((SELECT SUM(DishZheKouMoney) FROM OrderZhuoTaiDish WHERE OrderZhuoTaiDish.OrderID=OrderInfo.UID " + daPenStatusConstion + " AND IFNULL(OrderZhuoTaiDish.ParentID,'') = ''), 0) WHERE UID='" + orderID + "'");
            //更新订单实际金额
            sqlList.Add("UPDATE OrderInfo SET OrderShiJiMoney = OrderYuanShiMoney - OrderYouMianMoney - OrderZheKouMoney - OrderMoLingMoney - OrderMemberMoney,UpdateUser='" + currUserID + "',UpdateTime='" + currDateStr + "' WHERE UID='" + orderID + "'");

            //删除折扣
            if (orderInfo.FanJieSuanNum <= 0)
            {
                // An order that was never re-settled simply loses all its discount rows.
                sqlList.Add("DELETE FROM OrderZheKou WHERE OrderID = '" + orderID + "'");
            }
            else
            {
                var orderZheKouList = DataTool.GetOrderZheKouList(orderInfo.UID);
                if (orderZheKouList.Count <= 0)
                {
                    // A re-settled order with no discount rows returns false before any statement
                    // runs, so the dish resets above are not applied.
                    return false;
                }
                for (var i = 0; i < orderZheKouList.Count; i++)
                {
                    OrderZheKou orderZheKou = orderZheKouList[i];
                    // Rows with BAK2 "1" are kept but marked '0', which hides them from
                    // ApplyZheKouToDish. All other rows are deleted.
                    if (object.Equals(orderZheKou.BAK2, "1"))
                    {
                        sqlList.Add("UPDATE OrderZheKou SET BAK2 = '0',UpdateUser='" + currUserID + "',UpdateTime='" + currDateStr + "' WHERE UID = '" + SqlValue(orderZheKou.UID) + "'");
                    }
                    else
                    {
                        sqlList.Add("DELETE FROM OrderZheKou WHERE UID = '" + SqlValue(orderZheKou.UID) + "'");
                    }
                }
            }

            // All the collected statements run together in one ExecuteBatch call, in the order
            // they were added.
            return DataManager.Instance.ExecuteBatch(sqlList);
        }

        private static string SqlValue(object value)
        {
            // A null value becomes an empty string. Each single quote is doubled so the text can
            // be placed inside a quoted SQL literal.
            return value == null ? "" : value.ToString().Replace("'", "''");
        }

    }
}
