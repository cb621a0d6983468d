/*
 * Full-amount reduction: each multiple of the threshold from GetTimes is worth
 * ActivitySubtractPrice, capped by a nonzero ActivitySubtractMaxPrice. The total is written as an
 * activity-discount settlement row under the payment item found by GetSpecialCaiWuKeMu.
 * ApplyActivity replaces earlier full-amount records and dish rows in one batch and stores the
 * multiple as Times, which the Can* checks compare against.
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
    /// 优免活动
    /// </summary>
    public class FullAmountYouMianActivity : FullAmountActivity
    {
        public FullAmountYouMianActivity(BaseActivity activity,OrderZhuoTai orderZhuoTai) :
            base(activity,orderZhuoTai)
        {
        }

        /// <summary>
        /// Computes the same capped amount as GetYouMianMoney. Example: times 3,
        /// ActivitySubtractPrice 20 and a cap of 50 give 60, which is cut to 50.
        /// </summary>
        public override string ActivityInfo
        {
            get {

                decimal youhuiMoney = GetTimes() * Activity.ActivitySubtractPrice;
                if (youhuiMoney > Activity.ActivitySubtractMaxPrice && Activity.ActivitySubtractMaxPrice != 0)
                {
                    youhuiMoney = Activity.ActivitySubtractMaxPrice;
                }

                return "满额立减活动【" + Activity.ActivityName + "】，优惠" + Formatter.GetFormattedNum(youhuiMoney, 2) + "元";
            }
        }

        public override bool ApplyActivity(out string errorMsg)
        {
            errorMsg = "";

            BaseCaiWuKeMu cwkm = BaseDataHandler.Instance.GetSpecialCaiWuKeMu("满额立减", "促销活动");
            if (ReferenceEquals(null,cwkm))
            {
                errorMsg = "未设置付款方式【满额立减】,类型【促销活动】";
                return false;
            }

            int times = GetTimes();

            decimal manzengMoney = times * Activity.ActivitySubtractPrice;
            if(manzengMoney > Activity.ActivitySubtractMaxPrice && Activity.ActivitySubtractMaxPrice != 0)
            {
                manzengMoney = Activity.ActivitySubtractMaxPrice;
            }

            // A zero multiple or a zero price gives no reduction, so nothing is written and the
            // caller gets a message.
            if (manzengMoney <= 0)
            {
                errorMsg = "无减免金额";
                return false;
            }

          
            // Deleting the old records before the insert keeps the new record from being removed
            // by the same batch. GetAddPayUrl then inserts or updates the order's
            // activity-discount row.
            List<string> sqlList = new List<string>() { GetDeleteOldManZengActivityDishSql(), GetDeleteOldManZengActivitySql() };

            sqlList.AddRange(GetAddPayUrl(cwkm, manzengMoney));

            OrderActivity orderActivity = new OrderActivity();
            orderActivity.UID = CommonTool.GetGuid();
            orderActivity.OrderID = OrderID;
            orderActivity.OrderZhuoTaiID = RelatedOrderZhuoTai.UID;
            orderActivity.ActivityID = Activity.UID;
            orderActivity.ActivityType = Activity.ActivityType;
            orderActivity.Times = times;
            orderActivity.YouHuiDishIDs = "";
            orderActivity.YouHuiJieSuanID = "";
            orderActivity.RelatedDishID = "";
            orderActivity.AddTime = DateTime.Now;
            orderActivity.AddUser = UserManager.CurrentUserID;
            sqlList.Add(orderActivity.InsertSql);

            return DataManager.Instance.ExecuteBatch(sqlList.ToArray());
        }

        /// <summary>
        /// Used by CanApplyActivity to compare the amount for the current multiple with the amount
        /// for the recorded one.
        /// </summary>
        private decimal GetYouMianMoney(int times)
        {
            decimal manzengMoney = times * Activity.ActivitySubtractPrice;
            if (manzengMoney > Activity.ActivitySubtractMaxPrice && Activity.ActivitySubtractMaxPrice != 0)
            {
                manzengMoney = Activity.ActivitySubtractMaxPrice;
            }

            return manzengMoney;
        }

        public override bool CanApplyActivity(out string errorMsg)
        {
            if (!base.CanApplyActivity(out errorMsg))
            {
                return false;
            }

            BaseCaiWuKeMu cwkm = BaseDataHandler.Instance.GetSpecialCaiWuKeMu("满额立减", "促销活动");
            if (ReferenceEquals(null, cwkm))
            {
                errorMsg = "未设置付款方式【满额立减】,类型【促销活动】";
                return false;
            }

            int times = GetTimes();
            decimal manzengMoney = GetYouMianMoney(times);
            // With an existing record, reapplying is refused when either the multiple or the
            // capped amount is unchanged. Example: with a price of 20 and a cap of 50, moving from
            // 3 to 4 times leaves the amount at 50, so it returns false.
            if (!ReferenceEquals(null,RelatedOrderActivity))
            {
                if (times == RelatedOrderActivity.Times)
                {
                    //应用倍数一样，则不能应用
                    return false;
                }
                if (manzengMoney == GetYouMianMoney(RelatedOrderActivity.Times))
                {
                    return false;
                }
            }

            if (manzengMoney <= 0)
            {
                errorMsg = "无减免金额";
                return false;
            }
            return true;
        }

        /// <summary>
        /// The base checks guarantee a record exists; refresh is then offered only when the
        /// multiple has dropped below the recorded Times.
        /// </summary>
        public override bool CanRefreshActivity(out string errorMsg)
        {
            if (!base.CanRefreshActivity(out errorMsg))
            {
                return false;
            }

            if (GetTimes() >= RelatedOrderActivity.Times)
            {
                return false;
            }

            return true;

        }
    }
}
