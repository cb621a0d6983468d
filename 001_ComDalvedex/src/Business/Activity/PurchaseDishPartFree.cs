/*
 * Implements a "buy N, get M free" promotion on one dish for one table order. It checks whether
 * the promotion can apply, and applies it by taking free units out of the paid rows and adding a
 * gift row. It can also report when the promotion needs cancelling or refreshing, and cancel it.
 * State lives in the order rows: Memo5 "1,<detail UID>" marks paid rows this promotion has
 * reduced, "2,<detail UID>" marks rows counted as applied times, and an OrderActivity record
 * stores the applied count. Every method re-reads the table's top-level rows, so the checks do not
 * depend on call order.
 */
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Com.Dalvedex.Handlers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Com.Dalvedex.Business.Activity
{
    public class PurchaseDishPartFree : DishActivity
    {
        public PurchaseDishPartFree(BaseActivity activity, OrderZhuoTai orderZhuoTai, BaseActivityDetail activityDish)
            : base(activity, orderZhuoTai, activityDish)
        {

        }

        public override string ActivityInfo
        {
            get
            {
                // The dish looked up is ActivityDishID2, the same ID the other methods match order
                // rows against.
                BaseDish d = BaseDataHandler.Instance.GetBaseDish(ActivityDish.ActivityDishID2);
                if (d == null)
                {
                    throw new Exception(Type + "【" + Activity.ActivityName + "】品项不存在" + "\r\n" + ActivityDish.ActivityDishID2);
                }
                // Builds the "buy ActivityNum1, get ActivityNum2 free" text in the dish's unit;
                // the discount suffix is added only when ActivityZheKou is nonzero.
                return "买" + ActivityDish.ActivityNum1 + d.UnitName + "【" + d.DishName + "】免"
                    + ActivityDish.ActivityNum2 + d.UnitName
                    + (ActivityDish.ActivityZheKou != 0 ? "(折扣：" + Formatter.DecimalFormatter(ActivityDish.ActivityZheKou) + "%)" : "");
            }
        }

        public override bool CanApplyActivity(out string errorMsg)
        {
            errorMsg = "";

            // Only top-level rows (empty ParentID) take part, so child rows under a package never
            // count towards quantities.
            List<OrderZhuoTaiDish> orderZhuoTaiDishs = BusinessHandler.Instance.GetOrderZhuoTaiDishesBaseZhuoTai(RelatedOrderZhuoTai.UID).Where(o => string.IsNullOrWhiteSpace(o.ParentID)).ToList();

            if (!CheckActivity(orderZhuoTaiDishs, out errorMsg))
            {
                return false;
            }

            string dishID = ActivityDish.ActivityDishID2;

            // Counts untagged rows and rows already tagged for this detail, skipping status "1".
            // For example, with ActivityNum1 = 3 and 7 qualifying units, 7 / 3 = 2.33 floors to 2
            // applications.
            decimal rate = Math.Floor(Formatter.GetFormattedNum(orderZhuoTaiDishs.Where(o => string.Equals(dishID, o.DishID) && !object.Equals("1", o.DishStatusID)
            && (string.Equals("1," + ActivityDish.UID, o.Memo5) || string.Equals("2," + ActivityDish.UID, o.Memo5) || string.IsNullOrWhiteSpace(o.Memo5))).Sum(o => o.DishNum), 3) / ActivityDish.ActivityNum1);

            if (rate <= 0)
            {
                errorMsg = "未达到活动份数";
                return false;
            }

            // Already-applied times are summed from ActivityTimes on rows of this dish whose
            // ActivityParam is this activity.
            int times = orderZhuoTaiDishs.Where(o => string.Equals(dishID, o.DishID) && string.Equals(o.ActivityParam, ActivityDish.ActivityID) && !object.Equals("1", o.DishStatusID)).Sum(o => o.ActivityTimes);

            // A MaxCount of 0 means no cap; otherwise the count is clamped, e.g. rate 5 with
            // MaxCount 2 becomes 2.
            if (rate > Activity.MaxCount && Activity.MaxCount != 0)
            {
                rate = Activity.MaxCount;
            }

            // Re-applying is refused once the applied times reach the eligible count.
            if (times >= rate)
            {
                errorMsg = "不需要再次应用该活动";

                return false;
            }

            return true;
        }

        public override bool ApplyActivity(out string errorMsg)
        {
            errorMsg = "";

            List<OrderZhuoTaiDish> orderZhuoTaiDishs = BusinessHandler.Instance.GetOrderZhuoTaiDishesBaseZhuoTai(RelatedOrderZhuoTai.UID).Where(o => string.IsNullOrWhiteSpace(o.ParentID)).ToList();

            if (!CheckActivity(orderZhuoTaiDishs, out errorMsg))
            {
                return false;
            }

            string dishID = ActivityDish.ActivityDishID2;

            // Same eligibility count as CanApplyActivity, cast to int because it later multiplies
            // ActivityNum2 and becomes OrderActivity.Times.
            int rate = (int)Math.Floor(Formatter.GetFormattedNum(orderZhuoTaiDishs.Where(o => string.Equals(dishID, o.DishID) && !object.Equals("1", o.DishStatusID)
            && (string.IsNullOrWhiteSpace(o.Memo5) || string.Equals(o.Memo5, "1," + ActivityDish.UID) || string.Equals(o.Memo5, "2," + ActivityDish.UID))).Sum(o => o.DishNum), 3) / ActivityDish.ActivityNum1);

            if (rate <= 0)
            {
                errorMsg = "未达到活动份数";
                return false;
            }

            // Unlike the check in CanApplyActivity, only "2," rows are counted here, regardless of
            // dish ID.
            int times = orderZhuoTaiDishs.Where(o => string.Equals(o.ActivityParam, ActivityDish.ActivityID) && !object.Equals("1", o.DishStatusID) && string.Equals(o.Memo5, "2," + ActivityDish.UID)).Sum(o => o.ActivityTimes);

            if (rate > Activity.MaxCount && Activity.MaxCount != 0)
            {
                rate = Activity.MaxCount;
            }

            // Any other difference leads to a rebuild: reducing paid rows when the count grew, or
            // restoring units when it shrank.
            if (times == rate)
            {
                errorMsg = "不需要再次应用该活动";

                return false;
            }

            // Nothing is written until ExecuteBatch at the end, so an early return leaves the
            // database untouched.
            List<string> sqls = new List<string>();

            if (rate > times)
            {
                // Candidates are untagged or "1,"-tagged rows of the dish, cheapest paid amount
                // first, so the free units come from the lowest-priced rows.
                var hasApplyActivityDishs = orderZhuoTaiDishs.Where(o => string.Equals(dishID, o.DishID) && !object.Equals("1", o.DishStatusID) && (string.IsNullOrWhiteSpace(o.Memo5) || string.Equals(o.Memo5, "1," + ActivityDish.UID))).OrderBy(o => o.DishPaidMoney);

                // Units to take off are the new applications times ActivityNum2, e.g. (2 - 0) × 1
                // = 2.
                decimal nums = Formatter.GetFormattedNum((rate - times) * ActivityDish.ActivityNum2, 3);

                // Units are taken row by row until none remain. For example, nums 2 over rows of
                // 1.5 and 3 units leaves the first at 0 with 0.5 still owed, and the second at
                // 2.5.
                foreach (var dish in hasApplyActivityDishs)
                {
                    if (nums <= 0)
                    {
                        break;
                    }

                    if (dish.DishNum >= nums)
                    {
                        dish.DishNum = Formatter.GetFormattedNum(dish.DishNum - nums, 3);
                        nums = 0;
                    }
                    else
                    {
                        nums = Formatter.GetFormattedNum(nums - dish.DishNum, 3);
                        dish.DishNum = 0;
                    }

                    // A row is deleted only when nothing is left on it, neither ordered, gifted
                    // nor returned units; otherwise it is kept and rewritten.
                    if (dish.DishNum == 0 && dish.DishZengSongNum == 0 && dish.DishTuiCaiNum == 0)
                    {
                        string sql = "DELETE FROM OrderZhuoTaiDish WHERE UID = '" + dish.UID + "'";
                        sqls.Add(sql);
                    }
                    else
                    {
                        // Money is recalculated from the reduced quantity, with cooking-method and
                        // side-dish money added; special-price rows go through CalTeJiaDishObj
                        // instead of clearing the discount.
                        if (dish.DishNum != 0)
                        {
                            dish.DishZuoFaMoney = QianTai.CalPriceBaseZuoFa(dish, dish.ZuoFaIDs);

                            dish.DishTotalMoney = Formatter.GetMoneyFormatter(dish.DishPrice * dish.DishNum +
                                dish.DishZuoFaMoney + QianTai.GetPeiCaiMoney(dish));

                            dish.DishPaidMoney = dish.DishTotalMoney;

                            if (!dish.IsTeJia)
                            {
                                dish.DishZheKouMoney = 0;
                            }
                            else
                            {
                                QianTai.CalTeJiaDishObj(dish);
                            }
                        }
                        else
                        {
                            // A row kept only for its gifted or returned counts carries no money.
                            dish.DishZuoFaMoney = dish.DishZheKouMoney = dish.DishPaidMoney = dish.DishTotalMoney = 0;
                        }

                        // The row is tagged "1,<detail UID>" so later cancel, refresh and restore
                        // steps can find the rows this promotion reduced.
                        string sql = $@"UPDATE OrderZhuoTaiDish SET DishNum = {dish.DishNum},DishZuoFaMoney={dish.DishZuoFaMoney},DishTotalMoney={dish.DishTotalMoney},DishPaidMoney={dish.DishPaidMoney},DishZheKouMoney = {dish.DishZheKouMoney}"
                            + $",Memo5 = '1,{ActivityDish.UID}',UpdateTime = '{DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")}' WHERE UID = '" + dish.UID + "'";

                        sqls.Add(sql);
                    }
                }
            }
            else
            {
                // When the count shrank, the surplus free units (times - rate) × ActivityNum2 go
                // back onto a paid row.
                decimal nums = Formatter.GetFormattedNum((times - rate) * ActivityDish.ActivityNum2, 3);

                List<OrderZhuoTaiDish> orderZhuoTaiDishList = BusinessHandler.Instance.GetOrderZhuoTaiDishesBaseZhuoTai(RelatedOrderZhuoTai.UID).Where(
                            o => string.IsNullOrWhiteSpace(o.ParentID) && !object.Equals("1", o.DishStatusID) && string.Equals(o.Memo5, "1," + ActivityDish.UID)).OrderBy(o => o.DishPaidMoney).ToList();

                // Units are restored only to the cheapest "1,"-tagged row; if none is tagged,
                // nothing is restored.
                if (orderZhuoTaiDishList.Count > 0)
                {
                    // The row is cloned and its money recomputed from the increased quantity, then
                    // written through its UpdateSql.
                    OrderZhuoTaiDish orderZhuoTaiDish = CommonTool.Clone<OrderZhuoTaiDish>(orderZhuoTaiDishList.First());
                    orderZhuoTaiDish.DishNum = orderZhuoTaiDish.DishNum + nums;

                    orderZhuoTaiDish.DishTotalMoney = Formatter.GetMoneyFormatter(orderZhuoTaiDish.DishPrice * orderZhuoTaiDish.DishNum + orderZhuoTaiDish.DishZuoFaMoney + QianTai.GetPeiCaiMoney(orderZhuoTaiDish));
                    orderZhuoTaiDish.DishPaidMoney = orderZhuoTaiDish.DishTotalMoney;

                    if (!orderZhuoTaiDish.IsTeJia)
                    {
                        orderZhuoTaiDish.DishZheKouMoney = 0;
                    }
                    else
                    {
                        QianTai.CalTeJiaDishObj(orderZhuoTaiDish);
                    }

                    orderZhuoTaiDish.UpdateTime = DateTime.Now;
                    orderZhuoTaiDish.UpdateUser = UserManager.CurrentUserID;

                    sqls.Add(orderZhuoTaiDish.UpdateSql);
                }
            }

            // Package details of the old "2," rows are deleted first, because the subquery finds
            // them through those rows, which the next statement removes.
            string sql1 = $"DELETE FROM OrderPackageDishDetail WHERE OrderZhuoTaiDishID IN (SELECT UID FROM OrderZhuoTaiDish WHERE DishStatusID <> 1 AND Memo5 = '2,{ActivityDish.UID}' AND OrderZhuoTaiID = '{RelatedOrderZhuoTai.UID}')";

            string sql2 = $"DELETE FROM OrderZhuoTaiDish WHERE DishStatusID <> 1 AND Memo5 = '2,{ActivityDish.UID}' AND OrderZhuoTaiID = '{RelatedOrderZhuoTai.UID}'";

            sqls.AddRange(new string[] { sql1, sql2 });

            // A qualifying row exists whenever rate is above zero, so Max has input; the new row
            // is placed after every top-level row.
            int maxDispOrder = orderZhuoTaiDishs.Max(o => o.DishDisplayOrder) + 1;

            // Whatever the old count was, a single new gift row is built for the full current
            // rate, replacing the rows just deleted.
            OrderZhuoTaiDish dish1 = NewZengSongDishObj(dishID, rate, maxDispOrder);

            // Returning here discards the queued statements, since none have run yet.
            if (dish1 == null)
            {
                errorMsg = "未找到参与活动的品项";
                return false;
            }

            sqls.Add(dish1.InsertSql);

            // A package gift also needs its detail rows inserted.
            if (dish1.IsPackage)
            {
                sqls.AddRange(QianTai.GetInsertPackageDishDetailSql(dish1));
            }

            // The old OrderActivity record for this activity and detail is removed, so one record
            // per detail remains.
            string sql3 = $"DELETE FROM OrderActivity Where OrderZhuoTaiID = '{RelatedOrderZhuoTai.UID}' AND ActivityID = '{Activity.UID}' AND RelatedDishID = '{ActivityDish.UID}'";
            sqls.Add(sql3);

            OrderActivity activity = new OrderActivity();
            activity.UID = CommonTool.GetGuid();
            activity.OrderID = OrderID;
            activity.OrderZhuoTaiID = RelatedOrderZhuoTai.UID;
            activity.ActivityID = Activity.UID;
            activity.ActivityType = Activity.ActivityType;
            // Times holds the capped rate, and YouHuiDishIDs links the record to the new gift row.
            activity.Times = rate;
            activity.YouHuiDishIDs = dish1.UID;
            activity.YouHuiJieSuanID = "";
            activity.RelatedDishID = ActivityDish.UID;
            activity.AddTime = DateTime.Now;
            activity.AddUser = UserManager.CurrentUserID;

            sqls.Add(activity.InsertSql);

            // All statements run as one batch; a false result is reported as a database error.
            bool success = DataManager.Instance.ExecuteBatch(sqls);

            if (success)
            {
                return true;
            }

            errorMsg = "数据库错误";

            return false;
        }

        public override bool CanCancelActivity()
        {
            List<OrderZhuoTaiDish> orderZhuoTaiDishs = BusinessHandler.Instance.GetOrderZhuoTaiDishesBaseZhuoTai(RelatedOrderZhuoTai.UID).Where(o => string.IsNullOrWhiteSpace(o.ParentID)).ToList();

            // With no "2,"-tagged applications there is nothing to cancel.
            int times = orderZhuoTaiDishs.Where(o => string.Equals(o.ActivityParam, ActivityDish.ActivityID) && !object.Equals("1", o.DishStatusID) && string.Equals(o.Memo5, "2," + ActivityDish.UID)).Sum(o => o.ActivityTimes);

            if (times <= 0)
            {
                return false;
            }

            string dishID = ActivityDish.ActivityDishID2;

            // Only rows tagged for this detail are counted, gift rows included, so untagged rows
            // added later do not keep the promotion alive.
            decimal rate = Math.Floor(Formatter.GetFormattedNum(orderZhuoTaiDishs.Where(o => string.Equals(dishID, o.DishID) && !object.Equals("1", o.DishStatusID) && (string.Equals(o.Memo5, "1," + ActivityDish.UID) || string.Equals(o.Memo5, "2," + ActivityDish.UID))).Sum(o => o.DishNum), 3) / ActivityDish.ActivityNum1);

            // Cancelling is suggested only when the tagged quantity no longer covers even one
            // application, e.g. 2 units against ActivityNum1 = 3.
            if (rate <= 0)
            {
                return true;
            }

            return false;
        }

        public override bool CanRefreshActivity(out string errorMsg)
        {
            errorMsg = "";

            List<OrderZhuoTaiDish> orderZhuoTaiDishs = BusinessHandler.Instance.GetOrderZhuoTaiDishesBaseZhuoTai(RelatedOrderZhuoTai.UID).Where(o => string.IsNullOrWhiteSpace(o.ParentID)).ToList();

            int times = orderZhuoTaiDishs.Where(o => string.Equals(o.ActivityParam, ActivityDish.ActivityID) && !object.Equals("1", o.DishStatusID) && string.Equals(o.Memo5, "2," + ActivityDish.UID)).Sum(o => o.ActivityTimes);

            if (times <= 0)
            {
                return false;
            }

            string dishID = ActivityDish.ActivityDishID2;

            int rate = (int)Math.Floor(Formatter.GetFormattedNum(orderZhuoTaiDishs.Where(o => string.Equals(dishID, o.DishID) && !object.Equals("1", o.DishStatusID) && (string.Equals(o.Memo5, "1," + ActivityDish.UID) || string.Equals(o.Memo5, "2," + ActivityDish.UID))).Sum(o => o.DishNum), 3) / ActivityDish.ActivityNum1);

            // Refresh is also needed when more applications are recorded than the tagged quantity
            // now supports, e.g. times 2 against rate 1.
            if (rate <= 0 || times > rate)
            {
                return true;
            }

            return false;
        }

        public override bool CancelActivity()
        {
            List<string> sqls = new List<string>();

            // Reduced paid rows lose only their tag; their quantities are left as stored.
            string sql1 = $"UPDATE OrderZhuoTaiDish SET Memo5 = '' WHERE DishStatusID <> 1 AND Memo5 = '1,{ActivityDish.UID}' AND OrderZhuoTaiID = '{RelatedOrderZhuoTai.UID}'";
            sqls.Add(sql1);

            // Gift rows stay on the order but become ordinary rows: no special price, no discount,
            // paid equals total, and no activity link or tag.
            foreach (OrderZhuoTaiDish dish in BusinessHandler.Instance.GetOrderZhuoTaiDishesBaseZhuoTai(RelatedOrderZhuoTai.UID).Where(o => string.IsNullOrWhiteSpace(o.ParentID) && string.Equals(o.ActivityParam, ActivityDish.ActivityID)
                    && !object.Equals("1", o.DishStatusID) && string.Equals(o.Memo5, "2," + ActivityDish.UID)).ToList())
            {
                dish.IsTeJia = false;
                dish.DishZheKouMoney = 0;
                dish.DishPaidMoney = dish.DishTotalMoney;
                dish.ActivityParam = "";
                dish.Memo5 = "";
                dish.UpdateTime = DateTime.Now;
                dish.UpdateUser = UserManager.CurrentUserID;

                sqls.Add(dish.UpdateSql);
            }

            // The promotion's OrderActivity record is removed in the same batch.
            string sql3 = $"DELETE FROM OrderActivity Where OrderZhuoTaiID = '{RelatedOrderZhuoTai.UID}' AND ActivityID = '{Activity.UID}' AND RelatedDishID = '{ActivityDish.UID}'";
            sqls.Add(sql3);

            return DataManager.Instance.ExecuteBatch(sqls);
        }
    }
}
