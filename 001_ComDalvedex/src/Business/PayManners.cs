using System;
using System.Collections.Generic;
using Com.Dalvedex.Business.Coupon;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;

namespace Com.Dalvedex.Business
{
    /// <summary>
    /// 移动支付（微信、支付宝、银联等，走支付中心）
    /// 参数：Pay(订单ID, 支付类型, 财务科目ID, 金额, 付款码)；退款/补录(OutTradeNo[, 退款金额])
    /// </summary>
    public class MobilePayManner : PayManner
    {
        public MobilePayManner()
        {
            this.PayType = E_PAY_TYPE.移动支付;
        }

        public override HandleResult<T> Pay<T>(params object[] @params)
        {
            string url = Settings.PayCenterUrl + "/AjaxHandler.ashx?methodName=TPay&StoreID=" + UserManager.CurrentStoreID + "&OrderID=" + WebTool.UrlEncode(Convert.ToString(@params[0]))
                + "&PayType=" + @params[1] + "&CwkmID=" + WebTool.UrlEncode(Convert.ToString(@params[2])) + "&Money=" + @params[3] + "&AuthCode=" + WebTool.UrlEncode(Convert.ToString(@params[4]));
            this.PayInfo = "订单" + @params[0];
            return WebTool.TryGetHttpResult<T>(url, true, 20000, 3);
        }

        public override bool Refund(OrderJieSuan orderJieSuan, out string errorMsg, params object[] @params)
        {
            // 支付成功时 OutTradeNo 记在结算记录的 Memo3
            this.PayInfo = orderJieSuan.CWKMName + "(" + orderJieSuan.Memo3 + ")";
            return Refund(out errorMsg, orderJieSuan.Memo3);
        }

        protected override string GetRefundUrl(params object[] @params)
        {
            return Settings.PayCenterUrl + "/AjaxHandler.ashx?methodName=TRefund&StoreID=" + UserManager.CurrentStoreID + "&OutTradeNo=" + WebTool.UrlEncode(Convert.ToString(@params[0]));
        }

        protected override string GetPartRefundUrl(params object[] @params)
        {
            return GetRefundUrl(@params) + "&RefundMoney=" + @params[1];
        }

        /// <summary>
        /// 按 OutTradeNo 向支付中心查询一笔支付的结果（补录）
        /// </summary>
        public override HandleResult<T> Supplement<T>(params object[] @params)
        {
            return WebTool.TryGetHttpResult<T>(Settings.PayCenterUrl + "/AjaxHandler.ashx?methodName=PayQuery&StoreID=" + UserManager.CurrentStoreID + "&OutTradeNo=" + WebTool.UrlEncode(Convert.ToString(@params[0])), true, 20000, 3);
        }
    }

    /// <summary>
    /// 会员卡支付，结算记录 Memo3 为会员卡支付信息（Base64 的 JSON）
    /// 参数：Pay(订单ID, 卡号, 金额, 支付密码)；退款(结算ID, 订单ID, 卡信息, 金额)
    /// </summary>
    public class MemberPayManner : PayManner
    {
        protected virtual string PayMethodName { get { return "CardPay"; } }

        public MemberPayManner()
        {
            this.PayType = E_PAY_TYPE.会员卡;
        }

        public override HandleResult<T> Pay<T>(params object[] @params)
        {
            var data = new { OrderID = @params[0], CardNo = @params[1], Money = @params[2], Password = @params.Length > 3 ? @params[3] : "", StoreID = UserManager.CurrentStoreID, UserID = UserManager.CurrentUserID };
            this.PayInfo = "卡号" + @params[1];
            return WebTool.TryGetHttpResult<T>(Settings.MemberUrl + "/AjaxHandler.ashx?methodName=" + PayMethodName + "&params=" + EncryptorManager.RSAEncrypt(JsonTool.Serialize(data)), true, 20000, 3);
        }

        public override bool Refund(OrderJieSuan orderJieSuan, out string errorMsg, params object[] @params)
        {
            this.PayInfo = orderJieSuan.CWKMName + "(" + orderJieSuan.UID + ")";
            return Refund(out errorMsg, orderJieSuan.UID, orderJieSuan.OrderID, orderJieSuan.Memo3, orderJieSuan.ShiShouMoney);
        }

        protected override string GetRefundUrl(params object[] @params)
        {
            var data = new { JieSuanUID = @params[0], OrderID = @params[1], CardInfo = @params[2], Money = @params[3], StoreID = UserManager.CurrentStoreID, UserID = UserManager.CurrentUserID };
            return Settings.MemberUrl + "/AjaxHandler.ashx?methodName=" + PayMethodName + "Refund&params=" + EncryptorManager.RSAEncrypt(JsonTool.Serialize(data));
        }

        protected override string GetPartRefundUrl(params object[] @params)
        {
            return GetRefundUrl(@params).Replace("methodName=" + PayMethodName + "Refund", "methodName=" + PayMethodName + "PartRefund");
        }

        /// <summary>
        /// 按订单ID查询会员中心的消费记录（补录）
        /// </summary>
        public override HandleResult<T> Supplement<T>(params object[] @params)
        {
            var data = new { OrderID = @params[0], StoreID = UserManager.CurrentStoreID };
            return WebTool.TryGetHttpResult<T>(Settings.MemberUrl + "/AjaxHandler.ashx?methodName=" + PayMethodName + "Query&params=" + EncryptorManager.RSAEncrypt(JsonTool.Serialize(data)), true, 20000, 3);
        }
    }

    /// <summary>
    /// 会员积分抵现，与会员卡支付同路，接口为 CardPayJiFen
    /// </summary>
    public class JiFenPayManner : MemberPayManner
    {
        protected override string PayMethodName { get { return "CardPayJiFen"; } }
    }

    /// <summary>
    /// 优惠券支付：退款即作废券的核销记录
    /// 参数：Pay(订单ID, 券号)；退款(结算ID, 订单ID)
    /// </summary>
    public class CouponPayManner : PayManner
    {
        protected virtual string CouponTypeName { get { return "Coupon"; } }

        public CouponPayManner()
        {
            this.PayType = E_PAY_TYPE.优惠券支付;
        }

        public override HandleResult<T> Pay<T>(params object[] @params)
        {
            this.PayInfo = "券号" + @params[1];
            return WebTool.TryGetHttpResult<T>(Settings.ServerUrl + "/AjaxHandler.ashx?methodName=Verify" + CouponTypeName + "&storeID=" + UserManager.CurrentStoreID + "&orderID=" + WebTool.UrlEncode(Convert.ToString(@params[0])) + "&code=" + WebTool.UrlEncode(Convert.ToString(@params[1])), true, 20000, 3);
        }

        public override bool Refund(OrderJieSuan orderJieSuan, out string errorMsg, params object[] @params)
        {
            this.PayInfo = orderJieSuan.CWKMName + "(" + orderJieSuan.UID + ")";
            return Refund(out errorMsg, orderJieSuan.UID, orderJieSuan.OrderID);
        }

        protected override string GetRefundUrl(params object[] @params)
        {
            return Settings.ServerUrl + "/AjaxHandler.ashx?methodName=Cancel" + CouponTypeName + "Verify&storeID=" + UserManager.CurrentStoreID + "&jieSuanUID=" + WebTool.UrlEncode(Convert.ToString(@params[0])) + "&orderID=" + WebTool.UrlEncode(Convert.ToString(@params[1]));
        }

        protected override string GetPartRefundUrl(params object[] @params)
        {
            return GetRefundUrl(@params);
        }

        public override HandleResult<T> Supplement<T>(params object[] @params)
        {
            return WebTool.TryGetHttpResult<T>(Settings.ServerUrl + "/AjaxHandler.ashx?methodName=Query" + CouponTypeName + "Verify&storeID=" + UserManager.CurrentStoreID + "&orderID=" + WebTool.UrlEncode(Convert.ToString(@params[0])), true, 20000, 3);
        }
    }

    /// <summary>
    /// 签单/挂账支付：退款即作废签单记录
    /// </summary>
    public class QianDanManner : CouponPayManner
    {
        protected override string CouponTypeName { get { return "QianDan"; } }

        public QianDanManner()
        {
            this.PayType = E_PAY_TYPE.签单支付;
        }
    }

    /// <summary>
    /// 口碑券：退款为口碑券退款，券号记在结算记录的 Memo3
    /// </summary>
    public class KouBeiManner : CouponPayManner
    {
        protected override string CouponTypeName { get { return "KouBei"; } }

        public KouBeiManner()
        {
            this.PayType = E_PAY_TYPE.口碑支付;
        }

        public override bool Refund(OrderJieSuan orderJieSuan, out string errorMsg, params object[] @params)
        {
            this.PayInfo = orderJieSuan.CWKMName + "(" + orderJieSuan.Memo3 + ")";
            return Refund(out errorMsg, orderJieSuan.Memo3);
        }

        protected override string GetRefundUrl(params object[] @params)
        {
            return Settings.ServerUrl + "/AjaxHandler.ashx?methodName=Refund&vendorShopId=" + UserManager.CurrentStoreID + "&serialNumber=" + WebTool.UrlEncode(Convert.ToString(@params[0]).Trim());
        }
    }

    /// <summary>
    /// 第三方平台团购券（美团、抖音、快手）：退款交给对应平台券实例撤销核销
    /// </summary>
    public class ThirdPlatformCouponManner : CouponPayManner
    {
        protected override string CouponTypeName { get { return "ThirdPlatformCoupon"; } }

        public override bool Refund(OrderJieSuan orderJieSuan, out string errorMsg, params object[] @params)
        {
            errorMsg = "";
            string typeName = string.IsNullOrWhiteSpace(orderJieSuan.CWKMTypeName) ? orderJieSuan.CWKMName : orderJieSuan.CWKMTypeName;
            int couponType = typeName == "抖音" ? 3 : (typeName == "快手" ? 4 : 1);
            ThirdPlatformCoupon coupon = ThirdPlatformCoupon.GetCouponInstance(couponType);
            // Memo3 为验券时券信息 JSON 的 Base64，撤销用其中的券码 ValidateCodes
            HandleResult result = coupon.RefundCoupon(orderJieSuan, @params.Length > 0 ? Convert.ToString(@params[0]) : JsonTool.Deserialize<ConvertedTrirdPlatformCoupon>(EncryptorManager.DecodeBase64(orderJieSuan.Memo3)).ValidateCodes);
            if (!result.CompleteSuccess)
            {
                errorMsg = result.Message;
            }
            Log.WriteLog("【" + orderJieSuan.CWKMName + "】" + orderJieSuan.UID + (result.CompleteSuccess ? "退款成功" : "退款失败"));
            return result.CompleteSuccess;
        }
    }
}
