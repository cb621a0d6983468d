/*
 * Holds one coupon certificate for an order. It carries group, store and order keys, platform ids,
 * state and coupon type, origin and encrypted codes, expiry, SKU and title, audit strings, and
 * amount fields. Nothing here checks or converts values.
 */
namespace Com.Dalvedex.Business.Coupon
{
    public class AlreadyCouponItem
    {
        public string UID { get; set; }
        public int GroupID { get; set; }
        public int StoreID { get; set; }
        public string OrderID { get; set; }
        public string certificate_id { get; set; }//凭证ID
        public string verify_id { get; set; }//验证码ID
        public int state { get; set; }//状态
        public string account_id { get; set; }//用户ID
        public int groupon_type { get; set; }//团购券类型

        /// <summary>
        /// The code as received, kept apart from encrypted_code.
        /// </summary>
        public string origin_code
        {
            get;
            set;
        }


        /// <summary>
        /// Audit times are plain strings; no date parsing happens in this type.
        /// </summary>
        public string AddTime { get; set; }
        public string UpdateUser { get; set; }
        public string UpdateTime { get; set; }
        public string AddUser { get; set; }

        /// <summary>
        /// All amount fields are int, unlike the decimal prices in ConvertedTrirdPlatformCoupon, so
        /// callers must agree on the unit.
        /// </summary>
        public int coupon_pay_amount { get; set; }//优惠价格

        public int merchant_ticket_amount { get; set; }//商户补贴
        public int original_amount { get; set; }//市场价格

        public int pay_amount { get; set; }//混合支付金额
        public int payment_discount_amount { get; set; }//买单打折抵扣合计
        public int ticket_amount { get; set; }//平台补贴

        public int market_price { get; set; }//市场价格

        public string encrypted_code { get; set; }//加密码

        public string expire_time { get; set; } //过期时间

        public string sku_id { get; set; } //团购产品ID
        public string title { get; set; }

        /// <summary>
        /// Carries jieSuanID as given, with no link to another type shown here.
        /// </summary>
        public string jieSuanID { get; set; }
    }
}
