/*
 * Entry layer for third-party platform coupons. Each call picks the coupon implementation for a
 * type code through ThirdPlatformCoupon.GetCouponInstance and forwards the arguments to it.
 * Arguments that arrive as text are converted here: a "1" flag, a JSON coupon and a numeric type
 * string. Querying, offset calculation, checking, refund and supplement logic all live in the
 * chosen implementation.
 */
using System;
using Com.Dalvedex.Common;
using Com.Dalvedex.Business;
using Com.Dalvedex.Business.Coupon;

namespace Com.Dalvedex.Handlers
{
    public class ThirdPlatformCouponHandler
    {
        #region 外部访问接口

        /// <summary>
        /// 根据券码获取第三方券信息
        /// </summary>
        /// <param name="orderID">订单主单ID</param>
        /// <param name="queryCouponCode">券码</param>
        /// <param name="couponType">外部优惠券类型</param>
        /// <param name="isPrepositive">是否前置操作</param>
        /// <returns>返回</returns>
        public HandleResult GetThirdPlatformCouponInfo(string orderID, string queryCouponCode, int couponType, string isPrepositive)
        {
            // isPrepositive is true only for the exact string "1"; anything else, such as "true",
            // means false.
            return ThirdPlatformCoupon.GetCouponInstance(couponType).GetCouponInfo(orderID, queryCouponCode, couponType, isPrepositive.Equals("1"));
        }
        /// <summary>
        /// 计算第三方优惠券抵扣金额
        /// </summary>
        /// <param name="orderID">订单主单ID</param>
        /// <param name="verifyCount">按次限额业务 核销次数(目前仅美团)</param>
        /// <param name="couponInfoString">优惠券json</param>
        /// <param name="couponType">优惠券类型</param>
        public HandleResult CalcThirdPlatformOffsetMoney(string orderID, int verifyCount, string couponInfoString, int couponType)
        {
            // The coupon arrives as JSON text and is bound with Json.NET before the offset is
            // calculated.
            ConvertedTrirdPlatformCoupon coupon = Newtonsoft.Json.JsonConvert.DeserializeObject<ConvertedTrirdPlatformCoupon>(couponInfoString);
            return ThirdPlatformCoupon.GetCouponInstance(couponType).CalcOffsetMoney(orderID, verifyCount, coupon);
        }
        /// <summary>
        /// 验证第三方券合法性
        /// 验证成功对券进行保存操作
        /// </summary>
        /// <param name="orderID">订单主单ID</param>
        /// <param name="queryCouponCode">查询所用code  印码 or 订单号</param>
        /// <param name="couponInfoString">优惠券json</param>
        /// <param name="couponType">优惠券类型</param>
        public HandleResult CheckThirdPlatformCoupon(string orderID, string queryCouponCode, string couponInfoString, int couponType)
        {
            // Unlike the offset calculation, this call hands the coupon JSON on as raw text.
            return ThirdPlatformCoupon.GetCouponInstance(couponType).CheckCoupon(orderID, queryCouponCode, couponInfoString);
        }
        /// <summary>
        /// 第三方优惠券退款
        /// </summary>
        /// <param name="orderID">订单ID</param>
        /// <param name="jieSuanUID">当前单笔支付结算流水ID</param>
        /// <param name="refundCouponCodes">退款的优惠券码，以逗号分割</param>
        /// <returns>退款状态</returns>
        public HandleResult RefundThirdPlatformCoupon(string orderID, string jieSuanUID, string refundCouponCodes, string couponType)
        {
            // couponType comes in as text and is converted with Convert.ToInt32, which throws on
            // non-numeric text.
            return ThirdPlatformCoupon.GetCouponInstance(Convert.ToInt32(couponType)).RefundCoupon(orderID, jieSuanUID, refundCouponCodes);
        }
        /// <summary>
        /// 补录第三方券退款数据，退款时没有与美团APP保持通讯成功的订单，再重新逆操作第三方券
        /// </summary>
        /// <param name="orderID">订单ID</param>
        public HandleResult SupplementCoupon(string orderID)
        {
            // Supplement always uses one fixed E_THIRD_COUPON_TYPE member, whatever coupons the
            // order holds.
            return ThirdPlatformCoupon.GetCouponInstance((int)E_THIRD_COUPON_TYPE.美团).SupplementCoupon(orderID);
        }
        #endregion
        /// <summary>
        /// Shared instance; the handler has no instance fields.
        /// </summary>
        public static ThirdPlatformCouponHandler Instance = new ThirdPlatformCouponHandler();
    }
}
