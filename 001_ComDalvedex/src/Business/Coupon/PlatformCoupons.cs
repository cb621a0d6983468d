using System;
using System.Collections.Generic;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;

namespace Com.Dalvedex.Business.Coupon
{
    /// <summary>
    /// 经云端转发的第三方平台团购券（查券、验券、撤销均由云端调用平台接口）
    /// </summary>
    public abstract class CloudPlatformCoupon : ThirdPlatformCoupon
    {
        /// <summary>
        /// 券类型：1美团 3抖音 4快手
        /// </summary>
        protected abstract int CouponType { get; }

        /// <summary>
        /// 平台名：验券记结算用本店的【平台名团购实收】【平台名团购优惠】财务科目
        /// </summary>
        protected abstract string PlatformName { get; }

        private string GetUrl(string methodName, string orderID)
        {
            return Settings.ServerUrl + "/AjaxHandler.ashx?methodName=" + methodName + "&couponType=" + CouponType + "&storeID=" + UserManager.CurrentStoreID + "&groupID=" + UserManager.CurrentGroupID + "&orderID=" + WebTool.UrlEncode(orderID ?? "");
        }

        protected override HandleResult GetThirdPlatformCouponInfo(string orderID, string queryCouponCode)
        {
            HandleResult result = new HandleResult();
            HandleResult<string> httpResult = WebTool.GetHttpResult<string>(GetUrl("ThirdPlatformCouponQuery", orderID) + "&couponCode=" + WebTool.UrlEncode(queryCouponCode ?? ""), true, 20000);
            if (!httpResult.CompleteSuccess)
            {
                result.SetFail(httpResult.Message);
                return result;
            }
            ConvertedTrirdPlatformCoupon coupon = JsonTool.Deserialize<ConvertedTrirdPlatformCoupon>(httpResult.Data);
            coupon.couponType = CouponType;
            return new HandleResult(true, "", coupon);
        }

        protected override HandleResult ValidateTrirdPlatformCouponRules(ConvertedTrirdPlatformCoupon convertedCoupon)
        {
            relatedShiShouBaseCaiWuKeMu = BaseDataHandler.Instance.GetBaseCaiWuKeMuBaseName(PlatformName + "团购实收");
            relatedYouHuiBaseCaiWuKeMu = BaseDataHandler.Instance.GetBaseCaiWuKeMuBaseName(PlatformName + "团购优惠");
            if (relatedShiShouBaseCaiWuKeMu == null || relatedYouHuiBaseCaiWuKeMu == null)
            {
                return new HandleResult(false, "未维护财务科目【" + PlatformName + "团购实收】或【" + PlatformName + "团购优惠】", null);
            }
            if (convertedCoupon.useNum <= 0)
            {
                return new HandleResult(false, "核销数量必须大于0", null);
            }
            if (convertedCoupon.couponMaxNum > 0 && convertedCoupon.useNum > convertedCoupon.couponMaxNum)
            {
                return new HandleResult(false, "核销数量超过券可用数量" + convertedCoupon.couponMaxNum, null);
            }
            if (convertedCoupon.orderMaxNum > 0 && convertedCoupon.useNum > convertedCoupon.orderMaxNum)
            {
                return new HandleResult(false, "核销数量超过单笔订单可用数量" + convertedCoupon.orderMaxNum, null);
            }
            return new HandleResult(true, "", null);
        }

        /// <summary>
        /// 验券，成功时 Data 为云端生成的结算记录ID
        /// </summary>
        protected override HandleResult CheckThirdPlatformCoupon(string orderID, string queryCouponCode, ConvertedTrirdPlatformCoupon coupon, out int successNum, out string errorMsg)
        {
            successNum = 0;
            errorMsg = "";
            string postData = "couponCode=" + WebTool.UrlEncode(queryCouponCode) + "&coupon=" + WebTool.UrlEncode(JsonTool.Serialize(ConvertCustomCoupon(coupon)));
            HandleResult<string> httpResult = WebTool.PostHttpResult<string>(GetUrl("ThirdPlatformCouponVerify", orderID), postData, true, "", "application/x-www-form-urlencoded");
            if (!httpResult.CompleteSuccess)
            {
                return new HandleResult(false, httpResult.Message, null);
            }
            Dictionary<string, object> data = JsonTool.ToDictionary(httpResult.Data);
            successNum = Convert.ToInt32(data["successNum"]);
            errorMsg = data.ContainsKey("errorMsg") ? Convert.ToString(data["errorMsg"]) : "";
            if (successNum <= 0)
            {
                return new HandleResult(false, string.IsNullOrEmpty(errorMsg) ? "验券失败" : errorMsg, null);
            }
            return new HandleResult(true, "", data.ContainsKey("jieSuanUID") ? Convert.ToString(data["jieSuanUID"]) : "");
        }

        protected override HandleResult RefundThirdPlatformCoupon(string orderID, string queryCouponCode)
        {
            HandleResult<string> httpResult = WebTool.GetHttpResult<string>(GetUrl("ThirdPlatformCouponCancel", orderID) + "&couponCodes=" + WebTool.UrlEncode(queryCouponCode ?? ""), true, 20000);
            return new HandleResult(httpResult.CompleteSuccess, httpResult.Message, httpResult.Data);
        }

        protected override HandleResult SupplementThirdPlatformCoupon(string orderID)
        {
            HandleResult<string> httpResult = WebTool.GetHttpResult<string>(GetUrl("ThirdPlatformCouponSupplement", orderID), true, 20000);
            return new HandleResult(httpResult.CompleteSuccess, httpResult.Message, httpResult.Data);
        }

        /// <summary>
        /// 转换为平台验券参数
        /// </summary>
        protected override object ConvertCustomCoupon(ConvertedTrirdPlatformCoupon coupon)
        {
            return new { coupon.skuID, coupon.useNum, coupon.currentVerifyToken, coupon.ValidateCodes, coupon.dealPrice };
        }
    }

    /// <summary>
    /// 美团团购券
    /// </summary>
    public class MeituanCoupon : CloudPlatformCoupon
    {
        private static readonly MeituanCoupon instance = new MeituanCoupon();
        protected override int CouponType { get { return 1; } }
        protected override string PlatformName { get { return "美团"; } }
        public static MeituanCoupon getInstance() { return instance; }
    }

    /// <summary>
    /// 抖音团购券
    /// </summary>
    public class DouyinCoupon : CloudPlatformCoupon
    {
        private static readonly DouyinCoupon instance = new DouyinCoupon();
        protected override int CouponType { get { return 3; } }
        protected override string PlatformName { get { return "抖音"; } }
        public static DouyinCoupon getInstance() { return instance; }
    }

    /// <summary>
    /// 快手团购券
    /// </summary>
    public class KwaiCoupon : CloudPlatformCoupon
    {
        private static readonly KwaiCoupon instance = new KwaiCoupon();
        protected override int CouponType { get { return 4; } }
        protected override string PlatformName { get { return "快手"; } }
        public static KwaiCoupon getInstance() { return instance; }
    }
}
