/*
 * Full-amount gift: each multiple of the threshold given by GetTimes adds ActivityNum2 of every
 * detail's ActivityDishID2 dish to the table order at price 0. ApplyActivity replaces earlier gift
 * rows and the OrderActivity record in one batch. The record's Times is the value that
 * ActivityInfo, CanApplyActivity and CanRefreshActivity compare against. Gift rows that have
 * already been sent block refresh and cancel.
 */
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Com.Dalvedex.Business.Activity
{
    /// <summary>
    /// 满额赠品，订单金额达到相应的金额赠送
    /// </summary>
    public class FullAmountDishActivity : FullAmountActivity
    {
        public FullAmountDishActivity(BaseActivity activity,OrderZhuoTai orderZhuoTai) :
            base(activity,orderZhuoTai)
        {
        }

        /// <summary>
        /// Describes only the change, showing a quantity of ActivityNum2 × (times − originTimes).
        /// Example: ActivityNum2 2, times 3 and an existing record with Times 1 give 4. It returns
        /// an empty string when the multiple is unchanged, when times is 0, when there are no
        /// details, or when any gift dish cannot be found.
        /// </summary>
        public override string ActivityInfo
        {
            get {
                int times = GetTimes();

                int originTimes = ReferenceEquals(RelatedOrderActivity, null) ? 0 : RelatedOrderActivity.Times;

                string manzengInfo = "";

                if (times != originTimes)
                {
                    if (ActivityDetails.Count <= 0)
                    {
                        return "";
                    }

                    if (times > 0)
                    {
                        //先拼接摘要
                        foreach (BaseActivityDetail detail in ActivityDetails)
                        {
                            BaseDish activityDish = BaseDataHandler.Instance.GetBaseDish(detail.ActivityDishID2);
                            if (ReferenceEquals(null, activityDish))
                            {
                                return "";
                            }

                            string dishName = activityDish.DishName;
                            // The spec name is appended in parentheses only when SpecsDishUID is
                            // non-null but blank and SpecsName is not blank.
                            dishName += (!ReferenceEquals(activityDish.SpecsDishUID, null) && string.IsNullOrWhiteSpace(activityDish.SpecsDishUID.Trim()) && !string.IsNullOrWhiteSpace(activityDish.SpecsName.Trim()))
                                 ? "(" + activityDish.SpecsName.Trim() + ")"
                                 : "";
                            if (manzengInfo != "")
                            {
                                manzengInfo += "、";
                            }
                            manzengInfo += dishName+(detail.ActivityNum2*(times-originTimes)).ToString()+activityDish.UnitName;
                        }

                       
                    }
                }

                if (!string.IsNullOrWhiteSpace(manzengInfo))
                {
                    manzengInfo = "满赠活动【" + Activity.ActivityName + "】,送" + manzengInfo;
                }

                return manzengInfo;
            }
        }

        public override bool ApplyActivity(out string errorMsg)
        {
            errorMsg = "";

            int times = GetTimes();

            #region 如果没有变化则不做处理

            // An unchanged multiple returns false with an empty errorMsg and writes nothing.
            int originTimes = ReferenceEquals(RelatedOrderActivity, null) ? 0 : RelatedOrderActivity.Times;
            if (times == originTimes)
            {
                return false;
            }

            #endregion

            if (ActivityDetails.Count <= 0)
            {
                errorMsg = "未维护赠送的品项";
                return false;
            }

            List<string> manZengActivitySqlList = new List<string>();

            // With a positive multiple, the whole gift set is rebuilt. Old gift rows are deleted
            // first, then the full quantity for times is added, not just the difference that
            // ActivityInfo shows.
            if (times > 0)
            {
                #region 如果可用的倍数大于0

                manZengActivitySqlList.Add(GetDeleteOldManZengActivityDishSql());

                //增加活动品项dish
                List<AddDishObj> addDishList = new List<AddDishObj>();
                foreach (BaseActivityDetail detail in ActivityDetails)
                {
                    BaseDish activityDish = BaseDataHandler.Instance.GetBaseDish(detail.ActivityDishID2);
                    // Details whose dish cannot be found are skipped silently here, whereas
                    // ActivityInfo returns an empty string for them.
                    if (!ReferenceEquals(null, activityDish))
                    {
                        AddDishObj addDish = new AddDishObj();
                        addDish.DishID = detail.ActivityDishID2;
                        addDish.DishName = activityDish.DishName;
                        addDish.DishPrice = 0;
                        // Example: ActivityNum2 2 and times 3 add 6 of that dish.
                        addDish.DishNum = ((decimal)detail.ActivityNum2) * times;
                        addDish.UnitName = activityDish.UnitName;

                        addDishList.Add(addDish);
                    }
                }

                if (addDishList.Count > 0)
                {
                   // The string passed with the dishes is built from a fixed prefix, the activity
                   // UID and times. GetAddDishSql sets errorMsg, overwriting the empty value set
                   // above.
                   List<string> addDishSql= GetAddDishSql(addDishList, "3,"+Activity.UID+"," + times.ToString(),out errorMsg);
                    manZengActivitySqlList.AddRange(addDishSql);
                }

                // The old record is deleted before the new one is inserted, so the insert survives
                // the batch. The order's activity-discount settlement rows are also invalidated.
                manZengActivitySqlList.Add(GetDeleteOldManZengActivitySql());

                manZengActivitySqlList.AddRange(GetDeleteJieSuanSql());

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
                manZengActivitySqlList.Add(orderActivity.InsertSql);

                #endregion
            }
            else if (!ReferenceEquals(null, RelatedOrderActivity))
            {
                #region 如果原来的有应用过，则要删除原来的赠送品项

                manZengActivitySqlList.Add(GetDeleteOldManZengActivityDishSql());
                manZengActivitySqlList.Add(GetDeleteOldManZengActivitySql());

                manZengActivitySqlList.AddRange(GetDeleteJieSuanSql());

                #endregion
            }

            return DataManager.Instance.ExecuteBatch(manZengActivitySqlList.ToArray());
        }

       
        /// <summary>
        /// An applied activity can be applied again only when the multiple has grown; an equal or
        /// smaller multiple returns false with no message.
        /// </summary>
        public override bool CanApplyActivity(out string errorMsg)
        {
            if (!base.CanApplyActivity(out errorMsg))
            {
                return false;
            }

            if (!ReferenceEquals(null, RelatedOrderActivity))
            {
                if (GetTimes() <= RelatedOrderActivity.Times)
                {
                    //应用倍数一样，则不能应用
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Refresh is for a shrinking multiple. The base checks ensure RelatedOrderActivity exists.
        /// Sent gift rows then block the refresh with a message, and a multiple not below the
        /// recorded Times returns false.
        /// </summary>
        public override bool CanRefreshActivity(out string errorMsg)
        {
            if (!base.CanRefreshActivity(out errorMsg))
            {
                return false;
            }

            string checkReferedSql = "SELECT COUNT(OrderActivity.UID) FROM OrderActivity with(nolock) INNER JOIN OrderZhuoTaiDish with(nolock) ON OrderZhuoTaiDish.ActivityParam = OrderActivity.ActivityID WHERE OrderZhuoTaiDish.OrderZhuoTaiID = '" + RelatedOrderZhuoTai.UID + "' AND OrderZhuoTaiDish.DishStatusID = 1 AND (OrderActivity.ActivityType = " + (int)ActivityTypeEnum.Full_AmoutPresente + " OR OrderActivity.ActivityType = " + (int)ActivityTypeEnum.Rule5 + ")";

            if (Convert.ToInt32(DataManager.Instance.ExecuteScalar(checkReferedSql)) > 0)
            {
                errorMsg = "应用满额活动的品项已送单，无法刷新";
                return false;
            }


            if (GetTimes() >= RelatedOrderActivity.Times)
            {
               
                return false;
            }

            return true;

        }

        /// <summary>
        /// Beyond the base rule, cancel is refused when any dish row with DishStatusID 1, in any
        /// table order, is linked through ActivityParam to this record's ActivityID.
        /// </summary>
        public override bool CanCancelActivity()
        {

            if (!base.CanCancelActivity())
            {
                return false;
            }
            string checkReferedSql = "SELECT COUNT(OrderActivity.UID) FROM OrderActivity with(nolock) INNER JOIN OrderZhuoTaiDish with(nolock) ON OrderZhuoTaiDish.ActivityParam = OrderActivity.ActivityID WHERE OrderActivity.UID = '" + RelatedOrderActivity.UID + "' AND OrderZhuoTaiDish.DishStatusID = 1 ";

            if (Convert.ToInt32(DataManager.Instance.ExecuteScalar(checkReferedSql)) > 0)
            {
                return false;
            }

            return true;
        }
    }
}
