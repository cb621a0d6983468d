namespace Com.Dalvedex.Service
{
    /// <summary>
    /// 餐悠立方查询可用优惠券入参
    /// </summary>
    public class CouponInput
    {
        public string shop_id { get; set; }
        public string user_mobile { get; set; }
        /// <summary>
        /// 菜品列表（GoodsInfo 数组的JSON）
        /// </summary>
        public string goods { get; set; }
    }

    /// <summary>
    /// 餐悠立方使用优惠券入参
    /// </summary>
    public class CheckCouponInput : CouponInput
    {
        public string order_id { get; set; }
        public string coupon_id { get; set; }
    }

    /// <summary>
    /// 餐悠立方取消使用优惠券入参
    /// </summary>
    public class CancleCouponInput
    {
        public string shop_id { get; set; }
        public string user_mobile { get; set; }
        public string order_id { get; set; }
        public string coupon_id { get; set; }
    }

    /// <summary>
    /// 订单菜品
    /// </summary>
    public class GoodsInfo
    {
        public string goods_id { get; set; }
        public decimal money { get; set; }
        public decimal qty { get; set; }
    }
}
