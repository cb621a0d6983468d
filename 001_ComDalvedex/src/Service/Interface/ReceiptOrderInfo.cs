/*
 * Declares plain data-holder classes for ordering, bill payment and their results, with no methods
 * or validation of their own. Every field and property is a string, including prices, amounts and
 * counts, so callers must parse and format numbers themselves. The input-side classes use public
 * fields and the three result classes use auto-properties.
 */
using System;

namespace Com.Dalvedex.Service.Interface
{
    /// <summary>
    /// 26.	点菜
    /// </summary>
    public class MikeOrder
    {
        /// <summary>
        /// String is the same type as the lowercase string used by the other fields.
        /// </summary>
        public String BillID;
        /// <summary>
        /// 流水
        /// </summary>
        public string FlowID;
        public string TableID;
        /// <summary>
        /// 0散座；1开台
        /// </summary>
        public string IsOpen;
        /// <summary>
        /// 就餐人数
        /// </summary>
        public string Person;
        public string Comment;
        public string OrderPerson;
        public string Dishes;
    }

    public class MikeBillDish
    {
        public string BillDishID;
        public string DishID;
        public string Name;
        public string Unit;
        public string Price;
        public string Amount;
        /// <summary>
        /// 优惠后价格，没有时返回0
        /// </summary>
        public string DishPaidMoney;
        public string Mature;
        public string Comment;
        public string ZuoFaJiaJia;
        public string ZuoFaList;
        public string KouWeiList;

        /// <summary>
        /// The set-meal data is held as one string rather than a typed collection, so any nested
        /// items must be encoded into it as text.
        /// </summary>
        public string SetMealDish;

    }

    public class MikeOrderSetMealDish
    {
        public string BillDishID;
        public string SetMealDishID;
        public string DishID;
        public string Name;
        public string Unit;
        public string Price;
        public string Amount;
        public string Mature;
        public string Comment;
        public string ZuoFaList;
        public string KouWeiList;
    }

    public class MikeDishZuoFa
    {
        public string ZuoFaID;
        public string Name;
    }

    public class MikeDishKouWei
    {
        public string KouWeiID;
        public string Name;
    }

    public class MikePayBill
    {
        public string BillID;
        public string TableID;
        /// <summary>
        /// 已混接
        /// </summary>
        public string PayMoney;
        /// <summary>
        /// 混接事务的唯一标示
        /// </summary>
        public string PaymentSN;
        /// <summary>
        /// 详细的支付*输入项目&lt;输入项目*输入项目*输入项目&lt;……和支付类似，多种时用&lt;隔开
        /// </summary>
        public string PaymentDetail;
        /// <summary>
        /// 混接增加优惠比例；没有时返回0
        /// </summary>
        public string DiscountMoneyID;
        /// <summary>
        /// 混接优惠比；没有时返回0
        /// </summary>
        public string DiscountMoney;

    }

    public class MikeFailOrderDish
    {
        public string BillDishID;
        public string DishID;
        public string ErrorMessage;
    }



    /// <summary>
    /// ResultType is compared as text against "success" or "fail".
    /// </summary>
    public class ResultDate
    {
        /// <summary>
        /// success成功，fail失败
        /// </summary>
        public string ResultType { get; set; }

        public string Message { get; set; }
        
        public string TableList { get; set; }
    }

    public class OrderResultDate
    {
        public string ResultType { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// 手机下单时，将订单所有数据这个参数中
        /// </summary>
        public string RestBillID { get; set; }
        /// <summary>
        /// 手机下单时;传给调用的人员,进行手机点菜单的验证
        /// </summary>
        public string OrderCode { get; set; }
        /// <summary>
        /// The failed dishes arrive as a single string, so several failures must be encoded into
        /// text.
        /// </summary>
        public string FailDish { get; set; }
    }

    public class PayBillResultDate
    {
        public string ResultType { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// "no没有完结;yes完结
        /// </summary>
        public string IsSettle { get; set; }
    }
}
