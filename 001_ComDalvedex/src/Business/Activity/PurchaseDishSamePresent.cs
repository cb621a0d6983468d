/*
 * Builds the display text for a buy-X-get-Y activity where the gift is the same dish. Only
 * ActivityDishID1 is resolved, and its unit and name fill both the bought and the given halves of
 * the text.
 */
using System;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;

// 买X件A，送Y件A
namespace Com.Dalvedex.Business.Activity
{
    public class PurchaseDishSamePresent : DishActivity
    {
        public PurchaseDishSamePresent(BaseActivity activity, OrderZhuoTai orderZhuoTai, BaseActivityDetail activityDish) : base(activity, orderZhuoTai, activityDish)
        {

        }

        public override string ActivityInfo
        {
            get
            {
                BaseDish d = BaseDataHandler.Instance.GetBaseDish(this.ActivityDish.ActivityDishID1);
                // An unknown dish throws instead of returning text, with the unresolved ID placed
                // on its own line of the message.
                if (d == null)
                {
                    throw new Exception(this.Type.ToString() + "【" + this.Activity.ActivityName + "】" + "品项不存在" + "\r\n" + this.ActivityDish.ActivityDishID1);
                }
                // Any nonzero ActivityZheKou, even a negative one, appends the formatted value
                // with a percent sign in parentheses.
                return "买" + this.ActivityDish.ActivityNum1 + d.UnitName + "【" + d.DishName + "】" + "送" + this.ActivityDish.ActivityNum2 + d.UnitName + "【" +
                     d.DishName + "】" + (this.ActivityDish.ActivityZheKou != 0 ? "(折扣：" + Formatter.DecimalFormatter(this.ActivityDish.ActivityZheKou) + "%)" : "");
            }
        }

    }
}
