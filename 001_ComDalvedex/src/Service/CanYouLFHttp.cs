using Com.Dalvedex.Common;
using Newtonsoft.Json.Linq;

namespace Com.Dalvedex.Service
{
    /// <summary>
    /// 餐悠立方优惠券接口：接口地址取系统参数 CanYouLFUrl，入参以JSON提交，Data 为接口返回的JSON
    /// </summary>
    public class CanYouLFHttp
    {
        /// <summary>
        /// 查询可用优惠券
        /// </summary>
        public HandleResult<JToken> GetCanYouLFCoupons(CouponInput input)
        {
            return Post("coupon/list", input);
        }

        /// <summary>
        /// 使用优惠券
        /// </summary>
        public HandleResult<JToken> CanYouLFCheckCoupon(CheckCouponInput input)
        {
            return Post("coupon/use", input);
        }

        /// <summary>
        /// 取消使用优惠券
        /// </summary>
        public HandleResult<JToken> CanYouLFCancleCoupon(CancleCouponInput input)
        {
            return Post("coupon/cancel", input);
        }

        private static HandleResult<JToken> Post(string method, object input)
        {
            string baseUrl = Settings.GetSystemConfig("CanYouLFUrl", "").Trim().TrimEnd('/');
            if (string.IsNullOrEmpty(baseUrl))
            {
                HandleResult<JToken> result = new HandleResult<JToken>();
                result.SetFail("未设置餐悠立方接口地址");
                return result;
            }
            string postData = JsonTool.Serialize(input);
            Log.WriteLog("餐悠立方 " + method + ":" + postData);
            return WebTool.PostHttpResult<JToken>(baseUrl + "/" + method, postData, false, "", "application/json");
        }
    }
}
