/*
 * Checks that an order's stored amounts agree with its valid OrderJieSuan rows and its counted
 * dish rows. It also totals table minimum charges, rounds weight-unit amounts, rounds off (MoLing)
 * the amount due, issues a daily four-digit counter kept in LocalParams, and voids OrderJieSuan
 * rows and whole dish lists. Several operations come in pairs: one overload opens a connection, in
 * some cases under a DataManager lock or transaction, and delegates to an overload taking an
 * IDbCommand, so callers already holding a command can pass it through. Void operations first
 * collect SQL strings in a list, and Refund or RemoveSpecialJieSuan run that list with
 * ExecuteBatch only after every pay-handler refund call has succeeded. Settings.GetSystemConfig
 * values switch features on and pick the rounding modes.
 */
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Com.Dalvedex.Handlers;
using Com.Dalvedex.Print;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq.Expressions;
using System.Linq;
using System.Reflection.Emit;

namespace Com.Dalvedex.Business
{
    public partial class QianTai
    {
        /// <summary>
        /// 结算前的数据检查
        /// </summary>
        /// <param name="cmd">数据库对象</param>
        /// <param name="orderInfo">订单数据</param>
        /// <returns>订单状态</returns>
        public static bool CheckJieSuan(IDbCommand cmd, Dictionary<string, object> orderInfo,out string errorMessage)
        {
            // Stays empty when every check passes; each failure path sets a message and returns
            // false at once, so only the first mismatch is reported.
            errorMessage = "";
            // Sum of the minimum charges over the order's tables, or 0 when none has one; it
            // decides below which order amount the OrderJieSuan total is compared against.
            decimal consumeMoney = GetMinConsumeMoney(cmd,orderInfo["UID"].ToString());

            // One grouped row per order: d1 is the ShiShouMoney total over valid OrderJieSuan rows
            // and d2 is OrderShiJiMoney, plus the YouMian and MoLing amounts. Because of the inner
            // join, an order with no valid rows gives no row at all.
            string sql = "select IFNULL(SUM(OrderJieSuan.ShiShouMoney),0) d1,OrderInfo.OrderShiJiMoney d2,OrderInfo.OrderYouMianMoney,OrderInfo.OrderMoLingMoney from OrderJieSuan with(nolock)  inner join OrderInfo with(nolock) on OrderInfo.UID = OrderJieSuan.OrderID " +
            " where OrderInfo.UID = '" + EscapeSqlValue(orderInfo["UID"].ToString()) + "' " +
            " AND OrderJieSuan.IsValid = 1 " +
            " group by OrderInfo.UID,OrderInfo.OrderShiJiMoney,OrderInfo.OrderYouMianMoney,OrderInfo.OrderMoLingMoney";
            DataTable dtJS = DataManager.Instance.ExecuteQuery(cmd, sql);

            // With no valid OrderJieSuan rows, the check passes only when OrderShiJiMoney is zero
            // within 0.0001, for example an order whose amount is fully covered by discounts.
            if (dtJS.Rows.Count <= 0)
            {
                if (Math.Abs(decimal.Parse(orderInfo["OrderShiJiMoney"].ToString())) > 0.0001m)
                {
                    errorMessage = "账单未支付，请仔细核对，或重新进入结算界面查看！";
                    return false;
                }
            }
            else
            {
                // With no minimum charge, the OrderJieSuan total must equal OrderShiJiMoney once
                // both go through GetMoneyFormatter, so 99.50 and 99.5 compare equal.
                if (consumeMoney <= 0.001m)
                {
                    if (Formatter.GetMoneyFormatter(decimal.Parse(dtJS.Rows[0]["d1"].ToString())) != Formatter.GetMoneyFormatter(decimal.Parse(dtJS.Rows[0]["d2"].ToString())))
                    {
                        errorMessage = "账单实收金额与结算记录金额不匹配，请仔细核对，或重新进入结算界面查看！";
                        return false;
                    }
                }
                else
                {
                    // With a minimum charge, the OrderJieSuan total must equal the order money
                    // from GetOrderMoneyRelatedMinConsume minus YouMian and MoLing. For example,
                    // order money 300, YouMian 20 and MoLing 0.5 require a total of 279.5. This
                    // call uses the overload that takes no command.
                    decimal orderPaidMoney = Formatter.GetMoneyFormatter(decimal.Parse(dtJS.Rows[0]["d1"].ToString()));
                    decimal orderMoney = GetOrderMoneyRelatedMinConsume(orderInfo["UID"].ToString());
                    if (orderPaidMoney != Formatter.GetMoneyFormatter(orderMoney - decimal.Parse(dtJS.Rows[0]["OrderYouMianMoney"].ToString()) - decimal.Parse(dtJS.Rows[0]["OrderMoLingMoney"].ToString())))
                    {
                        errorMessage = "账单实收金额与结算记录金额不匹配，请仔细核对，或重新进入结算界面查看！";
                        return false;
                    }
                }
            }
            // Second check: the DishPaidMoney total over rows whose DishStatusID is not 0, minus
            // YouMian and MoLing (d1), against OrderShiJiMoney (d2). For example, dishes of 100
            // and 50 with YouMian 10 and MoLing 0 give d1 = 140, so OrderShiJiMoney must be 140.
            sql = "SELECT (IFNULL(sum(OrderZhuoTaiDish.DishPaidMoney),0) - OrderInfo.OrderYouMianMoney - OrderInfo.OrderMoLingMoney) d1,OrderInfo.OrderShiJiMoney d2 FROM OrderZhuoTaiDish with(nolock) " +
            " inner join OrderInfo with(nolock) on OrderInfo.UID = OrderZhuoTaiDish.OrderID " +
            " where OrderInfo.UID = '" + EscapeSqlValue(orderInfo["UID"].ToString()) + "' " +
            " AND OrderZhuoTaiDish.DishStatusID <> 0 " +
            " group by OrderInfo.UID,OrderInfo.OrderShiJiMoney,OrderInfo.OrderYouMianMoney,OrderInfo.OrderMoLingMoney";
            DataTable dtDish = DataManager.Instance.ExecuteQuery(cmd, sql);
            // No counted dish rows uses the same zero tolerance as the first check: only an order
            // amount of zero passes.
            if (dtDish.Rows.Count <= 0)
            {
                //账单金额不为0，判为异常
                if (Formatter.GetMoneyFormatter(Math.Abs(decimal.Parse(orderInfo["OrderShiJiMoney"].ToString()))) > 0.0001m)
                {
                    errorMessage = "账单实收金额与菜品金额不匹配，请仔细核对，或重新进入结算界面查看！";
                    return false;
                }
            }
            else
            {
                if (Formatter.GetMoneyFormatter(decimal.Parse(dtDish.Rows[0]["d1"].ToString())) != Formatter.GetMoneyFormatter(decimal.Parse(dtDish.Rows[0]["d2"].ToString())))
                {
                    errorMessage = "账单实收金额与菜品金额不匹配，请仔细核对，或重新进入结算界面查看！";
                    return false;
                }
            }
            // Reached only when both the OrderJieSuan check and the dish check have passed.
            return true;
        }

        /// <summary>
        /// 获取最低消费
        /// 最低消费不为0，则按照桌台人数计算
        /// </summary>
        /// <returns></returns>
        private static decimal GetMinConsumeMoney(IDbCommand cmd, string orderID)
        {
            // Returns one row per OrderZhuoTai of the order, joined to its BaseZhuoTai for
            // MinMoney, MinXiaoFeiType and the people count on the order's table.
            string sql = "SELECT OrderZhuoTai.UID,BaseZhuoTai.MinMoney,BaseZhuoTai.MinXiaoFeiType,OrderZhuoTai.ZTPeopleNum FROM OrderZhuoTai with(nolock) " +
                " INNER JOIN BaseZhuoTai with(nolock) ON OrderZhuoTai.ZhuoTaiID = BaseZhuoTai.UID " +
                " WHERE OrderZhuoTai.OrderID = '" + EscapeSqlValue(orderID) + "'";
            DataTable dt = DataManager.Instance.ExecuteQuery(cmd, sql);
            decimal result = 0;
            // A table adds to the result only when its formatted MinMoney is at least 0.001. Type
            // 1 multiplies MinMoney by ZTPeopleNum; every other type adds it unchanged. For
            // example, table A (50, type 1, 4 people) adds 200 and table B (300, type 0) adds 300,
            // giving 500. An order with no tables gives 0.
            foreach (DataRow dr in dt.Rows)
            {
                decimal minmoney = Formatter.GetMoneyFormatter(decimal.Parse(dr["MinMoney"].ToString()));
                if (minmoney >= 0.001m)
                {
                    if (int.Parse(dr["MinXiaoFeiType"].ToString()) == 1)
                    {
                        minmoney *= int.Parse(dr["ZTPeopleNum"].ToString());
                    }
                    result += minmoney;
                }
            }
            return result;
        }

        /// <summary>
        /// 获取基于单位的金额
        /// </summary>
        /// <param name="value"></param>
        /// <param name="unitName"></param>
        /// <returns></returns>
        public static decimal GetMoneyBaseUnit(decimal value, string unitName)
        {
            // The value is money-formatted first, so even a unit that is not a weight unit comes
            // back formatted and is otherwise unchanged.
            value = Formatter.GetMoneyFormatter(value);
            if (!CommonTool.IsWeightUnit(unitName))
            {
                return value;
            }
            // intNum holds the fractional part and intValue the whole part, so 12.73 gives 0.73
            // and 12. Math.Floor rounds negatives downward, so -2.3 gives -3 and 0.7.
            decimal intNum = value - Math.Floor(value);
            decimal intValue = Math.Floor(value);
            // Whole amounts are returned at once, whatever rounding mode is configured.
            if (intNum < 0.0001m)
            {
                return intValue;
            }
            // The default "0", or any value not handled below, leaves the formatted value
            // unchanged.
            string moneyFormat = Settings.GetSystemConfig("WeightMoneyPresion", "0");//称重类时金额进位
            // A fraction above 0.5 goes up to the next whole, one below 0.5 becomes .5, and
            // exactly .5 stays; so 12.2 gives 12.5 and 12.7 gives 13.
            if (moneyFormat.Equals("1"))//四舍五入保留一位
            {
                if (intNum > 0.5m)
                {
                    value = intValue + 1;
                }
                else if (intNum < 0.5m)
                {
                    value = intValue + 0.5m;
                }
            }
            else if (moneyFormat.Equals("2"))//绝对舍去保留一位
            {
                if (intNum > 0.5m)
                {
                    value = intValue + 0.5m;
                }
                else if (intNum < 0.5m)
                {
                    value = intValue;
                }
            }
            else if (moneyFormat.Equals("3"))//四舍五入取整
            {
                value = Math.Round(value, MidpointRounding.AwayFromZero);
            }
            else if (moneyFormat == "4")//解决：0.73 按理应进位是0.75，却进位成0.5的问题
            {
                #region
                //0-25：0.0
                //25-75:0.5
                //75-100:1
                if (intNum >= 0.75m)
                {
                    value = intValue + 1;
                }
                else if (intNum >= 0.25m)
                {
                    value = intValue + 0.5m;
                }
                else
                {
                    value = intValue;
                }
                #endregion
            }

            // Returns the formatted value if no branch above changed it.
            return value;
        }

        /// <summary>
        /// 金额格式化
        /// </summary>
        /// <param name="value">输入金额值</param>
        /// <param name="unitName">单位名称</param>
        /// <returns>返回格式化金额结果</returns>
        public static string GetUnitFormatter(decimal value, string unitName)
        {
            // The three-decimal form is used only when unitName is non-null,
            // CommonTool.IsSetWeightPrecision accepts it and IsShowPrecisionForWeightUnit is "1",
            // which is its default; every other case gets the default DecimalFormatter output.
            if ((unitName != null) && (CommonTool.IsSetWeightPrecision(unitName)))//单位为包含公||重||斤等字样
            {
                if (Settings.GetSystemConfig("IsShowPrecisionForWeightUnit", "1") == "1")
                {
                    return GetSpecialUnitFormatter(value);
                }
                else
                {
                    return Formatter.DecimalFormatter(value);
                }
            }
            else
            {
                return Formatter.DecimalFormatter(value);
            }
        }

        /// <summary>
        /// 特殊单位的数值处理
        /// </summary>
        /// <param name="value">需要格式化的值</param>
        /// <returns>返回格式化结果</returns>
        public static string GetSpecialUnitFormatter(decimal value)
        {
            // Formats to three decimals through Formatter.DecimalFormatter, then parses that text
            // and renders it again with decimal.ToString under the current culture.
            return decimal.Parse(Formatter.DecimalFormatter(value, 3)).ToString();
        }

        /// <summary>
        ///  获取最大结算顺序
        /// </summary>
        /// <param name="orderID">订单ID</param>
        /// <returns>返回最大结算顺序</returns>
        public static int GetMaxJieSuanOrder(string orderID)
        {
            // Gives 0 when the order has no valid OrderJieSuan rows. The @OrderID placeholder is
            // swapped by text replacement for a quoted, escaped literal rather than bound as a
            // parameter, and the query runs through the ExecuteScalar overload that takes no
            // command.
            const string SQL = @"SELECT IFNULL(MAX(JieSuanOrder),0) maxorder FROM OrderJieSuan with(nolock) WHERE OrderID=@OrderID AND IsValid = 1";
            return Convert.ToInt32(DataManager.Instance.ExecuteScalar(SQL.Replace("@OrderID", "'" + EscapeSqlValue(orderID) + "'")));
        }

        /// <summary>
        /// 计算抹零金额
        /// </summary>
        /// <param name="orderID">订单ID</param>
        /// <param name="isCash">是否为现金结算</param>
        /// <returns></returns>
        public static bool CalMoLingJieSuanMoney(string orderid, bool isCash, bool isAppyToWebOrder = false)
        {
            // Holds DataManager's data lock for the whole run, so it is serialized with any other
            // code that locks the same object; the connection is closed in finally even if the
            // work throws.
            lock (DataManager.GetLockedDataObject())
            {
                IDbConnection conn = DataManager.Instance.GetConnection();
                IDbCommand cmd = conn.CreateCommand();
                try
                {
                    return CalMoLingJieSuanMoney(cmd, orderid, isCash, isAppyToWebOrder);
                }
                finally
                {
                    DataManager.Instance.CloseConnection(conn);
                }
            }
        }
        /// <summary>
        /// 计算抹零金额
        /// </summary>
        /// <param name="orderID">订单ID</param>
        /// <param name="isCash">是否为现金结算</param>
        /// <returns></returns>
        public static bool CalMoLingJieSuanMoney(IDbCommand cmd, string orderID, bool isCash, bool isAppyToWebOrder = false)
        {
            // When IsApplyMoLingWhenCash is "1", only cash runs are rounded; any other run returns
            // true and leaves the order untouched.
            if (Settings.GetSystemConfig("IsApplyMoLingWhenCash", "0") == "1" && !isCash)
            {
                return true;
            }
            // JieSuanMoneyMode and JieSuanMoneyPrecision are handed unchanged to
            // CommonTool.HandleNum below; int.Parse throws if either setting is not numeric.
            int roundType = int.Parse(Settings.GetSystemConfig("JieSuanMoneyMode", "1"));
            int roundPrecision = int.Parse(Settings.GetSystemConfig("JieSuanMoneyPrecision", "2"));

            if (roundPrecision == 2)//不抹零则无需再处理
            {
                return true;
            }
            // A missing order counts as success, and nothing is written.
            Dictionary<string, object> d = GetOrderInfo(cmd, orderID);
            if (object.Equals(null,d))
            {
                return true;
            }
            // Orders flagged IsFromWeb are skipped unless the caller sets isAppyToWebOrder.
            if (!isAppyToWebOrder && CommonTool.ConvertToBool(d["IsFromWeb"]))
            {
                //微信订单不抹零
                return true;
            }

            // Adds the current MoLing back to OrderShiJiMoney to recover the amount before any
            // earlier rounding, so repeated runs start from the same base. For example, ShiJi 99
            // with MoLing 0.5 gives 99.5.
            decimal orderRealPayMoney = Formatter.GetMoneyFormatter(decimal.Parse(d["OrderShiJiMoney"].ToString()) + decimal.Parse(d["OrderMoLingMoney"].ToString()));
            // The amount the order must reach: the money from GetOrderMoneyRelatedMinConsume on
            // this command, minus YouMian.
            decimal orderTotalMoney = Formatter.GetMoneyFormatter(GetOrderMoneyRelatedMinConsume(cmd, orderID) - decimal.Parse(d["OrderYouMianMoney"].ToString()));
            decimal newMoLingMoney = 0;
            decimal newJieSuanMoney = 0;
            // When the order total is above the unrounded amount, MoLing is cleared and ShiJi is
            // set to the unrounded amount. For example, a total of 120 against 99.5 writes ShiJi
            // 99.5 and MoLing 0.
            if (orderTotalMoney > orderRealPayMoney)//说明账单需要结算的金额还未足够，不需要抹零
            {
                newJieSuanMoney = orderRealPayMoney;
            }
            else
            {
                //实收金额等于结算记录总金额，则抹零为0 ：即抹零只计算一次
                string sqlJS = "SELECT IFNULL(SUM(ShiShouMoney),0) as sumJS FROM OrderJieSuan with(nolock) WHERE IsValid = 1 AND OrderID = '" + EscapeSqlValue(orderID) + "'";
                // When valid OrderJieSuan rows already add up to the unrounded amount, rounding is
                // skipped: MoLing is written as 0 and ShiJi as the full amount.
                if (Formatter.GetMoneyFormatter(Convert.ToDecimal((DataManager.Instance.ExecuteScalar(cmd, sqlJS)).ToString())) == orderRealPayMoney)
                {
                    //若之前修改抹零模式，那么要重新计算抹零金额
                    newMoLingMoney = 0;
                    newJieSuanMoney = orderRealPayMoney;
                }
                else
                {
                    // Otherwise HandleNum rounds the amount and MoLing takes the difference. If
                    // HandleNum gives 99 for 99.5, ShiJi becomes 99 and MoLing 0.5.
                    newJieSuanMoney = Formatter.GetMoneyFormatter(Common.CommonTool.HandleNum(orderRealPayMoney, roundPrecision, roundType));
                    newMoLingMoney = Formatter.GetMoneyFormatter(orderRealPayMoney - newJieSuanMoney);
                }
            }
            // Every path that reaches here writes both amounts together with the current user and
            // time; the method's result is ExecuteNonQuery's result.
            string sql = "UPDATE OrderInfo SET OrderMoLingMoney = " + newMoLingMoney.ToString() + ",OrderShiJiMoney=" + newJieSuanMoney.ToString() + ",UpdateUser='" + UserManager.CurrentUserID + "',UpdateTime='" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "' WHERE UID = '" + EscapeSqlValue(orderID) + "'";
            return DataManager.Instance.ExecuteNonQuery(cmd, sql);
        }

        /// <summary>
        /// 产生划菜单号
        /// </summary>
        /// <param name="huaCaiNum">返回的划菜单号</param>
        /// <param name="errMsg">返回的错误信息</param>
        /// <returns>是否成功</returns>
        public static bool GenerateHuaCaiNum(out string huaCaiNum, out string errorMessage)
        {
            // With UseHuaCaiNum not set to "1", the method returns true with an empty number and
            // never touches the database.
            huaCaiNum = "";
            errorMessage = "";
            //检查是否启用划菜单号功能
            if (!Settings.GetSystemConfig("UseHuaCaiNum", "0").Equals("1"))
            {
                return true;
            }

            // Both start as null so the finally block can still run if GetConnection throws.
            IDbConnection conn = null;
            IDbCommand cmd = null;
            try
            {
                conn = DataManager.Instance.GetConnection();
                cmd = conn.CreateCommand();
                if (GenerateHuaCaiNumWithCMD(cmd, out huaCaiNum, out errorMessage))
                {
                    return true;
                }
                else
                {
                    // Both a reported failure and a thrown exception return "0000" together with a
                    // log line.
                    huaCaiNum = "0000";
                    Log.WriteLog("QianTai generateHuaCaiNum():生成划单号出错,原因:" + errorMessage);
                    return false;
                }
            }
            catch (Exception err)
            {
                Log.WriteLog("JavaScriptInterop generateHuaCaiNum():" + err.ToString());
                errorMessage = "生成划单号出错";
                huaCaiNum = "0000";
                return false;
            }
            finally
            {
                // The command is disposed only if it was created; the connection is closed on
                // every path.
                if (!object.Equals(null, cmd))
                {
                    cmd.Dispose();
                }
                DataManager.Instance.CloseConnection(conn);
            }
        }

        /// <summary>
        /// 产生划菜单号
        /// </summary>
        /// <param name="huaCaiNum">返回的划菜单号</param>
        /// <param name="errMsg">返回的错误信息</param>
        /// <returns>是否成功</returns>
        public static bool GenerateHuaCaiNumWithCMD(IDbCommand cmd, out string huaCaiNum, out string errorMessage)
        {
            // "0000" is what the caller gets whenever the write below fails.
            huaCaiNum = "0000";
            errorMessage = "";
            int currentNum = 0;
            // One LocalParams row named HuaCaiNum keeps the last issued number as four-digit text
            // plus its UpdateTime. On SQL Server, a ROWLOCK hint is added to the read.
            string sql = "SELECT * FROM LocalParams WHERE Name = 'HuaCaiNum'";
            if (DataManager.UsingSqlServer)
            {
                sql = "SELECT * FROM LocalParams ROWLOCK WHERE Name = 'HuaCaiNum'";
            }
            DataTable dt = DataManager.Instance.ExecuteQuery(cmd, sql, null);
            if (null != dt)
            {
                // First use inserts "0001" and returns 1; AddTime and UpdateTime get the same
                // timestamp because {4} appears twice in the template.
                if (dt.Rows.Count == 0)//增加
                {
                    currentNum++;
                    sql = @"INSERT INTO LocalParams(UID,Name,Value,Memo,AddTime,UpdateTime) VALUES('{0}','{1}','{2}','{3}','{4}','{4}')";
                    sql = string.Format(sql, CommonTool.GetGuid(), "HuaCaiNum", "0001", "划菜单号", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"));
                }
                else
                {
                    // Leading zeros are trimmed before parsing, so "0042" gives 42. "0000" trims
                    // to an empty string, TryParse fails and leaves 0.
                    Int32.TryParse(dt.Rows[0]["Value"].ToString().TrimStart('0'), out currentNum);
                    //解决：16-0003编号重复问题
                    if (currentNum == 9999 || DateTime.Parse(dt.Rows[0]["UpdateTime"].ToString()).Date.CompareTo(DateTime.Today) != 0)
                    {
                        currentNum = 0;
                    }
                    sql = @"UPDATE LocalParams SET Value = '{0}',UpdateTime='{1}' WHERE Name = 'HuaCaiNum'";
                    // Pre-increment: a stored "0042" is written and returned as "0043", and a
                    // stored 9999 comes back as "0001".
                    sql = string.Format(sql, (++currentNum).ToString().PadLeft(4, '0'), DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"));
                }
            }
            // A failed write leaves huaCaiNum at "0000" and returns false with a message.
            if (!DataManager.Instance.ExecuteNonQuery(cmd, sql))
            {
                errorMessage = "划单号数据更新异常";
                return false;
            }
            // The returned text is the same four-digit value that was just written.
            huaCaiNum = currentNum.ToString().PadLeft(4, '0');
            return true;
        }

        /// <summary>
        /// 转表过期的点菜据,减少数据量；每次改过8点时转一次；
        /// </summary>
        public static void TransferTimeOutGuQingDish()
        {
            // The cutoff is the current time minus one day. Matching rows are copied to
            // HisOrderGuQing first and only then deleted, in one ExecuteBatch call. SELECT *
            // requires both tables to have the same column layout.
            string endTime = DateTime.Now.AddDays(-1).ToString("yyyy-MM-ddTHH:mm:ss");
            string[] sqls = new string[] {
            "INSERT INTO HisOrderGuQing SELECT * FROM OrderGuQing WHERE GQEndTime < '"+endTime+"'",
            "DELETE FROM OrderGuQing WHERE GQEndTime < '"+endTime+"'",
            };

            DataManager.Instance.ExecuteBatch(sqls);
        }

        /// <summary>
        /// 退款所有结算记录
        /// 目前只退：微支付、支付宝、会员卡等
        /// 现金和银行卡等无法自动退款，通过商业公司退款，在尝试退款的同时，将OrderJieSuan中的IsValid设置为0，并清除其抹零金额等优惠金额（若为最后结算），但Memo仍记录原点菜等待会员卡返回结果
        /// </summary>
        /// <param name="orderID"></param>
        /// <returns></returns>
        public static bool Refund(string orderID, out string errorMsg)
        {
            // Candidates are valid rows whose Memo2 is not "0"; RemoveSpecialJieSuan treats Memo2
            // "0" as already refunded.
            errorMsg = "";
            List<OrderJieSuan> jieSuanList = BusinessHandler.Instance.GetOrderJieSuanList(orderID).Where(o => o.IsValid && !string.Equals(o.Memo2, "0")).ToList();
            List<string> sqlList = new List<string>();
            foreach (OrderJieSuan item in jieSuanList)
            {
                // RemoveJieSuan may call a pay handler's refund right away; the first failure
                // returns false before any collected SQL runs.
                if (!RemoveJieSuan(item, UserManager.CurrentUserID, sqlList, out errorMsg))
                {
                    return false;
                }
            }
            // Once every row has been handled, the order's MoLing and YouMian are cleared, and
            // everything runs in one batch through the overload without a command.
            sqlList.Add("UPDATE OrderInfo SET OrderMoLingMoney=0,OrderYouMianMoney=0 WHERE UID = '" + EscapeSqlValue(orderID) + "'");
            return DataManager.Instance.ExecuteBatch(sqlList.ToArray());
        }

        /// <summary>
        /// 退款所有结算记录
        /// 目前只退：微支付、支付宝、会员卡等
        /// 现金和银行卡等无法自动退款，通过商业公司退款，在尝试退款的同时，将OrderJieSuan中的IsValid设置为0，并清除其抹零金额等优惠金额（若为最后结算），但Memo仍记录原点菜等待会员卡返回结果
        /// </summary>
        /// <param name="orderID"></param>
        /// <returns></returns>
        public static bool Refund(IDbCommand cmd, string orderID, out string errorMsg)
        {
            // Same filter as the overload without a command, but the rows are read through the
            // caller's command.
            List<OrderJieSuan> jieSuanList = BusinessHandler.Instance.GetOrderJieSuanList(cmd, orderID).Where(o => o.IsValid && !string.Equals(o.Memo2, "0")).ToList();
            return Refund(cmd, orderID, jieSuanList, out errorMsg);
        }
        /// <summary>
        /// Lets the caller choose which rows to void. The batch runs on the caller's command, so it
        /// joins whatever transaction that command carries.
        /// </summary>
        public static bool Refund(IDbCommand cmd, string orderID,List<OrderJieSuan> jieSuanList, out string errorMsg)
        {
            errorMsg = "";
            List<string> sqlList = new List<string>();
            foreach (OrderJieSuan item in jieSuanList)
            {
                if (!RemoveJieSuan(item, UserManager.CurrentUserID, sqlList, out errorMsg))
                {
                    return false;
                }
            }
            sqlList.Add("UPDATE OrderInfo SET OrderMoLingMoney=0,OrderYouMianMoney=0 WHERE UID = '" + EscapeSqlValue(orderID) + "'");
            return DataManager.Instance.ExecuteBatch(cmd,sqlList.ToArray());
        }
        /// <summary>
        /// 部分退款所有结算记录
        /// 目前只退：微支付、支付宝、会员卡等
        /// 现金和银行卡等无法自动退款，通过商业公司退款，在尝试退款的同时，将OrderJieSuan中的IsValid设置为0，并清除其抹零金额等优惠金额（若为最后结算），但Memo仍记录原点菜等待会员卡返回结果
        /// </summary>
        /// <param name="orderID"></param>
        /// <returns></returns>
        public static bool PartRefund(IDbCommand cmd, string orderID, List<BanCiHandler.RefundObj> jieSuanList, out string errorMsg)
        {
            // Refunds one RefundObj at a time and writes nothing to the database itself; an empty
            // list returns true.
            errorMsg = "";
            foreach (var item in jieSuanList)
            {
                var ret = new HandleResult();
                //cwkmTypeid为空时代表服务器未成功同步数据的情况勿删
                var cwkmTypeID = BaseDataHandler.Instance.GetBaseCaiWuKeMu(item.CWKMID, true);//财务科目
                // An item whose CWKM cannot be found stops the loop with a message; items before
                // it have already been processed.
                if (cwkmTypeID == null)
                {
                    errorMsg = "未维护付款方式";
                    return false;
                }
                // When CWKMTypeID is empty, the decision is made by CwkmName: names in this list
                // get a partial refund of RefundMoney, and any other name gets a full Refund by
                // JieSuanUID.
                var payTypeList = new List<string>() { "微支付", "支付宝", "扫码支付", "会员卡" , "现金", "银行卡"};

                if (cwkmTypeID.CWKMTypeID == "")
                {
                    if (payTypeList.Contains(item.CwkmName))
                    {
                        ret = PayHandler.Instance.PartRefund(item.JieSuanUID, item.RefundMoney);
                    }
                    else
                    {
                        ret = PayHandler.Instance.Refund(item.JieSuanUID);
                    }
                }
                else
                {
                    // CWKMTypeID is parsed as an E_CWKM_TYPE_ID name or number, and Enum.Parse
                    // throws for a value it cannot match. The listed types get a partial refund;
                    // 招待, 美团 and every other type get a full refund.
                    var type = (E_CWKM_TYPE_ID)Enum.Parse(typeof(E_CWKM_TYPE_ID), cwkmTypeID.CWKMTypeID);
                    switch (type)
                    {
                        case E_CWKM_TYPE_ID.支付宝E_CWKM_TYPE_ID:
                        case E_CWKM_TYPE_ID.微支付E_CWKM_TYPE_ID:
                        case E_CWKM_TYPE_ID.现金E_CWKM_TYPE_ID:
                        case E_CWKM_TYPE_ID.会员卡E_CWKM_TYPE_ID:
                        case E_CWKM_TYPE_ID.储值卡E_CWKM_TYPE_ID:
                        case E_CWKM_TYPE_ID.抵用券E_CWKM_TYPE_ID:
                        case E_CWKM_TYPE_ID.扫码支付E_CWKM_TYPE_ID:
                            ret = PayHandler.Instance.PartRefund(item.JieSuanUID, item.RefundMoney);
                            break;
                        case E_CWKM_TYPE_ID.招待E_CWKM_TYPE_ID:
                        case E_CWKM_TYPE_ID.美团E_CWKM_TYPE_ID:
                        default:
                            ret = PayHandler.Instance.Refund(item.JieSuanUID);
                            break;
                    }
                }
                // Stops at the first result that is not CompleteSuccess; errorMsg stays empty in
                // that case.
                if (!ret.CompleteSuccess)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 取消结算
        /// ***若促销减免大于结算金额（促销太多，按钮锁定，无法撤销，请删除促销记录后重新结算。
        /// ***若抹零大于结算金额（账单总额太小，已抹零，无法撤销，请重新结算）
        /// *V1.2:由于结算与退款不再需要人再到前台付款，所以"美团"相关的结算记录直接退款;
        /// </summary>
        private static bool RemoveJieSuan(OrderJieSuan jieSuan, string userID, List<string> sqls, out string errorMsg)
        {
            errorMsg = "";
            // The CWKM row decides which pay handler refunds this OrderJieSuan row.
            var CwKM = BaseDataHandler.Instance.GetBaseCaiWuKeMu(jieSuan.CWKMID, true);
            if (Equals(null,CwKM))
            {
                errorMsg = "未找到财务科目";
                return false;
            }
            // When CWKMTypeName is blank, CWKMName is used instead, and any name containing 会员卡 is
            // mapped to 会员卡 so that variants of that name share one handler.
            string jsType = CwKM.CWKMName;
            string cwkmTypeName = CwKM.CWKMTypeName;
            //没有指定结算方式种类的，按结算项目名称处理
            if(string.IsNullOrWhiteSpace(cwkmTypeName))
            {
                if(jsType.Contains("会员卡"))
                {
                    cwkmTypeName = "会员卡";
                }
                else
                {
                    cwkmTypeName = jsType;
                }
            }
            // When GetPayManner returns null, there is no external refund and the row is only
            // invalidated. A handler that fails returns before any SQL is added for this row.
            IPayManner pay = PayManner.GetPayManner(cwkmTypeName);
            if (!object.Equals(null,pay))
            {
                if (!pay.Refund(jieSuan, out  errorMsg))
                {
                    return false;
                }
            }

            // Invalidates this row and stamps the time and user. Memo1, Related and, for 抵用券 rows,
            // JieSuanDesc are used as UIDs of other OrderJieSuan rows, which are invalidated the
            // same way.
            sqls.Add("UPDATE OrderJieSuan SET IsValid = 0,UpdateTime = '" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "',UpdateUser='" + EscapeSqlValue(userID) + "' WHERE UID = '" + EscapeSqlValue(jieSuan.UID) + "'");
            if (!string.IsNullOrWhiteSpace(jieSuan.Memo1))
            {
                sqls.Add("UPDATE OrderJieSuan SET IsValid = 0,UpdateTime = '" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "',UpdateUser='" + EscapeSqlValue(userID) + "' WHERE UID = '" + EscapeSqlValue(jieSuan.Memo1.Trim()) + "'");
            }

            if (!string.IsNullOrWhiteSpace(jieSuan.Related))
            {
                sqls.Add("UPDATE OrderJieSuan SET IsValid = 0,UpdateTime = '" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "',UpdateUser='" + EscapeSqlValue(userID) + "' WHERE UID = '" + EscapeSqlValue(jieSuan.Related.Trim()) + "'");
            }

            if (string.Equals(cwkmTypeName, "抵用券") && (!string.IsNullOrWhiteSpace(jieSuan.JieSuanDesc)))
            {
                sqls.Add("UPDATE OrderJieSuan SET IsValid = 0,UpdateTime = '" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "',UpdateUser='" + EscapeSqlValue(userID) + "' WHERE UID = '" + EscapeSqlValue(jieSuan.JieSuanDesc.Trim()) + "'");
            }

            // Voiding a 促销活动 row also zeroes the order's ActivityYouHuiMoney and deletes all of
            // its OrderActivity rows.
            if (string.Equals(cwkmTypeName, "促销活动"))
            {
                sqls.Add("UPDATE OrderInfo SET ActivityYouHuiMoney = 0 WHERE UID = '" + EscapeSqlValue(jieSuan.OrderID) + "'");
                sqls.Add("DELETE FROM OrderActivity WHERE OrderID = '" + EscapeSqlValue(jieSuan.OrderID) + "'");
            }

            // Picks the order's dishes whose Memo7 contains this row's UID; the dishes are loaded
            // through the overload without a command.
            var dishes = BusinessHandler.Instance.GetOrderZhuoTaiDishes(jieSuan.OrderID).Where(dzt =>
            {
                return dzt.Memo7.Contains(jieSuan.UID);
            }
           ).ToList();
            // Memo7 is treated as a comma-separated UID list: the UID is removed in the forms
            // ",uid", "uid," and "uid", so "a,b,c" without b becomes "a,c". IsTeJia stays 1 while
            // any text remains in Memo7 and becomes 0 when it is empty.
            foreach (var item in dishes)
            {
                //去除促销标记
                string memo7 = item.Memo7.Replace("," + jieSuan.UID, "").Replace(jieSuan.UID + ",", "").Replace(jieSuan.UID, "");
                string sql = $"UPDATE OrderZhuoTaiDish SET IsTeJia = {(memo7 == ""?0:1)}, Memo7 = '{EscapeSqlValue(memo7)}' WHERE UID='{EscapeSqlValue(item.UID)}' ";
                sqls.Add(sql);
            }

            // Disables the CouponVerifyRecord rows linked to this row through OrderJieSuanID.
            sqls.Add("UPDATE CouponVerifyRecord SET IsEnable=0 where OrderJieSuanID='"+EscapeSqlValue(jieSuan.UID)+"'");
            // True means statements were appended to sqls; none of them has been executed yet.
            return true;
        }

        /// <summary>
        /// 撤销特定结算记录
        /// </summary>
        /// <param name="jieSuanID">结算记录唯一值ID</param>
        /// <param name="userID">用户唯一值ID</param>
        /// <returns></returns>
        public static string RemoveSpecialJieSuan(string jieSuanID, string userID)
        {
            // Always returns a serialized HandleResult. ResultCode is set to 0 only on success;
            // every failure path sets only Message.
            var ret = new HandleResult();
            var jieSuan = BusinessHandler.Instance.GetOrderJieSuan(jieSuanID);
            // A missing row, or one whose Memo2 is "0", is reported as not found or already
            // refunded.
            if (Equals(null, jieSuan) || Equals(jieSuan.Memo2, "0"))
            {
                ret.Message = "该结算方式未找到，或者已经退款";
                return JsonTool.Serialize(ret);
            }
            List<string> sqls = new List<string>();
            string errorMsg;
            if (!RemoveJieSuan(jieSuan, UserManager.CurrentUserID, sqls, out errorMsg))
            {
                ret.Message = errorMsg;
                return JsonTool.Serialize(ret);
            }
            // A successful RemoveJieSuan always appends at least the invalidation and coupon
            // statements, so the batch runs whenever that call succeeds, through the overload
            // without a command.
            if (sqls.Count > 0 && DataManager.Instance.ExecuteBatch(sqls.ToArray()))
            {
                ret.ResultCode = 0;
                return JsonTool.Serialize(ret);
            }
            ret.Message = "数据库操作不成功";
            return JsonTool.Serialize(ret);
        }

        /// <summary>
        /// 退菜整单操作
        /// </summary>
        /// <param name="orderID">餐台订单主键唯一值ID</param>
        /// <param name="tuiCaiReason">退菜原因</param>
        /// <returns>成功True/失败False</returns>     
        public static bool TuiCaiAll(string orderID, string tuiCaiReason)
        {
            // Holds DataManager's transaction lock, commits only when the work returns true, and
            // rolls back on false or on an exception; the connection is closed in finally.
            lock (DataManager.GetLockedTransObject())
            {
                IDbConnection conn = null;
                IDbTransaction trans = null;
                try
                {
                    conn = DataManager.Instance.GetConnection();
                    trans = DataManager.Instance.BeginTrans(conn);
                    IDbCommand cmd = conn.CreateCommand();
                    cmd.Transaction = trans;
                    bool isOk = TuiCaiAll(cmd, orderID, tuiCaiReason);
                    if (isOk)
                    {
                        DataManager.Instance.CommitTrans(trans);
                    }
                    else
                    {
                        DataManager.Instance.RollbackTrans(trans);
                    }
                    return isOk;
                }
                catch (Exception err)
                {
                    Log.WriteLog("QianTai TuiCaiAll() : \r\n" + err.ToString());
                    DataManager.Instance.RollbackTrans(trans);
                    return false;
                }
                finally
                {
                    DataManager.Instance.CloseConnection(conn);
                }
            }
        }

        /// <summary>
        /// 退菜整单操作
        /// </summary>
        /// <param name="orderID">餐台订单主键唯一值ID</param>
        /// <param name="tuiCaiReason">退菜原因</param>
        /// <returns>成功True/失败False</returns>     
        public static bool TuiCaiAll(IDbCommand cmd, string orderID, string tuiCaiReason)
        {
            // Loads every dish row of the order through the caller's command; an order with no
            // rows counts as success.
            List<OrderZhuoTaiDish> orderZhuoTaiDishList = EntityTool.GetEntityList<Com.Dalvedex.Data.OrderZhuoTaiDish>(cmd, "OrderID = '" + EscapeSqlValue(orderID) + "'");
            if (orderZhuoTaiDishList.Count <= 0)
            {
                return true;
            }
            // One timestamp is shared by every statement of this run, so all rows from one void
            // carry the same time.
            string srq = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            List<string> sqlList = new List<string>();
            foreach (OrderZhuoTaiDish zhuotaiDish in orderZhuoTaiDishList)
            {
                // The quantity still present is DishNum plus DishZengSongNum rounded to three
                // places; rows where that is zero or less, such as dishes already fully returned,
                // are skipped.
                decimal realNum = Formatter.GetFormattedNum(zhuotaiDish.DishNum + zhuotaiDish.DishZengSongNum, 3);

                if (realNum <= 0)
                {
                    continue;
                }
                // DishTuiCaiNum grows by the quantity still present, so DishNum 2, ZengSong 1 and
                // TuiCai 0.5 give 3.5. Quantities and money fields are then zeroed.
                zhuotaiDish.DishTuiCaiNum = Formatter.GetFormattedNum(zhuotaiDish.DishTuiCaiNum + (zhuotaiDish.DishNum + zhuotaiDish.DishZengSongNum), 3);
                sqlList.Add("UPDATE OrderZhuoTaiDish SET DishNum = 0,DishTuiCaiNum = " + zhuotaiDish.DishTuiCaiNum.ToString() + ",DishZengSongNum=0,DishZuoFaMoney=0,DishTotalMoney=0,DishZheKouMoney=0,DishPaidMoney=0,FenTanDishPaidMoney=0,DishNumOK=1,UpdateTime = '" + srq + "',UpdateUser = '" + EscapeSqlValue(UserManager.CurrentUserID) + "' WHERE UID = '" + EscapeSqlValue(zhuotaiDish.UID) + "'");//DishNumOK=1：与PC兼容
                //插入赠送单                
                if (zhuotaiDish.DishZengSongNum > 0)
                {
                    // A dish that had a ZengSong quantity also gets an OrderZengSongDish row with
                    // that quantity negated, for example 1 becomes -1. Every processed dish then
                    // gets an OrderTuiCaiDish row with its price, the removed quantity and the
                    // given reason.
                    sqlList.Add("INSERT INTO OrderZengSongDish(UID,OrderID,StoreID,OrderZhuoTaiID,OrderZhuoTaiDishID,IsPackage,PackageDishDetailID,ZengSongDesc,DishNum,TZSNum,AddTime,AddUser) VALUES('" + CommonTool.GetGuid() + "','" + EscapeSqlValue(zhuotaiDish.OrderID) + "'," + zhuotaiDish.StoreID.ToString() + ",'" + EscapeSqlValue(zhuotaiDish.OrderZhuoTaiID) + "','" + EscapeSqlValue(zhuotaiDish.UID) + "'," + (zhuotaiDish.IsPackage ? 1 : 0).ToString() + ",'','整单退'," + (-zhuotaiDish.DishZengSongNum).ToString() + ",0,'" + srq + "','" + EscapeSqlValue(UserManager.CurrentUserID) + "')");
                }
                //插入退菜单            
                sqlList.Add("INSERT  INTO OrderTuiCaiDish(UID, OrderID, StoreID, OrderZhuoTaiID, OrderZhuoTaiDishID, IsPackage, PackageDishDetailID,TuiCaiDesc, DishPrice, DishNum, TZSNum, AddTime, AddUser) VALUES  ('" + CommonTool.GetGuid() + "','" + EscapeSqlValue(zhuotaiDish.OrderID) + "'," + zhuotaiDish.StoreID.ToString() + ",'" + EscapeSqlValue(zhuotaiDish.OrderZhuoTaiID) + "','" + EscapeSqlValue(zhuotaiDish.UID) + "'," + (zhuotaiDish.IsPackage ? 1 : 0).ToString() + ",'','" + EscapeSqlValue(tuiCaiReason) + "'," + zhuotaiDish.DishPrice.ToString() + "," + realNum.ToString() + ",0,'" + srq + "','" + EscapeSqlValue(UserManager.CurrentUserID) + "')");
            }

            // When every row was skipped, no batch runs and the result is true.
            bool isSuccess = true;
            if (sqlList.Count > 0)
            {
                isSuccess = DataManager.Instance.ExecuteBatch(cmd, sqlList.ToArray());
            }
            return isSuccess;
        }       
      
        /// <summary>
        /// 打印退菜通知
        /// </summary>
        /// <param name="method">printMethod传入对象</param>
        /// <param name="cmd">data命令对象</param>
        /// <param name="orderID">订单ID</param>
        /// <param name="tuiCaiReason">退菜原因</param>
        public static void PrintTuiCaiTongZhi(PrintMethod method, IDbCommand cmd, string orderID, string tuiCaiReason)
        {
            // Table names are joined with commas in list order; a null name adds nothing, because
            // ?. yields null and concatenating null adds no text.
            List<Dictionary<string, object>> orderZhuoTaiList = Business.QianTai.GetOrderZhuoTaiList(cmd, orderID);
            string zhuotaiList = "";
            foreach (Dictionary<string, object> dic in orderZhuoTaiList)
            {
                if (!string.IsNullOrEmpty(zhuotaiList))
                {
                    zhuotaiList += ",";
                }
                zhuotaiList += dic["ZhuoTaiName"]?.ToString();
            }

            // For tables A1 and A2 with reason "x", the remark reads "(退)A1,A2退菜 x". This overload
            // only builds the slip into the given PrintMethod; the caller decides when it is
            // printed.
            string orderRemark = "(退)" + zhuotaiList + "退菜 " + tuiCaiReason;
            //打印退菜通知单
            method.GenerateTongZhiDan("退菜通知单", orderRemark);
        }

        /// <summary>
        /// 打印退菜通知
        /// </summary>
        /// <param name="orderID">订单ID</param>
        /// <param name="tuiCaiReason">退菜原因</param>
        public static void PrintTuiCaiTongZhi(string orderID, string tuiCaiReason)
        {
            // Reads OrderZhuoTai entities through the overload without a command, builds a new
            // PrintMethod and prints it immediately.
            List<OrderZhuoTai> orderZhuoTaiList = Business.QianTai.GetOrderZhuoTaiList(orderID);
            string zhuotaiList = "";
            foreach (OrderZhuoTai dic in orderZhuoTaiList)
            {
                if (!string.IsNullOrEmpty(zhuotaiList))
                {
                    zhuotaiList += ",";
                }
                zhuotaiList += dic.ZhuoTaiName;
            }
            PrintMethod method = new PrintMethod();
            string orderRemark = "(退)" + zhuotaiList + "退菜 " + tuiCaiReason;
            //打印退菜通知单
            method.GenerateTongZhiDan("退菜通知单", orderRemark);
            method.PrintIt();
        }
    }
}
