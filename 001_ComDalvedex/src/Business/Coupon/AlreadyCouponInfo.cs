/*
 * Holds one order's coupon record: group, store and order keys, a code and short URL, audit
 * strings, an encrypted code, and the list of per-certificate items.
 */
using System.Collections.Generic;

namespace Com.Dalvedex.Business.Coupon
{
    public class AlreadyCouponInfo
    {
        public string UID { get; set; }
        public int GroupID { get; set; }
        public int StoreID { get; set; }
        public string OrderID { get; set; }
        public string Code { get; set; }
        public string ShortUrl { get; set; }

        public string AddTime { get; set; }
        public string UpdateUser { get; set; }
        public string UpdateTime { get; set; }
        public string AddUser { get; set; }
        public string encrypted_code { get; set; }

        /// <summary>
        /// Each AlreadyCouponItem repeats the group, store and order keys of this parent.
        /// </summary>
        public List<AlreadyCouponItem> Details { get; set; }
    }
}
