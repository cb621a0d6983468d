/*
 * Shared base for activities that trigger once a table order's qualifying spend reaches
 * Activity.ActivityPrice. OrderMoney sums that spend from OrderZhuoTaiDish, and GetTimes turns it
 * into a whole multiple of the threshold. The Can* checks compare that spend with the threshold
 * and with any existing RelatedOrderActivity. Subclasses collect SQL from the Get*Sql helpers and
 * GetAddPayUrl and pass it to DataManager.Instance.ExecuteBatch, so each apply or cancel runs as
 * one batch. Every statement is built by string concatenation, with a branch per database chosen
 * by DataManager.UsingSqlServer.
 */
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Com.Dalvedex.Handlers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Com.Dalvedex.Business.Activity
{
    /// <summary>
    /// 满额活动，订单金额达到相应的金额应用活动
    /// </summary>
    public abstract class FullAmountActivity : ActivityManager
    {
        public FullAmountActivity(BaseActivity activity, OrderZhuoTai orderZhuoTai) :
            base(activity, orderZhuoTai)
        {
        }

        /// <summary>
        /// Re-queried on every read, so each access goes to the database and reflects the current
        /// rows. Only rows for this table order with an empty ActivityParam count. A row is kept
        /// when its DishTypeID and DishID are both found inside the activity's ID lists, or when
        /// neither is. A row matched on only one of the two is left out. The match is a substring
        /// test on the list text, not a split on separators.
        /// </summary>
        protected decimal OrderMoney
        {
            get
            {
                string sql = "";

                // Single quotes are doubled because the lists are embedded as SQL string literals,
                // and null lists become empty strings.
                string hasDishTypeIDs = (Activity.DishTypeIDs ?? "").Replace("'", "''");
                string hasDishIDs = (Activity.DishIDs ?? "").Replace("'", "''");


                // This branch uses || concatenation with LIKE for the substring test. The SQL
                // Server branch below uses CHARINDEX, where a result above zero means found.
                if (!DataManager.UsingSqlServer)
                {
                    //对于OrderZhuoTaiDish中的活动不纳入满额统计
                    //已经应用过满额活动的活动品项--不纳入统计
                    sql = @"SELECT IFNULL(sum(DishPaidMoney),0) as sum FROM  OrderZhuoTaiDish with(nolock)  WHERE OrderZhuoTaiID = '" + RelatedOrderZhuoTai.UID + "' AND IFNULL(ActivityParam,'') = '' AND (('" + hasDishTypeIDs + @"' like '%'||DishTypeID||'%' AND '" + hasDishIDs + @"' like '%'||DishID||'%') OR ('" + hasDishTypeIDs + @"' not like '%'||DishTypeID||'%' AND '" + hasDishIDs + @"' not like '%'||DishID||'%'))";
                }
                else 
                {//对于OrderZhuoTaiDish中的活动不纳入满额统计
                    //已经应用过满额活动的活动品项--不纳入统计
                    sql = @"SELECT IFNULL(sum(DishPaidMoney),0) as sum FROM  OrderZhuoTaiDish with(nolock)  WHERE OrderZhuoTaiID = '" + RelatedOrderZhuoTai.UID + "' AND IFNULL(ActivityParam,'') = ''  AND ((CHARINDEX(DishTypeID,'" + hasDishTypeIDs + @"') > 0 AND CHARINDEX(DishID,'" + hasDishIDs + @"') > 0) OR (CHARINDEX(DishTypeID,'" + hasDishTypeIDs + @"') <= 0 AND CHARINDEX(DishID,'" + hasDishIDs + @"') <= 0))";
                }

                // IFNULL makes an order with no matching rows yield 0 instead of null, so the
                // conversion does not fail on an empty sum.
                decimal orderMoney = Convert.ToDecimal(DataManager.Instance.ExecuteScalar(sql));

                return Formatter.GetMoneyFormatter(orderMoney);
            }
        }

        /// <summary>
        /// 删除之前由满额活动生成的活动品项
        /// </summary>
        /// <returns></returns>
        protected string GetDeleteOldManZengActivityDishSql()
        {
            // 不包括已经下单的
            if (DataManager.UsingSqlServer)
            {
                // SQL Server allows DELETE with a JOIN, and the other branch expresses the same
                // filter with an IN subquery. Both remove this table order's dish rows whose
                // ActivityParam points at an activity of the four full-amount types, and both keep
                // rows with DishStatusID 1.
                return "DELETE OrderZhuoTaiDish FROM OrderZhuoTaiDish INNER JOIN BaseActivity ON BaseActivity.UID = OrderZhuoTaiDish.ActivityParam " +
                            " WHERE OrderZhuoTaiDish.OrderZhuoTaiID = '" + RelatedOrderZhuoTai.UID + "' AND OrderZhuoTaiDish.DishStatusID <> 1 AND (BaseActivity.ActivityType = " + (int)ActivityTypeEnum.Full_AmoutPresente + " OR BaseActivity.ActivityType = " + (int)ActivityTypeEnum.Full_Amout_BanJia + " OR BaseActivity.ActivityType = " + (int)ActivityTypeEnum.Rule5 + " OR BaseActivity.ActivityType = " + (int)ActivityTypeEnum.Rule4 + ")";
            }
            else 
            {
                return "DELETE FROM OrderZhuoTaiDish " +
                            " WHERE OrderZhuoTaiID = '" + RelatedOrderZhuoTai.UID + "' AND DishStatusID <> 1 AND ActivityParam IN (SELECT UID FROM BaseActivity WHERE ActivityType IN (" + (int)ActivityTypeEnum.Full_AmoutPresente + "," + (int)ActivityTypeEnum.Full_Amout_BanJia + "," + (int)ActivityTypeEnum.Rule5 + "," + (int)ActivityTypeEnum.Rule4 + "))";
            }
        }

        /// <summary>
        /// 删除之前由满额活动应用的记录
        /// </summary>
        /// <returns></returns>
        protected string GetDeleteOldManZengActivitySql()
        {
            // Clears OrderActivity rows of the same four types for this table order, whichever
            // activity created them. An insert that follows in the same batch therefore replaces
            // any earlier record of these types.
            return "DELETE FROM OrderActivity WHERE OrderZhuoTaiID = '" + RelatedOrderZhuoTai.UID + "' AND (ActivityType = " + (int)ActivityTypeEnum.Full_AmoutPresente + " OR ActivityType = " + (int)ActivityTypeEnum.Full_Amout_BanJia + " OR ActivityType = " + (int)ActivityTypeEnum.Rule5 + " OR ActivityType = " + (int)ActivityTypeEnum.Rule4 + ")";
        }

        /// <summary>
        /// Scoped by OrderID, not by the table order. It marks every activity-discount settlement
        /// row of the order invalid and resets OrderInfo.ActivityYouHuiMoney to 0, stamping the
        /// current user and local time.
        /// </summary>
        protected List<string> GetDeleteJieSuanSql()
        {
            List<string> sqlList = new List<string>();
            sqlList.Add("UPDATE OrderJieSuan SET IsValid = 0, UpdateUser = '" + UserManager.CurrentUserID + "', UpdateTime = '" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "' WHERE OrderID = '" + OrderID + "' AND JieSuanType = " + (int)JieSuanTypeEnum.ActivityYouHui);
            sqlList.Add("UPDATE OrderInfo SET ActivityYouHuiMoney = 0 WHERE UID = '" + OrderID + "'");

            return sqlList;
        }

        /// <summary>
        /// Blocks a second application once gift rows have been sent. The count joins OrderActivity
        /// to dish rows whose ActivityParam equals its ActivityID, looking only at rows with
        /// DishStatusID 1 for Full_AmoutPresente or Rule5 records. The threshold check comes first,
        /// so the count query runs only when OrderMoney is high enough.
        /// </summary>
        public override bool CanApplyActivity(out string errorMsg)
        {
            errorMsg = "";

            if (OrderMoney < Activity.ActivityPrice)
            {
                errorMsg = "订单未达到要求金额";
                return false;
            }

            string checkReferedSql = "SELECT COUNT(OrderActivity.UID) FROM OrderActivity with(nolock) INNER JOIN OrderZhuoTaiDish with(nolock) ON OrderZhuoTaiDish.ActivityParam = OrderActivity.ActivityID WHERE OrderZhuoTaiDish.OrderZhuoTaiID = '" + RelatedOrderZhuoTai.UID + "' AND OrderZhuoTaiDish.DishStatusID = 1 AND (OrderActivity.ActivityType = " + (int)ActivityTypeEnum.Full_AmoutPresente + " OR OrderActivity.ActivityType = " + (int)ActivityTypeEnum.Rule5 + ")";

            if (Convert.ToInt32(DataManager.Instance.ExecuteScalar(checkReferedSql)) > 0)
            {
                errorMsg = "应用满额活动的品项已送单，无法再次应用活动";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Refresh needs an existing record for this activity and a spend still at or above
        /// ActivityPrice. A missing record returns false with an empty message.
        /// </summary>
        public override bool CanRefreshActivity(out string errorMsg)
        {
            errorMsg = "";

            if (ReferenceEquals(null, RelatedOrderActivity))
            {
                return false;
            }

            if (OrderMoney < Activity.ActivityPrice)
            {
                errorMsg = "订单未达到要求金额";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Example: OrderMoney 250 and ActivityPrice 100 give floor(2.5) = 2, and without IsOverLay
        /// this is cut to 1. A spend below the price gives 0. An ActivityPrice of 0 makes the
        /// decimal division throw DivideByZeroException.
        /// </summary>
        protected int GetTimes()
        {
            //计算可以应用的倍数
            int times = (int)Math.Floor(OrderMoney / Activity.ActivityPrice);
            if (times > 1 && !Activity.IsOverLay)
            {
                times = 1;
            }
            return times;
        }

        /// <summary>
        /// Builds, but does not run, the settlement statements for a discount of youHuiMoney under
        /// payment item cwkm; the caller adds them to its own batch. Throws when the order cannot
        /// be found.
        /// </summary>
        protected List<string> GetAddPayUrl(BaseCaiWuKeMu cwkm, decimal youHuiMoney)
        {
            OrderInfo order = BusinessHandler.Instance.GetOrderInfo(OrderID);
            if (ReferenceEquals(null, order))
            {
                throw new Exception("未找到对应的账单");
            }

            string cwkmName = (cwkm.CWKMName ?? "").Replace("'", "''");
            string orderCode = (order.OrderCode ?? "").Replace("'", "''");

            List<string> sqlList = new List<string>();

            // A zero amount invalidates only this cwkm's activity-discount rows and zeroes the
            // order total, without adding a new row.
            if (youHuiMoney == 0)
            {
                sqlList.Add("UPDATE OrderJieSuan SET  IsValid=0,UpdateUser='" + UserManager.CurrentUserID + "',UpdateTime = '" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "' WHERE OrderID = '" + order.UID + "' AND CWKMID = '" + cwkm.UID + "' AND JieSuanType = " + (int)JieSuanTypeEnum.ActivityYouHui);
                sqlList.Add("UPDATE OrderInfo SET ActivityYouHuiMoney = '0' WHERE UID = '" + OrderID + "'");
                return sqlList;
            }

            // The next JieSuanOrder is read now, when the list is built, not when the batch runs.
            int max = PayHandler.Instance.GetMaxJieSuanOrder(order.UID) + 1;

            string addPayUrl = "";
            // SQL Server gets one statement that inserts when the order has no activity-discount
            // row and otherwise updates it. For the other database, a separate count query runs
            // now and chooses between the update and the insert.
            if (DataManager.UsingSqlServer)
            {
                addPayUrl = " if not exists(SELECT * FROM OrderJieSuan with(nolock) WHERE OrderID = '" + order.UID + "' AND JieSuanType = " + (int)JieSuanTypeEnum.ActivityYouHui + ") ";
                addPayUrl += "  INSERT INTO OrderJieSuan(UID, StoreID, OrderID, OrderCode, CWKMID, CWKMName, ShouDaoMoney, ZhaoLingMoney, ShiShouMoney, JieSuanType, JieSuanDesc, JieSuanOrder, IsValid, Memo1,Memo2, Memo3, AddUser, AddTime, UpdateUser, UpdateTime,Memo4) " +
                                                               " VALUES ('" + CommonTool.GetGuid() + "'," + order.StoreID.ToString() + ",'" + order.UID + "','" + orderCode + "','" + cwkm.UID + "','" + cwkmName + "'," + youHuiMoney.ToString() + ",0," + youHuiMoney.ToString() + "," + (int)JieSuanTypeEnum.ActivityYouHui + ",''," + max.ToString() + ",1,'','1','" + Activity.UID + "','" + UserManager.CurrentUserID + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "','" + UserManager.CurrentUserID + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "','" + Activity.UID + "')";
                addPayUrl += "  else ";
                addPayUrl += "  UPDATE OrderJieSuan SET  ShouDaoMoney = " + youHuiMoney.ToString() + ",ShiShouMoney = " + youHuiMoney.ToString() + ",CWKMID='" + cwkm.UID + "',CWKMName='" + cwkmName + "',IsValid=1,Memo4='" + Activity.UID + "',UpdateTime='" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "',UpdateUser='" + UserManager.CurrentUserID + "' WHERE OrderID = '" + order.UID + "' AND JieSuanType = " + (int)JieSuanTypeEnum.ActivityYouHui;
            }
            else if (Convert.ToInt32(DataManager.Instance.ExecuteScalar("SELECT COUNT(UID) FROM OrderJieSuan with(nolock) WHERE OrderID = '" + order.UID + "' AND JieSuanType = " + (int)JieSuanTypeEnum.ActivityYouHui)) > 0) 
            {
                addPayUrl = "UPDATE OrderJieSuan SET  ShouDaoMoney = " + youHuiMoney.ToString() + ",ShiShouMoney = " + youHuiMoney.ToString() + ",CWKMID='" + cwkm.UID + "',CWKMName='" + cwkmName + "',IsValid=1,Memo4='" + Activity.UID + "',UpdateTime='" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "',UpdateUser='" + UserManager.CurrentUserID + "',IsValid = 1 WHERE OrderID = '" + order.UID + "' AND JieSuanType = " + (int)JieSuanTypeEnum.ActivityYouHui;
            }
            else 
            {
                addPayUrl = "INSERT INTO OrderJieSuan(UID, StoreID, OrderID, OrderCode, CWKMID, CWKMName, ShouDaoMoney, ZhaoLingMoney, ShiShouMoney, JieSuanType, JieSuanDesc, JieSuanOrder, IsValid, Memo1,Memo2, Memo3, AddUser, AddTime, UpdateUser, UpdateTime,Memo4) " +
                                                           " select '" + CommonTool.GetGuid() + "'," + order.StoreID.ToString() + ",'" + order.UID + "','" + orderCode + "','" + cwkm.UID + "','" + cwkmName + "'," + youHuiMoney.ToString() + ",0," + youHuiMoney.ToString() + "," + (int)JieSuanTypeEnum.ActivityYouHui + ",''," + max.ToString() + ",1,'','1','','" + UserManager.CurrentUserID + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "','" + UserManager.CurrentUserID + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "','" + Activity.UID + "' ";
            }

            sqlList.Add(addPayUrl);
            // The order's ActivityYouHuiMoney is set to the same amount as the settlement row, so
            // the two agree when the batch succeeds.
            sqlList.Add("UPDATE OrderInfo SET ActivityYouHuiMoney = '" + youHuiMoney.ToString() + "' WHERE UID = '" + OrderID + "'");
            return sqlList;
        }

        /// <summary>
        /// Cancel is offered only for an applied activity whose spend has fallen below
        /// ActivityPrice. While the threshold is still met, the activity is kept.
        /// </summary>
        public override bool CanCancelActivity()
        {

            if (ReferenceEquals(null, RelatedOrderActivity))
            {
                return false;
            }

            if (OrderMoney>=Activity.ActivityPrice)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes gift dish rows, the activity records and the order's discount settlement in one
        /// batch, and returns whatever ExecuteBatch returns. It does not call CanCancelActivity
        /// itself.
        /// </summary>
        public override bool CancelActivity()
        {
            List<string> manZengActivitySqlList = new List<string>();
            manZengActivitySqlList.Add(GetDeleteOldManZengActivityDishSql());
            manZengActivitySqlList.Add(GetDeleteOldManZengActivitySql());
            manZengActivitySqlList.AddRange(GetDeleteJieSuanSql());

            return DataManager.Instance.ExecuteBatch(manZengActivitySqlList.ToArray());
        }

     
    }
}
