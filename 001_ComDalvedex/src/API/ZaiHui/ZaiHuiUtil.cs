using Com.Dalvedex.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Text;

namespace Com.Dalvedex.API.ZaiHui
{
    /// <summary>
    /// 再惠开放接口（经云端 ServerUrl/ZaiHuiApi 转发）
    /// 应答为 JSON，error_code 为 0 表示成功，data 为内容
    /// </summary>
    public static class ZaiHuiUtil
    {
        public enum E_REQUEST_TYPE
        {
            GET,
            POST,
            PUT,
            DELETE,
            PATCH
        }

        private static string token = "";
        private static DateTime tokenExpireTime = DateTime.MinValue;

        /// <summary>
        /// 接口地址前缀
        /// </summary>
        public static string urlPrefix { get { return Settings.ServerUrl + "/ZaiHuiApi"; } }

        /// <summary>
        /// 是否使用再惠老版本（轮询取单）
        /// </summary>
        public static bool IsUseZaiHuiOldVersion { get { return CommonTool.IsUseZaiHuiOldVersion; } }

        private static string GroupID { get { return Settings.GetLocalParamValue("ZaiHuiGroupID", ""); } }
        private static string StoreID { get { return Settings.GetLocalParamValue("ZaiHuiStoreID", ""); } }

        /// <summary>
        /// 取访问令牌，未过期时用缓存
        /// </summary>
        public static string GetToken()
        {
            if (!string.IsNullOrEmpty(token) && DateTime.Now < tokenExpireTime)
            {
                return token;
            }
            HandleResult<string> result = WebTool.GetHttpResult<string>(Settings.ServerUrl + "/AjaxHandler.ashx?methodName=GetZaiHuiToken&storeID=" + UserManager.CurrentStoreID + "&groupID=" + WebTool.UrlEncode(GroupID), true, 20000);
            if (result.CompleteSuccess)
            {
                token = result.Data;
                tokenExpireTime = DateTime.Now.AddMinutes(30);
            }
            else
            {
                Log.WriteLog("ZaiHuiUtil GetToken():" + result.Message);
            }
            return token;
        }

        /// <summary>
        /// 发送请求，失败时最多重试3次；Data 为应答内容
        /// </summary>
        public static HandleResult SendRequest(string method, string url, string body, string accessToken)
        {
            HandleResult result = new HandleResult();
            for (int i = 0; i < 3 && !result.CompleteSuccess; i++)
            {
                result = SendRequestWithoutLoop(method, url, body, accessToken);
            }
            return result;
        }

        /// <summary>
        /// 发送一次请求；Data 为应答内容
        /// </summary>
        public static HandleResult SendRequestWithoutLoop(string method, string url, string body, string accessToken)
        {
            HandleResult result = new HandleResult();
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = method;
                request.Timeout = 20000;
                request.ContentType = "application/json";
                request.Headers.Add("Authorization", "Bearer " + accessToken);
                if (!string.IsNullOrEmpty(body))
                {
                    byte[] bs = Encoding.UTF8.GetBytes(body);
                    using (Stream s = request.GetRequestStream())
                    {
                        s.Write(bs, 0, bs.Length);
                    }
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    result.Data = sr.ReadToEnd();
                    result.CompleteSuccess = true;
                }
            }
            catch (Exception e)
            {
                result.SetFail(e.Message);
                Log.WriteLog("ZaiHuiUtil SendRequest():" + method + " " + url + "\r\n" + e.Message);
            }
            return result;
        }

        /// <summary>
        /// 发送请求并解析应答，成功时返回 data 内容
        /// </summary>
        private static bool Call(E_REQUEST_TYPE type, string path, object body, out object data, out string errorMsg)
        {
            data = null;
            errorMsg = "";
            HandleResult response = SendRequest(type.ToString(), urlPrefix + path, body == null ? "" : JsonTool.Serialize(body), GetToken());
            if (!response.CompleteSuccess)
            {
                errorMsg = response.Message;
                return false;
            }
            var content = JsonConvert.DeserializeObject<Dictionary<string, object>>(response.Data.ToString());
            if (Convert.ToInt32(content["error_code"]) != 0)
            {
                errorMsg = content.ContainsKey("message") ? Convert.ToString(content["message"]) : response.Data.ToString();
                return false;
            }
            data = content.ContainsKey("data") ? content["data"] : null;
            return true;
        }

        private static string OrderPath(string orderNumber)
        {
            return string.Format("/business_groups/{0}/businesses/{1}/orders/{2}/", GroupID, StoreID, Uri.EscapeDataString(orderNumber ?? ""));
        }

        /// <summary>
        /// 接单
        /// </summary>
        public static bool AcceptOrder(string orderNumber, out string errorMsg)
        {
            return Call(E_REQUEST_TYPE.POST, OrderPath(orderNumber) + "accept/", null, out _, out errorMsg);
        }

        /// <summary>
        /// 拒单
        /// </summary>
        public static bool RefuseOrder(string childOrderNo, string reason, out string errorMsg)
        {
            return Call(E_REQUEST_TYPE.POST, OrderPath(childOrderNo) + "refuse/", new { reason }, out _, out errorMsg);
        }

        /// <summary>
        /// 关单
        /// </summary>
        /// <param name="isCancel">true 为撤单关闭，false 为结账关闭</param>
        public static bool CloseOrder(string orderID, bool isCancel, out string errorMsg)
        {
            return Call(E_REQUEST_TYPE.POST, OrderPath(GetRelatedZaiHuiOrderID(orderID)) + "close/", new { is_cancel = isCancel }, out _, out errorMsg);
        }

        /// <summary>
        /// 退款
        /// </summary>
        public static bool RefundOrder(string orderID, out string errorMsg)
        {
            return Call(E_REQUEST_TYPE.POST, OrderPath(GetRelatedZaiHuiOrderID(orderID)) + "refund/", null, out _, out errorMsg);
        }

        /// <summary>
        /// 再惠支付信息，记入结算 Memo1：“可优惠金额;不可优惠金额”
        /// </summary>
        public static string GetZaiHuiPayInfo(string orderID)
        {
            if (!Call(E_REQUEST_TYPE.GET, OrderPath(GetRelatedZaiHuiOrderID(orderID)) + "pay_info/", null, out object data, out string errorMsg))
            {
                Log.WriteLog("ZaiHuiUtil GetZaiHuiPayInfo():" + orderID + "\r\n" + errorMsg);
                return "";
            }
            var info = JsonTool.ToDictionary(JsonTool.Serialize(data));
            decimal total = Convert.ToDecimal(info["total_amount"]);
            decimal noDiscount = info.ContainsKey("no_discount_amount") ? Convert.ToDecimal(info["no_discount_amount"]) : 0;
            return Formatter.DecimalMoneyFormatter(total - noDiscount) + ";" + Formatter.DecimalMoneyFormatter(noDiscount);
        }

        /// <summary>
        /// 再惠支付凭证号
        /// </summary>
        public static string GetZaiHuiPayNum(string orderID)
        {
            if (!Call(E_REQUEST_TYPE.GET, OrderPath(GetRelatedZaiHuiOrderID(orderID)) + "pay_info/", null, out object data, out string errorMsg))
            {
                Log.WriteLog("ZaiHuiUtil GetZaiHuiPayNum():" + orderID + "\r\n" + errorMsg);
                return "";
            }
            var info = JsonTool.ToDictionary(JsonTool.Serialize(data));
            return info.ContainsKey("pay_number") ? Convert.ToString(info["pay_number"]) : "";
        }

        /// <summary>
        /// 本地账单对应的再惠父单号（子单记录中查不到时即为本单号）
        /// </summary>
        public static string GetRelatedZaiHuiOrderID(string orderID)
        {
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable("SELECT ParentOrderID FROM ThirdChildOrderRecords WHERE ChildOrderID = ?", new object[] { orderID ?? "" });
            return dt != null && dt.Rows.Count > 0 ? dt.Rows[0]["ParentOrderID"].ToString() : orderID;
        }

        /// <summary>
        /// 与该订单相关的再惠子单（打包单）
        /// </summary>
        public static List<Dictionary<string, object>> GetRelatedZaiHuiOrder(string orderID)
        {
            return EntityTool.ToDictionaryList(DataManager.Instance.ExecuteQueryReturnTable("SELECT * FROM ThirdChildOrderRecords WHERE ParentOrderID = ?", new object[] { GetRelatedZaiHuiOrderID(orderID) }));
        }

        /// <summary>
        /// 快餐模式取单金额（下单人数为0）
        /// </summary>
        public static HandleResult GetFastFoodOrderAmounts(string orderID)
        {
            bool ok = Call(E_REQUEST_TYPE.GET, OrderPath(GetRelatedZaiHuiOrderID(orderID)) + "amounts/", null, out object data, out string errorMsg);
            return new HandleResult(ok, errorMsg, data);
        }

        /// <summary>
        /// 取券验证
        /// </summary>
        public static HandleResult ValidityCoupon(string visitPaymentType, string visitUid, string orderID, string membershipParamString)
        {
            bool ok = Call(E_REQUEST_TYPE.POST, OrderPath(GetRelatedZaiHuiOrderID(orderID)) + "coupons/validate/", new { visit_payment_type = visitPaymentType, visit_uid = visitUid, membership = JsonTool.ToDictionary(membershipParamString) }, out object data, out string errorMsg);
            return new HandleResult(ok, errorMsg, data);
        }

        /// <summary>
        /// 会员支付密码验证并计算支付结果
        /// </summary>
        public static HandleResult CalcHuiPayResult(string payInputString, string orderID)
        {
            bool ok = Call(E_REQUEST_TYPE.POST, OrderPath(GetRelatedZaiHuiOrderID(orderID)) + "huipay/calc/", JsonTool.ToDictionary(payInputString), out object data, out string errorMsg);
            return new HandleResult(ok, errorMsg, data);
        }

        /// <summary>
        /// 同步退菜
        /// </summary>
        public static bool SyncTuiCai(string orderID, object[] tuiCaiList)
        {
            bool ok = Call(E_REQUEST_TYPE.POST, OrderPath(GetRelatedZaiHuiOrderID(orderID)) + "refund_dishes/", new { dishes = tuiCaiList }, out _, out string errorMsg);
            if (!ok)
            {
                Log.WriteLog("ZaiHuiUtil SyncTuiCai():" + orderID + "\r\n" + errorMsg);
            }
            return ok;
        }
    }
}
