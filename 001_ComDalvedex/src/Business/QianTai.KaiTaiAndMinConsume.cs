/*
 * Opens dining tables for orders, and keeps a minimum-spend service-fee dish in step with an
 * order's paid amount. All SQL is built by string concatenation and run through DataManager.
 * GetSqlsForMinConsume compares the order's actual money with a threshold and emits an insert,
 * update or delete of one fee dish row, followed by two order-total updates; CalMinConsume runs
 * that list as one batch. The multi-table KaiTai collects every insert, table-state reset,
 * auto-consume dish and preorder step into one list and executes it once at the end, so a failure
 * before that point writes nothing. KaiTaiBase instead runs each step inside an explicit
 * transaction under a shared lock, and commits only after every step succeeded.
 */
using System.Collections.Generic;
using System.Data;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Microsoft.Win32;
using System;
using System.Threading;

namespace Com.Dalvedex.Business
{
    /// <summary>
    /// 前台业务
    /// </summary>
    public partial class QianTai
    {
        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal, e.g. O'Neil
        /// becomes O''Neil; null is passed through, and C# string concatenation then inserts
        /// nothing for it.
        /// </summary>
        private static string SqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        #region 计算最低消费额

        /// <summary>
        /// Sums the minimum spend over every table row of the order, joined to its table
        /// definition. Each row adds MinMoney after Formatter.GetMoneyFormatter, and when
        /// MinXiaoFeiType is 1 that amount is first multiplied by the row's people count. Example:
        /// a type-0 table with 300 plus a type-1 table with 50 seating 4 gives 300 + 200 = 500. An
        /// order with no table rows yields 0.
        /// </summary>
        private static decimal GetMinConsume(string orderID)
        {
            string sql = "SELECT OrderZhuoTai.UID,BaseZhuoTai.MinMoney,BaseZhuoTai.MinXiaoFeiType,OrderZhuoTai.ZTPeopleNum " +
                "FROM OrderZhuoTai with(nolock) INNER JOIN BaseZhuoTai with(nolock) ON OrderZhuoTai.ZhuoTaiID = BaseZhuoTai.UID " +
                "WHERE OrderZhuoTai.OrderID = '" + SqlValue(orderID) + "'";
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
            decimal result = 0;
            foreach (DataRow dr in dt.Rows)
            {
                decimal unitMinPrice = Formatter.GetMoneyFormatter(Convert.ToDecimal(dr["MinMoney"]));
                if (Convert.ToInt32(dr["MinXiaoFeiType"]) == 1)
                {
                    unitMinPrice *= Convert.ToInt32(dr["ZTPeopleNum"]);
                }
                result += unitMinPrice;
            }
            return result;
        }

        /// <summary>
        /// 计算最低消费金额
        /// </summary>
        /// <param name="orderID"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public static bool CalMinConsume(string orderID, out string errorMessage)
        {
            errorMessage = "";
            // The service-fee dish definition supplies the DishID, type and unit columns of the
            // inserted fee row, so without it nothing can be built and the method fails before
            // reading the order.
            Dictionary<string, object> serviceFeeObj = GetServiceFeeObj();
            if (object.Equals(serviceFeeObj, null))
            {
                errorMessage = "因账单需要使用【服务费】，请先到设置模块维护系统类型！";
                return false;
            }

            // Loads the order by UID; the builder below reads its UID and money fields, so the
            // order must exist.
            OrderInfo orderInfo = EntityTool.GetEntity<OrderInfo>("UID='" + SqlValue(orderID) + "'", "");

            List<string> sqls = GetSqlsForMinConsume(orderInfo, serviceFeeObj);
            // An empty list means there is no shortfall and no fee row to remove, so nothing is
            // executed and the call counts as success.
            if (sqls.Count <= 0)
            {
                return true;
            }
            // All statements go in one ExecuteBatch call, so the fee-row change and the two
            // order-total updates are submitted together; the result is that call's return value.
            return DataManager.Instance.ExecuteBatch(sqls.ToArray());
        }

        /// <summary>
        /// 获得用于计算最低消费额的sql语句
        /// </summary>
        /// <param name="orderInfo"></param>
        /// <param name="serviceFeeObj"></param>
        /// <returns></returns>
        public static List<string> GetSqlsForMinConsume(OrderInfo orderInfo, Dictionary<string, object> serviceFeeObj)
        {
            // Builds the statements without executing them. Their order matters: the fee-row
            // statement comes first, then the total recomputation, then the derivation of actual
            // money that reads those totals.
            List<string> sqls = new List<string>();
            decimal minMoney = GetMinConsume(orderInfo.UID);
            // Finds the order's existing fee dish by the fixed name 服务费(最低消费); null means no fee
            // row has been added yet.
            OrderZhuoTaiDish zhuotaiDish = GetOrderDishSystemTypeBaseOrderID(orderInfo.UID, "服务费(最低消费)");
            // The threshold is the value from GetOrderMoneyRelatedMinConsume minus
            // OrderYouMianMoney and OrderMoLingMoney, then rounded. Example: 500 − 20 − 0 = 480.
            decimal currentFackPrice = Formatter.GetMoneyFormatter(GetOrderMoneyRelatedMinConsume(orderInfo.UID) - orderInfo.OrderYouMianMoney - orderInfo.OrderMoLingMoney);
            if (orderInfo.OrderShiJiMoney < currentFackPrice)
            {
                // The fee equals the shortfall: with a threshold of 480 and OrderShiJiMoney of
                // 400, the fee dish is priced at 80. That amount goes into every price, total and
                // paid column, with quantity 1.
                decimal minTotalMoney = Formatter.GetMoneyFormatter(currentFackPrice - orderInfo.OrderShiJiMoney);
                // The inserted fee row is attached to the first table row of the order, so the
                // order needs at least one table row or indexing [0] throws.
                List<OrderZhuoTai> orderZhuoTais = GetOrderZhuoTaiList(orderInfo.UID);
                string sql = "";
                string operateUserID = UserManager.CurrentUserID;
                string operateUserName = UserManager.CurrentUserName;
                // Timestamps are formatted as yyyy-MM-ddTHH:mm:ss text and embedded as quoted
                // literals.
                string operateTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                if (object.Equals(zhuotaiDish, null))//没有插入
                {
                    // The value list follows the column list position by position. The fee row
                    // gets quantity 1, DishZheKouMoney 0 and DishStatusID 1, and status 1 is what
                    // the total recomputation below sums, so the fee counts toward the order
                    // totals.
                    sql = "INSERT INTO  OrderZhuoTaiDish" +
                    "(UID, StoreID, OrderID, OrderZhuoTaiID, DishID," +
                    "DishName, DishTypeID, DishTypeName,UnitID, UnitName, DishNum, DishTuiCaiNum, DishZengSongNum, DishNumOK, DishTZS, DishPrice, DishVIPPrice, DishWebPrice, DishTotalMoney, DishZheKouMoney, DishPaidMoney," +
                    "DishZuoFaMoney, DishCostMoney,DishTiChengMoney, DishStatusDesc, DishStatusID, WaiterID, WaiterName," +
                    "IsPackage,BatchID,DishDisplayOrder, ShangCaiShiJian, IsHuaCai,HuaCaiNum, IsTemp, ZuoFaIDs, ZuoFaNames, KouWeiIDS," +
                    "KouWeiNames, Memo1, Memo2, Memo3, Memo4, AddUser, AddTime, UpdateUser, UpdateTime,SongDanUserName,SongDanTime)" +
                    " VALUES ('" + CommonTool.GetGuid() + "'," + UserManager.CurrentStoreID.ToString() + ",'" + SqlValue(orderInfo.UID) + "','" + SqlValue(orderZhuoTais[0].UID) + "'," +
                    "'" + SqlValue(serviceFeeObj["UID"]?.ToString()) + "','服务费(最低消费)','" + SqlValue(serviceFeeObj["TypeID"]?.ToString()) + "','" + SqlValue(serviceFeeObj["TypeName"]?.ToString()) + "','" + SqlValue(serviceFeeObj["UnitID"]?.ToString()) + "','" + SqlValue(serviceFeeObj["UnitName"]?.ToString()) + "'," +
                    "1,0,0,1,0," + minTotalMoney.ToString() + "," + minTotalMoney.ToString() + ","
                    + minTotalMoney.ToString() + "," + minTotalMoney.ToString() + ",0," + minTotalMoney.ToString() + ",0,0,0,'',1,'"
                    + SqlValue(operateUserID) + "','" + SqlValue(operateUserName) + "',0,1,1,'"
                    + operateTime + "',0,'0000',0,'','','','','"
                    + 11 + "','','','','" + SqlValue(operateUserID) + "','"
                    + operateTime + "','" + SqlValue(operateUserID) + "','"
                    + operateTime + "','" + SqlValue(operateUserName) + "','" + operateTime + "')";
                }
                else//已存在
                {
                    // Reprices the existing fee row to the new shortfall and resets its quantity
                    // to 1, leaving its status and other columns as they were.
                    sql = "UPDATE OrderZhuoTaiDish SET DishPrice = " + minTotalMoney.ToString()
                        + ",DishVIPPrice=" + minTotalMoney.ToString() + ",DishWebPrice=" + minTotalMoney.ToString()
                        + ",DishNum=1,DishTotalMoney=" + minTotalMoney.ToString() + ",DishPaidMoney=" + minTotalMoney.ToString()
                        + ",UpdateUser='" + SqlValue(operateUserID) + "',UpdateTime='" + operateTime + "' WHERE UID = '" + SqlValue(zhuotaiDish.UID) + "'";
                }
                sqls.Add(sql);
            }
            else//消费金额大于等于 补差价
            {
                // When the actual money already reaches the threshold, any existing fee row is
                // removed so that no surplus charge remains.
                if (!object.Equals(zhuotaiDish, null))//不为空
                {
                    sqls.Add("DELETE FROM OrderZhuoTaiDish WHERE UID = '" + SqlValue(zhuotaiDish.UID) + "'");
                }
                // Returns early without the order-total updates only when there is no fee row to
                // delete; after a delete the order totals are recalculated below.
                if (object.Equals(zhuotaiDish, null))
                {
                    return sqls;
                }
            }
            // Recomputes the original and discount totals from the order's dish rows with
            // DishStatusID 1, using 0 when none match, and clears OrderMoLingMoney. Rows with any
            // other status, such as the auto-consume rows inserted at table opening with status 0,
            // are not summed.
            string sqlOrderMoney1 = "UPDATE OrderInfo SET OrderYuanShiMoney=IFNULL((SELECT SUM(DishTotalMoney) FROM OrderZhuoTaiDish WHERE OrderZhuoTaiDish.OrderID=OrderInfo.UID AND DishStatusID = 1),0)" +
                ",OrderZheKouMoney=IFNULL((SELECT SUM(DishZheKouMoney) FROM OrderZhuoTaiDish WHERE OrderZhuoTaiDish.OrderID=OrderInfo.UID AND DishStatusID = 1),0),OrderMoLingMoney = 0 WHERE UID='" + SqlValue(orderInfo.UID) + "'";
            sqls.Add(sqlOrderMoney1);
            // Must follow the previous statement, because it derives OrderShiJiMoney from the
            // just-recomputed columns: original minus discount, OrderYouMianMoney, the now-zero
            // OrderMoLingMoney and OrderMemberMoney.
            string sqlOrderMoney2 = "UPDATE OrderInfo SET OrderShiJiMoney=OrderYuanShiMoney-OrderZheKouMoney-OrderYouMianMoney-OrderMoLingMoney-OrderMemberMoney WHERE UID='" + SqlValue(orderInfo.UID) + "'";
            sqls.Add(sqlOrderMoney2);
            return sqls;
        }
        #endregion
        #region 联台

        /// <summary>
        /// 生成联台标记
        /// </summary>
        /// <returns></returns>
        public static string GenerateLianTaiMark()
        {
            // Marks run from A through Z, then Z01, Z02 and onward. When no order has a mark the
            // query returns '@', the character just before 'A', so the single-character branch
            // below turns it into A.
            string maxLianTaiMark = "SELECT IFNULL(MAX(LianTaiMark),'@') LianTaiMark FROM OrderInfo with(nolock) ";
            string curMark = DataManager.Instance.ExecuteScalar(maxLianTaiMark) as string;

            // Reached only if the scalar is null, blank or not a string; in that case the first
            // mark, A, is returned.
            if (string.IsNullOrWhiteSpace(curMark))
            {
                return "A";
            }
            else if (object.Equals(curMark, "Z"))
            {
                // Z is the last single letter, so numbering switches to Z followed by a number
                // starting at 01.
                return "Z01";
            }
            else if (curMark.Length == 1)
            {
                // Single letters advance by character code: A becomes B, and @ becomes A.
                char mark = curMark[0];
                mark++;
                return mark.ToString();
            }
            else
            {
                // MAX compares text, so among numbered marks it need not return the highest number
                // (Z100 sorts below Z99). Every mark matching Z_% (Z followed by at least one
                // character) is therefore parsed, and the numeric maximum is kept.
                int temp = Convert.ToInt32(curMark.Substring(1));
                DataTable zMarks = DataManager.Instance.ExecuteQueryReturnTable("SELECT DISTINCT LianTaiMark FROM OrderInfo with(nolock) WHERE LianTaiMark LIKE 'Z_%'", null);
                foreach (DataRow zRow in zMarks.Rows)
                {
                    temp = Math.Max(temp, Convert.ToInt32(zRow["LianTaiMark"].ToString().Substring(1)));
                }
                temp++;
                // After the increment, numbers below 10 are padded to two digits: 6 gives Z06, 12
                // gives Z12 and 100 gives Z100.
                if (temp < 10)
                {
                    return "Z" + temp.ToString().PadLeft(2, '0');
                }
                else
                {
                    return "Z" + temp.ToString();
                }
            }
        }

        #endregion
        #region 开台

        /// <summary>
        /// Opens several tables under one order. Every statement is collected into sqlList and
        /// executed by a single ExecuteBatch call at the end. Any exception, including step
        /// failures raised as exceptions inside the loop, is logged and turned into false with its
        /// message; in that case nothing has been executed.
        /// </summary>
        public static bool KaiTai(OrderInfo order, List<OrderZhuoTai> orderZhuoTaiList, SysGroupUser user, out string errorMsg, bool isNeedAutoConsum = true)
        {
            errorMsg = "";
            try
            {
                List<string> sqlList = new List<string>();

                if (object.Equals(null, user))
                {
                    errorMsg = "未找到操作员";
                    return false;
                }

                // The order row is inserted, with IsMerge set to true and a new LianTaiMark, only
                // when at least one table row is passed.
                if (orderZhuoTaiList.Count > 0)
                {
                    order.IsMerge = true;
                    order.LianTaiMark = GenerateLianTaiMark();
                    sqlList.Add(order.InsertSql);
                }

                foreach (var orderZhurTai in orderZhuoTaiList)
                {
                    // Each table row is bound to this order before its insert text and
                    // auto-consume rows are built, since AddKaiTaiAutoConsumeSql copies OrderID
                    // from the table row.
                    if (!Object.Equals(orderZhurTai.OrderID, order.UID))
                    {
                        orderZhurTai.OrderID = order.UID;
                    }
                    sqlList.Add(orderZhurTai.InsertSql);
                    // Deleting the table's state row first leaves one state row per table after
                    // the insert. That row is marked TableState.Open, unlocked and unsettled, with
                    // the order's AddUser as creator.
                    sqlList.Add("DELETE FROM SysTableState WHERE TableID = '" + SqlValue(orderZhurTai.ZhuoTaiID) + "'");
                    sqlList.Add(string.Format("INSERT  INTO  SysTableState(UID, TableID, IsLock, IsSettlement, TableState, TongzhiDan, StoreID, Memo1, Memo2, AddTime, AddUser, UpdateTime, UpdateUser) VALUES('{0}','{1}',0,0,{2},'',{3},'','','{4}','{5}','{4}','{5}')",
                        Guid.NewGuid().ToString("N"), SqlValue(orderZhurTai.ZhuoTaiID), (int)TableState.Open, order.StoreID,
                        DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"), SqlValue(order.AddUser)));
                    if (isNeedAutoConsum)
                    {
                        string errMsg;
                        // A failure here throws, which skips the batch, so none of the collected
                        // statements run.
                        bool isSuccess = AddKaiTaiAutoConsumeSql(orderZhurTai, user, sqlList, out errMsg);

                        if (!isSuccess)
                        {
                            throw new Exception("添加开台消费品操作失败。原因：\r\n" + errMsg);
                        }
                    }
                    if (!string.IsNullOrWhiteSpace(order.PreordainID))
                    {
                        // This update is part of the batch below, and it is added again for every
                        // table in the list.
                        sqlList.Add("Update HisPreordain SET Status = 3,UpdateTime='" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") +
                                "',UpdateUser='" + SqlValue(order.AddUser) + "' WHERE UID = '" + SqlValue(order.PreordainID) + "'");

                        // Preorder dish statements are appended for this table; false from the
                        // helper aborts the whole batch the same way.
                        if (!AddPreordainDishSql(orderZhurTai, order.PreordainID, user, sqlList))
                        {
                            throw new Exception("添加预点品项报错");
                        }
                    }
                }

                if (!DataManager.Instance.ExecuteBatch(sqlList.ToArray()))
                {
                    throw new Exception("开台操作失败。");
                }

                // Runs only after the batch succeeded, queuing the order for a desk-state upload.
                UploadDeskState.GetInstance().AddToUploadList(order.UID);

                return true;
            }
            catch (Exception ex)
            {
                Log.WriteLog("QianTai KaiTai():" + ex.ToString());
                errorMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Appends insert statements for the dishes that a table's consumption type adds when the
        /// table is opened. Returns true without adding anything when the table definition is
        /// missing or has no ZhuoTaiType. Query or parsing errors are logged and reported as false
        /// with the message; statements already appended for earlier rows stay in the list.
        /// </summary>
        public static bool AddKaiTaiAutoConsumeSql(OrderZhuoTai orderZhuoTai, SysGroupUser currentUser, List<string> sqlList, out string errorMsg)
        {
            string now = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            errorMsg = "";
            BaseZhuoTai zhuotai = EntityTool.GetEntity<BaseZhuoTai>("UID = '" + SqlValue(orderZhuoTai.ZhuoTaiID) + "'", "");
            if (object.Equals(zhuotai, null))
            {
                return true;
            }
            if (object.Equals(zhuotai.ZhuoTaiType, null) || string.IsNullOrEmpty(zhuotai.ZhuoTaiType))
            {
                return true;
            }
            try
            {
                // Selects enabled dishes listed under the table's consumption type for the user's
                // store, together with the dish type name and the detail's Type and Number.
                string sqlXiaoFeiDetail = "SELECT  BaseDish.*,BaseDishType.TypeName,BaseXiaoFeiLeiXingDetail.Type as xfType,BaseXiaoFeiLeiXingDetail.Number as xfNumber " +
                    "FROM  BaseXiaoFeiLeiXingDetail with(nolock) INNER JOIN BaseDish with(nolock) ON BaseXiaoFeiLeiXingDetail.DishID = BaseDish.UID " +
                    "INNER JOIN BaseDishType with(nolock) ON BaseDish.TypeID = BaseDishType.UID " +
                    "WHERE BaseDish.IsEnable = 1 AND BaseXiaoFeiLeiXingDetail.XFLXUID = '" + SqlValue(zhuotai.ZhuoTaiType) + "' AND BaseXiaoFeiLeiXingDetail.StoreID = " + currentUser.StoreID.ToString();
                DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sqlXiaoFeiDetail, null);
                List<string> autoConsums = new List<string>();
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dt.Rows[i];
                    OrderZhuoTaiDish orderZhuoTaiDish = new OrderZhuoTaiDish();
                    orderZhuoTaiDish.UID = CommonTool.GetGuid();
                    orderZhuoTaiDish.StoreID = currentUser.StoreID;
                    orderZhuoTaiDish.OrderID = orderZhuoTai.OrderID;
                    orderZhuoTaiDish.OrderZhuoTaiID = orderZhuoTai.UID;
                    orderZhuoTaiDish.DishID = dr["UID"].ToString();
                    orderZhuoTaiDish.DishName = dr["DishName"].ToString();
                    orderZhuoTaiDish.DishTypeID = dr["TypeID"].ToString();
                    orderZhuoTaiDish.DishTypeName = dr["TypeName"].ToString();
                    orderZhuoTaiDish.UnitID = dr["UnitID"].ToString();
                    orderZhuoTaiDish.UnitName = dr["UnitName"].ToString();
                    // Type 2 sets the quantity to the table's people count; any other type uses
                    // the configured Number. Example: 4 people and a type-2 dish priced 5 give
                    // quantity 4 and a total of 20.
                    if (Int32.Parse(dr["xfType"].ToString()) == 2)
                    {
                        orderZhuoTaiDish.DishNum = decimal.Parse(orderZhuoTai.ZTPeopleNum.ToString());
                    }
                    else
                    {
                        orderZhuoTaiDish.DishNum = decimal.Parse(dr["xfNumber"].ToString());
                    }
                    orderZhuoTaiDish.DishTuiCaiNum = decimal.Zero;
                    orderZhuoTaiDish.DishZengSongNum = decimal.Zero;
                    // Dishes whose weight can change start with DishNumOK false.
                    if (CommonTool.ConvertToBool(dr["ChangeWeight"]))
                    {
                        orderZhuoTaiDish.DishNumOK = false;
                    }
                    else
                    {
                        orderZhuoTaiDish.DishNumOK = true;
                    }

                    orderZhuoTaiDish.DishTZS = decimal.Zero;
                    orderZhuoTaiDish.DishPrice = decimal.Parse(dr["SalePrice"].ToString());
                    orderZhuoTaiDish.DishVIPPrice = decimal.Parse(dr["MemberPrice"].ToString());
                    orderZhuoTaiDish.DishWebPrice = decimal.Parse(dr["WebPrice"].ToString());
                    orderZhuoTaiDish.DishZuoFaMoney = decimal.Zero;
                    // DishZuoFaMoney is 0 here, so the total is price times quantity, rounded by
                    // Formatter.GetMoneyFormatter. Paid money copies the total because no discount
                    // applies.
                    orderZhuoTaiDish.DishTotalMoney = Formatter.GetMoneyFormatter(orderZhuoTaiDish.DishPrice * orderZhuoTaiDish.DishNum + orderZhuoTaiDish.DishZuoFaMoney);
                    orderZhuoTaiDish.DishZheKouMoney = decimal.Zero;
                    orderZhuoTaiDish.DishPaidMoney = orderZhuoTaiDish.DishTotalMoney;
                    orderZhuoTaiDish.DishCostMoney = decimal.Parse(dr["CostMoney"].ToString());
                    // A null TiChengPrice becomes 0. The other price and cost columns go through
                    // decimal.Parse of their text, which throws on empty or unparsable text; that
                    // lands in the catch below.
                    orderZhuoTaiDish.DishTiChengMoney = object.Equals(dr["TiChengPrice"], DBNull.Value) ? 0 : Convert.ToDecimal(dr["TiChengPrice"]);
                    orderZhuoTaiDish.DishStatusDesc = "";
                    orderZhuoTaiDish.DishStatusID = 0;
                    orderZhuoTaiDish.WaiterID = currentUser.UID;
                    orderZhuoTaiDish.WaiterName = currentUser.TrueName;
                    orderZhuoTaiDish.IsPackage = CommonTool.ConvertToBool(dr["IsPackage"]);
                    orderZhuoTaiDish.BatchID = 1;
                    orderZhuoTaiDish.DishDisplayOrder = 1;
                    orderZhuoTaiDish.ShangCaiShiJian = System.DateTime.Now;
                    orderZhuoTaiDish.IsHuaCai = false;
                    string tempStr;
                    string tempStr1;
                    // HuaCaiNum comes from GenerateHuaCaiNum when it succeeds; otherwise it is the
                    // fixed text 0000.
                    if (GenerateHuaCaiNum(out tempStr, out tempStr1))
                        orderZhuoTaiDish.HuaCaiNum = tempStr;
                    else
                        orderZhuoTaiDish.HuaCaiNum = "0000";
                    orderZhuoTaiDish.IsTemp = CommonTool.ConvertToBool(dr["IsTemp"]);
                    orderZhuoTaiDish.ZuoFaIDs = "";
                    orderZhuoTaiDish.ZuoFaNames = "";
                    orderZhuoTaiDish.KouWeiIDS = "";
                    orderZhuoTaiDish.KouWeiNames = "";
                    // Memo1 is the text 12, and Memo2 records as 1 or 0 whether the dish allows
                    // ZuoFa changes.
                    orderZhuoTaiDish.Memo1 = 12.ToString();
                    orderZhuoTaiDish.Memo2 = CommonTool.ConvertToBool(dr["ChangeZuofa"]) ? "1" : "0";
                    orderZhuoTaiDish.Memo3 = "";
                    orderZhuoTaiDish.Memo4 = "";
                    orderZhuoTaiDish.AddUser = currentUser.UID;
                    orderZhuoTaiDish.AddTime = System.DateTime.Now;
                    orderZhuoTaiDish.UpdateUser = currentUser.UID;
                    orderZhuoTaiDish.UpdateTime = System.DateTime.Now;
                    // Only the insert text is collected; nothing is written until the caller runs
                    // its batch.
                    sqlList.Add(orderZhuoTaiDish.InsertSql);
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.WriteLog("QianTai setKaiTaiAutoConsume():\r\n" + ex.ToString());
                errorMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 前台开台操作
        /// </summary>
        /// <param name="order">订单信息</param>
        /// <param name="orderZhuoTai">快照信息</param>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        public static bool KaiTai(OrderInfo order, OrderZhuoTai orderZhuoTai, out string errorMsg, string preordainID = "", bool isNeedAutoConsum = true)
        {
            // Delegates to KaiTaiBase, which adds the preorder dishes whenever a preorder ID is
            // given.
            return KaiTaiBase(order, orderZhuoTai, out errorMsg, preordainID, isNeedAutoConsum);
        }

        /// <summary>
        /// 开台，基类
        /// </summary>
        /// <param name="order"></param>
        /// <param name="orderZhuoTai"></param>
        /// <param name="errorMsg"></param>
        /// <param name="preordainID"></param>
        /// <param name="isNeedAutoConsum"></param>
        /// <returns></returns>
        public static bool KaiTaiBase(OrderInfo order, OrderZhuoTai orderZhuoTai, out string errorMsg, string preordainID = "", bool isNeedAutoConsum = true, bool isAddPreordainDish = true)
        {
            errorMsg = "";

            // The operator is looked up from order.AddUser. When none is found, the logged-in user
            // is used for the auto-consume and preorder dish rows.
            SysGroupUser user = GetGroupUser(order.AddUser);
            if (object.Equals(null, user))
            {
                user = UserManager.CurrentUser;
            }

            // Holding DataManager's transaction lock for the whole body serializes this opening
            // with other code that takes the same lock. The connection and transaction are both
            // opened inside the lock.
            lock (DataManager.GetLockedTransObject())
            {
                IDbConnection conn = null;
                IDbTransaction trans = null;
                try
                {
                    conn = DataManager.Instance.GetConnection();
                    trans = DataManager.Instance.BeginTrans(conn);
                    IDbCommand command = conn.CreateCommand();
                    // Every statement below goes through this command, so all of them belong to
                    // one transaction and are undone together by the rollback in the catch.
                    command.Transaction = trans;

                    string sql = order.InsertSql;
                    string sql2 = orderZhuoTai.InsertSql;
                    string sql3 = "DELETE FROM SysTableState WHERE TableID = '" + SqlValue(orderZhuoTai.ZhuoTaiID) + "'";
                    string sql4 = string.Format("INSERT  INTO  SysTableState(UID, TableID, IsLock, IsSettlement, TableState, TongzhiDan, StoreID, Memo1, Memo2, AddTime, AddUser, UpdateTime, UpdateUser) VALUES('{0}','{1}',0,0,{2},'',{3},'','','{4}','{5}','{4}','{5}')",
                        Guid.NewGuid().ToString("N"), SqlValue(orderZhuoTai.ZhuoTaiID), (int)TableState.Open, order.StoreID,
                        DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"), SqlValue(order.AddUser));
                    // Runs the order insert, the table-row insert, and then the state delete and
                    // insert for the table, in that order. False from the batch aborts by
                    // exception.
                    if (!DataManager.Instance.ExecuteBatch(command, new string[] { sql, sql2, sql3, sql4 }))
                    {
                        throw new Exception("开台操作失败。");
                    }

                    if (isNeedAutoConsum)
                    {
                        // The table row is passed as a dictionary, together with the resolved
                        // user.
                        SetKaiTaiAutoConsume(command, (Dictionary<string, object>)orderZhuoTai.ToDictionary(), user);
                    }
                    if (!string.IsNullOrWhiteSpace(preordainID))
                    {
                        // The preorder's Status becomes 3 within the same transaction; if the
                        // update reports failure, the whole opening is rolled back.
                        if (!DataManager.Instance.ExecuteNonQuery(command, "Update HisPreordain SET Status = 3,UpdateTime='" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") +
                            "',UpdateUser='" + SqlValue(order.AddUser) + "' WHERE UID = '" + SqlValue(preordainID) + "'"))
                        {
                            throw new Exception("更新预定信息失败。");
                        }

                        // With isAddPreordainDish false, the preorder status is still updated but
                        // its dishes are not copied onto the table.
                        if (isAddPreordainDish && !AddPreordainDish(command, orderZhuoTai, preordainID, user))
                        {
                            throw new Exception("添加预点品项报错");
                        }
                    }
                    // Commit happens only after every step above succeeded; the queuing below runs
                    // after it.
                    DataManager.Instance.CommitTrans(trans);

                    UploadDeskState.GetInstance().AddToUploadList(order.UID);
                    if (!string.IsNullOrWhiteSpace(preordainID))
                    {
                        // The preorder upload runs on a thread-pool thread, so it neither holds
                        // the lock nor delays the return, and its outcome does not change the
                        // returned value.
                        ThreadPool.QueueUserWorkItem(new WaitCallback((o) =>
                        {
                            new UploadClass().UploadPreorder(preordainID);
                        }));
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    Log.WriteLog("QianTai KaiTai():" + ex.ToString());
                    // An exception from any step before the commit rolls back the transaction and
                    // returns false with the exception message.
                    DataManager.Instance.RollbackTrans(trans);
                    errorMsg = ex.Message;
                    return false;
                }
                finally
                {
                    // The connection is closed on both paths, still inside the lock.
                    DataManager.Instance.CloseConnection(conn);
                }
            }
        }
        /// <summary>
        /// Loads a preorder's dishes as dictionaries in AddTime order, joined to dish and dish-type
        /// fields. Each package dish gets an extra "Details" entry holding its package sub-dishes,
        /// loaded the same way and also ordered by AddTime.
        /// </summary>
        public static List<Dictionary<string, object>> GetPreordainDishes(string preordainUID)
        {
            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();
            string sql = "SELECT PreorderDish.*,BaseDish.TypeID,BaseDish.ChangeWeight,BaseDish.ChangeZuofa,BaseDish.TiChengPrice,BaseDish.MemberPrice,BaseDish.CostMoney,BaseDish.WebPrice,BaseDishType.TypeName "
                + " from  PreorderDish with(nolock)  INNER JOIN BaseDish with(nolock) ON PreorderDish.DishID =  BaseDish.UID INNER JOIN BaseDishType with(nolock) ON BaseDish.TypeID = BaseDishType.UID  WHERE  PreorderDish.PreorderID = '" +
            SqlValue(preordainUID) + "' ORDER BY PreorderDish.AddTime";
            result = EntityTool.ToDictionaryList(sql);
            foreach (Dictionary<string, object> dict in result)
            {
                if (CommonTool.ConvertToBool(dict["IsPackage"]))
                {
                    sql = "SELECT PreorderPackageDish.*,BaseDish.TypeID,BaseDish.ChangeWeight,BaseDish.ChangeZuofa,BaseDish.TiChengPrice,BaseDish.MemberPrice,BaseDish.CostMoney,BaseDish.WebPrice,BaseDishType.TypeName "
                    + " from  PreorderPackageDish with(nolock)  INNER JOIN BaseDish with(nolock) ON PreorderPackageDish.DishID =  BaseDish.UID INNER JOIN BaseDishType with(nolock) ON BaseDish.TypeID = BaseDishType.UID  WHERE  PreorderPackageDish.PreorderDishID = '" +
                 SqlValue(dict["UID"]?.ToString()) + "' ORDER BY PreorderPackageDish.AddTime";
                    dict.Add("Details", EntityTool.ToDictionaryList(sql));
                }
            }
            return result;
        }

        /// <summary>
        /// Opens a connection under DataManager's data lock and passes a command from it to the
        /// overload that takes an IDbCommand, which appends to sqls. Exceptions are logged and
        /// reported as false, and the connection is closed either way. This connection is separate
        /// from the batch the caller runs later.
        /// </summary>
        private static bool AddPreordainDishSql(OrderZhuoTai orderZhuoTai, string preordainUID, SysGroupUser user, List<string> sqls)
        {
            lock (DataManager.GetLockedDataObject())
            { IDbConnection conn = null; try { conn = DataManager.Instance.GetConnection(); return AddPreordainDishSql(conn.CreateCommand(), orderZhuoTai, preordainUID, user, sqls); } catch (Exception ex) { Log.WriteLog("QianTai AddPreordainDishSql() : \r\n" + ex.ToString()); return false; } finally { DataManager.Instance.CloseConnection(conn); } }
        }
        #endregion
    }
}
