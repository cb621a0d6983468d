/*
 * Handles promotions on a bill (OrderZhuoTai). It lists the whole-order or dish activities that
 * could apply, applies a chosen one, and re-checks applied ones after the dishes change. Every
 * public method that needs the bill loads it through BusinessHandler.GetOrderZhuoTaiBaseUID and
 * returns a failed HandleResult if it is missing. It then gets an IActivity from
 * ActivityManager.GetActivityManager, built from an activity record or ID, the bill and an
 * optional BaseActivityDetail. The IActivity does the checking and writing; these methods only
 * choose which activities to try and put the outcome into the HandleResult.
 */
using Com.Dalvedex.Business;
using Com.Dalvedex.Business.Activity;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Com.Dalvedex.Handlers
{
    public class ActivityHandler
    {
        /// <summary>
        /// Loads the OrderActivity rows already recorded on the bill whose ActivityType is one of
        /// four whole-order types; RefreshActivity walks this list.
        /// </summary>
        private List<OrderActivity> GetOrderManZengActivityList(string orderZhuoTaiID)
        {
            // Doubling single quotes keeps the ID inside the quoted SQL literal; a null ID stays
            // null and is interpolated as an empty string.
            string safeOrderZhuoTaiID = orderZhuoTaiID?.Replace("'", "''");
            return EntityTool.GetEntityListExtra<OrderActivity>($"SELECT * FROM  OrderActivity WHERE OrderZhuoTaiID = '{safeOrderZhuoTaiID}' AND (ActivityType = {4} OR ActivityType = {2} OR ActivityType = {10} OR ActivityType = {9})");
        }

        /// <summary>
        /// Shape placed in HandleResult.Data by the listing methods; ActivityDishes is set only for
        /// type 9 entries in GetManZengActivities and is null otherwise.
        /// </summary>
        private class AppliedActivity
        {
            public string ActivityID { get; set; }

            public string ActivityInfo { get; set; }

            public int ActivityType { get; set; }

            public int MaxCount { get; set; }

            public List<AddDishObj> ActivityDishes { get; set; }
        }

        /// <summary>
        /// Finds the applied dish activity (types 0, 1 or 7) whose RelatedDishID equals
        /// activityDishID. The type filter runs in SQL and the dish match in memory. The first
        /// matching row is returned, or null when none match.
        /// </summary>
        private OrderActivity GetOrderDishActivity(string orderZhuoTaiID, string activityDishID)
        {
            string safeOrderZhuoTaiID = orderZhuoTaiID?.Replace("'", "''");
            return EntityTool.GetEntityListExtra<OrderActivity>($"SELECT * FROM  OrderActivity WHERE OrderZhuoTaiID = '{safeOrderZhuoTaiID}' AND (ActivityType = {0}  OR ActivityType = {1}  OR ActivityType = {7})")
                .Where(o => string.Equals(activityDishID, o.RelatedDishID)).FirstOrDefault();
        }

        #region 手机端根据账单信息获取可应用的促销活动
        /// <summary>
        /// 手机端根据账单信息获取可应用的活动
        /// </summary>
        /// <param name="orderZhuoTaiID"></param>
        /// <returns></returns>
        public HandleResult GetManZengActivities(string orderZhuoTaiID)
        {
            HandleResult result = new HandleResult();

            OrderZhuoTai orderZhuoTai = BusinessHandler.Instance.GetOrderZhuoTaiBaseUID(orderZhuoTaiID);

            if (object.Equals(null, orderZhuoTai))
            {
                result.SetFail("未找到指定的账单！");
                return result;
            }

            // Each full-amount activity is built into a manager against this bill. It is kept only
            // if CanApplyActivity passes and ActivityInfo is not blank; the error text from
            // CanApplyActivity is discarded.
            List<BaseActivity> activityList = BaseDataHandler.Instance.GetAllFullAmountActivities();

            List<AppliedActivity> returnlist = new List<AppliedActivity>();

            foreach (var item in activityList)
            {
                IActivity activity = ActivityManager.GetActivityManager(item, orderZhuoTai, null);
                string errorMsg;
                if (!object.Equals(null, activity) && activity.CanApplyActivity(out errorMsg))
                {
                    string activityInfo = activity.ActivityInfo;
                    if (string.IsNullOrWhiteSpace(activityInfo))
                    {
                        continue;
                    }
                    // Type 9 managers are read as FullAmountAddExtraDishActivity so that their
                    // ActivityDishes go out with the entry.
                    if (activity.Activity.ActivityType != 9)
                    {
                        returnlist.Add(new AppliedActivity
                        {
                            ActivityID = activity.Activity.UID,
                            ActivityType = activity.Activity.ActivityType,
                            ActivityInfo = activityInfo,
                            MaxCount = activity.Activity.MaxCount
                        });
                    }
                    else
                    {
                        FullAmountAddExtraDishActivity fullAmountAddExtraDishActivity = activity as FullAmountAddExtraDishActivity;
                        returnlist.Add(new AppliedActivity
                        {
                            ActivityID = activity.Activity.UID,
                            ActivityType = activity.Activity.ActivityType,
                            ActivityInfo = activityInfo,
                            ActivityDishes = fullAmountAddExtraDishActivity.ActivityDishes,
                            MaxCount = activity.Activity.MaxCount
                        });
                    }
                }
            }

            // Success is reported even when nothing applies, with an empty list.
            result.CompleteSuccess = true;
            result.Data = returnlist;
            return result;
        }
        #endregion

        #region Pc端 调用此接口发起活动应用
        /// <summary>
        /// Pc端 根据活动ID和账单号 应用指定活动, 不适用与满赠换菜活动
        /// </summary>
        /// <param name="orderZhuoTaiID"></param>
        /// <param name="activityID"></param>
        /// <returns></returns>
        public HandleResult ApplyActivity(string orderZhuoTaiID, string activityID)
        {
            HandleResult result = new HandleResult();

            OrderZhuoTai orderZhuoTai = BusinessHandler.Instance.GetOrderZhuoTaiBaseUID(orderZhuoTaiID);

            if (object.Equals(null, orderZhuoTai))
            {
                result.SetFail("未找到指定的账单！");
                return result;
            }

            // No activity detail is passed, so this path builds the manager from the activity ID
            // alone; all eligibility checks happen inside ApplyActivity.
            IActivity activity = ActivityManager.GetActivityManager(activityID, orderZhuoTai, null);

            if (object.Equals(null, activity))
            {
                result.SetFail("未找到指定的促销活动！");
                return result;
            }

            string errorMs;
            if (activity.ApplyActivity(out errorMs))
            {
                result.CompleteSuccess = true;
            }
            else
            {
                // The error text from ApplyActivity becomes the failure message unchanged.
                result.SetFail(errorMs);
            }
            return result;
        }
        
        /// <summary>
        /// PC端 应用单品活动（根据活动ID和账单号 应用指定活动）
        /// </summary>
        /// <param name="orderZhuoTaiID"></param>
        /// <param name="activityID"></param>
        /// <param name="dishID"></param>
        /// <returns></returns>
        public HandleResult ApplyDishActivity(string orderZhuoTaiID, string activityID, string dishID)
        {
            HandleResult result = new HandleResult();

            OrderZhuoTai orderZhuoTai = BusinessHandler.Instance.GetOrderZhuoTaiBaseUID(orderZhuoTaiID);

            if (object.Equals(null, orderZhuoTai))
            {
                result.SetFail("未找到指定的账单！");
                return result;
            }

            // Keeps the details of this activity that name the dish. A detail matches on
            // ActivityDishID1, or on ActivityDishID2 only when ActivityDishID1 is blank. For
            // example, with dishID D, a detail ("", D) matches but (X, D) does not. Sorting by
            // AddTime makes the oldest match the detail passed to the manager.
            List<BaseActivityDetail> activityDetails = BaseDataHandler.Instance.GetActivityDetailsForDishActivity().Where(o => string.Equals(o.ActivityID, activityID) && ((string.Equals(o.ActivityDishID1, dishID) || (string.IsNullOrWhiteSpace(o.ActivityDishID1) && string.Equals(o.ActivityDishID2, dishID))))).OrderBy(o => o.AddTime).ToList();
            if (activityDetails.Count <= 0)
            {
                result.SetFail("未找到品项对应的活动！");
                return result;
            }

            IActivity activity = ActivityManager.GetActivityManager(activityID, orderZhuoTai, activityDetails.First());

            if (object.Equals(null, activity))
            {
                result.SetFail("未找到指定的促销活动！");
                return result;
            }

            string errorMs;

            if (activity.ApplyActivity(out errorMs))
            {
                result.CompleteSuccess = true;
            }
            else
            {
                result.SetFail(errorMs);
            }

            return result;
        }

        /// <summary>
        /// Applies a full-amount activity that adds dishes chosen by the caller. jsonAddDishes is
        /// parsed into a list of dictionaries and handed to the activity before ApplyActivity runs.
        /// </summary>
        public HandleResult ApplyJiaGouActivity(string orderZhuoTaiID, string activityID, string jsonAddDishes)
        {

            HandleResult result = new HandleResult();

            OrderZhuoTai orderZhuoTai = BusinessHandler.Instance.GetOrderZhuoTaiBaseUID(orderZhuoTaiID);

            if (object.Equals(null, orderZhuoTai))
            {
                result.SetFail("未找到指定的账单！");
                return result;
            }

            IActivity activity = ActivityManager.GetActivityManager(activityID, orderZhuoTai, null);

            if (object.Equals(null, activity))
            {
                result.SetFail("未找到指定的促销活动！");
                return result;
            }

            // Any other activity kind is refused here, since only FullAmountAddExtraDishActivity
            // takes added dishes.
            FullAmountAddExtraDishActivity activity1 = activity as FullAmountAddExtraDishActivity;
            if (activity1 == null)
            {
                result.SetFail("未找到指定活动");
                return result;
            }
            
            // SetAddedDish must run before ApplyActivity is called on the same object, so the
            // chosen dishes are in place when the activity applies.
            activity1.SetAddedDish(JsonTool.ToDictionaryList(jsonAddDishes));
            string errorMs;
            if (activity.ApplyActivity(out errorMs))
            {
                result.CompleteSuccess = true;
            }
            else
            {
                result.SetFail(errorMs);
            }

            return result;
        }
        #endregion

        #region 当菜品数据发生变化后（选择档口，口味变化等）调用此接口 刷新账单上的活动
        
        /// <summary>
        /// 当菜品数据发生变化后（选择档口，口味变化等）调用此接口 刷新整单活动
        /// </summary>
        /// <param name="orderZhuoTaiID"></param>
        /// <returns></returns>
        public HandleResult RefreshActivity(string orderZhuoTaiID)
        {
            HandleResult result = new HandleResult();

            OrderZhuoTai orderZhuoTai = BusinessHandler.Instance.GetOrderZhuoTaiBaseUID(orderZhuoTaiID);

            if (object.Equals(null, orderZhuoTai))
            {
                result.SetFail("未找到指定的账单！");
                return result;
            }

            // Reads the applied whole-order activities by the UID of the loaded bill rather than
            // by the raw argument.
            List<OrderActivity> listActivities = GetOrderManZengActivityList(orderZhuoTai.UID);

            bool refreshResult = true;

            // For each applied activity, the manager decides what happens. If it can be cancelled
            // it is cancelled; otherwise, if it can be refreshed, it is applied again; otherwise
            // it is left as is. Rows whose activity no longer yields a manager are skipped.
            foreach (var orderActivity in listActivities)
            {

                IActivity activity = ActivityManager.GetActivityManager(orderActivity.ActivityID, orderZhuoTai, null);
                if (activity == null)
                {
                    continue;
                }
                string errorMsg = "";
                if (activity.CanCancelActivity())
                {
                    // The right side of &= is always evaluated, so later activities are still
                    // processed after one fails. For example, results true, false, true leave
                    // refreshResult false. An empty list leaves it true.
                    refreshResult &= activity.CancelActivity();
                }
                else if (activity.CanRefreshActivity(out errorMsg))
                {
                    refreshResult &= activity.ApplyActivity(out errorMsg);
                }
            }
            
            result.CompleteSuccess = refreshResult;

            return result;
        }
        
        /// <summary>
        /// 当菜品数据发生变化后（选择档口，口味变化等）调用此接口 刷新单品活动
        /// </summary>
        /// <param name="orderZhuoTaiID"></param>
        /// <param name="activityDishID"></param>
        /// <returns></returns>
        public HandleResult RefreshDishActivity(string orderZhuoTaiID, string activityDishID)
        {
            HandleResult result = new HandleResult();

            OrderZhuoTai orderZhuoTai = BusinessHandler.Instance.GetOrderZhuoTaiBaseUID(orderZhuoTaiID);

            if (object.Equals(null, orderZhuoTai))
            {
                result.SetFail("未找到指定的账单！");
                return result;
            }

            // Looks up the applied dish activity by the raw orderZhuoTaiID and the dish. Its
            // manager is then rebuilt with the activity detail fetched by RelatedDishID.
            OrderActivity orderActivity = GetOrderDishActivity(orderZhuoTaiID, activityDishID);
            if (object.Equals(null, orderActivity))
            {
                result.SetFail("未找到应用的活动！");
                return result;
            }
            // Starts false, unlike RefreshActivity, so the call reports failure when the activity
            // can neither be cancelled nor refreshed.
            bool refreshResult = false;

            IActivity activity = ActivityManager.GetActivityManager(orderActivity.ActivityID, orderZhuoTai, BaseDataHandler.Instance.GetActivityDetail(orderActivity.RelatedDishID));
            if (object.Equals(null, activity))
            {
                result.SetFail("未找到应用的活动！");
                return result;
            }
            string errorMsg = "";
            if (activity.CanCancelActivity())
            {
                refreshResult = activity.CancelActivity();
            }
            else if (activity.CanRefreshActivity(out errorMsg))
            {
                refreshResult = activity.ApplyActivity(out errorMsg);
            }

            result.CompleteSuccess = refreshResult;

            return result;
        }

        #endregion

        #region Pc端菜品详情点击查看活动时。调用此接口,获取指定菜品可能应用的活动
        /// <summary>
        /// 获取指定菜品可能应用的活动
        /// </summary>
        /// <param name="orderZhuoTaiID"></param>
        /// <param name="dishID"></param>
        /// <returns></returns>
        public HandleResult GetAllDishActivities(string orderZhuoTaiID, string dishID)
        {
            HandleResult result = new HandleResult();

            List<AppliedActivity> returnlist = new List<AppliedActivity>();

            // With activities switched off (IsUseActivity not "1", default "0"), an empty list is
            // returned as success before the bill is loaded.
            if (Settings.GetSystemConfig("IsUseActivity", "0") != "1")
            {
                result.Data = returnlist;
                result.Message = "未启用活动";
                result.CompleteSuccess = true;
                return result;
            }

            // Uses the same dish match as ApplyDishActivity, but across all activities. When
            // nothing is configured for the dish, the method also succeeds with an empty list
            // without checking the bill.
            List<BaseActivityDetail> activityDetails = BaseDataHandler.Instance.GetActivityDetailsForDishActivity().Where(o => string.Equals(o.ActivityDishID1, dishID) || (string.IsNullOrWhiteSpace(o.ActivityDishID1) && string.Equals(o.ActivityDishID2, dishID))).OrderBy(o => o.AddTime).ToList();
            if (activityDetails.Count <= 0)
            {
                result.Data = returnlist;
                result.Message = "未配置活动";
                result.CompleteSuccess = true;
                return result;
            }

            OrderZhuoTai orderZhuoTai = BusinessHandler.Instance.GetOrderZhuoTaiBaseUID(orderZhuoTaiID);

            if (object.Equals(null, orderZhuoTai))
            {
                result.SetFail("未找到指定的账单！");
                return result;
            }
            // Each matching detail is checked on its own, so an activity with several details for
            // this dish can appear more than once; ActivityDishes is never filled here.
            foreach (BaseActivityDetail item in activityDetails)
            {
                IActivity activity = ActivityManager.GetActivityManager(item.ActivityID, orderZhuoTai, item);
                string errorMsg;
                if (!object.Equals(null, activity) && activity.CanApplyActivity(out errorMsg))
                {
                    returnlist.Add(new AppliedActivity
                    {
                        ActivityID = activity.Activity.UID,
                        ActivityType = activity.Activity.ActivityType,
                        ActivityInfo = activity.ActivityInfo,
                        MaxCount = activity.Activity.MaxCount
                    });
                }
            }

            result.Data = returnlist;

            result.CompleteSuccess = true;

            return result;
        }
        #endregion
    }
}
