/*
 * Each refund method queues work on the thread pool, sends one cancel or refund request per coupon
 * code to a server handler, and then reports back to the page by loading a javascript: URL that
 * calls a page function. Those methods return before any request is sent, so the page learns the
 * outcome only through that script call. The three one-key variants gather failed codes, look up
 * the settlement record, and call either a success or an error function on the page.
 * verifyKBCoupon is the only synchronous call and returns the serialized reply. EncodeJsText
 * escapes every value that goes into those single-quoted script arguments.
 */
using Com.Dalvedex.Business;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Web;

namespace Com.Dalvedex.Service
{
    /// <summary>
    /// JS访问的对象
    /// </summary>
    public partial class JavaScriptInterop
    {
        /// <summary>
        /// 批量退美团团购
        /// </summary>
        /// <param name="storeID"></param>
        /// <param name="jieSuanUID"></param>
        /// <param name="couponCodes"></param>
        /// <param name="callbackFunc"></param>
        public void refundMtCoupon(string storeID, string jieSuanUID, object couponCodes, string callbackFunc)
        {
            // The caller gets control back at once, and callbackFunc runs only after every code
            // has been sent.
            ThreadPool.QueueUserWorkItem(o =>
            {
                // A JSON array from the page is round-tripped into a plain object array so that
                // the loop can cast each element to string. The cast throws on any element that is
                // not a string.
                if (couponCodes is JArray)
                {
                    couponCodes = JsonTool.Deserialize<object[]>(JsonTool.Serialize(couponCodes));
                }
                foreach (var code in couponCodes as IEnumerable)
                {
                    string strCode = (string)code;

                    // The reply is not inspected, so the callback below runs whether or not each
                    // refund succeeded.
                    WebTool.GetHttp(Settings.ServerUrl + "/AjaxHandler.ashx?methodName=Refund&vendorShopId=" + storeID + "&serialNumber=" + strCode.Trim());
                }
                if (!string.IsNullOrEmpty(callbackFunc))
                {
                    // callbackFunc is inserted as script text unchanged and runs in the
                    // SignalrTabItem tab with the encoded settlement UID as its only argument.
                    DesktopInterop.LoadUrlSpecialType(E_TAB_TYPE.SignalrTabItem, "javascript:" + callbackFunc + "('" + EncodeJsText(jieSuanUID) + "')");
                }
            });
        }

        /// <summary>
        /// 批量美团团购撤销
        /// </summary>
        /// <param name="jieSuanID"></param>
        /// <param name="couponCodes"></param>
        public void refundMtCouponOneKey(string jieSuanID, object couponCodes)
        {
            ThreadPool.QueueUserWorkItem(o =>
            {
                if (couponCodes is JArray)
                {
                    couponCodes = JsonTool.Deserialize<object[]>(JsonTool.Serialize(couponCodes));
                }
                // bResult stays true only if every code succeeds. strMsg collects each failed code
                // in brackets. For example, with codes A and B where only B fails, strMsg becomes
                // 【B】 and later gets the 撤销失败 suffix.
                bool bResult = true;
                string strMsg = "";
                foreach (var code in couponCodes as IEnumerable)
                {
                    string strCode = (string)code;
                    // The store comes from the current user rather than a parameter. A failed code
                    // does not stop the loop, so every code is tried.
                    var responsedResult = WebTool.GetHttpResult<string>(Settings.ServerUrl + "/AjaxHandler.ashx?methodName=Refund&vendorShopId=" + UserManager.CurrentStoreID + "&serialNumber=" + strCode.Trim(), true, 20000);
                    if (!responsedResult.CompleteSuccess)
                    {
                        bResult = false;
                        strMsg += "【" + strCode.Trim() + "】";
                    }
                }

                //获取结算单的订单id和关联结算单
                Dictionary<string, object> dicRelateJieSuan = QianTai.GetOrderJieSuan(jieSuanID);
                // When no settlement record is found, the method ends without calling any page
                // function, so the page gets no success or error notice.
                if (object.Equals(null, dicRelateJieSuan)) return;

                if (bResult)
                {
                    if (!object.Equals(null, dicRelateJieSuan))
                    {
                        // On full success the page receives the settlement ID, the trimmed Related
                        // value (or an empty string when it is blank), and the trimmed CWKMName.
                        DesktopInterop.LoadUrl("javascript:setJieSuanForTuiKuan('" + EncodeJsText(jieSuanID) + "','" + EncodeJsText(!string.IsNullOrWhiteSpace(dicRelateJieSuan["Related"].ToString()) ? dicRelateJieSuan["Related"].ToString().Trim() : "") + "','" + EncodeJsText(dicRelateJieSuan["CWKMName"].ToString().Trim()) + "')");
                    }
                }
                else
                {
                    if (!object.Equals(null, dicRelateJieSuan))
                    {
                        dicRelateJieSuan["CWKMName"].ToString().Trim();
                    }
                    string strZhuoTaiID = "";
                    // The error call needs a table ID. It takes the first table linked to the
                    // order, or stays empty when the order has none.
                    List<Com.Dalvedex.Data.OrderZhuoTai> list_orderZhuoTai = QianTai.GetOrderZhuoTaiList(dicRelateJieSuan["OrderID"].ToString());
                    if (list_orderZhuoTai.Count > 0)
                    {
                        strZhuoTaiID = list_orderZhuoTai[0].ZhuoTaiID;
                    }
                    // The arguments are passed in this order: CWKMName, the failure text, OrderID,
                    // and table ID, and each one is encoded.
                    DesktopInterop.LoadUrl("javascript:setErrorMessageForTuiKuan('" + EncodeJsText(dicRelateJieSuan["CWKMName"].ToString().Trim()) + "','" + EncodeJsText(strMsg + "撤销失败") + "','" + EncodeJsText(dicRelateJieSuan["OrderID"].ToString()) + "','" + EncodeJsText(strZhuoTaiID) + "')");
                }
            });
        }

        /// <summary>
        /// 批量退抖音团购
        /// </summary>
        /// <param name="jieSuanID"></param>
        /// <param name="orderID"></param>
        /// <param name="couponCodes"></param>
        public void refundDyCouponOneKey(string jieSuanID, string orderID, object couponCodes)
        {
            // Unlike the Meituan path, there is no JArray conversion here, so couponCodes must
            // already enumerate strings. A non-enumerable value makes the as-cast yield null, and
            // the foreach then throws.
            ThreadPool.QueueUserWorkItem(o =>
            {
                bool bResult = true;
                string strMsg = "";
                foreach (var code in couponCodes as IEnumerable)
                {
                    string strCode = (string)code;

                    // The request body is a JSON object with the code, the current group and
                    // store, and the order ID passed in.
                    JObject jo_request = new JObject();
                    jo_request.Add("code", strCode);
                    jo_request.Add("groupID", UserManager.CurrentGroupID);
                    jo_request.Add("storeID", UserManager.CurrentStoreID);
                    jo_request.Add("orderID", orderID);
                    ResponsedResult responseResult = WebTool.PostHttp(Settings.WeChatApiUrl + "/AjaxHandler.ashx?methodName=DouyinCouponCancel", jo_request.ToString());
                    // Failure is checked at two levels. A failed transport records ErrorInfo,
                    // while a delivered reply is parsed as HandleResult and its CompleteSuccess
                    // flag is checked.
                    if (!responseResult.Result)
                    {
                        bResult = false;
                        // Each entry already ends with its own failure sentence, so no suffix is
                        // added when strMsg is sent at the end.
                        strMsg += "【" + strCode.Trim() + "】撤销失败，错误原因：" + responseResult.ErrorInfo;
                    }
                    else
                    {
                        HandleResult responseResult2 = JsonTool.Deserialize<HandleResult>(responseResult.Value.ToString());
                        if (!responseResult2.CompleteSuccess)
                        {
                            bResult = false;
                            strMsg += "【" + strCode.Trim() + "】撤销失败，请检查团购券是否已超出退单时间范围！";
                        }
                    }
                }

                //获取结算单的订单id和关联结算单
                Dictionary<string, object> dicRelateJieSuan = QianTai.GetOrderJieSuan(jieSuanID);
                if (object.Equals(null, dicRelateJieSuan)) return;

                if (bResult)
                {
                    if (!object.Equals(null, dicRelateJieSuan))
                    {
                        DesktopInterop.LoadUrl("javascript:setJieSuanForTuiKuan('" + EncodeJsText(jieSuanID) + "','" + EncodeJsText(!string.IsNullOrWhiteSpace(dicRelateJieSuan["Related"].ToString()) ? dicRelateJieSuan["Related"].ToString().Trim() : "") + "','" + EncodeJsText(dicRelateJieSuan["CWKMName"].ToString().Trim()) + "')");
                    }
                }
                else
                {
                    if (!object.Equals(null, dicRelateJieSuan))
                    {
                        dicRelateJieSuan["CWKMName"].ToString().Trim();
                    }
                    string strZhuoTaiID = "";
                    List<Com.Dalvedex.Data.OrderZhuoTai> list_orderZhuoTai = QianTai.GetOrderZhuoTaiList(dicRelateJieSuan["OrderID"].ToString());
                    if (list_orderZhuoTai.Count > 0)
                    {
                        strZhuoTaiID = list_orderZhuoTai[0].ZhuoTaiID;
                    }
                    // Unlike the other two one-key methods, strMsg goes out unchanged, because
                    // each entry already holds its reason text.
                    DesktopInterop.LoadUrl("javascript:setErrorMessageForTuiKuan('" + EncodeJsText(dicRelateJieSuan["CWKMName"].ToString().Trim()) + "','" + EncodeJsText(strMsg) + "','" + EncodeJsText(dicRelateJieSuan["OrderID"].ToString()) + "','" + EncodeJsText(strZhuoTaiID) + "')");
                }

            });
        }

        /// <summary>
        /// 批量快手团购退款
        /// </summary>
        /// <param name="jieSuanID"></param>
        /// <param name="orderID"></param>
        /// <param name="couponCodes"></param>
        public void refundKwaiCouponOneKey(string jieSuanID, string orderID, object couponCodes)
        {
            ThreadPool.QueueUserWorkItem(o =>
            {
                bool bResult = true;
                string strMsg = "";
                foreach (var code in couponCodes as IEnumerable)
                {
                    string strCode = (string)code;

                    JObject jo_request = new JObject();
                    jo_request.Add("code", strCode);
                    jo_request.Add("groupID", UserManager.CurrentGroupID);
                    jo_request.Add("storeID", UserManager.CurrentStoreID);
                    jo_request.Add("orderID", orderID);
                    // timesNum is fixed at 1, so each call cancels one use of one code.
                    jo_request.Add("timesNum", 1);
                    ResponsedResult responseResult = WebTool.PostHttp(Settings.WeChatApiUrl + "/AjaxHandler.ashx?methodName=KwaiCouponCancel", jo_request.ToString());
                    // Only the transport result is checked here, and the reply body is not parsed
                    // as it is in the Douyin method. Failed codes are joined in brackets and get
                    // the 撤销失败 suffix later.
                    if (!responseResult.Result)
                    {
                        bResult = false;
                        strMsg += "【" + strCode.Trim() + "】";
                    }
                }

                //获取结算单的订单id和关联结算单
                Dictionary<string, object> dicRelateJieSuan = QianTai.GetOrderJieSuan(jieSuanID);
                if (object.Equals(null, dicRelateJieSuan)) return;

                if (bResult)
                {
                    if (!object.Equals(null, dicRelateJieSuan))
                    {
                        DesktopInterop.LoadUrl("javascript:setJieSuanForTuiKuan('" + EncodeJsText(jieSuanID) + "','" + EncodeJsText(!string.IsNullOrWhiteSpace(dicRelateJieSuan["Related"].ToString()) ? dicRelateJieSuan["Related"].ToString().Trim() : "") + "','" + EncodeJsText(dicRelateJieSuan["CWKMName"].ToString().Trim()) + "')");
                    }
                }
                else
                {
                    if (!object.Equals(null, dicRelateJieSuan))
                    {
                        dicRelateJieSuan["CWKMName"].ToString().Trim();
                    }
                    string strZhuoTaiID = "";
                    List<Com.Dalvedex.Data.OrderZhuoTai> list_orderZhuoTai = QianTai.GetOrderZhuoTaiList(dicRelateJieSuan["OrderID"].ToString());
                    if (list_orderZhuoTai.Count > 0)
                    {
                        strZhuoTaiID = list_orderZhuoTai[0].ZhuoTaiID;
                    }
                    DesktopInterop.LoadUrl("javascript:setErrorMessageForTuiKuan('" + EncodeJsText(dicRelateJieSuan["CWKMName"].ToString().Trim()) + "','" + EncodeJsText(strMsg + "撤销失败") + "','" + EncodeJsText(dicRelateJieSuan["OrderID"].ToString()) + "','" + EncodeJsText(strZhuoTaiID) + "')");
                }
            });
        }

        /// <summary>
        /// 口碑券核销
        /// </summary>
        /// <param name="requestId"></param>
        /// <param name="ticketCode"></param>
        /// <param name="verifyCount"></param>
        /// <param name="orderId"></param>
        /// <param name="jieSuanUID"></param>
        /// <returns></returns>
        public string verifyKBCoupon(string requestId, string ticketCode, float verifyCount, string orderId, string jieSuanUID)
        {
            // The call runs on the caller's thread and returns the serialized reply as a string.
            // verifyCount is turned into text by string concatenation, so 2 becomes "2" and 1.5
            // becomes "1.5" under a culture that uses a dot as the decimal separator.
            return JsonTool.Serialize(WebTool.GetHttp(Settings.ServerUrl + "/AjaxHandler.ashx?methodName=UseKouBeiCoupon&request_id=" + requestId + "&ticket_code=" + ticketCode + "&quantity=" + verifyCount + "&order_id=" + orderId + "&related_jieSuan=" + jieSuanUID));
        }

        /// <summary>
        /// 批量口碑券撤销
        /// </summary>
        /// <param name="storeID"></param>
        /// <param name="jieSuanUID"></param>
        /// <param name="couponCodes"></param>
        /// <param name="validateRequestID"></param>
        /// <param name="callbackFunc"></param>
        public void refundKBCoupon(string storeID, string jieSuanUID, object couponCodes, string validateRequestID, string callbackFunc)
        {
            ThreadPool.QueueUserWorkItem(o =>
            {
                if (couponCodes is JArray)
                {
                    couponCodes = JsonTool.Deserialize<object[]>(JsonTool.Serialize(couponCodes));
                }
                foreach (var code in couponCodes as IEnumerable)
                {
                    string strCode = (string)code;
                    // Each cancel gets a new request_id from getGuid, while request_biz_no is the
                    // same validateRequestID for every code in the batch.
                    string strGuid = getGuid();
                    WebTool.GetHttp(Settings.ServerUrl + "/AjaxHandler.ashx?methodName=CancelKouBeiCoupon&request_id=" + strGuid + "&request_biz_no=" + validateRequestID + "&ticket_code=" + strCode.Trim());
                }
                // As in refundMtCoupon, the replies are ignored and the callback runs once after
                // all codes, only when a function name is given.
                if (!string.IsNullOrEmpty(callbackFunc))
                {
                    DesktopInterop.LoadUrlSpecialType(E_TAB_TYPE.SignalrTabItem, "javascript:" + callbackFunc + "('" + EncodeJsText(jieSuanUID) + "')");
                }
            });
        }

        /// <summary>
        /// 转为可放入javascript: URL中单引号字符串的文本
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EncodeJsText(string value)
        {
            return HttpUtility.JavaScriptStringEncode(value).Replace("%", "\\u0025");
        }
    }
}
