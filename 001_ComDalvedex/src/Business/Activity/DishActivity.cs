/*
 * Implements a buy-and-get-gift dish promotion for one order table: when enough units of a trigger
 * dish are ordered, a gift dish row is added or resized. Each operation reloads the table's
 * top-level dish rows and checks sharing rules against other activities. It then works out how
 * many times the promotion applies from the trigger quantity. Rows are tied to one activity detail
 * through Memo5: '1,<detail UID>' marks trigger rows it has counted and '2,<detail UID>' marks the
 * gift rows it created. Apply and cancel write these tags, the gift rows and an OrderActivity
 * record as one batch of SQL statements, and the Can* checks read the same tags to decide whether
 * apply, cancel or refresh is needed.
 */
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Com.Dalvedex.Handlers;
using Com.Dalvedex.Service;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Com.Dalvedex.Business.Activity
{
    /// <summary>
    /// 菜品赠送活动
    /// </summary>
    public abstract class DishActivity : ActivityManager
    {
        /// <summary>
        /// 活动明细
        /// </summary>
        public BaseActivityDetail ActivityDish
        {
            // Fields read from this detail are ActivityDishID1 and ActivityNum1 (trigger dish,
            // units per application), ActivityDishID2 and ActivityNum2 (gift dish, units per
            // application), ActivityZheKou (percent of sale price charged for the gift) and UID
            // (used in every Memo5 tag).
            get;
            set;
        }

        /// <summary>
        /// 构造菜品赠送活动
        /// </summary>
        /// <param name="activity">活动对象</param>
        /// <param name="orderZhuoTai">订单桌台对象</param>
        /// <param name="activityDish">活动明细对象</param>
        public DishActivity(BaseActivity activity, OrderZhuoTai orderZhuoTai, BaseActivityDetail activityDish) : base(activity, orderZhuoTai)
        {
            // Must be set before any Can*, Apply or Cancel call, since each of them reads it.
            this.ActivityDish = activityDish;
        }

        /// <summary>
        /// 获取桌台的菜品
        /// </summary>
        /// <returns>桌台菜品列表</returns>
        public List<OrderZhuoTaiDish> GetOrderZhuoTaiDishes()
        {
            // Unlike the lists built in the other methods, this returns every row of the table,
            // including rows that have a ParentID.
            return BusinessHandler.Instance.GetOrderZhuoTaiDishesBaseZhuoTai(this.RelatedOrderZhuoTai.UID);
        }

        /// <summary>
        /// 检查活动是否可与已有活动共享
        /// </summary>
        /// <param name="orderDishList">订单菜品列表</param>
        /// <param name="errorMsg">错误信息</param>
        /// <returns></returns>
        protected bool CheckActivity(List<OrderZhuoTaiDish> orderDishList, out string errorMsg)
        {
            errorMsg = "";
            // Share level 3 rejects only when a row from another activity has mode 2; level 2 is
            // stricter and rejects any row whose mode is not 1. Rows whose ActivityParam equals
            // this activity's UID never block it, and any other share level always passes.
            if (this.Activity.ActivityShare == 3)
            {
                if (orderDishList.Where(o => (o.ActivityMode == 2) && o.ActivityParam != this.Activity.UID).Count() > 0)
                {
                    errorMsg = "已存在其它不可共享的活动";
                    return false;
                }
            }
            else if(this.Activity.ActivityShare == 2)
            {
                if (orderDishList.Where(o => o.ActivityMode != 1 && o.ActivityParam != this.Activity.UID).Count() > 0)
                {
                    errorMsg = "已存在其它不可共享的活动";
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 是否可以应用活动
        /// </summary>
        /// <param name="errorMsg">错误信息</param>
        /// <returns>是否可以应用</returns>
        public override bool CanApplyActivity(out string errorMsg)
        {
            errorMsg = "";
            // Only rows without a ParentID are considered, so quantities are counted once, at the
            // top level.
            List<OrderZhuoTaiDish> dishList = BusinessHandler.Instance.GetOrderZhuoTaiDishesBaseZhuoTai(RelatedOrderZhuoTai.UID).Where(o => string.IsNullOrWhiteSpace(o.ParentID)).ToList();
            if (!CheckActivity(dishList, out errorMsg))
            {
                return false;
            }
            string dishID = this.ActivityDish.ActivityDishID1;
            // Trigger units come from rows of ActivityDishID1 that are not in status 1 and are
            // either untagged or already tagged for this detail, so units claimed by another
            // detail are not counted twice. The sum is rounded to 3 decimals, divided by
            // ActivityNum1 and floored: 5 units with ActivityNum1 = 2 gives floor(2.5) = 2
            // applications.
            decimal activityItimes = Math.Floor(Formatter.GetFormattedNum(dishList.Where(o => string.Equals(dishID, o.DishID) && o.DishStatusID != 1 && (string.IsNullOrWhiteSpace(o.Memo5) || string.Equals(o.Memo5, "1," + this.ActivityDish.UID))).Sum(o => o.DishNum),3)/ this.ActivityDish.ActivityNum1);
            if(activityItimes <= 0)
            {
                errorMsg = "未达到活动份数";
                return false;
            }
            // Applications already granted are read back from ActivityTimes on this detail's gift
            // rows.
            int oldActivityTimes = dishList.Where(o => string.Equals(o.ActivityParam, this.ActivityDish.ActivityID) && o.DishStatusID != 1 && string.Equals(o.Memo5, "2," + ActivityDish.UID)).Sum(o => o.ActivityTimes);
            // A MaxCount of 0 means no cap; otherwise 2 computed applications with MaxCount 1
            // become 1.
            if (activityItimes > this.Activity.MaxCount && this.Activity.MaxCount != 0)
            {
                activityItimes = this.Activity.MaxCount;
            }
            // Uses >=, so apply is offered only when more applications are due than are already
            // granted; the case of fewer due is reported by CanRefreshActivity.
            if (oldActivityTimes >= activityItimes)
            {
                errorMsg = "不需要再次应用该活动";
                return false;
            }
            return true;
        }

        /// <summary>
        /// 生成赠送菜品对象
        /// </summary>
        /// <param name="dishID">菜品ID</param>
        /// <param name="times">份数</param>
        /// <param name="displayOrder">排序显示</param>
        /// <returns></returns>
        protected OrderZhuoTaiDish NewZengSongDishObj(string dishID, int times, int displayOrder)
        {
            // Returns null when the gift dish is not found; ApplyActivity turns that into an error
            // message.
            var dish = BaseDataHandler.Instance.GetBaseDish(dishID);
            if (dish == null)
            {
                return null;
            }
            var dishObj = new OrderZhuoTaiDish();
            dishObj.UID = CommonTool.GetGuid();
            dishObj.StoreID = UserManager.CurrentStoreID;
            dishObj.OrderID = this.OrderID;
            dishObj.OrderZhuoTaiID = this.RelatedOrderZhuoTai.UID;
            dishObj.DishID = dish.UID;
            dishObj.DishName = dish.DishName;
            // The spec name is appended in parentheses only when the dish has one and has no
            // SpecsDishUID.
            dishObj.DishName += string.IsNullOrWhiteSpace(dish.SpecsDishUID) && !string.IsNullOrWhiteSpace(dish.SpecsName) ? ("(" + dish.SpecsName.Trim() + ")") : "";
            dishObj.DishTypeID = dish.TypeID;
            dishObj.DishTypeName = dish.TypeName;
            dishObj.UnitID = dish.UnitID;
            dishObj.UnitName = dish.UnitName;
            // Gift quantity scales with applications: 2 applications with ActivityNum2 = 1 gives 2
            // units.
            dishObj.DishNum = times * this.ActivityDish.ActivityNum2;
            dishObj.DishTuiCaiNum = 0;
            dishObj.DishZengSongNum = 0;
            dishObj.DishNumOK = dish.ChangeWeight ? false : true;
            dishObj.DishTZS = 0;
            dishObj.OriginPrice = dish.SalePrice;
            dishObj.DishPrice = dish.SalePrice;
            // The charged price is ActivityZheKou percent of the sale price: 30 at ZheKou 50 gives
            // 15, and ZheKou 0 gives 0, which turns the whole line into discount.
            dishObj.DishVIPPrice = Formatter.GetMoneyFormatter((dishObj.DishPrice * this.ActivityDish.ActivityZheKou) / 100);
            dishObj.IsTeJia = true;
            dishObj.ActivityTimes = times;
            dishObj.ActivityParam = ActivityDish.ActivityID;
            // Gift rows carry the activity's share level as ActivityMode, which is the value
            // CheckActivity inspects when another activity is applied.
            dishObj.ActivityMode = this.Activity.ActivityShare;
            dishObj.DishWebPrice = dish.WebPrice;
            dishObj.DishZuoFaMoney = 0;
            // Total is full price times quantity, the discount is the gap to the charged price,
            // and paid is their difference: price 30, charged 15 and 2 units give total 60,
            // discount 30, paid 30.
            dishObj.DishTotalMoney = Formatter.GetMoneyFormatter(dishObj.DishPrice * dishObj.DishNum + dishObj.DishZuoFaMoney);
            dishObj.DishZheKouMoney = Formatter.GetMoneyFormatter((dishObj.DishPrice - dishObj.DishVIPPrice) * dishObj.DishNum);
            dishObj.DishPaidMoney = Formatter.GetMoneyFormatter(dishObj.DishTotalMoney - dishObj.DishZheKouMoney);
            dishObj.ZheKouParam = ActivityDish.ActivityZheKou;
            dishObj.DishCostMoney = dish.CostMoney;
            dishObj.DishTiChengMoney = dish.TiChengPrice;
            dishObj.DishStatusDesc = "";
            dishObj.DishStatusID = 0;
            dishObj.WaiterID = UserManager.CurrentUserID;
            dishObj.WaiterName = UserManager.CurrentUserName;
            dishObj.IsPackage = dish.IsPackage;
            dishObj.BatchID = 1;
            dishObj.DishDisplayOrder = displayOrder;
            dishObj.ShangCaiShiJian = DateTime.Now;
            dishObj.IsHuaCai = false;
            dishObj.HuaCaiNum = JavaScriptInterop.Instance.generateHuaCaiNum();
            dishObj.IsTemp = dish.IsTemp;
            dishObj.ZuoFaIDs = "";
            dishObj.ZuoFaNames = "";
            dishObj.KouWeiIDS = "";
            dishObj.KouWeiNames = "";
            dishObj.Memo1 = "0";
            dishObj.Memo2 = dish.ChangeZuofa ? "1" : "0";
            dishObj.Memo3 = "";
            dishObj.Memo4 = "";
            // Tags the row as this detail's gift; every lookup and DELETE in this class finds gift
            // rows by this value.
            dishObj.Memo5 = "2," + this.ActivityDish.UID;
            dishObj.AddUser = UserManager.CurrentUserID;
            dishObj.AddTime = DateTime.Now;
            dishObj.UpdateUser = UserManager.CurrentUserID;
            dishObj.UpdateTime = DateTime.Now;
            dishObj.SongDanUserName = "";
            dishObj.SongDanTime = DateTime.Now;
            dishObj.Spec = !string.IsNullOrWhiteSpace(dish.SpecsName) ? dish.SpecsName.Trim() : "";
            return dishObj;
        }

        /// <summary>
        /// 更新赠送菜品对象
        /// </summary>
        /// <param name="zengSongDish">赠送菜品</param>
        /// <param name="times">份数</param>
        /// <returns></returns>
        protected OrderZhuoTaiDish UpdatedZengSongDishObj(OrderZhuoTaiDish zengSongDish, int times)
        {
            // Only the quantity, application count and money fields are recomputed; prices and
            // discount stay as they were when the row was created.
            zengSongDish.DishNum = times * this.ActivityDish.ActivityNum2;
            zengSongDish.ActivityTimes = times;
            zengSongDish.DishTotalMoney = Formatter.GetMoneyFormatter(zengSongDish.DishPrice * zengSongDish.DishNum + zengSongDish.DishZuoFaMoney);
            zengSongDish.DishZheKouMoney = Formatter.GetMoneyFormatter((zengSongDish.DishPrice - zengSongDish.DishVIPPrice) * zengSongDish.DishNum);
            zengSongDish.DishPaidMoney = Formatter.GetMoneyFormatter(zengSongDish.DishTotalMoney - zengSongDish.DishZheKouMoney);
            zengSongDish.UpdateTime = DateTime.Now;
            zengSongDish.UpdateUser = UserManager.CurrentUserID;
            return zengSongDish;
        }

 

        /// <summary>
        /// 应用活动
        /// </summary>
        /// <param name="errorMsg">错误信息</param>
        /// <returns>是否成功</returns>
        public override bool ApplyActivity(out string errorMsg)
        {
            errorMsg = "";
            List<OrderZhuoTaiDish> dishList = BusinessHandler.Instance.GetOrderZhuoTaiDishesBaseZhuoTai(RelatedOrderZhuoTai.UID).Where(o => string.IsNullOrWhiteSpace(o.ParentID)).ToList();
            if (!CheckActivity(dishList, out errorMsg))
            {
                return false;
            }
            string dishID = this.ActivityDish.ActivityDishID1;
            // Same trigger count as in CanApplyActivity, cast to int because it becomes the gift
            // row's ActivityTimes.
            int activityItimes = (int)Math.Floor(Formatter.GetFormattedNum(dishList.Where(o => string.Equals(dishID, o.DishID) && o.DishStatusID != 1 && (string.IsNullOrWhiteSpace(o.Memo5) || string.Equals(o.Memo5, "1," + this.ActivityDish.UID))).Sum(o => o.DishNum),3) / ActivityDish.ActivityNum1);
            if (activityItimes <= 0)
            {
                errorMsg = "未达到活动份数";
                return false;
            }

            int oldActivityTimes = dishList.Where(o => string.Equals(o.ActivityParam, ActivityDish.ActivityID) && o.DishStatusID != 1 && string.Equals(o.Memo5, "2," + ActivityDish.UID)).Sum(o => o.ActivityTimes);
            if (activityItimes > this.Activity.MaxCount && this.Activity.MaxCount != 0)
            {
                activityItimes = this.Activity.MaxCount;
            }
            // Only equality stops here, so a target lower than what was already granted goes on to
            // shrink the existing gift row.
            if (oldActivityTimes == activityItimes)
            {
                errorMsg = "不需要再次应用该活动";
                return false;
            }
            List<string> insertSqls = new List<string>();
            // Reuses this detail's existing gift row when there is one, so repeated applies resize
            // a single row instead of adding more.
            var zengSongDish = dishList.Where(o => string.Equals(this.ActivityDish.ActivityDishID2, o.DishID) && o.DishStatusID != 1 && string.Equals(o.Memo5, "2," + ActivityDish.UID)).FirstOrDefault();
            OrderZhuoTaiDish zengSongDishObj = null;
            if (zengSongDish != null)
            {
                zengSongDishObj = UpdatedZengSongDishObj(zengSongDish, activityItimes);
                insertSqls.Add(zengSongDishObj.UpdateSql);
            }
            else
            {
                // A new gift row is placed after the last row. The list cannot be empty here,
                // because a positive count needs at least one trigger row.
                int dishDisplayOrder = dishList.Max(o => o.DishDisplayOrder) + 1;
                zengSongDishObj = NewZengSongDishObj(this.ActivityDish.ActivityDishID2, activityItimes, dishDisplayOrder);
                if (zengSongDishObj == null)
                {
                    errorMsg = "未找到参与活动的品项";
                    return false;
                }
                insertSqls.Add(zengSongDishObj.InsertSql);
                // Package gifts also need their component detail rows inserted.
                if (zengSongDishObj.IsPackage)
                {
                    insertSqls.AddRange(QianTai.GetInsertPackageDishDetailSql(zengSongDishObj));
                }
            }
            // Claims every eligible trigger row for this detail by tagging it '1,<detail UID>', so
            // no other detail counts it. Their AddTime and UpdateTime are set to the gift row's
            // values.
            insertSqls.Add($"UPDATE OrderZhuoTaiDish SET Memo5 = '1,{this.ActivityDish.UID}',AddTime='{zengSongDishObj.AddTime:yyyy-MM-ddTHH:mm:ss}',UpdateTime = '{zengSongDishObj.UpdateTime:yyyy-MM-ddTHH:mm:ss}' WHERE OrderZhuoTaiID = '{this.RelatedOrderZhuoTai.UID}' AND DishStatusID <> 1 AND DishID = '{ActivityDish.ActivityDishID1}' AND (Memo5 = '1,{this.ActivityDish.UID}' OR IFNULL(Memo5,'') = '')");
            // The OrderActivity record for this table, activity and detail is deleted and then
            // reinserted with the new Times, so repeated applies leave a single record.
            insertSqls.Add($"DELETE FROM OrderActivity Where OrderZhuoTaiID = '{this.RelatedOrderZhuoTai.UID}' AND ActivityID = '{this.Activity.UID}' AND RelatedDishID = '{ActivityDish.UID}'");
            var orderActivity = new OrderActivity();
            orderActivity.UID = CommonTool.GetGuid();
            orderActivity.OrderID = this.OrderID;
            orderActivity.OrderZhuoTaiID = this.RelatedOrderZhuoTai.UID;
            orderActivity.ActivityID = this.Activity.UID;
            orderActivity.ActivityType = this.Activity.ActivityType;
            orderActivity.Times = activityItimes;
            // Links the record to the gift row.
            orderActivity.YouHuiDishIDs = zengSongDishObj.UID;
            orderActivity.YouHuiJieSuanID = "";
            orderActivity.RelatedDishID = ActivityDish.UID;
            orderActivity.AddTime = DateTime.Now;
            orderActivity.AddUser = UserManager.CurrentUserID;
            insertSqls.Add(orderActivity.InsertSql);
            // All statements go through one ExecuteBatch call; a false result is reported as a
            // database error.
            if (DataManager.Instance.ExecuteBatch(insertSqls))
            {
                return true;
            }
            else
            {
                errorMsg = "数据库错误";
                return false;
            }
        }

        /// <summary>
        /// 是否需要取消活动
        /// </summary>
        /// <returns>是否需要取消</returns>
        public override bool CanCancelActivity()
        {
            List<OrderZhuoTaiDish> dishList = BusinessHandler.Instance.GetOrderZhuoTaiDishesBaseZhuoTai(RelatedOrderZhuoTai.UID).Where(o => string.IsNullOrWhiteSpace(o.ParentID)).ToList();
            int oldActivityTimes = dishList.Where(o => string.Equals(o.ActivityParam, ActivityDish.ActivityID) && o.DishStatusID != 1 && string.Equals(o.Memo5, "2," + ActivityDish.UID)).Sum(o => o.ActivityTimes);
            // No granted applications means there is nothing to cancel.
            if (oldActivityTimes <= 0)//已取消
            {
                return false;
            }
            string dishID = this.ActivityDish.ActivityDishID1;
            int activityItimes = (int)Math.Floor(Formatter.GetFormattedNum(dishList.Where(o => string.Equals(dishID, o.DishID) && o.DishStatusID != 1 && (string.IsNullOrWhiteSpace(o.Memo5) || string.Equals(o.Memo5, "1," + this.ActivityDish.UID))).Sum(o => o.DishNum), 3) / ActivityDish.ActivityNum1);
            // Cancel is needed only when the trigger units no longer reach one application: 1 unit
            // left with ActivityNum1 = 2 gives 0.
            if (activityItimes <= 0)
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Removes everything ApplyActivity wrote for this detail, matching only on Memo5 tags and
        /// the table UID. The package detail delete must run first, because its subquery finds the
        /// gift rows that the next statement deletes. Trigger tags are reset to an empty string, so
        /// those rows count as untagged again.
        /// </summary>
        public override bool CancelActivity()
        {
            List<string> insertSqls = new List<string>();
            insertSqls.Add($"DELETE FROM OrderPackageDishDetail WHERE OrderZhuoTaiDishID IN (SELECT UID FROM OrderZhuoTaiDish WHERE DishStatusID <> 1 AND Memo5 = '2,{ActivityDish.UID}' AND OrderZhuoTaiID = '{RelatedOrderZhuoTai.UID}')");
            insertSqls.Add($"DELETE FROM OrderZhuoTaiDish WHERE DishStatusID <> 1 AND Memo5 = '2,{ActivityDish.UID}' AND OrderZhuoTaiID = '{RelatedOrderZhuoTai.UID}'");
            insertSqls.Add($"UPDATE OrderZhuoTaiDish SET Memo5 = '' WHERE DishStatusID <> 1 AND Memo5 = '1,{ActivityDish.UID}' AND OrderZhuoTaiID = '{RelatedOrderZhuoTai.UID}'");
            insertSqls.Add($"DELETE FROM OrderActivity Where OrderZhuoTaiID = '{this.RelatedOrderZhuoTai.UID}' AND ActivityID = '{this.Activity.UID}' AND RelatedDishID = '{ActivityDish.UID}'");
            return DataManager.Instance.ExecuteBatch(insertSqls);
        }

        /// <summary>
        /// 是否需要刷新活动
        /// </summary>
        /// <param name="errorMsg">错误信息</param>
        /// <returns>是否需要刷新</returns>
        public override bool CanRefreshActivity(out string errorMsg)
        {
            errorMsg = "";
            List<OrderZhuoTaiDish> dishList = BusinessHandler.Instance.GetOrderZhuoTaiDishesBaseZhuoTai(RelatedOrderZhuoTai.UID).Where(o => string.IsNullOrWhiteSpace(o.ParentID)).ToList();
            int oldActivityTimes = dishList.Where(o => string.Equals(o.ActivityParam, ActivityDish.ActivityID) && o.DishStatusID != 1 && string.Equals(o.Memo5, "2," + ActivityDish.UID)).Sum(o => o.ActivityTimes);
            if (oldActivityTimes <= 0)//已取消
            {
                return false;
            }
            string dishID = this.ActivityDish.ActivityDishID1;
            int activityItimes = (int)Math.Floor(Formatter.GetFormattedNum(dishList.Where(o => string.Equals(dishID, o.DishID) && o.DishStatusID != 1 && (string.IsNullOrWhiteSpace(o.Memo5) || string.Equals(o.Memo5, "1," + this.ActivityDish.UID))).Sum(o => o.DishNum), 3) / ActivityDish.ActivityNum1);
            // Refresh is needed when the triggers fall below one application or fewer applications
            // are due than were granted: 2 granted, with 3 units and ActivityNum1 = 2, gives 1
            // due, so this returns true.
            if (activityItimes <= 0 || oldActivityTimes > activityItimes)
            {
                return true;
            }
            return false;
        }
    }
}
