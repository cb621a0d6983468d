namespace Com.Dalvedex.Business.API
{
    /// <summary>
    /// 日月村会员优惠券
    /// </summary>
    public class CouponInfoResponse
    {
        public int couponId { get; set; }
        public string couponName { get; set; }
        public string couponMoney { get; set; }
        public string couponEndTime { get; set; }
    }
}
