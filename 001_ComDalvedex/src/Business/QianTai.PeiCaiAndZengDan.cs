/*
 * Handles dish-level operations on an open table order: returning every dish on a table, moving
 * part of a dish's quantity into its DishZengSongNum count, pricing and naming the side items
 * attached to a parent dish, price lookups, stock-limit checks and adding automatic opening items.
 * The two write paths build SQL text, run it as one batch, then call CalculateOrder to recompute
 * the order and OnOrderChanged to notify listeners. ZengDan does this inside a shared lock and one
 * transaction, so the dish update, its record row and the recalculation commit or roll back
 * together. Every string value put into SQL goes through EscapeSqlValue first.
 */
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Com.Dalvedex.Handlers;
using Com.Dalvedex.Print;
using System;
using System.Collections.Generic;
using System.Data;

namespace Com.Dalvedex.Business
{
    public partial class QianTai
    {
        /// <summary>
        /// 退桌面所有菜品
        /// </summary>
        /// <param name="orderZhuoTaiID"></param>
        /// <param name="zhuoTaiName"></param>
        /// <param name="reason"></param>
        /// <param name="userID"></param>
        public static bool ReturnAllDishesOnDesk(string orderZhuoTaiID, string zhuoTaiName, string reason, string userID)
        {
            bool ret = false;
            List<string> sqlList = new List<string>();
            // Selects the table's live lines only: status above zero, a positive DishNum, and not
            // of the type returned by GetSystemDishTypeID, so rows already returned or system rows
            // are left alone.
            string sql = "SELECT * FROM OrderZhuoTaiDish " +
                " WHERE OrderZhuoTaiID = '" + EscapeSqlValue(orderZhuoTaiID) + "'" +
                " AND DishStatusID > 0" +
                " AND DishNum > 0" +
                " AND DishTypeID <> '" +
                EscapeSqlValue(GetSystemDishTypeID()) + "'";

            List<OrderZhuoTaiDish> zhuotaiDishes = EntityTool.ToEntityList<OrderZhuoTaiDish>(DataManager.Instance.ExecuteQueryReturnTable(sql, null));
            // One timestamp is shared by every statement in the batch, so all rows written for
            // this return carry the same time.
            string strNow = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            // Holds the OrderID of the last line processed; if every line is skipped it stays
            // empty, but then the batch is empty and no recalculation runs.
            string orderID = "";

            foreach (OrderZhuoTaiDish zt in zhuotaiDishes)
            {
                // The amount returned is the sold plus the ZengSong quantity, e.g. DishNum 2 and
                // DishZengSongNum 1 give 3; a line whose sum is not positive gets no statements.
                decimal num = Formatter.GetFormattedNum(zt.DishNum + zt.DishZengSongNum, 3);
                if (num <= 0)
                {
                    continue;
                }
                orderID = zt.OrderID;
                // Zeros both counts and all money columns and adds the returned amount to
                // DishTuiCaiNum, e.g. an existing 0.5 plus 3 becomes 3.5.
                string SQL = "UPDATE OrderZhuoTaiDish SET " +
                    "DishNum = " + 0 + "," +
                    "DishZengSongNum=" + 0 + "," +
                    "DishTuiCaiNum=" + Formatter.GetFormattedNum(zt.DishTuiCaiNum + num, 3) + "," +
                    "DishNumOK=1," +
                    "DishTotalMoney=0," +
                    "DishZheKouMoney=0," +
                    "DishPaidMoney=0," +
                    "DishZuoFaMoney=0," +
                    "UpdateTime='" + strNow + "'," +
                    "UpdateUser='" + EscapeSqlValue(userID) + "' " +
                    " WHERE UID = '" + EscapeSqlValue(zt.UID) + "'";
                sqlList.Add(SQL);
                // A line that had a ZengSong quantity gets a matching negative OrderZengSongDish
                // row (DishNum -1 in the example above) so the ZengSong records net to zero for
                // it.
                if (zt.DishZengSongNum > 0)
                {
                    sqlList.Add("INSERT INTO OrderZengSongDish(UID,OrderID,StoreID,OrderZhuoTaiID,OrderZhuoTaiDishID,IsPackage,PackageDishDetailID,ZengSongDesc,DishNum,TZSNum,AddTime,AddUser) " +
                        "VALUES('" + CommonTool.GetGuid() + "','" + EscapeSqlValue(zt.OrderID) + "'," +
                        zt.StoreID + ",'" + EscapeSqlValue(zt.OrderZhuoTaiID) + "','" + EscapeSqlValue(zt.UID) +
                        "'," + (zt.IsPackage ? 1 : 0) + ",'','整桌退',"
                        + (-zt.DishZengSongNum) + ",0,'" + strNow + "','" + EscapeSqlValue(userID) + "')");
                }

                // One OrderTuiCaiDish row per line records the full returned amount at the line's
                // current price, with the caller's reason as its description.
                sqlList.Add("INSERT INTO OrderTuiCaiDish(UID,OrderID,StoreID,OrderZhuoTaiID,OrderZhuoTaiDishID,IsPackage,PackageDishDetailID,TuiCaiDesc,DishPrice,DishNum,TZSNum,AddTime,AddUser) " +
                    "VALUES('" + CommonTool.GetGuid() + "','" + EscapeSqlValue(zt.OrderID) + "'," +
                    zt.StoreID + ",'" + EscapeSqlValue(zt.OrderZhuoTaiID) + "','" + EscapeSqlValue(zt.UID) + "'," + (zt.IsPackage ? 1 : 0) + ",'','"
                    + EscapeSqlValue(reason) + "'," + zt.DishPrice + "," + num + ",0,'" + strNow + "','" + EscapeSqlValue(userID) + "')");
            }

            // Nothing to return means false and no database call; a failed batch also returns
            // false with no recalculation.
            if (sqlList.Count > 0 && DataManager.Instance.ExecuteBatch(sqlList))
            {
                ret = true;

                // The method already reports success here; the notification and the notice
                // printout happen only when CalculateOrder also succeeds.
                if (CalculateOrder(orderID, false))
                {
                    OnOrderChanged(orderID, false);
                    string operatorName = "";
                    // Prefers the trimmed TrueName of the acting user and falls back to the name
                    // of the current session user when no group user is found.
                    SysGroupUser p = GetGroupUser(userID);
                    if (p != null)
                    {
                        operatorName = p.TrueName.Trim();
                    }
                    else
                    {
                        operatorName = UserManager.CurrentUserName;
                    }

                    Print.PrintMethod method = new PrintMethod();
                    string content = "【" + zhuoTaiName + "】整桌退菜 " + reason;
                    // The notice is generated for the whole table; the local setting
                    // "autoprintqttc" equal to "1" is what is passed as the fourth argument.
                    method.GenerateTongZhiDan(orderZhuoTaiID, "退菜通知单", content, null,
                        Settings.GetLocalSetting<string>("autoprintqttc", "").Equals("1"), operatorName);
                    method.PrintIt();
                }
            }
            return ret;
        }



        public static ResponsedResult ZengDan(string orderZTDishID, decimal zengcaiNum, string reason, string opID)
        {
            // Result is set to true only after a commit; every early return leaves it as is and
            // fills ErrorInfo instead.
            ResponsedResult result = new ResponsedResult();

            // The inner join with BaseDish means a line whose dish no longer exists in BaseDish is
            // treated the same as a missing line.
            OrderZhuoTaiDish update = EntityTool.GetEntityExtra<OrderZhuoTaiDish>(
                "SELECT OrderZhuoTaiDish.* FROM OrderZhuoTaiDish INNER JOIN BaseDish ON OrderZhuoTaiDish.DishID = BaseDish.UID WHERE OrderZhuoTaiDish.UID ='" + EscapeSqlValue(orderZTDishID) + "'");
            if (update == null)
            {
                result.ErrorInfo = "未找到指定菜品";
                return result;
            }

            // Rejects when no store is current (ID 0) or the operator lacks the INACTIVE_MANAGE
            // right; the enum name itself is shown in the message.
            E_SYSTEM_RIGHT giftenable = E_SYSTEM_RIGHT.INACTIVE_MANAGE;
            if (UserManager.CurrentStoreID == 0 || !BaseDataHandler.Instance.HasRight(opID, giftenable))
            {
                result.ErrorInfo = "您没有【" + giftenable.ToString() + "】权限";
                return result;
            }

            // Joins the table row to its OrderInfo so the IsEnterPayQueue flag can block changes
            // to an order already in the pay queue.
            string zTsql = "SELECT OrderZhuoTai.*,OrderInfo.LianTaiMark,OrderInfo.IsEnterPayQueue FROM OrderZhuoTai INNER JOIN OrderInfo ON OrderZhuoTai.OrderID = OrderInfo.UID WHERE OrderZhuoTai.UID = '" + EscapeSqlValue(update.OrderZhuoTaiID) + "'";
            DataTable orderZtDT = DataManager.Instance.ExecuteQueryReturnTable(zTsql, null);
            if (orderZtDT.Rows.Count <= 0)
            {
                result.ErrorInfo = "未找到可赠送的桌台";
                return result;
            }
            Dictionary<string, object> orderZTFields = EntityTool.ToDictionary(orderZtDT.Rows[0]);
            if (CommonTool.ConvertToBool(orderZTFields["IsEnterPayQueue"]))
            {
                result.ErrorInfo = "桌台【" + orderZTFields["ZhuoTaiName"]?.ToString() + "】已封账";
                return result;
            }

            // A base table that cannot be found skips the lock check rather than failing.
            BaseZhuoTai desk = GetBaseZhuoTai(orderZTFields["ZhuoTaiID"].ToString());
            if (!Equals(desk, null) && IsLockedZhuoTai(desk.UID))
            {
                result.ErrorInfo = "桌台【" + desk.ZTName + "】已被锁定";
                return result;
            }
            // The request may equal the current quantity, which leaves DishNum at 0; e.g. DishNum
            // 3 with a request of 2 leaves 1.
            if (update.DishNum < zengcaiNum)
            {
                result.ErrorInfo = "菜品数量不足";
                return result;
            }
            // The money columns are recomputed from the reduced count before any SQL is built, so
            // the UPDATE writes the new totals.
            update.DishNum = Formatter.GetFormattedNum(update.DishNum - zengcaiNum, 3);
            decimal zftotalmoney = CalPriceBaseZuoFa(update, update.ZuoFaIDs.Trim());
            update.DishZuoFaMoney = zftotalmoney;
            // Total is price times remaining count plus method money plus side-item money, e.g.
            // price 10, count 1, method 2 and side items 5 give 17; side items are scaled by the
            // already reduced count.
            update.DishTotalMoney = Formatter.GetMoneyFormatter(update.DishPrice * update.DishNum + update.DishZuoFaMoney + GetPeiCaiMoney(update));
            update.DishPaidMoney = update.DishTotalMoney;
            // Non-TeJia lines lose any discount; TeJia lines are recomputed by CalTeJiaDishObj on
            // the same object.
            if (!update.IsTeJia)
            {
                update.DishZheKouMoney = 0;
            }
            else
            {
                CalTeJiaDishObj(update);
            }
            // DishZengSongNum is incremented relative to the stored value, while DishNum and the
            // money columns are written as absolute values from the object.
            string orderZTDishSQL = "UPDATE OrderZhuoTaiDish SET " +
                 "DishNum = " + update.DishNum + "," +
                 "DishZengSongNum = DishZengSongNum+" + zengcaiNum + "," +
                 "DishZuoFaMoney=" + zftotalmoney + "," +
                 "DishTotalMoney=" + update.DishTotalMoney + "," +
                 "DishZheKouMoney=" + update.DishZheKouMoney + "," +
                 "DishPaidMoney=" + update.DishPaidMoney + "," +
                 "UpdateTime = '" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "'," +
                 "UpdateUser='" + EscapeSqlValue(opID) + "' WHERE UID = '" + EscapeSqlValue(orderZTDishID) + "'";

            // The OrderZengSongDish row stores the positive moved quantity and the line's DishTZS,
            // pairing with the negative rows written by ReturnAllDishesOnDesk.
            string zsSQL = String.Format("INSERT INTO OrderZengSongDish(UID,OrderID,StoreID,OrderZhuoTaiID,OrderZhuoTaiDishID,IsPackage,PackageDishDetailID,ZengSongDesc,DishNum,TZSNum,AddTime,AddUser) " +
                "VALUES('{0}','{1}',{2},'{3}','{4}',{5},'{6}','{7}',{8},{9},'{10}','{11}')",
                CommonTool.GetGuid(), EscapeSqlValue(update.OrderID), update.StoreID, EscapeSqlValue(update.OrderZhuoTaiID), EscapeSqlValue(update.UID), update.IsPackage ? "1" : "0", "", EscapeSqlValue(reason), zengcaiNum, update.DishTZS, DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"), EscapeSqlValue(opID)
                );

            // Both statements and CalculateOrder run on the same command and transaction, so a
            // failure in any of them rolls all three back; the shared lock keeps other users of
            // that lock object from interleaving.
            lock (DataManager.GetLockedTransObject())
            {
                var connection = DataManager.Instance.GetConnection();
                var trans = DataManager.Instance.BeginTrans(connection);
                var cmd = connection.CreateCommand();
                cmd.Transaction = trans;

                try
                {
                    if (DataManager.Instance.ExecuteBatch(cmd, new string[] { orderZTDishSQL, zsSQL })
                        && CalculateOrder(cmd, update.OrderID, false)
                       )
                    {
                        trans.Commit();
                        result.Result = true;
                    }
                    else
                    {
                        trans.Rollback();
                        result.ErrorInfo = "数据库操作失败";
                    }
                }
                catch (Exception e)
                {
                    Log.WriteLog("QianTai tuiDan():\r\n" + e.ToString());
                    trans.Rollback();
                    result.ErrorInfo = e.Message;
                }
                finally
                {
                    // The connection is closed on commit, rollback and exception paths alike.
                    DataManager.Instance.CloseConnection(connection);
                }
            }
            // Listeners are told about the change only after a successful commit.
            if (result.Result)
            {
                OnOrderChanged(update.OrderID, false);
            }

            return result;
        }

        /// <summary>
        /// 获取配菜总金额
        /// </summary>
        /// <param name="parentDish"></param>
        public static decimal GetPeiCaiMoney(OrderZhuoTaiDish parentDish)
        {
            // Converts the entity to a dictionary and uses the query-based overload, so side items
            // are read from the database and the parent's counts from the object.
            return GetPeiCaiMoney(parentDish.ToDictionary());
        }
        
        /// <summary>
        /// 获取配菜总金额
        /// </summary>
        /// <param name="parentDish"></param>
        public static decimal GetPeiCaiMoney(Dictionary<string, object> parentDish)
        {
            // Side items are the OrderZhuoTaiDish rows whose ParentID equals the parent's UID; a
            // null ParentID is compared as an empty string.
            string sql = "SELECT * FROM OrderZhuoTaiDish with(nolock) WHERE IFNULL(ParentID,'') = '"
              + EscapeSqlValue(parentDish["UID"].ToString()) + "'";
            DataTable temp = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
            decimal ret = 0m;
            foreach (DataRow row in temp.Rows)
            {
                // Rows with Memo3 "1" count once at their own quantity, as long as the parent
                // still has any sold or ZengSong quantity.
                if (Equals(row["Memo3"], "1"))
                {
                    //套打 不需要考虑退菜/赠菜
                    if (decimal.Parse(parentDish["DishNum"].ToString()) != 0
                        || decimal.Parse(parentDish["DishZengSongNum"].ToString()) != 0
                        )
                    {
                        ret += decimal.Parse(row["DishPrice"].ToString()) * decimal.Parse(row["DishNum"].ToString());
                    }
                }
                else
                {
                    // Other rows scale with the absolute parent DishNum, e.g. price 5 and quantity
                    // 2 under a parent count of 3 add 30, while a Memo3 "1" row adds 10; with a
                    // parent count of 0 the scaled row adds 0.
                    ret += decimal.Parse(row["DishPrice"].ToString()) * decimal.Parse(row["DishNum"].ToString())
                       * Math.Abs(decimal.Parse(parentDish["DishNum"].ToString()));
                }

            }
            return Formatter.GetMoneyFormatter(ret);
        }

        /// <summary>
        /// 获取配菜总金额
        /// </summary>
        /// <param name="parentDish"></param>
        /// <param name="peiDishes"></param>
        public static decimal GetPeiCaiMoney(OrderZhuoTaiDish parentDish, List<OrderZhuoTaiDish> peiDishes)
        {
            // Applies the same Memo3 rule to an already loaded list of side items, without
            // querying.
            decimal ret = 0m;
            foreach (OrderZhuoTaiDish pei in peiDishes)
            {
                if (String.Equals(pei.Memo3, "1"))
                {
                    //套打 不需要考虑退菜/赠菜
                    if (parentDish.DishNum != 0 || parentDish.DishZengSongNum != 0)
                    {
                        ret += pei.DishPrice * pei.DishNum;
                    }
                }
                else
                {
                    ret += pei.DishPrice * pei.DishNum * Math.Abs(parentDish.DishNum);
                }
            }
            return Formatter.GetMoneyFormatter(ret);
        }

        /// <summary>
        /// 获取配菜总金额
        /// </summary>
        /// <param name="parentDish"></param>
        public static decimal GetPackagePeiCaiMoney(OrderPackageDishDetail parentDish)
        {
            // Package counterpart of GetPeiCaiMoney, reading side items from
            // OrderPackageDishDetail instead of OrderZhuoTaiDish.
            return GetPackagePeiCaiMoney(parentDish.ToDictionary());
        }
        /// <summary>
        /// 获取配菜总金额
        /// </summary>
        /// <param name="parentDish"></param>
        public static decimal GetPackagePeiCaiMoney(Dictionary<string, object> parentDish)
        {
            // The query reads the OrderPackageDishDetail rows whose ParentID equals the parent's
            // UID, using the same Memo3 rule as GetPeiCaiMoney.
            string sql = "SELECT * FROM OrderPackageDishDetail WHERE IFNULL(ParentID,'') = '"
               + EscapeSqlValue(parentDish["UID"].ToString()) + "'";
            DataTable temp = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
            decimal ret = 0m;
            foreach (DataRow row in temp.Rows)
            {

                if (Equals(row["Memo3"], "1"))
                {
                    //套打 不需要考虑退菜/赠菜
                    if (decimal.Parse(parentDish["DishNum"].ToString()) != 0
                        || decimal.Parse(parentDish["DishZengSongNum"].ToString()) != 0
                        )
                    {
                        ret += decimal.Parse(row["DishPrice"].ToString()) * decimal.Parse(row["DishNum"].ToString());
                    }
                }
                else
                {
                    ret += decimal.Parse(row["DishPrice"].ToString()) * decimal.Parse(row["DishNum"].ToString())
                     * Math.Abs(decimal.Parse(parentDish["DishNum"].ToString()));
                }
            }
            return Formatter.GetMoneyFormatter(ret);
        }

        /// <summary>
        /// 获取配菜总金额
        /// </summary>
        /// <param name="parentDish"></param>
        /// <param name="peiDishes"></param>
        public static decimal GetPackagePeiCaiMoney(OrderPackageDishDetail parentDish, List<OrderPackageDishDetail> peiDishes)
        {
            // Same in-memory rule as the list overload of GetPeiCaiMoney, applied to package
            // detail rows.
            decimal ret = 0m;
            foreach (OrderPackageDishDetail pei in peiDishes)
            {
                if (String.Equals(pei.Memo3, "1"))
                {
                    //套打 不需要考虑退菜/赠菜
                    if (parentDish.DishNum != 0 || parentDish.DishZengSongNum != 0)
                    {
                        ret += pei.DishPrice * pei.DishNum;
                    }
                }
                else
                {
                    ret += pei.DishPrice * pei.DishNum * Math.Abs(parentDish.DishNum);
                }
            }
            return Formatter.GetMoneyFormatter(ret);
        }

        /// <summary>
        /// 成套菜品配菜合并显示单行
        /// </summary>
        /// <param name="parentDishID"></param>
        public static string GetPeiCaiNames(string parentDishID)
        {
            // Builds one display line from the side items returned by BusinessHandler, in the
            // order they are returned.
            List<OrderZhuoTaiDish> dishes = BusinessHandler.Instance.GetPeiCaiDishesRelatedOrder(parentDishID);
            string ret = "";
            foreach (OrderZhuoTaiDish pei in dishes)
            {
                if (ret != "")
                {
                    ret += ",";
                }
                // Each entry is the dish name and its formatted quantity and unit joined by "*",
                // with entries separated by commas; no side items give an empty string.
                ret += pei.DishName + "*" + Formatter.GetUnitFormatter(pei.DishNum, pei.UnitName);
            }
            return ret;
        }
        /// <summary>
        /// 成套菜品配菜合并显示单行
        /// </summary>
        /// <param name="parentDishID"></param>
        public static string GetPackagePeiCaiNames(string parentDishID)
        {
            // Package counterpart of GetPeiCaiNames, using the side items related to a package
            // detail row.
            List<OrderPackageDishDetail> dishes = BusinessHandler.Instance.GetPackagePeiCaiDishesRelatedOrder(parentDishID);
            string ret = "";
            foreach (OrderPackageDishDetail pei in dishes)
            {
                if (ret != "")
                {
                    ret += ",";
                }
                ret += pei.DishName + "*" + Formatter.GetUnitFormatter(pei.DishNum, pei.UnitName);
            }
            return ret;
        }


        public static decimal GetPeiCaiNumber(OrderZhuoTaiDish parentDish, OrderZhuoTaiDish peiDish)
        {
            decimal ret = 0;
            // A Memo3 "1" side item keeps its own quantity; otherwise it is multiplied by the
            // absolute parent count, e.g. 2 per parent with parent DishNum 3 gives 6.
            if (String.Equals(peiDish.Memo3, "1"))
            {
                //套打，不随数量走
                ret += peiDish.DishNum;
            }
            else
            {
                ret += peiDish.DishNum * Math.Abs(parentDish.DishNum);
            }
            return Formatter.GetFormattedNum(ret, 3);
        }



        /// <summary>
        /// 打印的结账单后退出桌台
        /// </summary>
        /// <param name="orderID"></param>
        public static bool RecordDuiZhangDanState(string orderID)
        {
            // Marks the order by setting BAK1 to 'D'; the two Resume methods clear it back to an
            // empty string.
            string sql = "UPDATE OrderInfo SET BAK1 = 'D' WHERE UID = '" + EscapeSqlValue(orderID) + "'";
            return DataManager.Instance.ExecuteNonQuery(sql);
        }

        public static bool ResumeDuiZhangDanState(string orderID)
        {
            string sql = "UPDATE OrderInfo SET BAK1 = '' WHERE UID = '" + EscapeSqlValue(orderID) + "'";
            return DataManager.Instance.ExecuteNonQuery(sql);
        }

        public static bool ResumeDuiZhangDanState(IDbCommand cmd, string orderID)
        {
            string sql = "UPDATE OrderInfo SET BAK1 = '' WHERE UID = '" + EscapeSqlValue(orderID) + "'";
            // This overload runs on the caller's command, so the change joins whatever transaction
            // that command carries.
            return DataManager.Instance.ExecuteNonQuery(cmd, sql);
        }



        /// <summary>
        /// 获取菜品的时令菜价
        /// </summary>
        /// <param name="tmlcID"></param>
        /// <param name="dishID"></param>
        public static decimal GetTMLCDishPrice(string tmlcID, string dishID)
        {
            // The left join falls back to the dish's SalePrice when the given TMLCID has no price
            // row for the dish.
            string SQL = "SELECT IFNULL(BaseTMLCDish.DishPrice,BaseDish.SalePrice) as DishPrice FROM BaseDish with(nolock) " +
                " LEFT OUTER JOIN BaseTMLCDish with(nolock) ON BaseDish.UID = BaseTMLCDish.DishID AND BaseTMLCDish.TMLCID = '" + EscapeSqlValue(tmlcID) + "' " +
                " WHERE BaseDish.UID='" + EscapeSqlValue(dishID) + "'";
            DataTable temp = DataManager.Instance.ExecuteQueryReturnTable(SQL, null);
            decimal ret = 0;
            if (temp.Rows.Count > 0)
            {
                // A dish ID that matches no BaseDish row yields 0.
                ret = decimal.Parse(temp.Rows[0]["DishPrice"].ToString());
            }
            return ret;
        }

        /// <summary>
        /// 获取菜品在桌台的时令菜价
        /// </summary>
        /// <param name="deskID"></param>
        /// <param name="dishID"></param>
        public static decimal GetTMLCDishPriceBaseDesk(string deskID, string dishID)
        {
            // Same lookup as GetTMLCDishPrice, but the TMLCID comes from the BaseZhuoTai row for
            // the desk; an unknown desk also falls back to SalePrice.
            string SQL = "SELECT IFNULL(BaseTMLCDish.DishPrice,BaseDish.SalePrice) as DishPrice FROM BaseDish with(nolock)" +
                " LEFT OUTER JOIN BaseTMLCDish with(nolock) ON BaseDish.UID = BaseTMLCDish.DishID AND BaseTMLCDish.TMLCID IN " +
                "(SELECT TMLCID FROM BaseZhuoTai with(nolock) WHERE UID = '" + EscapeSqlValue(deskID) + "') " +
                " WHERE BaseDish.UID='" + EscapeSqlValue(dishID) + "'";
            DataTable temp = DataManager.Instance.ExecuteQueryReturnTable(SQL, null);
            decimal ret = 0;
            if (temp.Rows.Count > 0)
            {
                ret = decimal.Parse(temp.Rows[0]["DishPrice"].ToString());
            }
            return ret;
        }

        /// <summary>
        /// 搜索桌台菜品
        /// </summary>
        /// <param name="orderZhuoTaiDishIDs"></param>
        public static List<Dictionary<string, object>> GetOrderZhuoTaiDishList(string[] orderZhuoTaiDishIDs)
        {
            // Builds a quoted, comma-separated ID list, e.g. ['a','b'] becomes 'a','b' once the
            // trailing comma is cut.
            string ids = "";
            foreach (string dishid in orderZhuoTaiDishIDs)
            {
                ids += "'" + EscapeSqlValue(dishid) + "',";
            }
            // An empty ID array returns an empty list before any SQL is built, since an empty IN
            // list would not be valid.
            if (ids.Length == 0)
            {
                return new List<Dictionary<string, object>>();
            }
            ids = ids.Substring(0, ids.Length - 1);
            // Results are ordered by display order and then add time; no matching rows also give
            // an empty list.
            string sql = "SELECT * FROM OrderZhuoTaiDish WHERE UID IN (" + ids + ") order by DishDisplayOrder,AddTime";
            var dt = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
            if (dt.Rows.Count > 0)
            {
                return EntityTool.ToDictionaryList(dt);
            }
            else
            {
                return new List<Dictionary<string, object>>();
            }

        }


        /// <summary>
        /// 搜索成套菜品子项
        /// </summary>
        /// <param name="orderPackageDishIDs"></param>
        public static List<Dictionary<string, object>> GetOrderPackageDishList(string[] orderPackageDishIDs)
        {
            // Same list building as GetOrderZhuoTaiDishList, but for package detail rows and with
            // no ordering of the result.
            string ids = "";
            foreach (string dishid in orderPackageDishIDs)
            {
                ids += "'" + EscapeSqlValue(dishid) + "',";
            }
            if (ids.Length == 0)
            {
                return new List<Dictionary<string, object>>();
            }
            ids = ids.Substring(0, ids.Length - 1);
            string sql = "SELECT * FROM OrderPackageDishDetail WHERE UID IN (" + ids + ")";
            var dt = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
            if (dt.Rows.Count > 0)
            {
                return EntityTool.ToDictionaryList(dt);
            }
            else
            {
                return new List<Dictionary<string, object>>();
            }
        }


        public static bool HasGuQingDish2(string dishid, float dishnum, out string reason)
        {
            // Returns true when the dish is short; reason then holds "dishID,dishName,remaining",
            // e.g. remaining 3 against a request of 5 gives true with remaining 3.
            reason = "";
            bool ret = false;
            string nowstr = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            // Only stock-limit rows whose start and end times enclose the current time count; when
            // several match, only the first row read is used.
            string sql = "SELECT OrderGuQing.*,BaseDish.DishName,BaseDish.UnitName FROM OrderGuQing with(nolock) " +
                "INNER JOIN BaseDish with(nolock) ON OrderGuQing.DishID = BaseDish.UID WHERE OrderGuQing.DishID = '" + EscapeSqlValue(dishid) + "' AND OrderGuQing.GQStartTime <= '" + nowstr + "' AND OrderGuQing.GQEndTime >= '" + nowstr + "'";
            DataTable temp = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
            Dictionary<string, object> gq;
            if (temp.Rows.Count > 0)
            {
                gq = EntityTool.ToDictionary(temp.Rows[0]);
            }
            else
            {
                // No active limit means the dish is not limited: false with an empty reason.
                return false;
            }
            float remainNum = float.Parse(gq["DishNumber"].ToString());
            if (remainNum <= 0)
            {
                reason = dishid + "," + gq["DishName"].ToString() + ",0";
                ret = true;
            }
            else if (remainNum < dishnum)
            {
                reason = dishid + "," + gq["DishName"].ToString() + "," + remainNum;
                ret = true;
            }
            else
            {
                // When enough remains, the result is false and reason carries the limit row's UID
                // instead of a message.
                reason = gq["UID"].ToString();
            }
            return ret;
        }


        /// <summary>
        /// 获取估清菜品 多个的情况下逗号间隔
        /// </summary>
        public static string GetGuQingDish()
        {
            string ret = "";
            string nowstr = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            // Collects the dishes whose active limit has reached exactly 0 remaining.
            string sql = "SELECT OrderGuQing.*,BaseDish.DishName FROM OrderGuQing with(nolock) " +
                "INNER JOIN BaseDish with(nolock) ON OrderGuQing.DishID = BaseDish.UID WHERE OrderGuQing.DishNumber = 0 AND OrderGuQing.GQStartTime <= '" + nowstr + "' AND OrderGuQing.GQEndTime >= '" + nowstr + "'";

            DataTable temp = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
            foreach (DataRow row in temp.Rows)
            {

                // IDs are joined with commas and no duplicate check, so a dish with two such rows
                // appears twice; none gives an empty string.
                ret += ret.Length > 0 ? "," + row["DishID"].ToString() : row["DishID"].ToString();
            }
            return ret;
        }



        /// <summary>
        /// 为桌台开台消费项
        /// </summary>
        /// <param name="orderZhuoTai"></param>
        /// <param name="currentUser"></param>
        public static bool SetKaiTaiAutoConsumeForPad(Dictionary<string, object> orderZhuoTai, Dictionary<string, object> currentUser)
        {
            // Returns true without inserting anything when the desk cannot be found or has no
            // ZhuoTaiType, so callers treat that as success.
            string nowstr = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            BaseZhuoTai desk = GetBaseZhuoTai(orderZhuoTai["ZhuoTaiID"].ToString());
            if (desk == null)
            {
                return true;
            }
            if (string.IsNullOrWhiteSpace(desk.ZhuoTaiType))
            {
                return true;
            }
            try
            {
                // Reads the enabled dishes listed for the desk's ZhuoTaiType in the current user's
                // store; a StoreID that fails to parse throws here and ends in the catch,
                // returning false.
                string sql = "SELECT  BaseDish.*,BaseDishType.TypeName,BaseXiaoFeiLeiXingDetail.Type as xfType,BaseXiaoFeiLeiXingDetail.Number as xfNumber " +
                    "FROM  BaseXiaoFeiLeiXingDetail with(nolock) INNER JOIN BaseDish with(nolock) ON BaseXiaoFeiLeiXingDetail.DishID = BaseDish.UID " +
                    "INNER JOIN BaseDishType with(nolock) ON BaseDish.TypeID = BaseDishType.UID " +
                    "WHERE BaseDish.IsEnable = 1 AND BaseXiaoFeiLeiXingDetail.XFLXUID = '" + EscapeSqlValue(desk.ZhuoTaiType) + "' AND BaseXiaoFeiLeiXingDetail.StoreID = " + long.Parse(currentUser["StoreID"]?.ToString());
                DataTable tempZTD = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
                List<string> sqlLst = new List<string>();
                for (int i = 0; i < tempZTD.Rows.Count; i++)
                {
                    DataRow row = tempZTD.Rows[i];
                    Dictionary<string, object> newOrderZTDish = new Dictionary<string, object>();
                    newOrderZTDish["UID"] = CommonTool.GetGuid();
                    newOrderZTDish["StoreID"] = currentUser["StoreID"];
                    newOrderZTDish["OrderID"] = orderZhuoTai["OrderID"].ToString();
                    newOrderZTDish["OrderZhuoTaiID"] = orderZhuoTai["UID"].ToString();
                    newOrderZTDish["DishID"] = row["UID"].ToString();
                    newOrderZTDish["DishName"] = row["DishName"].ToString();
                    newOrderZTDish["DishTypeID"] = row["TypeID"].ToString();
                    newOrderZTDish["DishTypeName"] = row["TypeName"].ToString();
                    newOrderZTDish["UnitID"] = row["UnitID"].ToString();
                    newOrderZTDish["UnitName"] = row["UnitName"].ToString();
                    // Type 2 items are charged per person, taking the table's ZTPeopleNum as
                    // quantity; other types use the fixed xfNumber.
                    if (int.Parse(row["xfType"].ToString()) == 2)
                    {
                        newOrderZTDish["DishNum"] = decimal.Parse(orderZhuoTai["ZTPeopleNum"].ToString());
                    }
                    else
                    {
                        newOrderZTDish["DishNum"] = decimal.Parse(row["xfNumber"].ToString());
                    }
                    newOrderZTDish["DishTuiCaiNum"] = 0;
                    newOrderZTDish["DishZengSongNum"] = 0;
                    // Dishes flagged ChangeWeight start with DishNumOK false, so their quantity is
                    // marked as not yet confirmed.
                    if (CommonTool.ConvertToBool(row["ChangeWeight"]))
                    {
                        newOrderZTDish["DishNumOK"] = false;
                    }
                    else
                    {
                        newOrderZTDish["DishNumOK"] = true;
                    }
                    newOrderZTDish["DishTZS"] = 0;
                    newOrderZTDish["DishPrice"] = decimal.Parse(row["SalePrice"].ToString());
                    newOrderZTDish["DishVIPPrice"] = decimal.Parse(row["MemberPrice"].ToString());
                    newOrderZTDish["DishWebPrice"] = decimal.Parse(row["WebPrice"].ToString());
                    newOrderZTDish["DishZuoFaMoney"] = 0;
                    // Total is price times quantity plus method money, which is 0 here, e.g. 4
                    // people at price 3 give 12; paid equals total with no discount.
                    newOrderZTDish["DishTotalMoney"] = decimal.Parse(newOrderZTDish["DishPrice"].ToString()) * decimal.Parse(newOrderZTDish["DishNum"].ToString()) + decimal.Parse(newOrderZTDish["DishZuoFaMoney"].ToString());
                    newOrderZTDish["DishZheKouMoney"] = 0;
                    newOrderZTDish["DishPaidMoney"] = decimal.Parse(newOrderZTDish["DishTotalMoney"].ToString());
                    newOrderZTDish["DishCostMoney"] = decimal.Parse(row["CostMoney"].ToString());
                    newOrderZTDish["DishTiChengMoney"] = !Equals(row["TiChengPrice"], null) ? row["TiChengPrice"] : 0;
                    newOrderZTDish["DishStatusDesc"] = "";
                    newOrderZTDish["DishStatusID"] = 1;
                    newOrderZTDish["WaiterID"] = currentUser["UID"];
                    newOrderZTDish["WaiterName"] = currentUser["TrueName"];
                    newOrderZTDish["IsPackage"] = row["IsPackage"];
                    newOrderZTDish["BatchID"] = 1;
                    newOrderZTDish["DishDisplayOrder"] = 1;
                    newOrderZTDish["ShangCaiShiJian"] = nowstr;
                    newOrderZTDish["IsHuaCai"] = false;
                    string dishNum, batch;

                    // Each row asks for its own HuaCai number and uses "0000" when none can be
                    // generated.
                    if (GenerateHuaCaiNum(out dishNum, out batch))
                    {
                        newOrderZTDish["HuaCaiNum"] = dishNum;
                    }
                    else
                    {
                        newOrderZTDish["HuaCaiNum"] = "0000";
                    }
                    newOrderZTDish["IsTemp"] = row["IsTemp"];
                    newOrderZTDish["ZuoFaIDs"] = "";
                    newOrderZTDish["ZuoFaNames"] = "";
                    newOrderZTDish["KouWeiIDS"] = "";
                    newOrderZTDish["KouWeiNames"] = "";

                    // Memo1 is set to "4" on every row added here, and Memo2 copies the dish's
                    // ChangeZuofa flag as "1" or "0".
                    newOrderZTDish["Memo1"] = "4";
                    newOrderZTDish["Memo2"] = CommonTool.ConvertToBool(row["ChangeZuofa"]) ? "1" : "0";
                    newOrderZTDish["Memo3"] = "";//用于标记下单时是否套打的菜品
                    newOrderZTDish["Memo4"] = "";

                    newOrderZTDish["AddUser"] = currentUser["UID"];
                    newOrderZTDish["AddTime"] = nowstr;
                    newOrderZTDish["UpdateUser"] = currentUser["UID"];
                    newOrderZTDish["UpdateTime"] = nowstr;
                    // Each new row is serialized to JSON, and all rows are passed to one Insert
                    // call on OrderZhuoTaiDish.
                    sqlLst.Add(JsonTool.Serialize(newOrderZTDish));
                }
                if (sqlLst.Count > 0)
                {
                    return DataManager.Instance.Insert("OrderZhuoTaiDish", sqlLst.ToArray());
                }
                else
                {
                    return true;
                }

            }
            catch (Exception ex)
            {
                // Any exception while reading, building or inserting is logged and reported as
                // false.
                Log.WriteLog("QianTai setKaiTaiAutoConsume():\r\n" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Doubles each single quote so a value fits inside a quoted SQL literal, e.g. a'b becomes
        /// a''b; null is returned unchanged.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
