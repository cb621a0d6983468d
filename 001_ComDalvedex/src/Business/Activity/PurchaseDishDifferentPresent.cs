/*
 * Builds the display text for a buy-X-of-one-dish, get-Y-of-another-dish activity. Both dish IDs
 * come from the activity detail and are resolved through BaseDataHandler, and an exception is
 * thrown if either dish is unknown. The constructor passes its arguments to DishActivity
 * unchanged.
 */
using System;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;

//买X件A，送Y件B
namespace Com.Dalvedex.Business.Activity
{
    public class PurchaseDishDifferentPresent : DishActivity
    {
        public PurchaseDishDifferentPresent(BaseActivity activity, OrderZhuoTai orderZhuoTai, BaseActivityDetail activityDish) : base(activity, orderZhuoTai, activityDish)
        {

        }

        public override string ActivityInfo
        {
            get
            {
                BaseDish d = BaseDataHandler.Instance.GetBaseDish(this.ActivityDish.ActivityDishID1);
                // A missing first dish throws an Exception instead of producing partial text; the
                // message holds the activity type, the bracketed activity name and, on a new line,
                // the ID that failed to resolve.
                if (d == null)
                {
                    throw new Exception(this.Type.ToString() + "【" + this.Activity.ActivityName + "】" + "品项不存在"  + "\r\n" + this.ActivityDish.ActivityDishID1);
                }
                BaseDish e = BaseDataHandler.Instance.GetBaseDish(this.ActivityDish.ActivityDishID2);
                if (e == null)
                {
                    throw new Exception(this.Type.ToString() + "【" + this.Activity.ActivityName + "】" + "品项不存在" + "\r\n" + this.ActivityDish.ActivityDishID2);
                }
                // Example: ActivityNum1 2 and ActivityNum2 1 give 买2<unit A>【A】送1<unit B>【B】, each
                // count followed by its own dish's unit. A zero ActivityZheKou adds no discount
                // suffix.
                return "买" + this.ActivityDish.ActivityNum1 + d.UnitName + "【" + d.DishName + "】" + "送" + this.ActivityDish.ActivityNum2 + e.UnitName + "【" +
                     e.DishName + "】" + (this.ActivityDish.ActivityZheKou != 0 ? "(折扣：" + Formatter.DecimalFormatter(this.ActivityDish.ActivityZheKou) + "%)" : "");
            }
        }

    }
}
