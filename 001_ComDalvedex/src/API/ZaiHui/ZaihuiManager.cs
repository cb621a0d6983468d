/*
 * Sends the point-of-sale side's requests to a remote HTTP JSON service: looking up, configuring
 * and registering members by phone, and creating, closing, querying and marking payment orders.
 * Every public method reads the "ZaiHuiGroupID" setting, and all but the member lookup also read
 * "ZaiHuiStoreID". If a required setting is blank, the method returns before any network call.
 * Otherwise it builds a URL on ZaiHuiUtil.urlPrefix, sends it with a token from
 * ZaiHuiUtil.GetToken, and parses the body into a string-keyed dictionary. Each method reports
 * through a HandleResult whose ResultCode is 0 on success and 1 on failure. Settings are read
 * again on every call, so the class keeps no state apart from the shared Instance.
 */
using Com.Dalvedex.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Web;

namespace Com.Dalvedex.API.ZaiHui
{
    /// <summary>
    /// CS再惠付、再惠换相关
    /// </summary>
    public class ZaihuiManager
    {
        /// <summary>
        /// The single shared instance that callers use. The class declares no other fields, so
        /// nothing is carried between calls through it.
        /// </summary>
        public static ZaihuiManager Instance = new ZaihuiManager();

        /// <summary>
        /// 获取再惠会员
        /// </summary>
        /// <param name="phone"></param>
        /// <returns></returns>
        public HandleResult GetZaiHuiMemberInfo(string phone)
        {
            // A missing key falls back to the empty default, so the whitespace test below catches
            // both a missing and a blank setting.
            string businessGroupUid = Settings.GetLocalParamValue("ZaiHuiGroupID", "");
            if (string.IsNullOrWhiteSpace(businessGroupUid))
            {
                // Returning here means no token is fetched and no request is sent while the group
                // ID is unset.
                return new HandleResult()
                {
                    ResultCode = 1,
                    Message = "请先绑定再惠商户ID并更新本地缓存",
                    Data = ""
                };
            }
            // Values are inserted by string.Format without URL escaping. For example, group "G1"
            // and phone "123" give urlPrefix + "/business_groups/G1/memberships/123/".
            string strUrl = ZaiHuiUtil.urlPrefix + string.Format("/business_groups/{0}/memberships/{1}/", businessGroupUid, phone);

            // A GET with an empty body. A token is requested on every call rather than cached
            // here.
            HandleResult response = ZaiHuiUtil.SendRequest(ZaiHuiUtil.E_REQUEST_TYPE.GET.ToString(), strUrl, "", ZaiHuiUtil.GetToken());
            // CompleteSuccess reflects only the outcome of the request itself. A service-level
            // failure still arrives here and is detected through "error_code" below.
            if (response.CompleteSuccess)
            {
                // If the body is not a JSON object, DeserializeObject throws. A missing
                // "error_code" key throws KeyNotFoundException on the next line. Neither exception
                // is caught in this method.
                var responseContent = JsonConvert.DeserializeObject<Dictionary<string, Object>>(response.Data.ToString());
                // Convert.ToInt32 turns a null "error_code" into 0, so a null code counts as
                // success. Any non-zero value, such as 1001, counts as a failure.
                if (Convert.ToInt32(responseContent["error_code"]) != 0)
                {
                    // The full response and URL go to the log, because the caller only receives
                    // the generic not-found message.
                    Log.WriteLog("ZaihuiManager:\r\n" + response.ToString() + "\r\n" + strUrl);
                    return new HandleResult()
                    {
                        ResultCode = 1,
                        Message = "未找到会员信息",
                        Data = ""
                    };
                }
                // Convert.ToString yields the JSON text of a nested object, the value itself for a
                // primitive, and an empty string when "data" is null, so this line does not throw
                // on a null value.
                string reuslt = Convert.ToString(responseContent["data"]);
                return new HandleResult()
                {
                    ResultCode = 0,
                    Message = "",
                    Data = reuslt
                };
            }
            else
            {
                // A failed request returns the same message as a service-level error. Only the log
                // shows which of the two happened.
                Log.WriteLog("ZaihuiManager:\r\n" + response.ToString() + "\r\n" + strUrl);
                return new HandleResult()
                {
                    ResultCode = 1,
                    Message = "未找到会员信息",
                    Data = ""
                };
            }
        }

        /// <summary>
        /// 获取再惠会员配置信息
        /// </summary>
        /// <param name="phone"></param>
        /// <returns></returns>
        public HandleResult GetZaiHuiMemberConfig(string phone)
        {
            string businessGroupUid = Settings.GetLocalParamValue("ZaiHuiGroupID", "");
            if (string.IsNullOrWhiteSpace(businessGroupUid))
            {
                return new HandleResult()
                {
                    ResultCode = 1,
                    Message = "请先绑定再惠商户ID并更新本地缓存",
                    Data = ""
                };
            }
            // The group ID is checked first, so when both settings are missing the caller sees the
            // group message.
            string businessUid = Settings.GetLocalParamValue("ZaiHuiStoreID", "");
            if (string.IsNullOrWhiteSpace(businessUid))
            {
                return new HandleResult()
                {
                    ResultCode = 1,
                    Message = "请先绑定再惠门店ID并更新本地缓存",
                    Data = ""
                };
            }
            // For example, group "G1", store "S1" and phone "123" give
            // "/huipays/configs/?business_group_uid=G1&business_uid=S1&phone=123". The values are
            // not query-escaped.
            string strUrl = ZaiHuiUtil.urlPrefix + string.Format("/huipays/configs/?business_group_uid={0}&business_uid={1}&phone={2}", businessGroupUid, businessUid, phone);
            // The flag is appended only when the setting is exactly "1". The default "0", or any
            // other text such as "true", leaves the URL unchanged.
            if (Settings.GetLocalParamValue("ZaiHuiNewVersion", "0").Equals("1"))
            {
                strUrl += "&show_partner_info=true";
            }

            HandleResult response = ZaiHuiUtil.SendRequest(ZaiHuiUtil.E_REQUEST_TYPE.GET.ToString(), strUrl, "", ZaiHuiUtil.GetToken());
            if (response.CompleteSuccess)
            {
                var responseContent = JsonConvert.DeserializeObject<Dictionary<string, Object>>(response.Data.ToString());
                if (Convert.ToInt32(responseContent["error_code"]) != 0)
                {
                    Log.WriteLog("ZaihuiManager:\r\n" + response.ToString() + "\r\n" + strUrl);
                    return new HandleResult()
                    {
                        ResultCode = 1,
                        Message = "未找到会员信息",
                        Data = ""
                    };
                }
                string reuslt = Convert.ToString(responseContent["data"]);
                return new HandleResult()
                {
                    ResultCode = 0,
                    Message = "",
                    Data = reuslt
                };
            }
            else
            {
                // The service message is appended directly after the prefix with no separator. An
                // empty response.Message leaves just the prefix.
                Log.WriteLog("ZaihuiManager:\r\n" + response.ToString() + "\r\n" + strUrl);
                return new HandleResult()
                {
                    ResultCode = 1,
                    Message = "获取再惠付配置失败" + response.Message,
                    Data = ""
                };
            }
        }

        /// <summary>
        /// 注册再惠会员
        /// </summary>
        /// <param name="phone"></param>
        /// <returns></returns>
        public HandleResult RegisterZaiHuiMember(string phone)
        {
            string businessGroupUid = Settings.GetLocalParamValue("ZaiHuiGroupID", "");
            if (string.IsNullOrWhiteSpace(businessGroupUid))
            {
                return new HandleResult()
                {
                    ResultCode = 1,
                    Message = "请先绑定再惠商户ID并更新本地缓存",
                    Data = ""
                };
            }
            string businessUid = Settings.GetLocalParamValue("ZaiHuiStoreID", "");
            if (string.IsNullOrWhiteSpace(businessUid))
            {
                return new HandleResult()
                {
                    ResultCode = 1,
                    Message = "请先绑定再惠门店ID并更新本地缓存",
                    Data = ""
                };
            }
            string strUrl = ZaiHuiUtil.urlPrefix + string.Format("/business_groups/{0}/businesses/{1}/memberships/", businessGroupUid, businessUid);
            // Building the body with JObject escapes the phone as a JSON string, so the body is
            // {"phone": "123"} for phone "123".
            JObject jobject = new JObject();
            jobject.Add("phone", phone);

            // The POST goes to the store-level memberships path, unlike the group-level path used
            // by the lookup.
            HandleResult response = ZaiHuiUtil.SendRequest(ZaiHuiUtil.E_REQUEST_TYPE.POST.ToString(), strUrl, jobject.ToString(), ZaiHuiUtil.GetToken());
            if (response.CompleteSuccess)
            {
                var responseContent = JsonConvert.DeserializeObject<Dictionary<string, Object>>(response.Data.ToString());
                if (Convert.ToInt32(responseContent["error_code"]) != 0)
                {
                    Log.WriteLog("ZaihuiManager:\r\n" + response.ToString() + "\r\n" + strUrl);
                    // This returns the service's own "message" text. A missing key throws
                    // KeyNotFoundException, and a null value throws on ToString.
                    return new HandleResult()
                    {
                        ResultCode = 1,
                        Message = responseContent["message"].ToString(),
                        Data = ""
                    };
                }
                // A successful registration returns no data. The caller must look the member up
                // again to get the member's details.
                return new HandleResult()
                {
                    ResultCode = 0,
                    Message = "注册成功",
                    Data = ""
                };
            }
            else
            {
                Log.WriteLog("ZaihuiManager:\r\n" + response.ToString() + "\r\n" + strUrl);
                return new HandleResult()
                {
                    ResultCode = 1,
                    Message = "注册失败" + response.Message,
                    Data = ""
                };
            }
        }

        /// <summary>
        /// CS创建再惠支付账单
        /// </summary>
        /// <param name="paramString"></param>
        /// <returns></returns>
        public HandleResult CreateHuiPayOrder(string paramString)
        {
            string businessGroupUid = Settings.GetLocalParamValue("ZaiHuiGroupID", "");
            if (string.IsNullOrWhiteSpace(businessGroupUid))
            {
                return new HandleResult()
                {
                    ResultCode = 1,
                    Message = "请先绑定再惠商户ID并更新本地缓存",
                    Data = ""
                };
            }
            string businessUid = Settings.GetLocalParamValue("ZaiHuiStoreID", "");
            if (string.IsNullOrWhiteSpace(businessUid))
            {
                return new HandleResult()
                {
                    ResultCode = 1,
                    Message = "请先绑定再惠门店ID并更新本地缓存",
                    Data = ""
                };
            }
            // The order is created under the store path. paramString is sent unchanged as the
            // request body, and this method does not inspect or validate it.
            string strUrl = ZaiHuiUtil.urlPrefix + string.Format("/huipays/business_groups/{0}/businesses/{1}/orders/", businessGroupUid, businessUid);

            HandleResult response = ZaiHuiUtil.SendRequest(ZaiHuiUtil.E_REQUEST_TYPE.POST.ToString(), strUrl, paramString, ZaiHuiUtil.GetToken());
            if (response.CompleteSuccess)
            {
                var responseContent = JsonConvert.DeserializeObject<Dictionary<string, Object>>(response.Data.ToString());
                if (Convert.ToInt32(responseContent["error_code"]) != 0)
                {
                    Log.WriteLog("ZaihuiManager:\r\n" + response.ToString() + "\r\n" + strUrl);
                    // On a service-level error, the caller gets the request result's Message
                    // rather than the body's "message" field.
                    return new HandleResult()
                    {
                        ResultCode = 1,
                        Message = response.Message,
                        Data = ""
                    };
                }
                // Unlike the Convert.ToString used in the lookup, ToString here throws when "data"
                // is present but null.
                return new HandleResult()
                {
                    ResultCode = 0,
                    Message = "创建再惠支付账单成功",
                    Data = responseContent["data"].ToString()
                };
            }
            else
            {
                Log.WriteLog("ZaihuiManager:\r\n" + response.ToString() + "\r\n" + strUrl);
                return new HandleResult()
                {
                    ResultCode = 1,
                    Message = "创建再惠支付账单失败" + response.Message,
                    Data = ""
                };
            }
        }

        /// <summary>
        /// 关闭再惠支付账单
        /// </summary>
        /// <param name="orderNumber"></param>
        /// <returns></returns>
        public HandleResult CloseHuiPayOrder(string orderNumber)
        {
            string businessGroupUid = Settings.GetLocalParamValue("ZaiHuiGroupID", "");
            if (string.IsNullOrWhiteSpace(businessGroupUid))
            {
                return new HandleResult()
                {
                    ResultCode = 1,
                    Message = "请先绑定再惠商户ID并更新本地缓存",
                    Data = ""
                };
            }
            string businessUid = Settings.GetLocalParamValue("ZaiHuiStoreID", "");
            if (string.IsNullOrWhiteSpace(businessUid))
            {
                return new HandleResult()
                {
                    ResultCode = 1,
                    Message = "请先绑定再惠门店ID并更新本地缓存",
                    Data = ""
                };
            }
            // The order number becomes a path segment, so "A1" gives ".../orders/A1/".
            string strUrl = ZaiHuiUtil.urlPrefix + string.Format("/huipays/business_groups/{0}/businesses/{1}/orders/{2}/", businessGroupUid, businessUid, orderNumber);

            // Closing an order is a DELETE to the order's own URL, sent with an empty body.
            HandleResult response = ZaiHuiUtil.SendRequest(ZaiHuiUtil.E_REQUEST_TYPE.DELETE.ToString(), strUrl, "", ZaiHuiUtil.GetToken());
            if (response.CompleteSuccess)
            {
                var responseContent = JsonConvert.DeserializeObject<Dictionary<string, Object>>(response.Data.ToString());
                if (Convert.ToInt32(responseContent["error_code"]) != 0)
                {
                    Log.WriteLog("ZaihuiManager:\r\n" + response.ToString() + "\r\n" + strUrl);
                    // Convert.ToString yields an empty string when "message" is null. A missing
                    // key still throws KeyNotFoundException.
                    return new HandleResult()
                    {
                        ResultCode = 1,
                        Message = Convert.ToString(responseContent["message"]),
                        Data = ""
                    };
                }
                return new HandleResult()
                {
                    ResultCode = 0,
                    Message = "关闭再惠支付账单成功",
                    Data = responseContent["data"].ToString()
                };
            }
            else
            {
                Log.WriteLog("ZaihuiManager:\r\n" + response.ToString() + "\r\n" + strUrl);
                return new HandleResult()
                {
                    ResultCode = 1,
                    Message = "关闭再惠支付账单失败" + response.Message,
                    Data = ""
                };
            }
        }

        /// <summary>
        /// 查询再惠支付账单
        /// </summary>
        /// <param name="orderNumber"></param>
        /// <returns></returns>
        public HandleResult QueryHuiPayStatus(string orderNumber)
        {
            string businessGroupUid = Settings.GetLocalParamValue("ZaiHuiGroupID", "");
            if (string.IsNullOrWhiteSpace(businessGroupUid))
            {
                return new HandleResult()
                {
                    ResultCode = 1,
                    Message = "请先绑定再惠商户ID并更新本地缓存",
                    Data = ""
                };
            }
            string businessUid = Settings.GetLocalParamValue("ZaiHuiStoreID", "");
            if (string.IsNullOrWhiteSpace(businessUid))
            {
                return new HandleResult()
                {
                    ResultCode = 1,
                    Message = "请先绑定再惠门店ID并更新本地缓存",
                    Data = ""
                };
            }
            // The order is queried through its "scan_pay" sub-resource rather than the
            // "pay_status" one used further down.
            string strUrl = ZaiHuiUtil.urlPrefix + string.Format("/huipays/business_groups/{0}/businesses/{1}/orders/{2}/scan_pay/", businessGroupUid, businessUid, orderNumber);

            // This is the only method here that uses SendRequestWithoutLoop instead of
            // SendRequest.
            HandleResult response = ZaiHuiUtil.SendRequestWithoutLoop(ZaiHuiUtil.E_REQUEST_TYPE.GET.ToString(), strUrl, "", ZaiHuiUtil.GetToken());
            if (response.CompleteSuccess)
            {
                var responseContent = JsonConvert.DeserializeObject<Dictionary<string, Object>>(response.Data.ToString());
                if (Convert.ToInt32(responseContent["error_code"]) != 0)
                {
                    Log.WriteLog("ZaihuiManager:\r\n" + response.ToString() + "\r\n" + strUrl);
                    return new HandleResult()
                    {
                        ResultCode = 1,
                        Message = responseContent["message"].ToString(),
                        Data = ""
                    };
                }
                return new HandleResult()
                {
                    ResultCode = 0,
                    Message = "查询再惠支付账单成功",
                    Data = responseContent["data"].ToString()
                };
            }
            else
            {
                Log.WriteLog("ZaihuiManager:\r\n" + response.ToString() + "\r\n" + strUrl);
                // On a failed request, Data holds the whole HandleResult rather than a string, so
                // callers must check ResultCode before treating Data as text.
                return new HandleResult()
                {
                    ResultCode = 1,
                    Message = response.Message,
                    Data = response
                };
            }
        }

        /// <summary>
        /// 标记再惠支付账单
        /// </summary>
        /// <param name="orderNumber"></param>
        /// <param name="paramString"></param>
        /// <returns></returns>
        public HandleResult MarkHuiPayStatus(string orderNumber, string paramString)
        {
            string businessGroupUid = Settings.GetLocalParamValue("ZaiHuiGroupID", "");
            if (string.IsNullOrWhiteSpace(businessGroupUid))
            {
                return new HandleResult()
                {
                    ResultCode = 1,
                    Message = "请先绑定再惠商户ID并更新本地缓存",
                    Data = ""
                };
            }
            string businessUid = Settings.GetLocalParamValue("ZaiHuiStoreID", "");
            if (string.IsNullOrWhiteSpace(businessUid))
            {
                return new HandleResult()
                {
                    ResultCode = 1,
                    Message = "请先绑定再惠门店ID并更新本地缓存",
                    Data = ""
                };
            }
            // The payment status is marked by a POST to "mark_pay_status". paramString is sent
            // unchanged as the request body.
            string strUrl = ZaiHuiUtil.urlPrefix + string.Format("/huipays/business_groups/{0}/businesses/{1}/orders/{2}/mark_pay_status/", businessGroupUid, businessUid, orderNumber);

            HandleResult response = ZaiHuiUtil.SendRequest(ZaiHuiUtil.E_REQUEST_TYPE.POST.ToString(), strUrl, paramString, ZaiHuiUtil.GetToken());
            if (response.CompleteSuccess)
            {
                var responseContent = JsonConvert.DeserializeObject<Dictionary<string, Object>>(response.Data.ToString());
                if (Convert.ToInt32(responseContent["error_code"]) != 0)
                {
                    Log.WriteLog("ZaihuiManager:\r\n" + response.ToString() + "\r\n" + strUrl);
                    // As in order creation, a service-level error reports the request result's
                    // Message, not the body's "message" field.
                    return new HandleResult()
                    {
                        ResultCode = 1,
                        Message = response.Message,
                        Data = ""
                    };
                }
                // ToString throws when "data" is present but null.
                return new HandleResult()
                {
                    ResultCode = 0,
                    Message = "标记再惠支付状态成功",
                    Data = responseContent["data"].ToString()
                };
            }
            else
            {
                Log.WriteLog("ZaihuiManager:\r\n" + response.ToString() + "\r\n" + strUrl);
                return new HandleResult()
                {
                    ResultCode = 1,
                    Message = "标记再惠支付状态失败" + response.Message,
                    Data = ""
                };
            }
        }

        /// <summary>
        /// 标记再惠支付账单为0元
        /// </summary>
        /// <param name="orderNumber"></param>
        /// <returns></returns>
        public HandleResult MarkHuiPayStatusWhenZero(string orderNumber)
        {
            // Both settings must be set before this call proceeds, even though the URL below is
            // built from the order number alone.
            string businessGroupUid = Settings.GetLocalParamValue("ZaiHuiGroupID", "");
            if (string.IsNullOrWhiteSpace(businessGroupUid))
            {
                return new HandleResult()
                {
                    ResultCode = 1,
                    Message = "请先绑定再惠商户ID并更新本地缓存",
                    Data = ""
                };
            }
            string businessUid = Settings.GetLocalParamValue("ZaiHuiStoreID", "");
            if (string.IsNullOrWhiteSpace(businessUid))
            {
                return new HandleResult()
                {
                    ResultCode = 1,
                    Message = "请先绑定再惠门店ID并更新本地缓存",
                    Data = ""
                };
            }
            // The target status is fixed as CLOSED in the query string. Order "A1" gives urlPrefix
            // + "/callback/orders/A1/status/?status=CLOSED".
            string strUrl = ZaiHuiUtil.urlPrefix + $"/callback/orders/{orderNumber}/status/?status=CLOSED";

            // A PATCH with an empty body; the new status travels only in the query string.
            HandleResult response = ZaiHuiUtil.SendRequest(ZaiHuiUtil.E_REQUEST_TYPE.PATCH.ToString(), strUrl, "", ZaiHuiUtil.GetToken());
            if (response.CompleteSuccess)
            {
                var responseContent = JsonConvert.DeserializeObject<Dictionary<string, Object>>(response.Data.ToString());
                // This endpoint is checked through "code" rather than "error_code". A null value
                // converts to 0, which is treated as success, and a missing key throws
                // KeyNotFoundException.
                int result = Convert.ToInt32(responseContent["code"]);
                if (result != 0)
                {
                    Log.WriteLog("ZaihuiManager:\r\n" + response.ToString() + "\r\n" + strUrl);
                    return new HandleResult()
                    {
                        ResultCode = 1,
                        Message = response.Message,
                        Data = ""
                    };
                }
                // Success returns an empty Data string, because nothing from the body is passed
                // back.
                return new HandleResult()
                {
                    ResultCode = 0,
                    Message = "标记0元再惠支付状态成功",
                    Data = ""
                };
            }
            else
            {
                Log.WriteLog("ZaihuiManager:\r\n" + response.ToString() + "\r\n" + strUrl);
                return new HandleResult()
                {
                    ResultCode = 1,
                    Message = "标记0元再惠支付状态失败" + response.Message,
                    Data = ""
                };
            }
        }

        /// <summary>
        /// 查询再惠订单按钮
        /// </summary>
        /// <param name="orderNumber"></param>
        /// <returns></returns>
        public HandleResult QueryZaiHuiOrderStatus(string orderNumber)
        {
            string businessGroupUid = Settings.GetLocalParamValue("ZaiHuiGroupID", "");
            if (string.IsNullOrWhiteSpace(businessGroupUid))
            {
                return new HandleResult()
                {
                    ResultCode = 1,
                    Message = "请先绑定再惠商户ID并更新本地缓存",
                    Data = ""
                };
            }
            string businessUid = Settings.GetLocalParamValue("ZaiHuiStoreID", "");
            if (string.IsNullOrWhiteSpace(businessUid))
            {
                return new HandleResult()
                {
                    ResultCode = 1,
                    Message = "请先绑定再惠门店ID并更新本地缓存",
                    Data = ""
                };
            }
            // The "pay_status" path differs from the "scan_pay" path used by QueryHuiPayStatus.
            // Both include the group, store and order number.
            string strUrl = ZaiHuiUtil.urlPrefix + $"/huipays/business_groups/{businessGroupUid}/businesses/{businessUid}/orders/{orderNumber}/pay_status/";

            // This goes through SendRequest, not the SendRequestWithoutLoop used by
            // QueryHuiPayStatus.
            HandleResult response = ZaiHuiUtil.SendRequest(ZaiHuiUtil.E_REQUEST_TYPE.GET.ToString(), strUrl, "", ZaiHuiUtil.GetToken());
            if (response.CompleteSuccess)
            {
                var responseContent = JsonConvert.DeserializeObject<Dictionary<string, Object>>(response.Data.ToString());
                // Neither "error_code" nor "code" is checked: any body returned by a successful
                // request yields ResultCode 0. A missing "status" key throws KeyNotFoundException.
                object status = responseContent["status"];
                // Data is the raw deserialized "status" value, such as a string or a JSON token,
                // rather than converted text.
                return new HandleResult()
                {
                    ResultCode = 0,
                    Message = "查询再惠支付账单状态成功",
                    Data = status
                };
            }
            else
            {
                Log.WriteLog("ZaihuiManager:\r\n" + response.ToString() + "\r\n" + strUrl);
                // As in QueryHuiPayStatus, Data on failure is the whole response object, so
                // callers must check ResultCode before reading Data as a status.
                return new HandleResult()
                {
                    ResultCode = 1,
                    Message = response.Message,
                    Data = response
                };
            }
        }
    }
}
