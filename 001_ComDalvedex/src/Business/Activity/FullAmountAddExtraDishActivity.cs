/*
 * Implements a full-amount add-on purchase promotion for one order table. ActivityDishes builds
 * the offerable dishes from the activity details, dropping unknown dishes and those whose sold-out
 * stock cannot cover one bundle. SetAddedDish matches the client's selections against that list
 * and scales the quantities, and it must run before ApplyActivity, which fails while AddedDishList
 * is null. ApplyActivity then runs one batch of SQL that removes earlier full-amount gift rows,
 * adds the selected dishes, deletes settlement rows and inserts an OrderActivity record. The Can*
 * methods gate applying, refreshing and cancelling.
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
    /// 满额加价购
    /// </summary>
    public class FullAmountAddExtraDishActivity : FullAmountActivity
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="activity">满额活动对象</param>
        /// <param name="orderZhuoTai">订单桌台对象</param>
        public FullAmountAddExtraDishActivity(BaseActivity activity, OrderZhuoTai orderZhuoTai) : base(activity, orderZhuoTai)
        {

        }

        /// <summary>
        /// 当前活动的说明信息
        /// </summary>
        public override string ActivityInfo
        {
            get
            {
                // The text shown for the activity is built from the activity name.
                return "加价购活动【" + this.Activity.ActivityName + "】";
            }            
        }

        /// <summary>
        /// 活动优惠的菜品集合
        /// </summary>
        public List<AddDishObj> ActivityDishes
        {
            // The list is rebuilt on every read and queries base dishes and the sold-out list each
            // time, so callers take one snapshot into a local.
            get
            {
                //加入活动加价购菜品
                List<BaseActivityDetail> activityDetails = this.ActivityDetails;
                List<AddDishObj> retList = new List<AddDishObj>();
                SortedList<string, OrderGuQing> guQingList = GuQing.Instance.GetGuQingList();
                foreach (BaseActivityDetail activityDetail in activityDetails)
                {
                    // Detail rows whose second dish ID has no base dish are skipped without any
                    // message.
                    BaseDish baseDish = BaseDataHandler.Instance.GetBaseDish(activityDetail.ActivityDishID2);
                    if (baseDish == null)
                    {
                        continue;
                    }
                    // A dish with a sold-out entry is kept only if its remaining DishNumber
                    // exceeds the bundle size. For example, remaining 2 with ActivityNum2 2 is
                    // skipped, and remaining 3 is kept. Dishes with no entry are always kept.
                    if (guQingList.ContainsKey(activityDetail.ActivityDishID2) && guQingList[activityDetail.ActivityDishID2].DishNumber <= Convert.ToDecimal(activityDetail.ActivityNum2))
                    {
                        //增菜菜品已沽清
                        continue;
                    }
                    // DishPrice takes the activity's ActivityZheKou rather than the base price,
                    // and DishNum is the quantity of one bundle.
                    retList.Add(new AddDishObj { DishID = activityDetail.ActivityDishID2, DishName = baseDish.DishName, DishPrice = activityDetail.ActivityZheKou, DishNum = Convert.ToDecimal(activityDetail.ActivityNum2), UnitName=baseDish.UnitName });
                }
                return retList;
            }
        }

        /// <summary>
        /// 客户端下单的菜品集合
        /// </summary>
        private List<AddDishObj> AddedDishList { get; set; }

        /// <summary>
        /// 设置客户端下单的菜品集合
        /// </summary>
        /// <param name="addedDishes">客户端下单的菜品集合</param>
        public void SetAddedDish(List<Dictionary<string, object>> addedDishes)
        {
            // Each call replaces any earlier AddedDishList, so only the latest selection is
            // applied.
            List<AddDishObj> activityDishes = this.ActivityDishes;
            this.AddedDishList = new List<AddDishObj>();
            foreach (Dictionary<string, object> dish in addedDishes)
            {
                // Selections whose DishID is not among the offerable dishes are ignored. Each
                // selection needs "DishID" and "Num" keys. A repeated DishID adds a separate
                // entry.
                AddDishObj matchedActivityDish = activityDishes.Where(o => string.Equals(o.DishID, dish["DishID"].ToString())).FirstOrDefault();
                if (matchedActivityDish != null)
                {
                    int orderedCount = Convert.ToInt32(dish["Num"]);
                    // Zero or negative counts are dropped instead of being rejected.
                    if (orderedCount <= 0)
                    {
                        continue;
                    }
                    // The ordered count is a number of bundles. For example, Num 3 with a bundle
                    // DishNum of 2 gives 6.
                    decimal num = orderedCount * matchedActivityDish.DishNum;
                    AddDishObj realAddDish = new AddDishObj { DishID = matchedActivityDish.DishID, DishName = matchedActivityDish.DishName, DishPrice = matchedActivityDish.DishPrice, DishNum = num, UnitName = matchedActivityDish.UnitName };
                    this.AddedDishList.Add(realAddDish);
                }
            }
        }

        /// <summary>
        /// 应用当前的活动，若无法应用，则返回后端的提示信息
        /// </summary>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        public override bool ApplyActivity(out string errorMsg)
        {
            errorMsg = "";
            // The list is null when SetAddedDish was never called, and empty when nothing matched
            // or every count was non-positive.
            if (AddedDishList == null || AddedDishList.Count <= 0)
            {
                errorMsg = "不存在加购品项，或已沽清";
                return false;
            }
            List<string> sqlList = new List<string>();

            //移除之前应用的满X返Y
            sqlList.Add(this.GetDeleteOldManZengActivityDishSql());
            sqlList.Add(this.GetDeleteOldManZengActivitySql());

            // errorMsg is overwritten by GetAddDishSql. The return value still depends only on the
            // batch result.
            List<string> addDishSqlList = this.GetAddDishSql(this.AddedDishList, "", out errorMsg);
            sqlList.AddRange(addDishSqlList);
            sqlList.AddRange(this.GetDeleteJieSuanSql());
            // This record marks the activity as applied to this order table. CanApplyActivity
            // refuses once RelatedOrderActivity is set.
            OrderActivity orderActivity = new OrderActivity();
            orderActivity.UID = CommonTool.GetGuid();
            orderActivity.OrderID = this.OrderID;
            orderActivity.OrderZhuoTaiID = this.RelatedOrderZhuoTai.UID;
            orderActivity.ActivityID = this.Activity.UID;
            orderActivity.ActivityType = this.Activity.ActivityType;
            orderActivity.Times = 0;
            orderActivity.YouHuiDishIDs = "";
            orderActivity.YouHuiJieSuanID = "";
            orderActivity.RelatedDishID = "";
            orderActivity.AddTime = DateTime.Now;
            orderActivity.AddUser = UserManager.CurrentUserID;
            sqlList.Add(orderActivity.InsertSql);
            // All statements go to the database in one ExecuteBatch call, and its result is
            // returned.
            return DataManager.Instance.ExecuteBatch(sqlList.ToArray());
        }

        /// <summary>
        /// 当前是否可以应用该活动
        /// </summary>
        /// <param name="errorMsg">无法应用时的提示信息</param> 
        /// <returns></returns>
        public override bool CanApplyActivity(out string errorMsg)
        {
            errorMsg = "";
            // An already applied activity is refused with an empty message.
            if (this.RelatedOrderActivity != null)
            {
                return false;
            }
            // The base rules are checked before the dish list is built.
            if (!base.CanApplyActivity(out errorMsg))
            {
                return false;
            }
            List<AddDishObj> activityDishes = this.ActivityDishes;
            if (activityDishes == null || activityDishes.Count <= 0)
            {
                errorMsg = "不存在加购品项，或已沽清";
                return false;
            }
            return true;
        }

        /// <summary>
        /// 当前是否可以刷新该活动
        /// </summary>
        /// <param name="errorMsg">无法应用时的提示信息</param>
        /// <returns></returns>
        public override bool CanRefreshActivity(out string errorMsg)
        {
            if (!base.CanRefreshActivity(out errorMsg))
            {
                return false;
            }
            // The count is of joins where a dish on this table carries the activity ID in
            // ActivityParam, has DishStatusID 1, and belongs to an activity of type 2 or 9. Any
            // match blocks the refresh.
            string sql = "SELECT COUNT(OrderActivity.UID) FROM OrderActivity with(nolock) INNER JOIN OrderZhuoTaiDish with(nolock) ON OrderZhuoTaiDish.ActivityParam = OrderActivity.ActivityID WHERE OrderZhuoTaiDish.OrderZhuoTaiID = '" + this.RelatedOrderZhuoTai.UID + "' AND OrderZhuoTaiDish.DishStatusID = 1 AND (OrderActivity.ActivityType = " + 2 + " OR OrderActivity.ActivityType = " + 9 + ")";
            int count = Convert.ToInt32(DataManager.Instance.ExecuteScalar(sql));
            if (count > 0)
            {
                errorMsg = "应用满额活动的品项已送单，无法刷新";
                return false;
            }
            return true;
        }

        /// <summary>
        /// 当前是否可以取消该活动
        /// </summary>
        /// <returns></returns>
        public override bool CanCancelActivity()
        {
            if (!base.CanCancelActivity())
            {
                return false;
            }
            // This query is limited to this applied record, and it reads RelatedOrderActivity.UID
            // without checking it for null here.
            string sql = "SELECT COUNT(OrderActivity.UID) FROM OrderActivity with(nolock) INNER JOIN OrderZhuoTaiDish with(nolock) ON OrderZhuoTaiDish.ActivityParam = OrderActivity.ActivityID WHERE OrderActivity.UID = '" + this.RelatedOrderActivity.UID + "' AND OrderZhuoTaiDish.DishStatusID = 1 ";
            int count = Convert.ToInt32(DataManager.Instance.ExecuteScalar(sql));
            if (count > 0)
            {
                // The signature has no message parameter, so the caller receives only false.
                return false;
            }
            return true;
        }
    }
}
