/*
 * Serves a mobile ordering client: it lists the active dishes on a table as JSON, marks one dish
 * or a whole table with a CuiCai or QiCai notice, returns or gifts dish quantities, refunds a
 * finished order, links a member card to an order, and prints table slips. Most methods find their
 * rows with SQL strings or DataTool queries and leave business rules to QianTai. They call
 * PrintMethod only after the database work reports success, and several catch exceptions and
 * return "" or false. The refund path holds a shared lock and runs each step on one command inside
 * a single transaction that is committed only after the last step passes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Com.Dalvedex.Business;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Com.Dalvedex.Print;

namespace Com.Dalvedex.Service.Interface
{
    public partial class MobileInterface
    {
        /// <summary>
        /// Builds a flat JSON array of the status-1 dishes on a table. Top-level rows come newest
        /// first, and each package row is followed directly by its own status-1 children, so a
        /// client can group them by position as well as by orderztdishid. Both "no open table" and
        /// any exception produce "", so an empty array ("[]") only means the table has no matching
        /// dishes.
        /// </summary>
        public string GetYiSongOrderZhuoTaiDish(string zhuoTaiID)
        {
            try
            {
                // Resolves the physical table ID to its current OrderZhuoTai record; its UID is
                // the key used in the dish query below.
                var allInfo = QianTai.GetOrderZhuoTaiBaseZhuoTaiID(zhuoTaiID);
                if (allInfo is null)
                {
                    return "";
                }

                // The ParentID test keeps only top-level rows. Package contents live in a separate
                // detail table and are added in the inner loop, so they are not listed twice.
                var dtOrderDish = Common.DataTool.GetTable("OrderZhuoTaiDish",
                    "DishStatusID=1 AND OrderZhuoTaiID = '" + allInfo["UID"] + "' AND IFNULL(ParentID,'') = ''",
                    "AddTime DESC");
                IList<Dictionary<string, object>> resultList = new List<Dictionary<string, object>>();
                foreach (DataRow odRow in dtOrderDish.Rows)
                {
                    Dictionary<string, object> dishDic = new Dictionary<string, object>();
                    dishDic.Add("orderid", odRow["OrderID"]);
                    dishDic.Add("orderztid", odRow["OrderZhuoTaiID"]);
                    dishDic.Add("orderztdishid", odRow["UID"]);
                    // Blank for top-level dishes; package children put their detail row UID here
                    // (see pkDic below), which together with IfScomb tells the two kinds apart.
                    dishDic.Add("orderscombdetailid", "");
                    dishDic.Add("dishID", odRow["DishID"]);
                    dishDic.Add("lsdishName", odRow["DishName"]);
                    dishDic.Add("dishprice", odRow["DishPrice"]);
                    // dealPrice is filled with the same DishPrice value, so both keys always match
                    // in this output.
                    dishDic.Add("dealPrice", odRow["DishPrice"]);
                    dishDic.Add("vipPrice", odRow["DishVIPPrice"]);
                    dishDic.Add("tzs", odRow["DishTZS"]);
                    dishDic.Add("dishnum", odRow["DishNum"]);
                    dishDic.Add("dishstatus", odRow["DishStatusID"]);
                    dishDic.Add("DishTuiCaiNum", odRow["DishTuiCaiNum"]);
                    dishDic.Add("DishZengSongNum", odRow["DishZengSongNum"]);
                    // Package parents are flagged "1"; every child row below is written as "0", so
                    // only top-level rows claim to be packages.
                    dishDic.Add("IfScomb", Common.CommonTool.ConvertToBool(odRow["IsPackage"]) ? "1" : "0");
                    dishDic.Add("DishTypeName", odRow["DishTypeName"]);
                    dishDic.Add("CaiWuLeiXingID", "");
                    dishDic.Add("CaiWuLeiXingName", "");
                    dishDic.Add("DishDesc", odRow["DishStatusDesc"]);
                    dishDic.Add("HY_Guid", "");
                    dishDic.Add("HY_Name", "");
                    dishDic.Add("DishNumOK", odRow["DishNumOK"]);
                    dishDic.Add("DishUnit", odRow["UnitName"]);
                    dishDic.Add("ifadddish", 0);
                    dishDic.Add("adddishguid", "");
                    // Whole minutes since the dish was added, rounded by Convert.ToInt32 to the
                    // nearest integer (a midpoint goes to the even value). For example, 37 min 40
                    // s gives 37.67 and is sent as "38".
                    double timeDiff = DateTime.Now.Subtract(Convert.ToDateTime(odRow["AddTime"])).TotalMinutes;
                    dishDic.Add("shangcaishijian", Convert.ToInt32(timeDiff).ToString());
                    dishDic.Add("waitername", odRow["WaiterName"]);
                    // Stored ID and name lists carry surrounding commas; Trim(',') strips only the
                    // ends, so ",3,7," becomes "3,7" and inner separators stay.
                    dishDic.Add("zuofaid", odRow["ZuoFaIDs"].ToString().Trim(','));
                    dishDic.Add("zuofaname", odRow["ZuoFaNames"].ToString().Trim(','));
                    dishDic.Add("pricezuofa", odRow["DishZuoFaMoney"]);
                    dishDic.Add("kouweiid", odRow["KouWeiIDS"].ToString().Trim(','));
                    dishDic.Add("kouweiname", odRow["KouWeiNames"].ToString().Trim(','));
                    dishDic.Add("IsHuaCai", odRow["IsHuaCai"]);
                    dishDic.Add("DishPaidMoney", odRow["DishPaidMoney"]);
                    dishDic.Add("DishTotalMoney", odRow["DishTotalMoney"]);
                    resultList.Add(dishDic);

                    // Only rows whose IsPackage converts to true are expanded; their children are
                    // appended right after the parent entry.
                    if (Common.CommonTool.ConvertToBool(odRow["IsPackage"]))
                    {
                        foreach (var pkDish in QianTai.GetOrderPackageDishList(odRow["UID"].ToString(), ""))
                        {
                            // Children whose status is not 1 are skipped. A non-integer status
                            // makes int.Parse throw, and the outer catch then turns the whole call
                            // into "".
                            if (int.Parse(pkDish["DishStatusID"].ToString()) != 1)
                            {
                                continue;
                            }

                            // Child entries use the same keys as parents with these differences:
                            // no vipPrice, DishPaidMoney or DishTotalMoney, a fixed pricezuofa of
                            // 0, and IsHuaCai read from the IfHuaCai column.
                            Dictionary<string, object> pkDic = new Dictionary<string, object>();
                            pkDic.Add("orderid", pkDish["OrderID"]);
                            pkDic.Add("orderztid", pkDish["OrderZhuoTaiID"]);
                            pkDic.Add("orderztdishid", pkDish["OrderZhuoTaiDishID"]);
                            pkDic.Add("orderscombdetailid", pkDish["UID"]);
                            pkDic.Add("dishID", pkDish["DishID"]);
                            pkDic.Add("lsdishName", pkDish["DishName"]);
                            pkDic.Add("dishprice", pkDish["DishPrice"]);
                            pkDic.Add("dealPrice", pkDish["DishPrice"]);
                            pkDic.Add("tzs", pkDish["DishTZS"]);
                            pkDic.Add("dishnum", pkDish["DishNum"]);
                            pkDic.Add("dishstatus", pkDish["DishStatusID"]);
                            pkDic.Add("DishTuiCaiNum", pkDish["DishTuiCaiNum"]);
                            pkDic.Add("DishZengSongNum", pkDish["DishZengSongNum"]);
                            pkDic.Add("IfScomb", "0");
                            pkDic.Add("DishTypeName", pkDish["DishTypeName"]);
                            pkDic.Add("CaiWuLeiXingID", "");
                            pkDic.Add("CaiWuLeiXingName", "");
                            pkDic.Add("DishDesc", pkDish["DishStatusDesc"]);
                            pkDic.Add("HY_Guid", "");
                            pkDic.Add("HY_Name", "");
                            pkDic.Add("DishNumOK", pkDish["DishNumOK"]);
                            pkDic.Add("DishUnit", pkDish["UnitName"]);
                            pkDic.Add("ifadddish", 0);
                            pkDic.Add("adddishguid", "");
                            double pktimeDiff = DateTime.Now.Subtract(Convert.ToDateTime(pkDish["AddTime"]))
                                .TotalMinutes;
                            pkDic.Add("shangcaishijian", Convert.ToInt32(pktimeDiff).ToString());
                            pkDic.Add("waitername", pkDish["WaiterName"]);
                            pkDic.Add("zuofaid", pkDish["ZuoFaIDs"].ToString().Trim(','));
                            pkDic.Add("zuofaname", pkDish["ZuoFaNames"].ToString().Trim(','));
                            pkDic.Add("pricezuofa", 0);
                            pkDic.Add("kouweiid", pkDish["KouWeiIDS"].ToString().Trim(','));
                            pkDic.Add("kouweiname", pkDish["KouWeiNames"].ToString().Trim(','));
                            pkDic.Add("IsHuaCai", pkDish["IfHuaCai"]);
                            resultList.Add(pkDic);
                        }
                    }
                }

                return JsonTool.Serialize(resultList);
            }
            catch (Exception ex)
            {
                Log.WriteLog("MobileInterface GetYiSongOrderZhuoTaiDish() : \r\n" + ex.ToString());
                return "";
            }
        }
        /// <summary>
        /// Returns the status-1 package detail rows of one ordered dish as JSON. Single quotes in
        /// the ID are doubled before it is embedded. There is no try/catch, so query errors reach
        /// the caller.
        /// </summary>
        public string GetYiSongOrderPackageDish(string orderZhuoTaiDishID)
        {
            return SqlLiteHelper.DateTableToJson(Common.DataTool.GetTable("OrderPackageDishDetail",
                "DishStatusID=1 AND OrderZhuoTaiDishID = '" + orderZhuoTaiDishID?.Replace("'", "''") + "'"), false);
        }

        /// <summary>
        /// Same as CuiCaiNew, acting as the currently logged-in user.
        /// </summary>
        public bool CuiCai(string orderZTDishID, string fullTable)
        {
            return CuiCaiNew(orderZTDishID, fullTable, UserManager.CurrentUserID);
        }

        /// <summary>
        /// Applies the CuiCai notice to one ordered dish or, when fullTable is "1", to every
        /// status-1 dish and package item of that dish's OrderZhuoTai. For each affected row it
        /// first inserts a notice record, then stamps the row, then tags the table state. All of
        /// this runs as one ExecuteBatch, and a slip is printed only if the batch succeeds. It
        /// returns false when the dish is not found or on any exception.
        /// </summary>
        public bool CuiCaiNew(string orderZTDishID, string fullTable, string opID)
        {
            try
            {
                // An unknown or null opID falls back to the current user, so opUser.UID and
                // TrueName below always have a source.
                SysGroupUser opUser = QianTai.GetGroupUser(opID);
                if (Equals(opUser, null))
                {
                    opUser = UserManager.CurrentUser;
                }

                // The join adds the table's name and ID, which are needed for the printed slip and
                // the SysTableState update. IFNULL turns missing values into '' rather than null.
                string sql =
                    "SELECT OrderZhuoTaiDish.*,IFNULL(OrderZhuoTai.ZhuoTaiName,'') AS ZhuoTaiName,IFNULL(OrderZhuoTai.ZhuoTaiID,'') AS ZhuoTaiID FROM OrderZhuoTaiDish with(nolock) INNER JOIN OrderZhuoTai with(nolock) ON OrderZhuoTai.UID = OrderZhuoTaiDish.OrderZhuoTaiID WHERE OrderZhuoTaiDish.UID ='" + orderZTDishID?.Replace("'", "''") + "'";
                DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql);
                Dictionary<string, object> odDish = null;
                // Only the first returned row is used; no row leaves odDish null and ends the call
                // with false.
                if (dt.Rows.Count > 0)
                {
                    odDish = EntityTool.ToDictionary(dt.Rows[0]);
                }

                if (Equals(null, odDish))
                {
                    return false;
                }

                // One timestamp is shared by every statement, so the notice records and the
                // updated rows carry an identical AddTime or UpdateTime. The 'T' in the format is
                // a literal separator.
                string sysNow = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                List<string> sqlList = new List<string>();
                // Only the exact string "1" selects whole-table mode; any other value selects the
                // single-dish branch.
                if (fullTable == "1")
                {
                    // The insert must come before the matching UPDATE: it copies the row's current
                    // DishStatusDesc into LastNotice, using '即' when that is empty. Running it
                    // after the update would record '催' as the previous notice.
                    sqlList.Add(
                        "INSERT INTO OrderDishNoticeRecords(StoreID, OrderID, OrderZhuoTaiDishID,OrderPackageDishID, Notice, LastNotice, Bak, AddTime, AddUser) SELECT StoreID,OrderID,UID,'','催',case when DishStatusDesc = '' then '即' else DishStatusDesc end,'','" +
                        sysNow + "','" + opUser.UID +
                        "' FROM OrderZhuoTaiDish WHERE OrderZhuoTaiID = '" + odDish["OrderZhuoTaiID"] +
                        "' AND DishStatusID = 1");
                    // Package items are matched on the detail table's own OrderZhuoTaiID, so
                    // whole-table mode covers items of every package on the table.
                    // OrderPackageDishID gets the item UID, while top-level records leave it ''.
                    sqlList.Add(
                        "INSERT INTO OrderDishNoticeRecords(StoreID, OrderID, OrderZhuoTaiDishID,OrderPackageDishID, Notice, LastNotice, Bak, AddTime, AddUser) SELECT StoreID,OrderID,OrderZhuoTaiDishID,UID,'催',case when DishStatusDesc = '' then '即' else DishStatusDesc end,'','" +
                        sysNow + "','" + opUser.UID +
                        "' FROM OrderPackageDishDetail WHERE OrderZhuoTaiID = '" + odDish["OrderZhuoTaiID"] +
                        "' AND DishStatusID = 1");
                    sqlList.Add(
                        "UPDATE OrderZhuoTaiDish SET DishStatusDesc = '催',UpdateTime = '" + sysNow + "',UpdateUser = '" +
                        opUser.UID + "' Where OrderZhuoTaiID = '" + odDish["OrderZhuoTaiID"] +
                        "' AND DishStatusID = 1");
                    sqlList.Add(
                        "UPDATE OrderPackageDishDetail SET DishStatusDesc = '催',UpdateTime = '" + sysNow +
                        "',UpdateUser = '" +
                        opUser.UID + "' Where OrderZhuoTaiID = '" + odDish["OrderZhuoTaiID"] +
                        "' AND DishStatusID = 1");
                }
                else
                {
                    // In single-dish mode rows are matched by UID or by parent dish with no
                    // DishStatusID filter, unlike the whole-table branch above.
                    sqlList.Add(
                        "INSERT INTO OrderDishNoticeRecords(StoreID, OrderID, OrderZhuoTaiDishID,OrderPackageDishID, Notice, LastNotice, Bak, AddTime, AddUser) SELECT StoreID,OrderID,UID,'','催',case when DishStatusDesc = '' then '即' else DishStatusDesc end,'','" +
                        sysNow + "','" + opUser.UID + "' FROM OrderZhuoTaiDish WHERE UID = '" +
                        odDish["UID"] + "'");
                    sqlList.Add(
                        "INSERT INTO OrderDishNoticeRecords(StoreID, OrderID, OrderZhuoTaiDishID,OrderPackageDishID, Notice, LastNotice, Bak, AddTime, AddUser) SELECT StoreID,OrderID,OrderZhuoTaiDishID,UID,'催',case when DishStatusDesc = '' then '即' else DishStatusDesc end,'','" +
                        sysNow + "','" + opUser.UID + "' FROM OrderPackageDishDetail WHERE OrderZhuoTaiDishID = '" +
                        odDish["UID"] + "'");
                    sqlList.Add(
                        "UPDATE OrderZhuoTaiDish SET DishStatusDesc = '催',UpdateTime = '" + sysNow + "',UpdateUser = '" +
                        opUser.UID + "' Where UID = '" + odDish["UID"] + "'");
                    sqlList.Add(
                        "UPDATE OrderPackageDishDetail SET DishStatusDesc = '催',UpdateTime = '" + sysNow +
                        "',UpdateUser = '" +
                        opUser.UID + "' Where OrderZhuoTaiDishID = '" + odDish["UID"] + "'");
                }
                // Runs in both modes and marks the physical table's state. ZhuoTaiID may be ''
                // when the join found no table ID, and then no SysTableState row matches.
                sqlList.Add("UPDATE SysTableState SET TongzhiDan = '催' WHERE TableID = '" + odDish["ZhuoTaiID"] + "'");

                // Printing depends on this result; a failed batch returns false and prints
                // nothing.
                bool bjs = DataManager.Instance.ExecuteBatch(sqlList.ToArray());
                if (bjs)
                {
                    PrintMethod pm = new PrintMethod();
                    // The label for the slip: the fixed whole-table text, or the trimmed dish name
                    // in brackets. For example, DishName " Soup " gives "【Soup】催菜".
                    string curDishName = fullTable == "1" ? "整桌催菜" : "【" + odDish["DishName"].ToString().Trim() + "】催菜";
                    if (fullTable.Equals("1"))
                    {
                        // A whole-table slip is generated only when the table name is non-blank,
                        // but PrintIt below is still called either way.
                        if (!string.IsNullOrWhiteSpace(odDish["ZhuoTaiName"].ToString()))
                        {
                            pm.GenerateTongZhiDan("催菜通知单", odDish["ZhuoTaiName"].ToString().Trim(), curDishName, opUser.TrueName);
                        }
                    }
                    else
                    {
                        // The single-dish overload receives the whole odDish row so it can read
                        // dish fields itself.
                        pm.GenerateTongZhiDan(odDish["OrderZhuoTaiID"].ToString(), "催菜通知单", curDishName, odDish, false, opUser.TrueName);
                    }

                    pm.PrintIt();
                }

                return bjs;
            }
            catch (Exception ex)
            {
                Log.WriteLog("MobileInterface CuiCai() : \r\n" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Same as QiCaiNew, acting as the currently logged-in user.
        /// </summary>
        public bool QiCai(string orderZTDishID, string fullTable)
        {
            return QiCaiNew(orderZTDishID, fullTable, UserManager.CurrentUserID);
        }

        /// <summary>
        /// Mirrors CuiCaiNew step for step with the notice text '起菜' instead of '催'. The one other
        /// difference is that the whole-table slip passes the table name without Trim.
        /// </summary>
        public bool QiCaiNew(string orderZTDishID, string fullTable, string opID)
        {
            try
            {
                SysGroupUser opUser = QianTai.GetGroupUser(opID);
                if (Equals(opUser, null))
                {
                    opUser = UserManager.CurrentUser;
                }

                string sql =
                   "SELECT OrderZhuoTaiDish.*,IFNULL(OrderZhuoTai.ZhuoTaiName,'') AS ZhuoTaiName,IFNULL(OrderZhuoTai.ZhuoTaiID,'') AS ZhuoTaiID FROM OrderZhuoTaiDish with(nolock) INNER JOIN OrderZhuoTai with(nolock) ON OrderZhuoTai.UID = OrderZhuoTaiDish.OrderZhuoTaiID WHERE OrderZhuoTaiDish.UID ='" + orderZTDishID?.Replace("'", "''") + "'";
                DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql);
                Dictionary<string, object> odDish = null;
                // As in CuiCaiNew, only the first matching row is used, and no row makes the call
                // return false.
                if (dt.Rows.Count > 0)
                {
                    odDish = EntityTool.ToDictionary(dt.Rows[0]);
                }

                if (odDish == null)
                {
                    return false;
                }

                string sysNow = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                List<string> sqlList = new List<string>();
                if (fullTable == "1")
                {
                    // As in CuiCaiNew, each notice insert is listed ahead of the UPDATE so
                    // LastNotice captures the previous DishStatusDesc, with '即' used when it is
                    // empty.
                    sqlList.Add(
                        "INSERT INTO OrderDishNoticeRecords(StoreID, OrderID, OrderZhuoTaiDishID,OrderPackageDishID, Notice, LastNotice, Bak, AddTime, AddUser) SELECT StoreID,OrderID,UID,'','起菜',case when DishStatusDesc = '' then '即' else DishStatusDesc end,'','" + sysNow + "','" + opUser.UID +
                        "' FROM OrderZhuoTaiDish WHERE OrderZhuoTaiID = '" + odDish["OrderZhuoTaiID"] + "' AND DishStatusID = 1");
                    sqlList.Add(
                        "INSERT INTO OrderDishNoticeRecords(StoreID, OrderID, OrderZhuoTaiDishID,OrderPackageDishID, Notice, LastNotice, Bak, AddTime, AddUser) SELECT StoreID,OrderID,OrderZhuoTaiDishID,UID,'起菜',case when DishStatusDesc = '' then '即' else DishStatusDesc end,'','" + sysNow + "','" + opUser.UID +
                        "' FROM OrderPackageDishDetail WHERE OrderZhuoTaiID = '" + odDish["OrderZhuoTaiID"] + "' AND DishStatusID = 1");
                    sqlList.Add("UPDATE OrderZhuoTaiDish SET DishStatusDesc = '起菜',UpdateTime = '" + sysNow + "',UpdateUser = '" + opUser.UID + "' Where OrderZhuoTaiID = '" +
                                odDish["OrderZhuoTaiID"] + "' AND DishStatusID = 1");
                    sqlList.Add("UPDATE OrderPackageDishDetail SET DishStatusDesc = '起菜',UpdateTime = '" + sysNow + "',UpdateUser = '" + opUser.UID + "' Where OrderZhuoTaiID = '" +
                                odDish["OrderZhuoTaiID"] + "' AND DishStatusID = 1");
                }
                else
                {
                    sqlList.Add(
                        "INSERT INTO OrderDishNoticeRecords(StoreID, OrderID, OrderZhuoTaiDishID,OrderPackageDishID, Notice, LastNotice, Bak, AddTime, AddUser) SELECT StoreID,OrderID,UID,'','起菜',case when DishStatusDesc = '' then '即' else DishStatusDesc end,'','" + sysNow + "','" + opUser.UID + "' FROM OrderZhuoTaiDish WHERE UID = '" +
                        odDish["UID"] + "'");
                    sqlList.Add(
                        "INSERT INTO OrderDishNoticeRecords(StoreID, OrderID, OrderZhuoTaiDishID,OrderPackageDishID, Notice, LastNotice, Bak, AddTime, AddUser) SELECT StoreID,OrderID,OrderZhuoTaiDishID,UID,'起菜',case when DishStatusDesc = '' then '即' else DishStatusDesc end,'','" + sysNow + "','" + opUser.UID + "' FROM OrderPackageDishDetail WHERE OrderZhuoTaiDishID = '" +
                        odDish["UID"] + "'");
                    sqlList.Add("UPDATE OrderZhuoTaiDish SET DishStatusDesc = '起菜',UpdateTime = '" + sysNow + "',UpdateUser = '" + opUser.UID + "' Where UID = '" +
                                odDish["UID"] + "'");
                    sqlList.Add("UPDATE OrderPackageDishDetail SET DishStatusDesc = '起菜',UpdateTime = '" + sysNow + "',UpdateUser = '" + opUser.UID + "' Where OrderZhuoTaiDishID = '" +
                                odDish["UID"] + "'");
                }
                // Marks the table state with '起菜' in both modes.
                sqlList.Add("UPDATE SysTableState SET TongzhiDan = '起菜' WHERE TableID = '" + odDish["ZhuoTaiID"] + "'");

                bool bjs = DataManager.Instance.ExecuteBatch(sqlList.ToArray());
                if (bjs)
                {
                    PrintMethod pm = new PrintMethod();
                    // Produces "整桌起菜" for the whole table, or the trimmed dish name in brackets
                    // followed by 起菜.
                    string curDishName = fullTable == "1" ? "整桌起菜" : "【" + odDish["DishName"].ToString().Trim() + "】起菜";
                    if (fullTable.Equals("1"))
                    {
                        if (!string.IsNullOrWhiteSpace(odDish["ZhuoTaiName"].ToString()))
                        {
                            pm.GenerateTongZhiDan("起菜通知单", odDish["ZhuoTaiName"].ToString(), curDishName, opUser.TrueName);
                        }
                    }
                    else
                    {
                        pm.GenerateTongZhiDan(odDish["OrderZhuoTaiID"].ToString(), "起菜通知单", curDishName, odDish, false, opUser.TrueName);
                    }

                    pm.PrintIt();
                }

                return bjs;
            }
            catch (Exception ex)
            {
                Log.WriteLog("MobileInterface QiCai() : \r\n" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// tuicaiNum is parsed with decimal.Parse under the current culture, outside any try, so a
        /// null or non-numeric amount throws to the caller. The QianTai result is passed back
        /// through ToWebResult.
        /// </summary>
        public string tuiCai(string orderZTDishID, string tuicaiNum, string reason, string opID)
        {
            return QianTai.TuiDan(orderZTDishID, decimal.Parse(tuicaiNum), reason, opID).ToWebResult();
        }

        /// <summary>
        /// Note the argument order: QianTai takes reason before the user ID, the reverse of this
        /// method's signature.
        /// </summary>
        public bool returnAllDishesOnDesk(string orderZhuoTaiID, string zhuoTaiName, string userID, string reason)
        {
            return QianTai.ReturnAllDishesOnDesk(orderZhuoTaiID, zhuoTaiName, reason, userID);
        }

        /// <summary>
        /// Refunds a settled order in one transaction. It reverses settlement (FanJieSuan),
        /// refunds, returns all dishes, refreshes the order, re-checks settlement and finishes the
        /// order, all on one command. The transaction is committed only after FinishOrder succeeds,
        /// and only then are post-finish handlers run and the slips printed. Returns true only when
        /// the commit was reached.
        /// </summary>
        public bool setOrderRefund(string orderID)
        {
            bool isSuccess = false;
            // The order is read from HisOrderInfo, so only orders present in that table can be
            // refunded. A missing order returns false before the lock is taken.
            var exitingOrder = EntityTool.ToEntityList<OrderInfo>(DataManager.Instance.ExecuteQueryReturnTable("SELECT  *  FROM HisOrderInfo WHERE UID = '" + orderID?.Replace("'", "''") + "'"));
            if (exitingOrder.Count <= 0)
            {
                return false;
            }
            OrderInfo order = exitingOrder[0];
            string errormessage;
            // The shared lock object from DataManager serializes this transaction with any other
            // code that locks the same object.
            lock (DataManager.GetLockedTransObject())
            {
                IDbConnection conn = null;
                IDbTransaction trans = null;

                try
                {
                    conn = DataManager.Instance.GetConnection();
                    trans = conn.BeginTransaction();
                    IDbCommand cmd = conn.CreateCommand();
                    cmd.Transaction = trans;
                    // Each step reports failure through its return value and errormessage.
                    // Returning here still runs finally, which rolls back and closes the
                    // connection, but it skips the error log at the end of the method.
                    if (!QianTai.FanJieSuan(cmd, order.ToDictionary(), "手机一键退单", out errormessage))
                    {
                        return false;
                    }

                    if (!QianTai.Refund(cmd, orderID, out errormessage))
                    {
                        return false;
                    }

                    // Table names are joined with commas for the return slip. Tables A and B give
                    // "A,B", printed as "(退)A,B退菜 手机一键退单".
                    string zhuotaiNames = "";
                    if (QianTai.TuiCaiAll(cmd, orderID, "手机一键退单"))
                    {
                        foreach (var ztDic in QianTai.GetOrderZhuoTaiList(cmd, orderID))
                        {
                            if (!string.IsNullOrEmpty(zhuotaiNames))
                            {
                                zhuotaiNames += ",";
                            }

                            zhuotaiNames += ztDic["ZhuoTaiName"];
                        }
                    }
                    else
                    {
                        errormessage = "退菜失败";
                        return false;
                    }

                    // Both checks must pass before FinishOrder; each failure branch sets a message
                    // and falls through to the rollback in finally.
                    if (QianTai.UpdateOrderInfo(cmd, orderID) && QianTai.CheckJieSuan(cmd, orderID))
                    {
                        if (QianTai.FinishOrder(cmd, orderID, ""))
                        {
                            // The commit happens before the post-finish handlers and printing.
                            // isSuccess is set right after it, so an exception from those later
                            // calls is logged by the catch but neither rolls back nor changes the
                            // true result.
                            DataManager.Instance.CommitTrans(trans);
                            isSuccess = true;
                            QianTai.HandleAfterFinishOrder(orderID, false);
                            QianTai.UpdateHasJieBanData(order.BanCiHaoID);
                            PrintMethod pm = new PrintMethod();
                            pm.GenerateTongZhiDan("退菜通知单", "(退)" + zhuotaiNames + "退菜 手机一键退单");
                            pm.GenerateJieZhangDan(orderID, false, order.IsFromWeb, order.IsWaiMai, false, false);
                            pm.PrintIt();
                        }
                        else
                        {
                            errormessage = "未能完成结算";
                        }
                    }
                    else
                    {
                        errormessage = "数据异常";
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLog("QianTai FanJieSuan()   OrderID:" + orderID + " : \r\n" + ex.ToString());
                    errormessage = ex.Message;
                }
                finally
                {
                    // Rolls back only on failure and only when BeginTransaction was reached.
                    // CloseConnection runs in every case, even when conn is still null.
                    if (!isSuccess && !Equals(null, trans))
                    {
                        DataManager.Instance.RollbackTrans(trans);
                    }
                    DataManager.Instance.CloseConnection(conn);
                }
            }

            // Only failures that reach this point are logged here; the early returns inside the
            // lock leave the method before it.
            if (!isSuccess && !string.IsNullOrWhiteSpace(errormessage))
            {
                Log.WriteLog("MobileInterface setOrderRefund():\r\n" + errormessage);
            }
            return isSuccess;
        }

        /// <summary>
        /// Same pattern as tuiCai: the amount is parsed with decimal.Parse without a try, and the
        /// QianTai result goes through ToWebResult.
        /// </summary>
        public string zengCai(string orderZTDishID, string zengcaiNum, string reason, string opID)
        {
            return QianTai.ZengDan(orderZTDishID, decimal.Parse(zengcaiNum), reason, opID).ToWebResult();
        }

        /// <summary>
        /// Returns a HandleResult as JSON: ResultCode 1 with a message when the order is missing,
        /// otherwise ResultCode 0 with the member fields. The anonymous type's property names
        /// become the JSON keys.
        /// </summary>
        public string GetCurMemberInfoRelatedOrder(string orderID)
        {
            HandleResult result = new HandleResult();
            OrderInfo order = Common.EntityTool.GetEntity<OrderInfo>("UID = '" + orderID?.Replace("'", "''") + "'");
            if (Equals(null, order))
            {
                result.ResultCode = 1;
                result.Message = "未找到账单";
            }
            else
            {
                // The discount name comes from an OrderZheKou row whose BAK2 is not '0'; with no
                // such row the name is "".
                OrderZheKou orderZK = Common.EntityTool.GetEntity<OrderZheKou>("OrderID ='" + orderID?.Replace("'", "''") + "' AND BAK2 <> '0'");
                string zkName = !Equals(null, orderZK) ? orderZK.ZKName : "";
                var memberDto = new { bIsMember = order.IsMember, strCurMemberID = order.MemberID, strCurMemberName = order.MemberName, strCurZheKouName = zkName };
                result.ResultCode = 0;
                result.Data = memberDto;
            }
            return JsonTool.Serialize(result);
        }

        /// <summary>
        /// Links a member card to an open order. It checks in turn that the order exists, is not in
        /// the pay queue, has tables, and has no locked table. It then searches the member service
        /// using content. An exact single match updates and saves the order, and may apply the
        /// card's discount template. Several matches are returned as a list without changing the
        /// order. The early-failure results set only Message.
        /// </summary>
        public string MemberRelateOrder(string orderID, string content)
        {
            HandleResult result = new HandleResult();
            OrderInfo order = Common.EntityTool.GetEntity<OrderInfo>("UID= '" + orderID?.Replace("'", "''") + "'");
            if (Equals(null, order))
            {
                result.Message = "未找到指定的账单";
                return JsonTool.Serialize(result);
            }
            if (order.IsEnterPayQueue)
            {
                result.Message = "账单已封账";
                return JsonTool.Serialize(result);
            }
            var ztList = Common.EntityTool.GetEntityList<OrderZhuoTai>("OrderID='" + orderID?.Replace("'", "''") + "'");
            if (ztList.Count <= 0)
            {
                result.Message = "未找到账单关联的桌台";
                return JsonTool.Serialize(result);
            }
            foreach (OrderZhuoTai zt in ztList)
            {
                if (QianTai.IsLockedZhuoTai(zt.ZhuoTaiID))
                {
                    result.Message = "桌台【" + zt.ZhuoTaiName + "】已被锁定";
                    return JsonTool.Serialize(result);
                }
            }
            var obj = new { strSearch = content };
            // The search object is serialized, RSA-encrypted and sent as the params query value,
            // with 20000 as the timeout argument. This call sits before the try block, so only
            // failures after it become a message here.
            var postResult =
                   WebTool.GetHttpResult<List<Dictionary<string, object>>>(
                       Common.Settings.MemberUrl + "/AjaxHandler.ashx?methodName=GetMemberCardInterface&params=" + EncryptorManager.RSAEncrypt(JsonTool.Serialize(obj)), true, 20000);
            try
            {
                // When the request did not complete successfully, no branch runs and result is
                // serialized without a code or message set here.
                if (postResult.CompleteSuccess)
                {
                    var lsData = postResult.Data;
                    // The two bounds together mean exactly one match.
                    if (lsData.Count() > 0 && lsData.Count() <= 1)
                    {
                        var dic = lsData[0];
                        order.IsMember = true;
                        order.MemberID = dic["mcardno"].ToString().Trim();
                        order.MemberName = Common.CommonTool.ReplaceSpecialCh(dic["mcardmemtruename"].ToString().Trim());
                        // The card fields are read by key; a missing key or a non-numeric level
                        // throws. The catch then returns ResultCode 1 and the exception message.
                        order.MemberLevel = Convert.ToInt32(dic["memberDeskTagLevel"]);
                        // Keeps the first 10 characters of the trimmed value when it has at least
                        // 10, so a 19-character value keeps only its first 10; shorter values
                        // become "".
                        order.MergeTag = dic["mcardmembirth"].ToString().Trim().Length >= 10
                            ? dic["mcardmembirth"].ToString().Trim().Substring(0, 10)
                            : "";
                        order.BAK2 = dic["mcardmemberid"].ToString().Trim();
                        if (dic.ContainsKey("mcardphone"))
                        {
                            order.BAK3 = dic["mcardphone"].ToString().Trim();
                        }
                        // The update is attributed to the current user; no operator ID is taken by
                        // this method.
                        order.UpdateUser = UserManager.CurrentUserID;
                        order.UpdateTime = DateTime.Now;
                        // The member fields are saved before the discount step, so a missing
                        // template still leaves the order linked with ResultCode 0.
                        if (DataManager.Instance.ExecuteNonQuery(order.UpdateSql))
                        {
                            result.ResultCode = 0;
                            // A template is looked up only when the card's template ID is present,
                            // non-blank and not "-1". Otherwise zheKouName is not added to dic.
                            if (!Equals(null, dic["mcardzhekoutemid"]) &&
                                !string.IsNullOrWhiteSpace(dic["mcardzhekoutemid"].ToString()) && !string.Equals(dic["mcardzhekoutemid"].ToString().Trim(), "-1"))
                            {
                                BaseZheKouTemplate temp = Common.EntityTool.GetEntity<BaseZheKouTemplate>("UID = '" + dic["mcardzhekoutemid"].ToString().Replace("'", "''") + "'");
                                if (!Equals(null, temp))
                                {
                                    // zheKouName is written into the returned card data so the
                                    // client sees which template was applied to the order.
                                    dic["zheKouName"] = temp.TempName;
                                    QianTai.ApplyZheKou(order, temp.UID, true);
                                }
                                else
                                {
                                    dic["zheKouName"] = "";
                                }
                            }
                            result.Data = dic;
                        }
                        else
                        {
                            result.Message = "数据库错误";
                        }
                    }
                    else if (lsData.Count() > 0)
                    {
                        result.ResultCode = 0;
                        result.Data = lsData;
                    }
                    else
                    {
                        result.Message = "未获取到会员信息";
                    }
                }
            }
            catch (Exception err)
            {
                result.ResultCode = 1;
                result.Message = err.Message;
            }

            return JsonTool.Serialize(result);
        }

        /// <summary>
        /// Prints the slip for the table's current order, printNum times as parsed. The third
        /// argument is true only when IsPrintMobileKYDFromQianTaiPrinter is "0"; with the default
        /// "1" it is false. A bad printNum or any other failure is logged and returns false.
        /// </summary>
        public bool PrintKeYongDan(string zhuoTaiID, string printNum)
        {
            try
            {
                var allInfo = QianTai.GetOrderZhuoTaiBaseZhuoTaiID(zhuoTaiID);
                if (Equals(allInfo, null))
                {
                    return false;
                }

                PrintMethod pm = new PrintMethod();
                pm.GenerateKeYongDan(allInfo["UID"].ToString(), int.Parse(printNum),
                    Settings.GetSystemConfig("IsPrintMobileKYDFromQianTaiPrinter", "1").Equals("0"), true);
                pm.PrintIt();
                return true;
            }
            catch (Exception ex)
            {
                Log.WriteLog("MobileInterface PrintKeYongDan() : \r\n" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Records the reconciliation-slip state for the table's current order and does nothing
        /// when the table has no open order. When PrintDuiZhangDanRelateCloseOrder is "1" (the
        /// default is "0"), the order account is closed first. There is no try/catch, so errors
        /// reach the caller.
        /// </summary>
        public void FinishPrintDuiZhangDan(string zhuoTaiID)
        {
            var allInfo = QianTai.GetOrderZhuoTaiBaseZhuoTaiID(zhuoTaiID);
            if (Equals(allInfo, null))
            {
                return;
            }

            if (Settings.GetSystemConfig("PrintDuiZhangDanRelateCloseOrder", "0").Equals("1"))
            {
                QianTai.CloseOrderAccount(allInfo["OrderID"].ToString());
            }

            QianTai.RecordDuiZhangDanState(allInfo["OrderID"].ToString());
        }
    }
}
