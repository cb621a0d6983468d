/*
 * Computes money figures for an order at the cashier front end and writes the order's discount and
 * waiver records. Discount rows in OrderZheKou are inserted or updated from a chosen template.
 * Waiver amounts are upserted as type-99 settlement rows in OrderJieSuan. GetOrderHasPaidMoney
 * sums valid settlement rows, so a recorded waiver lowers what GetOrderLeftMoney returns. The
 * three minimum-consumption helpers read each table of an order with its dishes and apply one
 * shared qualifying-dish rule when IsDesktopMinConsumeSelectDish is "1". PartTuiCaiMoneyCalc
 * reprices dishes in memory after a partial refund and hands special-price dishes to
 * CalTeJiaDishObj.
 */
using System;
using System.Collections.Generic;
using Com.Dalvedex.Common;
using System.Web;
using Com.Dalvedex.Data;
using System.Linq;
using System.Data;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;

namespace Com.Dalvedex.Business
{
    /// <summary>
    /// 收银前台类
    /// </summary>
    public partial class QianTai
    {
        protected static readonly object lockObj = new object();

        /// <summary>
        /// Processing and Finished are aliases that share the underlying values 0 and 1 with the
        /// first two members, so casts and comparisons treat each pair as the same value.
        /// </summary>
        public enum E_DAILY_BALANCE_STATUS : int
        {
            未日结 = 0,
            已日结 = 1,
            Processing = 未日结,
            Finished = 已日结,
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal in the
        /// concatenated queries below, for example O'Neil becomes O''Neil. A null input comes back
        /// as null, which concatenates as an empty string.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Inserts one OrderZheKou row for the order, with the current user as both adder and
        /// updater, and returns the result of DataManager's Insert. The discount type is picked in
        /// priority order: a member-only template gives 1, otherwise a member-price template gives
        /// 3, otherwise a template whose Memo is exactly "2" gives 2 and copies Parameters into
        /// ZKZiDingYi. Any other template gives type 0 and a ZKZiDingYi of 0.
        /// </summary>
        public static bool AddOrderZheKou(BaseZheKouTemplate selectZheKouTemplete, OrderInfo orderInfo, string shouQuanRen, int source, string memo)
        {
            var entity = UserManager.CurrentUser;
            decimal difPrice = 0;
            int type = 0;
            if (selectZheKouTemplete.NeedMember)
            {
                type = 1;
            }
            else if (selectZheKouTemplete.IsHuiYuanPrice)
            {
                type = 3;

            }
            else if (selectZheKouTemplete.Memo == "2")
            {
                difPrice = selectZheKouTemplete.Parameters;
                type = 2;
            }

            // AddTime and UpdateTime take the same local-time string, without a time zone, so a
            // new row shows no difference between creation and last change.
            string time = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            // The anonymous object is serialized to JSON for Insert, so its property names act as
            // the column names of OrderZheKou.
            var orderZhekou = new { UID = Guid.NewGuid().ToString("N"), StoreID = entity.StoreID, OrderID = orderInfo.UID, OrderCode = orderInfo.OrderCode, ZKTemplateID = selectZheKouTemplete.UID, ZheKouName = selectZheKouTemplete.TempName, ZKZiDingYi = difPrice, ZheKouType = type, AddUser = entity.UID, AddUserName = entity.TrueName, ShouQuanRen = shouQuanRen, AddTime = time, UpdateUser = entity.UID, UpdateTime = time, ZheKouSource = source, Memo = memo, KouTaiUser = "", KouTaiUserName = "" };
            return DataManager.Instance.Insert("OrderZheKou", JsonTool.Serialize(orderZhekou));
        }

        /// <summary>
        /// Rewrites an existing discount row, matched by UID, to point at a new template, and
        /// returns true when at least one row changed. The passed orderZheKou is changed in place:
        /// ZheKouType is reset to 0 and then chosen with the same priority as AddOrderZheKou.
        /// ZKZiDingYi is overwritten only for a Memo "2" template, so for other types it keeps its
        /// previous value and is written back unchanged.
        /// </summary>
        public static bool UpdateOrderZheKou(OrderZheKou orderZheKou, BaseZheKouTemplate selectZheKouTemplete, OrderInfo orderInfo, string shouQuanRen, int source, string memo, bool IsAttach)
        {
            var entity = UserManager.CurrentUser;
            // The previous ZKID is captured so that an attach update can record it in
            // OldZheKouUID.
            var oldZKID = orderZheKou.ZKID;
            orderZheKou.ZheKouType = 0;
            if (selectZheKouTemplete.NeedMember)
            {
                orderZheKou.ZheKouType = 1;

            }
            else if (selectZheKouTemplete.IsHuiYuanPrice)
            {
                orderZheKou.ZheKouType = 3;
            }
            else if (selectZheKouTemplete.Memo == "2")
            {
                try
                {
                    orderZheKou.ZKZiDingYi = selectZheKouTemplete.Parameters;
                    orderZheKou.ZheKouType = 2;
                }
                catch (Exception) { }
            }
            string time = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");

            // When IsAttach is true, the name gets a leading space and OldZheKouUID keeps the
            // former ZKID. Otherwise OldZheKouUID is cleared to an empty string.
            var zheKouOrder = new { ZKTemplateID = selectZheKouTemplete.UID, ZheKouName = (IsAttach?" ":"")+selectZheKouTemplete.TempName,ZheKouType= orderZheKou.ZheKouType, ZKZiDingYi=orderZheKou.ZKZiDingYi,  ShouQuanRen = shouQuanRen, UpdateUser = entity.UID, UpdateTime = time, ZheKouSource = source, Memo = memo ,OldZheKouUID=IsAttach?oldZKID:""};
            return DataManager.Instance.Update("OrderZheKou", JsonTool.Serialize(zheKouOrder), "UID='" + EscapeSqlText(orderZheKou.UID) + "'") > 0;
        }

        /// <summary>  
        /// 记录优免
        /// </summary>  
        /// <returns></returns>  
        public static bool RecordYouMian(string orderID, string orderCode, decimal youMianMoney, out string errorMsg)
        {
            // The waiver is booked against the cached finance subject whose CWKMName is '优免'. Only
            // the first matching row is used.
            var datas = Cache.Instance.GetBaseDataRows("BaseCaiWuKeMu", "CWKMName='优免'", "");//优免
            if (datas.Length==0)
            {
                errorMsg = "未维护财务科目【优免】";
                return false;
            }
            var sql = "";
            errorMsg = "";
            string cwkmID = datas[0]["UID"].ToString();
            // A zero or negative amount removes the waiver by invalidating its type-99 settlement
            // row. Only when no such row is affected does the method instead zero
            // OrderInfo.OrderYouMianMoney.
            if (youMianMoney <=0)
            {
                sql = "Update OrderJieSuan SET IsValid = 0," +
                    "UpdateUser='" + UserManager.CurrentUserID +
                    "',UpdateTime = '" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") +
                    "' WHERE OrderID = '" + EscapeSqlText(orderID) +
                    "' AND CWKMID = '" + cwkmID +
                    "' AND JieSuanType = 99";
                if (DataManager.Instance.ExecuteNonQueryWithInfluenceNumber(sql)>0)
                {
                    return true;
                }
                return DataManager.Instance.ExecuteNonQuery("UPDATE OrderInfo SET OrderYouMianMoney = 0 WHERE UID = '" + EscapeSqlText(orderID) + "'");
               
            }
            else
            {
                // This is an upsert: an existing type-99 row for this subject takes the new amount
                // and is made valid again. An insert follows only when no row was updated.
                var influenceCount = DataManager.Instance.ExecuteNonQueryWithInfluenceNumber(
                    "UPDATE OrderJieSuan SET ShiShouMoney = " + youMianMoney +
                        ",IsValid = 1,UpdateUser='" + UserManager.CurrentUserID +
                        "',UpdateTime = '" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") +
                        "' WHERE OrderID = '" + EscapeSqlText(orderID) +
                        "' AND CWKMID = '" + cwkmID +
                        "' AND JieSuanType = 99");

                // For the new row, the received and actual amounts both equal the waiver and the
                // change is 0. The row is valid, so GetOrderHasPaidMoney counts it as paid.
                if (influenceCount <= 0)
                {
                    var now = DateTime.Now;
                    OrderJieSuan jieSuan = new OrderJieSuan
                    {
                        UID = CommonTool.GetGuid(),
                        StoreID = UserManager.CurrentStoreID,
                        OrderID = orderID,
                        OrderCode = orderCode,
                        ShouDaoMoney = youMianMoney,
                        ShiShouMoney = youMianMoney,
                        ZhaoLingMoney = 0,
                        JieSuanType = 99,
                        CWKMID = cwkmID,
                        CWKMName = datas[0]["CWKMName"].ToString(),
                        IsValid = true,
                        JieSuanOrder = 99,
                        AddUser = UserManager.CurrentUserID,
                        AddTime = now,
                        UpdateUser = UserManager.CurrentUserID,
                        UpdateTime = now
                    };
                    return DataManager.Instance.ExecuteNonQuery(jieSuan.InsertSql);
                }
                return true;
            }
        }
        #region 最低消费

        /// <summary>
        /// 获取订单各桌台参与最低消费的菜品金额
        /// </summary>
        /// <param name="orderID"></param>
        /// <returns></returns>
        public static decimal GetCurrentDishMoneyForMinConsume( string orderID)
        {
            // The INNER JOIN drops order tables that have no BaseZhuoTai row. This query reads no
            // dish status, so dishes of every status are summed.
            var sql = "SELECT OrderZhuoTai.UID,BaseZhuoTai.UID AS ZhuoTaiID,BaseZhuoTai.MinMoney,BaseZhuoTai.MinXiaoFeiType,IFNULL(BaseXiaoFeiLeiXing.CaipinTypeIds,'-1') AS CaipinTypeIds,IFNULL(BaseXiaoFeiLeiXing.CaipinIds,'-1') AS CaipinIds FROM OrderZhuoTai with(nolock) INNER JOIN BaseZhuoTai with(nolock) ON OrderZhuoTai.ZhuoTaiID = BaseZhuoTai.UID " +
                " LEFT JOIN BaseXiaoFeiLeiXing with(nolock) ON BaseXiaoFeiLeiXing.UID=BaseZhuoTai.ZhuoTaiType " +
                " WHERE OrderZhuoTai.OrderID = '" + EscapeSqlText(orderID) + "'";
            
            var datarows = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
            // The dishes are grouped by OrderZhuoTaiID so each table row below can pick its own
            // dishes. A table with no dishes gets an empty group, not an error.
            var dishDict = EntityTool.GetEntityList<OrderZhuoTaiDish>("OrderID = '" + EscapeSqlText(orderID) + "'").ToLookup(item => item.OrderZhuoTaiID);
            decimal result = 0;
            foreach (DataRow r in datarows.Rows)
            {
                var xiaofeiRange = dishDict[r["UID"].ToString()].ToList();
                // The dish range is narrowed only when IsDesktopMinConsumeSelectDish is "1" and
                // the table type sets at least one list. Both lists default to "-1" through IFNULL
                // when the table has no type.
                if (object.Equals(Settings.GetSystemConfig("IsDesktopMinConsumeSelectDish", "0"), "1"))
                {
                    //低消项目范围
                    var typeCondition= r["CaipinTypeIds"].ToString();
                    var dishCondition= r["CaipinIds"].ToString();
                    if(!object.Equals(typeCondition, "-1") || !object.Equals(dishCondition,"-1"))
                    {
                        // A dish qualifies when exactly one of these holds: its type is in the
                        // type list, or its ID is in the dish list. A dish matched by both is
                        // excluded. Contains works on the raw strings, so it is a substring test.
                        // For example, with type list "A,B", a type-A dish whose ID is also in the
                        // dish list is left out.
                        xiaofeiRange = xiaofeiRange.Where(o => (typeCondition.Contains(o.DishTypeID) && !dishCondition.Contains(o.DishID)) || (!typeCondition.Contains(o.DishTypeID) && dishCondition.Contains(o.DishID))).ToList();  
                    }
                }
                foreach (var dish in xiaofeiRange)
                {
                    result += dish.DishPaidMoney;
                }                
            }
            return result.GetMoneyFormatter();
        }

        /// <summary>
        /// Opens a connection under DataManager's shared lock object and delegates to the command
        /// overload. Any exception is logged and gives 0, and the connection is closed in finally
        /// in every case.
        /// </summary>
        public static decimal GetOrderMoneyRelatedMinConsume(string orderID)
        {
            lock (DataManager.GetLockedDataObject())
            {
                IDbConnection conn = null;
                try
                {
                    conn = DataManager.Instance.GetConnection();
                    return GetOrderMoneyRelatedMinConsume(conn.CreateCommand(), orderID);
                }
                catch (Exception ex)
                {
                    Log.WriteLog("QianTai GetZhuoTaiDishMoneyForMinConsume() : \r\n" + ex.ToString());
                    return 0;
                }
                finally
                {
                    DataManager.Instance.CloseConnection(conn);
                }
            }
        }


        /// <summary>
        /// Returns the amount the order is billed once minimum consumption is applied, table by
        /// table. Dishes with DishStatusID 0 are excluded. The LEFT JOIN with IFNULL means a table
        /// with no base row has a minimum of 0 and is billed at its plain spend.
        /// </summary>
        public static decimal GetOrderMoneyRelatedMinConsume(IDbCommand cmd, string orderID)
        {
            var sql = "SELECT OrderZhuoTai.UID,OrderZhuoTai.ZTPeopleNum,BaseZhuoTai.UID AS ZhuoTaiID,IFNULL(BaseZhuoTai.MinMoney,0) AS MinMoney,IFNULL(BaseZhuoTai.MinXiaoFeiType,0) AS MinXiaoFeiType," +
                "IFNULL(BaseXiaoFeiLeiXing.CaipinTypeIds,'-1') AS CaipinTypeIds,IFNULL(BaseXiaoFeiLeiXing.CaipinIds,'-1') AS CaipinIds " +
                "FROM OrderZhuoTai with(nolock) LEFT JOIN BaseZhuoTai with(nolock) ON OrderZhuoTai.ZhuoTaiID = BaseZhuoTai.UID " +
                " LEFT JOIN BaseXiaoFeiLeiXing with(nolock) ON BaseXiaoFeiLeiXing.UID=BaseZhuoTai.ZhuoTaiType " +
                " WHERE OrderZhuoTai.OrderID = '" + EscapeSqlText(orderID) + "'";
            var datarows = DataManager.Instance.ExecuteQuery(cmd, sql, null);
            var dishDict = EntityTool.GetEntityList<OrderZhuoTaiDish>(cmd, "OrderID = '" + EscapeSqlText(orderID) + "' AND DishStatusID <> 0").ToLookup(item => item.OrderZhuoTaiID);
            decimal result = 0;
            foreach (DataRow r in datarows.Rows)
            {
                var xiaofeiRange = dishDict[r["UID"].ToString()].ToList();

                var singleZhuoTaiMoney = xiaofeiRange.Sum(o => o.DishPaidMoney); //单个房台整体消费金额

                var minMoney = Convert.ToDecimal(r["MinMoney"]);
                // For a per-person minimum, the configured MinMoney is multiplied by the table's
                // head count. For example, 100 for each of 4 people gives a minimum of 400.
                if (Convert.ToInt32(r["MinXiaoFeiType"]) == (int)E_MINXIAOFEITYPE.按桌位人数) //如量最低消费按人数计费，则最低消费乘以人头数
                {
                    minMoney *= Convert.ToInt32(r["ZTPeopleNum"]); //乘以用餐人数
                }
                var realTableMoney = singleZhuoTaiMoney; //计算单桌最终计费
                if (minMoney > 0)
                {
                    var calcMoney=singleZhuoTaiMoney;

                    if (object.Equals(Settings.GetSystemConfig("IsDesktopMinConsumeSelectDish", "0"), "1"))
                    {
                        //设置有低消菜品类别
                        var typeCondition = r["CaipinTypeIds"].ToString();
                        var dishCondition = r["CaipinIds"].ToString();
                        if (!object.Equals(typeCondition, "-1") || !object.Equals(dishCondition, "-1")){
                            // The qualifying-dish rule is the same one used in
                            // GetCurrentDishMoneyForMinConsume. If both lists are "-1", calcMoney
                            // stays the whole table spend.
                            calcMoney = xiaofeiRange.Where(o => (typeCondition.Contains(o.DishTypeID) && !dishCondition.Contains(o.DishID)) || (!typeCondition.Contains(o.DishTypeID) && dishCondition.Contains(o.DishID)))
                                 .Sum(o => o.DishPaidMoney)
                                 ;
                        }

                        // Only the qualifying spend is measured against the minimum, but the
                        // shortfall is added on top of the whole table spend. For example, a spend
                        // of 300 with 150 qualifying and a minimum of 200 bills 300 + 50 = 350.
                        if (minMoney > calcMoney)
                        {
                            realTableMoney = singleZhuoTaiMoney + (minMoney - calcMoney); //如果未达到最低消费，则以最低消费结算
                        }
                    }
                    else if (minMoney > singleZhuoTaiMoney)
                    {
                        realTableMoney = minMoney; //如果未达到最低消费，则以最低消费结算
                    }

                }
                result += realTableMoney;
                // The running total is re-rounded after each table.
                result = result.GetMoneyFormatter();
            }
            return result;
        }

        /// <summary>
        /// 获取由于没有达到最低消费而产生的追加费用
        /// </summary>
        /// <returns></returns>
        public static decimal GetRemainMinConsume(string orderID)
        {
            var sql = "SELECT OrderZhuoTai.UID,OrderZhuoTai.ZTPeopleNum,BaseZhuoTai.UID AS ZhuoTaiID,IFNULL(BaseZhuoTai.MinMoney,0) AS MinMoney,IFNULL(BaseZhuoTai.MinXiaoFeiType,0) AS MinXiaoFeiType" +
                   ",IFNULL(BaseXiaoFeiLeiXing.CaipinTypeIds,'-1') AS CaipinTypeIds,IFNULL(BaseXiaoFeiLeiXing.CaipinIds,'-1') AS CaipinIds " +
               "FROM OrderZhuoTai with(nolock) LEFT JOIN BaseZhuoTai with(nolock) ON OrderZhuoTai.ZhuoTaiID = BaseZhuoTai.UID "+
               " LEFT JOIN BaseXiaoFeiLeiXing with(nolock) ON BaseXiaoFeiLeiXing.UID=BaseZhuoTai.ZhuoTaiType "+
               " WHERE OrderZhuoTai.OrderID = '" + EscapeSqlText(orderID) + "'";

            var datarows = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
            var dishDict = EntityTool.GetEntityList<OrderZhuoTaiDish>("OrderID = '" + EscapeSqlText(orderID) + "' AND DishStatusID <> 0").ToLookup(item => item.OrderZhuoTaiID);
            decimal result = 0;
            foreach (DataRow r in datarows.Rows)
            {
                var xiaofeiRange = dishDict[r["UID"].ToString()].ToList();

                var singleZhuoTaiMoney = xiaofeiRange.Sum(o => o.DishPaidMoney); //单个房台整体消费金额

                var minMoney = Convert.ToDecimal(r["MinMoney"]);
                if (Convert.ToInt32(r["MinXiaoFeiType"]) == (int)E_MINXIAOFEITYPE.按桌位人数) //如量最低消费按人数计费，则最低消费乘以人头数
                {
                    minMoney *= Convert.ToInt32(r["ZTPeopleNum"]); //乘以用餐人数
                }
                if (minMoney > 0)
                {
                    var calcMoney = singleZhuoTaiMoney;
                    if (object.Equals(Settings.GetSystemConfig("IsDesktopMinConsumeSelectDish", "0"), "1"))
                    {
                        var typeCondition = r["CaipinTypeIds"].ToString();
                        var dishCondition = r["CaipinIds"].ToString();
                        if (!object.Equals(typeCondition, "-1") || !object.Equals(dishCondition, "-1"))
                        {
                            calcMoney = xiaofeiRange.Where(o => (typeCondition.Contains(o.DishTypeID) && !dishCondition.Contains(o.DishID)) || (!typeCondition.Contains(o.DishTypeID) && dishCondition.Contains(o.DishID)))
                                 .Sum(o => o.DishPaidMoney)
                                 ;
                        }

                        if (minMoney > calcMoney)
                        {
                            result += minMoney - calcMoney;
                        }
                    }
                    else if (minMoney > singleZhuoTaiMoney)
                    {
                        result += minMoney - singleZhuoTaiMoney;
                    }
                }
                result = result.GetMoneyFormatter();
            }
            return result;
        }

        /// <summary>
        /// Returns how much the order's top-level paid money drops if the refunds in
        /// selectedJsonData are applied. Each entry must carry OrderZhuoTaiDishID and RefundNumber.
        /// Dish rows come from HisOrderZhuoTaiDish with DishStatusID 1 and are changed only in
        /// memory; nothing is written back. Entries that match no top-level dish are ignored. An
        /// entry repeated for the same dish is applied again on top of the first change.
        /// </summary>
        public static decimal PartTuiCaiMoneyCalc(string orderID, string selectedJsonData)
        {
            var dishs = EntityTool.GetEntityListExtra<OrderZhuoTaiDish>("SELECT * FROM HisOrderZhuoTaiDish WHERE OrderID = '" + EscapeSqlText(orderID) + "' AND DishStatusID = 1");
            var selectedData = JsonTool.ToDictionaryList(selectedJsonData);
            // Only dishes without a ParentID are totalled. Child (side) dishes count through their
            // parent's GetPeiCaiMoney.
            var topLevel = dishs.Where(o => string.IsNullOrWhiteSpace(o.ParentID)).ToList();
            decimal oldMoney = topLevel.Sum(o => o.DishPaidMoney).GetMoneyFormatter();
            foreach (var orderDish in topLevel)
            {
                for (var i = 0; i < selectedData.Count; i++)
                {
                    string orderZhuoTaiDishID = selectedData[i]["OrderZhuoTaiDishID"].ToString();
                    if (object.Equals(orderDish.UID, orderZhuoTaiDishID))
                    {
                        var tui = Convert.ToDecimal(selectedData[i]["RefundNumber"]);
                        var oldTotalNum = orderDish.DishNum;
                        // Quantities are kept at 3 decimals, so fractional refunds such as weighed
                        // dishes are preserved.
                        orderDish.DishNum = (orderDish.DishNum - tui).GetFormattedNum(3);
                        orderDish.DishTuiCaiNum = (orderDish.DishTuiCaiNum + tui).GetFormattedNum(3);

                        orderDish.DishZuoFaMoney = CalPriceBaseZuoFa(orderDish, orderDish.ZuoFaIDs);

                        var children = dishs.Where(o => object.Equals(o.ParentID, orderDish.UID)).ToList();
                        var pcMoney = GetPeiCaiMoney(orderDish, children); //配菜金额受做法影响

                        // The total is rebuilt from the remaining quantity plus the cooking-method
                        // and side-dish money recomputed for that quantity. Paid money starts
                        // equal to the total before any discount is taken off.
                        orderDish.DishTotalMoney = ((orderDish.DishPrice * orderDish.DishNum) + orderDish.DishZuoFaMoney + pcMoney).GetMoneyFormatter();
                        orderDish.DishPaidMoney = orderDish.DishTotalMoney;
                        if (orderDish.IsTeJia)
                        {
                            CalTeJiaDishObj(orderDish);
                        }
                        else if (orderDish.DishZheKouMoney > 0)
                        {
                            // Once the whole quantity is refunded, the discount drops to 0 and
                            // paid money stays at the new total.
                            if (orderDish.DishNum == 0)
                            {
                                orderDish.DishZheKouMoney = 0m;
                            }
                            else
                            {
                                //退菜时计算当前退菜菜品优惠金额时，将备注上“所属优惠菜品为菜品本身”的配菜优惠金额减掉
                                decimal removeZKMoney = 0;
                                foreach (var d in children)
                                {
                                    // Child discounts marked with Memo3 "1" are taken off before
                                    // prorating, so only the parent's own discount is scaled.
                                    if (!string.IsNullOrWhiteSpace(d.Memo3) && object.Equals(d.Memo3, "1"))
                                    {
                                        removeZKMoney = (removeZKMoney + d.DishZheKouMoney).GetMoneyFormatter();
                                    }
                                }
                                // The discount is prorated by remaining over original quantity.
                                // For example, 4 dishes with a 20 discount and 1 refunded keep 3 /
                                // 4 × 20 = 15.
                                orderDish.DishZheKouMoney = (orderDish.DishNum / oldTotalNum * (orderDish.DishZheKouMoney - removeZKMoney)).GetMoneyFormatter();//退菜时计算当前退菜菜品优惠金额

                                orderDish.DishPaidMoney = (orderDish.DishTotalMoney - orderDish.DishZheKouMoney).GetMoneyFormatter();
                            }
                        }

                    }
                }
            }
            decimal newMoney = topLevel.Sum(o => o.DishPaidMoney).GetMoneyFormatter();
            // The result is old paid money minus new paid money, which is the refund amount.
            return (oldMoney - newMoney).GetMoneyFormatter();
        }

        /// <summary>
        /// 点餐菜品设置时特价后，查看是否可应用时特价
        /// </summary>
        /// <param name="orderID"></param>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        public static bool CanApplyShiTeJia(string orderID, string orderDishID, decimal dishNum, out string errorMsg)
        {
            errorMsg = "";
            var huodongObj = Com.Dalvedex.Data.BaseDataHandler.Instance.GetCurrentCuXiao();
            // In this exclusive mode, the check fails if any other line of the order has
            // ActivityMode 2 under a different promotion.
            if (huodongObj.ActivityShare == (int)E_SHOUGONGJIEFANGGUI.不与其他活动共享)
            {
                var sql = "SELECT  Count() as c  FROM  OrderZhuoTaiDish WHERE OrderID = '" + EscapeSqlText(orderID) + "' AND IFNULL(ActivityMode,1) =2 AND IFNULL(ShiTeJiaParam,'') <> '" + huodongObj.UID + "'";
                var dts = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
                if (int.Parse(dts.Rows[0]["c"].ToString()) > 0)
                {
                    errorMsg = "已存在不可共享的活动，无法应用时特价【"+huodongObj.CuXiaoName+"】";
                    return false;
                }
            }
            else if (huodongObj.ActivityShare == (int)E_SHOUGONGJIEFANGGUI.与系统价方案冲突)
            {
                // In this mode, the check fails if any line has an ActivityMode other than 1 and
                // is not already bound to this promotion.
                var sql = "SELECT  Count() as c  FROM  OrderZhuoTaiDish WHERE OrderID = '" + EscapeSqlText(orderID) + "' AND IFNULL(ActivityMode,1) <> 1 AND IFNULL(ShiTeJiaParam,'') <> '" + huodongObj.UID + "'";
                var dts = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
                if (int.Parse(dts.Rows[0]["c"].ToString()) > 0)
                {
                    errorMsg = "您设置的时特价【" + huodongObj.CuXiaoName + "】不可与其它活动共享";
                    return false;
                }
            }
            // Counts the quantity already under this promotion, leaving out the line being set, so
            // that re-editing a line does not count it twice.
            var sql2 = "SELECT  IFNULL(sum(DishNum),0) as sum  FROM  OrderZhuoTaiDish WHERE OrderID = '" + EscapeSqlText(orderID) + "' AND IFNULL(ShiTeJiaParam,'') = '" + huodongObj.UID + "' AND UID <> '" + EscapeSqlText(orderDishID) + "'";
            var dts2 = DataManager.Instance.ExecuteQueryReturnTable(sql2, null);
            decimal sum = decimal.Parse(dts2.Rows[0]["sum"].ToString());
            // A MaxCount of 0 means no cap. For example, with MaxCount 5, a quantity of 4 on other
            // lines plus dishNum 2 gives 6, which is over the cap, so the check fails.
            if(huodongObj.MaxCount!=0)
            {
                if((sum + dishNum).GetFormattedNum(3)>huodongObj.MaxCount)
                {
                    errorMsg = "您设置的时特价【" + huodongObj.CuXiaoName + "】已超过限点次数";
                    return false;
                }
                return true;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// 计算菜品的优惠金额
        /// </summary>
        /// <param name="orderDish"></param>
        public static void CalTeJiaDishObj(OrderZhuoTaiDish orderDish)
        {
            if (orderDish.IsTeJia)
            {
                // A ZheKouParam below 100 is read as a percentage price. By default, the discount
                // is the price-to-VIP-price gap times the quantity. When IsApplyZheKouToZuoFa is
                // "1", the percentage applies to the whole total, cooking-method money included.
                // For example, a total of 50 with a parameter of 80 gives a discount of 10 and
                // paid money of 40.
                if (orderDish.ZheKouParam < 100)
                {
                    if (!string.Equals(Com.Dalvedex.Common.Settings.GetSystemConfig("IsApplyZheKouToZuoFa", "0"), "1"))
                    {
                        orderDish.DishZheKouMoney = ((orderDish.DishPrice - orderDish.DishVIPPrice) * orderDish.DishNum).GetMoneyFormatter();
                    }
                    else
                    {
                        orderDish.DishZheKouMoney = (orderDish.DishTotalMoney * (1 - (orderDish.ZheKouParam / 100))).GetMoneyFormatter();
                    }

                    orderDish.DishPaidMoney = (orderDish.DishTotalMoney - orderDish.DishZheKouMoney).GetMoneyFormatter();
                }
                else
                {
                    // For a time-limited special price, the discount is recalculated only when
                    // IsUseShiTeJiaNewMode is "1". Otherwise both the discount and paid money stay
                    // as they are.
                    if (!string.IsNullOrWhiteSpace(orderDish.ShiTeJiaParam))
                    {
                        if (Settings.GetSystemConfig("IsUseShiTeJiaNewMode", "0") == "1")
                        {
                            orderDish.DishZheKouMoney = ((orderDish.DishPrice - orderDish.DishVIPPrice) * orderDish.DishNum).GetMoneyFormatter();
                            orderDish.DishPaidMoney = (orderDish.DishTotalMoney - orderDish.DishZheKouMoney).GetMoneyFormatter();
                        }
                    }
                    else
                    {
                        // With no promotion bound, the existing discount is kept and paid money is
                        // refreshed from the current total.
                        orderDish.DishPaidMoney = (orderDish.DishTotalMoney - orderDish.DishZheKouMoney).GetMoneyFormatter();
                    }
                }

            }
        }

        /// <summary>
        /// The remainder is OrderShiJiMoney minus all valid settlement amounts. It is not clamped,
        /// so an overpaid order yields a negative value.
        /// </summary>
        public static decimal GetOrderLeftMoney(string orderID)
        {
            return (Convert.ToDecimal(GetOrderInfo(orderID)["OrderShiJiMoney"]) - GetOrderHasPaidMoney(orderID)).GetMoneyFormatter();
        }

        public static decimal GetOrderHasPaidMoney(string orderID)
        {
            // Only rows with IsValid = 1 count, which includes valid type-99 waiver rows written
            // by RecordYouMian. IFNULL makes an order with no payments return 0.
            string sql = "SELECT IFNULL(sum(ShiShouMoney),0) as sum FROM OrderJieSuan with(nolock) WHERE OrderID='" + EscapeSqlText(orderID) + "' AND IsValid = 1";

            return Convert.ToDecimal(DataManager.Instance.ExecuteScalar(sql).ToString()).GetMoneyFormatter();
        }

        public static string GetLocalDishTypeIDs()
        {
            return BaseDataHandler.Instance.GetLocalDishTypeIDs();
        }

        #endregion
    }
}
