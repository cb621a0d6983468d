/*
 * Full-amount discount: once the qualifying spend meets the threshold, a percentage discount on
 * OrderMoney is recorded as an activity-discount settlement row under the payment item found by
 * GetSpecialCaiWuKeMu. The first ApplyActivity writes that settlement and an OrderActivity record
 * with Times 0. Later calls only re-sync the settlement amount through
 * FlushAppliedActivityJieSuan.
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
    /// 满额折扣活动
    /// </summary>
    public class FullAmountDiscountActivity : FullAmountActivity
    {

        public FullAmountDiscountActivity(BaseActivity activity,OrderZhuoTai orderZhuoTai) :
            base(activity,orderZhuoTai)
        {
        }

        public override string ActivityInfo
        {
            get
            {
                return "满额折扣活动【" + Activity.ActivityName + "】，折扣率" + Formatter.GetFormattedNum(Activity.ActivitySubtractPrice, 2) + "%";

            }
        }

        /// <summary>
        /// ActivitySubtractPrice is read as the rate kept, in percent, rounded to two decimals;
        /// ActivityInfo shows the same value.
        /// </summary>
        protected decimal ZheKouValue
        {
            get {
                return Formatter.GetFormattedNum(Activity.ActivitySubtractPrice,2);
            }
        }

        /// <summary>
        /// Example: OrderMoney 200 and a rate of 85 give 200 × 15 / 100 = 30, and an
        /// ActivitySubtractMaxPrice of 20 caps this at 20. A max of 0 means no cap.
        /// </summary>
        protected decimal ZheKouMoney
        {
            get {
                decimal zheKouMoney = Formatter.GetMoneyFormatter(OrderMoney * (100 - ZheKouValue) / 100);
                if (Activity.ActivitySubtractMaxPrice != 0 && zheKouMoney > Activity.ActivitySubtractMaxPrice)
                {
                    zheKouMoney = Activity.ActivitySubtractMaxPrice;
                }
                return zheKouMoney;
            }
        }

        /// <summary>
        /// Re-syncs an applied discount. The first valid activity-discount row for this payment
        /// item is updated, together with OrderInfo.ActivityYouHuiMoney, only when its rounded
        /// ShiShouMoney differs from the current ZheKouMoney. Returns true only when that update
        /// batch runs and succeeds. No record, no payment item, no row or an unchanged amount all
        /// give false.
        /// </summary>
        private bool FlushAppliedActivityJieSuan()
        {
            if (RelatedOrderActivity == null)
            {
                return false;
            }

            BaseCaiWuKeMu cwkm = BaseDataHandler.Instance.GetSpecialCaiWuKeMu("满额折扣", "促销活动");
            if (ReferenceEquals(null, cwkm))
            {
                return false;
            }

            bool execMark = false;

            decimal youHuiMoney = ZheKouMoney;

            List<Dictionary<string, object>> orderJieSuanInValidList = EntityTool.ToDictionaryList("SELECT UID,ShiShouMoney FROM OrderJieSuan with(nolock) WHERE OrderID = '"+OrderID+"' AND CWKMID = '"+cwkm.UID+"' AND IsValid = 1 AND JieSuanType = "+(int)JieSuanTypeEnum.ActivityYouHui);
            if(orderJieSuanInValidList.Count > 0)
            {
                if (Formatter.GetMoneyFormatter(Convert.ToDecimal(orderJieSuanInValidList[0]["ShiShouMoney"])) != youHuiMoney)
                {
                    List<string> sqlList = new List<string>();
                    sqlList.Add("UPDATE OrderJieSuan SET ShouDaoMoney = "+youHuiMoney.ToString()+ ", ShiShouMoney = "+youHuiMoney.ToString() + ", UpdateTime = '" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "', UpdateUser = '" + UserManager.CurrentUserID + "' WHERE UID = '" + orderJieSuanInValidList[0]["UID"]?.ToString() + "'");

                    sqlList.Add("UPDATE OrderInfo SET ActivityYouHuiMoney = " + youHuiMoney.ToString() + " WHERE UID = '" + OrderID + "'");

                    execMark = DataManager.Instance.ExecuteBatch(sqlList.ToArray());
                }
            }


            return execMark;
        }
        public override bool ApplyActivity(out string errorMsg)
        {
            errorMsg = "";

            BaseCaiWuKeMu cwkm = BaseDataHandler.Instance.GetSpecialCaiWuKeMu("满额折扣", "促销活动");
            if (ReferenceEquals(null, cwkm))
            {
                errorMsg = "未设置付款方式【满额折扣】,类型【促销活动】";
                return false;
            }

            #region（已经应用过了）

            // An existing record goes straight to the re-sync, so the delete and insert below run
            // only on the first application.
            if (RelatedOrderActivity != null)
            {
                //更新金额
                return FlushAppliedActivityJieSuan();
            }


            #endregion

            #region 应用折扣

            decimal youHuiMoney = ZheKouMoney;

            // Old full-amount dish rows and records are deleted before the settlement and the new
            // record are added, so the delete cannot remove the record inserted in the same batch.
            List<string> sqlList = new List<string>() { GetDeleteOldManZengActivityDishSql(), GetDeleteOldManZengActivitySql() };

            sqlList.AddRange(GetAddPayUrl(cwkm, youHuiMoney));

            OrderActivity orderActivity = new OrderActivity();
            orderActivity.UID = CommonTool.GetGuid();
            orderActivity.OrderID = OrderID;
            orderActivity.OrderZhuoTaiID = RelatedOrderZhuoTai.UID;
            orderActivity.ActivityID = Activity.UID;
            orderActivity.ActivityType = Activity.ActivityType;
            // Times is fixed at 0 because the discount is a single percentage and does not scale
            // with multiples.
            orderActivity.Times = 0;
            orderActivity.YouHuiDishIDs = "";
            orderActivity.YouHuiJieSuanID = "";
            orderActivity.RelatedDishID = "";
            orderActivity.AddTime = DateTime.Now;
            orderActivity.AddUser = UserManager.CurrentUserID;
            sqlList.Add(orderActivity.InsertSql);

            return DataManager.Instance.ExecuteBatch(sqlList.ToArray());

            #endregion
        }

        public override bool CanApplyActivity(out string errorMsg)
        {
            if (!base.CanApplyActivity(out errorMsg))
            {
                return false;
            }

            BaseCaiWuKeMu cwkm = BaseDataHandler.Instance.GetSpecialCaiWuKeMu("满额折扣", "促销活动");
            if (ReferenceEquals(null, cwkm))
            {
                errorMsg = "未设置付款方式【满额折扣】,类型【促销活动】";
                return false;
            }

            // Returns false without a message once applied; the amount is then kept current
            // through ApplyActivity's re-sync path.
            if (!ReferenceEquals(null, RelatedOrderActivity))
            {
                //已经应用过了，可以刷新 不能应用
                return false;
            }

            return true;
        }
    }
}
