/*
 * Serves as the common base for payment methods and creates the right one for a payment type.
 * Derived classes supply payment, supplement and settlement refunds, plus the URLs for full and
 * partial refunds. The base refund methods call those URLs over HTTP, retry up to three times, and
 * log the outcome tagged with PayType and PayInfo. Two static GetPayManner factories map a payment
 * enum value or a payment name to a concrete class, and return null when nothing matches.
 */
using System;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;

namespace Com.Dalvedex.Business
{
    /// <summary>
    /// 支付基类
    /// </summary>
    public abstract class PayManner : IPayManner
    {
        /// <summary>
        /// 支付方式
        /// </summary>
        public E_PAY_TYPE PayType
        {
            get;
            set;
        }
        /// <summary>
        /// 支付信息
        /// </summary>
        public String PayInfo
        {
            // PayInfo is only used here as text in the refund log lines, and a null value adds
            // nothing to them.
            get;
            set;
        }

        /// <summary>
        /// 支付
        /// </summary>
        /// <typeparam name="T">泛型</typeparam>
        /// <param name="params">支付参数</param>
        /// <returns>返回泛型结果</returns>
        public abstract HandleResult<T> Pay<T>(params object[] @params);

        /// <summary>
        /// 取消
        /// </summary>
        /// <typeparam name="T">泛型</typeparam>
        /// <param name="params">参数</param>
        /// <returns>返回泛型结果</returns>
        public virtual HandleResult<T> Cancel<T>(params object[] @params)
        {
            // The base version sends no request and returns a new HandleResult<T> with its default
            // values. An override is needed for real cancellation.
            HandleResult<T> result = new HandleResult<T>();
            
            return result;
        }

        /// <summary>
        /// 退款
        /// </summary>
        /// <param name="errorMsg">错误信息</param>
        /// <param name="params">退款参数</param>
        /// <returns>退款是否成功</returns>
        public virtual Boolean Refund(out String errorMsg, params object[] @params)
        {
            // errorMsg starts empty, so a success on the first attempt returns an empty message.
            errorMsg = "";
            Boolean result = false;
            // This makes at most three attempts and stops at the first success. errorMsg is never
            // cleared on success. For example, a transport failure followed by a success returns
            // true with the first failure's ErrorInfo still in errorMsg.
            for (int i = 0; i < 3; i++)
            {
                // The refund URL is rebuilt from the same params on every attempt.
                ResponsedResult wr = WebTool.GetHttp(GetRefundUrl(@params), true);
                if (wr.Result)
                {
                    // The HTTP body is parsed as a HandleResult, and CompleteSuccess alone decides
                    // success. On a business failure, the server's Message becomes the error text.
                    HandleResult jsonResult = JsonTool.Deserialize<HandleResult>(wr.Value.ToString());
                    result = jsonResult.CompleteSuccess;
                    if (result)
                        break;
                    else
                        errorMsg = jsonResult.Message;
                }
                else
                {
                    // A transport failure keeps the response's ErrorInfo, which a later attempt
                    // may overwrite.
                    errorMsg = wr.ErrorInfo;
                }
            }

            // Only the final outcome is logged, once, after all attempts.
            if (result)
                Log.WriteLog("【" + this.PayType.ToString() + "】" + this.PayInfo + "退款成功");
            else
                Log.WriteLog("【" + this.PayType.ToString() + "】" + this.PayInfo + "退款失败");
            return result;
        }

        /// <summary>
        /// 退款
        /// </summary>
        /// <typeparam name="T">泛型</typeparam>
        /// <param name="params">退款参数</param>
        /// <returns>返回泛型结果</returns>
        public virtual HandleResult<T> Refund<T>(params object[] @params)
        {
            // Retrying and parsing happen inside WebTool.TryGetHttpResult, which gets the refund
            // URL, true, 20000 and 3. Its result reaches the caller unchanged after logging.
            HandleResult<T> result = WebTool.TryGetHttpResult<T>(GetRefundUrl(@params), true, 20000, 3);
            if (result.CompleteSuccess)
                Log.WriteLog("【" + this.PayType.ToString() + "】" + this.PayInfo + "退款成功");
            else
                Log.WriteLog("【" + this.PayType.ToString() + "】" + this.PayInfo + "退款失败");

            return result;
        }

        /// <summary>
        /// 退款
        /// </summary>
        /// <param name="orderJieSuan">结算单</param>
        /// <param name="errorMsg">错误信息</param>
        /// <param name="params">退款参数</param>
        /// <returns>退款是否成功</returns>
        public abstract Boolean Refund(OrderJieSuan orderJieSuan, out String errorMsg, params object[] @params);

        /// <summary>
        /// 获取退款URL
        /// </summary>
        /// <param name="params">退款参数</param>
        /// <returns>返回退款URL</returns>
        protected abstract string GetRefundUrl(params object[] @params);

        /// <summary>
        /// 部分退款
        /// </summary>
        /// <param name="errorMsg">错误信息</param>
        /// <param name="params">退款参数</param>
        /// <returns>退款是否成功</returns>
        public virtual Boolean PartRefund(out String errorMsg, params object[] @params)
        {
            // This mirrors Refund(out errorMsg) with the same three-attempt loop and error-message
            // handling, but uses GetPartRefundUrl and writes partial-refund log text.
            errorMsg = "";
            Boolean result = false;
            for (int i = 0; i < 3; i++)
            {
                ResponsedResult wr = WebTool.GetHttp(GetPartRefundUrl(@params), true);
                if (wr.Result)
                {
                    HandleResult jsonResult = JsonTool.Deserialize<HandleResult>(wr.Value.ToString());
                    result = jsonResult.CompleteSuccess;
                    if (result)
                        break;
                    else
                        errorMsg = jsonResult.Message;
                }
                else
                {
                    errorMsg = wr.ErrorInfo;
                }
            }

            if (result)
                Log.WriteLog("【" + this.PayType.ToString() + "】" + this.PayInfo + "部分退款成功");
            else
                Log.WriteLog("【" + this.PayType.ToString() + "】" + this.PayInfo + "部分退款失败");
            return result;
        }

        /// <summary>
        /// 部分退款
        /// </summary>
        /// <typeparam name="T">泛型</typeparam>
        /// <param name="params">退款参数</param>
        /// <returns>返回泛型结果</returns>
        public virtual HandleResult<T> PartRefund<T>(params object[] @params)
        {
            // This is the same delegation as the generic Refund, but it targets the partial-refund
            // URL.
            HandleResult<T> result = WebTool.TryGetHttpResult<T>(GetPartRefundUrl(@params), true, 20000, 3);

            if (result.CompleteSuccess)
                Log.WriteLog("【" + this.PayType.ToString() + "】" + this.PayInfo + "部分退款成功");
            else
                Log.WriteLog("【" + this.PayType.ToString() + "】" + this.PayInfo + "部分退款失败");

            return result;
        }

        /// <summary>
        /// 获取部分退款URL
        /// </summary>
        /// <param name="params">退款参数</param>
        /// <returns>返回部分退款URL</returns>
        protected abstract string GetPartRefundUrl(params object[] @params);

        /// <summary>
        /// 补款
        /// </summary>
        /// <typeparam name="T">泛型</typeparam>
        /// <param name="params">参数</param>
        /// <returns>返回泛型结果</returns>
        public abstract HandleResult<T> Supplement<T>(params object[] @params);

        /// <summary>
        /// 获取支付方式对象
        /// </summary>
        /// <param name="payType">支付方式</param>
        /// <returns>返回支付方式对象</returns>
        public static IPayManner GetPayManner(E_PAY_TYPE payType)
        {
            // The result stays null for any enum value without a case, so callers must check for
            // null.
            IPayManner result = null;
            switch (payType)
            {
                // 签单支付 and 挂账支付 both map to QianDanManner. JiFenPayManner and
                // ThirdPlatformCouponManner cannot be reached from this overload, only from the
                // string overload.
                case E_PAY_TYPE.会员卡:
                    result = new MemberPayManner();
                    break;

                case E_PAY_TYPE.移动支付:
                    result = new MobilePayManner();
                    break;

                case E_PAY_TYPE.优惠券支付:
                    result = new CouponPayManner();
                    break;

                case E_PAY_TYPE.签单支付:
                case E_PAY_TYPE.挂账支付:
                    result = new QianDanManner();
                    break;

                case E_PAY_TYPE.口碑支付:
                    result = new KouBeiManner();
                    break;

                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// 获取支付方式对象
        /// </summary>
        /// <param name="cwkmType">支付类型名称</param>
        /// <returns>返回支付方式对象</returns>
        public static IPayManner GetPayManner(String cwkmType)
        {
            IPayManner result = null;
            // Matching is exact and case-sensitive. A null or unknown name falls to default and
            // returns null.
            switch (cwkmType)
            {
                // These six channel names all share one MobilePayManner implementation.
                case "微支付":
                case "支付宝":
                case "银联支付":
                case "京东支付":
                case "联拓富会员卡":
                case "紫金农商行":
                    result = new MobilePayManner();
                    break;

                case "会员卡":
                    result = new MemberPayManner();
                    break;

                case "积分抵现":
                    result = new JiFenPayManner();
                    break;

                case "优惠券":
                    result = new CouponPayManner();
                    break;

                case "签单":
                    result = new QianDanManner();
                    break;

                // These three platform names all map to ThirdPlatformCouponManner.
                case "美团团购实收":
                case "抖音":
                case "快手":
                    result = new ThirdPlatformCouponManner();
                    break;

                case "口碑实收":
                    result = new KouBeiManner();
                    break;

                default:
                    break;
            }

            return result;
        }
    }
}
