/*
 * Builds the activity object that matches a stored activity record and gives the subclasses the
 * shared state and helpers they work with. A caller passes an activity ID or record plus a table
 * order to GetActivityManager. The factory switches on the activity type and builds one concrete
 * subclass, or returns null. Each subclass gets the activity, its detail rows and the order, and
 * implements the apply, refresh and cancel checks. GetAddDishSql turns a list of dishes into
 * INSERT statements that the caller must run itself.
 */
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Com.Dalvedex.Business.Activity
{
    /// <summary>
    /// 所有活动行为的基类
    /// </summary>
    public abstract class ActivityManager : IActivity
    {
        /// <summary>
        /// 应用活动时使用该属性构造sql
        /// </summary>
        OrderActivity _orderActivity = null;
        /// <summary>
        /// 对应的活动实体数据
        /// </summary>
        public BaseActivity Activity { get; set; }

        /// <summary>
        /// 对应的活动明细列表
        /// </summary>
        protected List<BaseActivityDetail> ActivityDetails { get; set; }
        /// <summary>
        /// 活动类型枚举真实值
        /// </summary>
        protected E_ACTIVITY_TYPE Type { get; set; }

        /// <summary>
        /// 操作的订单
        /// </summary>
        protected OrderZhuoTai RelatedOrderZhuoTai { get; set; }
        /// <summary>
        /// 是否是晚餐
        /// </summary>
        protected static bool IsDinner { get; set; }
        /// <summary>
        /// 应用活动时使用该属性构造sql
        /// </summary>
        protected OrderActivity RelatedOrderActivity
        {
            // Loads the activity record once per instance and caches it; if GetOrderActivity
            // returns null, the next read queries again.
            get
            {
                if (!object.Equals(null, _orderActivity))
                {
                    return _orderActivity;
                }
                else
                {
                    _orderActivity = GetOrderActivity();
                    return _orderActivity;
                }
            }
        }

        /// <summary>
        /// 订单ID
        /// </summary>
        protected string OrderID
        {
            get
            {
                // Needs RelatedOrderZhuoTai to be set, because the order ID is read from the table
                // order on each access.
                return RelatedOrderZhuoTai.OrderID;
            }
        }
        /// <summary>
        /// 初始化构造方法需要提供活动与订单
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="orderZhuoTai"></param>
        protected ActivityManager(BaseActivity activity, OrderZhuoTai orderZhuoTai)
        {
            Activity = activity;
            RelatedOrderZhuoTai = orderZhuoTai;
            // Detail rows are loaded from the activity's UID as soon as the object is built, so
            // later changes to the base data do not show in this instance.
            ActivityDetails = BaseDataHandler.Instance.GetRelatedActivityDetails(activity.UID);
            if (!object.Equals(null, Activity))
            {
                // The stored integer is cast to E_ACTIVITY_TYPE; a value with no matching member
                // still casts but matches no named case.
                Type = (E_ACTIVITY_TYPE)Activity.ActivityType;
            }
        }
        /// <summary>
        /// 获取相应的活动数据
        /// </summary>
        /// <param name="activityID"></param>
        /// <returns></returns>
        static BaseActivity GetActivityData(string activityID)
        {
            // Matches by exact, case-sensitive UID; if several activities share a UID, the first
            // in list order wins, and no match gives null.
            var activityList = BaseDataHandler.Instance.GetBaseActivityList().Where(o => string.Equals(o.UID, activityID));
            if (activityList.Count() > 0)
            {
                return activityList.First();
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// 根据活动id获取其对应的活动实体
        /// </summary>
        /// <param name="activityID">活动的id</param>
        /// <param name="orderZhuoTai"></param>
        /// <param name="activityDish"></param>
        /// <returns></returns>
        public static IActivity GetActivityManager(string activityID, OrderZhuoTai orderZhuoTai, BaseActivityDetail activityDish = null)
        {
            // A missing ID becomes a null activity, which the overload below turns into a null
            // result.
            return GetActivityManager(GetActivityData(activityID), orderZhuoTai, activityDish);
        }
        /// <summary>
        /// 根据给定的活动实体获取相应的活动对象(与原有代码兼容考虑）
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="orderZhuoTai"></param>
        /// <param name="activityDish"></param>
        /// <returns></returns>
        public static IActivity GetActivityManager(BaseActivity activity, OrderZhuoTai orderZhuoTai, BaseActivityDetail activityDish = null)
        {
            // Either argument being null yields null instead of an object, so callers must check
            // the result before use.
            if (object.Equals(null, activity) || object.Equals(orderZhuoTai, null))
            {
                return null;
            }
            switch (activity.ActivityType)
            {
                //满金额推荐一个菜
                case (int)E_ACTIVITY_TYPE.满金额推荐一个菜:
                    return new FullAmountDishActivity(activity, orderZhuoTai);
                //整单满额折扣
                case (int)E_ACTIVITY_TYPE.整单满额折扣:
                    return new FullAmountDiscountActivity(activity, orderZhuoTai);
                //满额追加菜
                case (int)E_ACTIVITY_TYPE.满额追加菜:
                    return new FullAmountAddExtraDishActivity(activity, orderZhuoTai);
                //满额优免
                case (int)E_ACTIVITY_TYPE.满额优免:
                    return new FullAmountYouMianActivity(activity, orderZhuoTai);
                //买菜同送
                case (int)E_ACTIVITY_TYPE.买菜同送:
                    // Only the three purchase-dish types receive activityDish; the full-amount
                    // types ignore it even when one is passed.
                    return new PurchaseDishSamePresent(activity, orderZhuoTai, activityDish);
                //买菜异送
                case (int)E_ACTIVITY_TYPE.买菜异送:
                    return new PurchaseDishDifferentPresent(activity, orderZhuoTai, activityDish);
                //底料免费
                case (int)E_ACTIVITY_TYPE.底料免费:
                    return new PurchaseDishPartFree(activity, orderZhuoTai, activityDish);
                // Any activity type outside the seven cases yields null, the same as a missing
                // activity.
                default:
                    //活动不存在
                    return null;
            }
        }

        /// <summary>
        /// 返回订单对应的活动记录
        /// </summary>
        /// <returns></returns>
        OrderActivity GetOrderActivity()
        {
            // Both IDs pass through EscapeSql before being placed inside quotes; the result is
            // cached by RelatedOrderActivity.
            return EntityTool.GetEntityExtra<OrderActivity>("SELECT * FROM  OrderActivity WHERE OrderZhuoTaiID = '" + EscapeSql(RelatedOrderZhuoTai.UID) + "' AND ActivityID = '" + EscapeSql(Activity.UID) + "'");
        }

        /// <summary>
        /// 转义sql字符串中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        static string EscapeSql(string value)
        {
            // Doubles each single quote, so O'Neil becomes O''Neil; null stays null and shows as
            // an empty string when interpolated.
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// 活动的文字描述
        /// </summary>
        public virtual string ActivityInfo { get; }

        /// <summary>
        /// 订单用户是否可以应用该活动
        /// </summary>
        /// <returns></returns>
        public abstract bool CanApplyActivity(out string errorMsg);

        /// <summary>
        /// 订单当前状态，用户是否可以刷新该活动
        /// </summary>
        /// <returns></returns>
        public abstract bool CanRefreshActivity(out string errorMsg);

        /// <summary>
        /// 订单当前状态，应用活动
        /// </summary>
        /// <returns></returns>
        public abstract bool ApplyActivity(out string errorMsg);

        /// <summary>
        /// 订单当前状态，用户是否可以取消该活动
        /// </summary>
        /// <returns></returns>
        public abstract bool CanCancelActivity();

        /// <summary>
        /// 订单当前状态，取消活动
        /// </summary>
        /// <returns></returns>
        public abstract bool CancelActivity();

        /// <summary>
        /// 获取追加菜的SQL（统一处理方法）
        /// </summary>
        /// <param name="dishList"></param>
        /// <param name="memo5"></param>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        protected List<string> GetAddDishSql(List<AddDishObj> dishList, string memo5, out string errorMsg)
        {
            // On a missing dish the statements built for earlier dishes are returned along with
            // the message, so callers must check errorMsg, not only the list.
            errorMsg = "";
            List<string> result = new List<string>();
            foreach (var dish in dishList)
            {
                var added = BaseDataHandler.Instance.GetBaseDish(dish.DishID);
                if (object.Equals(added, null))
                {
                    errorMsg = "未找到相应品项";
                    return result;
                }
                var uid = CommonTool.GetGuid();
                // Worked example: SalePrice 30, DishPrice 10 and DishNum 2 give a total of 60, a
                // charged amount of 20 and a discount of 40, each passed through
                // Formatter.GetMoneyFormatter.
                decimal totalPrice = Formatter.GetMoneyFormatter((added.SalePrice * dish.DishNum));
                decimal zhuoFaPrice = Formatter.GetMoneyFormatter(dish.DishPrice * dish.DishNum);
                decimal zhekouPrice = Formatter.GetMoneyFormatter(totalPrice - zhuoFaPrice);
                // One timestamp per dish fills the serve, add, update and send times, so these
                // four columns match within a row.
                string now = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                string huaCaiNum;
                // The list price goes into DishPrice and the activity price into DishVIPPrice; the
                // charged amount becomes DishPaidMoney. The row is tagged with the activity UID in
                // ActivityParam. The status follows the static IsDinner flag, which all instances
                // share. If QianTai.GenerateHuaCaiNum fails, "0000" is written, and errorMsg holds
                // whatever that call last set.
                result.Add($"INSERT INTO OrderZhuoTaiDish(UID, StoreID, OrderID, OrderZhuoTaiID, DishID, DishName, DishTypeID, DishTypeName, UnitID, UnitName, DishNum, DishTuiCaiNum, DishZengSongNum, DishNumOK, DishTZS, DishPrice, DishVIPPrice, DishWebPrice, DishZuoFaMoney, DishTotalMoney, DishZheKouMoney, DishPaidMoney, DishCostMoney, DishStatusDesc, DishStatusID, WaiterID, WaiterName, IsPackage, BatchID, DishDisplayOrder, ShangCaiShiJian, IsHuaCai, IsTemp, ZuoFaIDs, ZuoFaNames, KouWeiIDS, KouWeiNames, Memo1, Memo2, AddUser, AddTime, UpdateUser, UpdateTime, HuaCaiNum, Memo3, Memo4,Memo5, SongDanUserName, SongDanTime, DishTiChengMoney,Spec,IsTeJia,ZheKouParam,ActivityParam)  VALUES('{uid}',{UserManager.CurrentStoreID}," +
                    $"'{EscapeSql(OrderID)}','{EscapeSql(RelatedOrderZhuoTai.UID)}','{EscapeSql(dish.DishID)}','{EscapeSql(added.DishName)}','{EscapeSql(added.TypeID)}','{EscapeSql(added.TypeName)}','{EscapeSql(added.UnitID)}','{EscapeSql(added.UnitName)}',{dish.DishNum},0,0,1,0," +
                    $"{added.SalePrice},{dish.DishPrice},{added.WebPrice},0,{totalPrice}," +
                    $"{zhekouPrice},{zhuoFaPrice},{added.CostMoney},'',{((IsDinner ? (int)E_DISH_STATUS.晚餐未下单 : (int)E_DISH_STATUS.午餐未下单))},'{EscapeSql(UserManager.CurrentUserID)}','{EscapeSql(UserManager.CurrentUserName)}',{(added.IsPackage ? 1 : 0)},1,1,'{now}',0,0,'','','','','0','','{EscapeSql(UserManager.CurrentUserID)}','{now}','{EscapeSql(UserManager.CurrentUserID)}','{now}','{((QianTai.GenerateHuaCaiNum(out huaCaiNum, out errorMsg) ? EscapeSql(huaCaiNum) : "0000"))}','','','{EscapeSql(memo5)}','{EscapeSql(UserManager.CurrentUserName)}','{now}',{added.TiChengPrice},'{(!string.IsNullOrWhiteSpace(added.SpecsName) ? EscapeSql(added.SpecsName.Trim()) : "")}',{(int)DataHelper.E_IS_TE_JIA.是},0,'{EscapeSql(Activity.UID)}')");
                //处理套菜
                if (added.IsPackage)
                {
                    // For a set meal, the detail rows point to the new row's uid as their parent
                    // and are marked with the 促销活动 source.
                    result.AddRange(QianTai.GetInsertPackageDishDetailSql(OrderID, uid, RelatedOrderZhuoTai.UID, added.UID, "", E_ORDER_DISH_SOURCE.促销活动));
                }
            }
            return result;
        }
    }
}
