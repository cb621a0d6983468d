using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net;

namespace Com.Dalvedex.Common
{
    /// <summary>
    /// 访问后台接口：ResponsedResult 版本返回原始响应文本；HandleResult 版本可按 {ResultCode,Message,Data} 解析
    /// </summary>
    public static class WebTool
    {
        private const string FORM_CONTENT_TYPE = "application/x-www-form-urlencoded";

        private static ResponsedResult ToResponsedResult(bool success, string response)
        {
            var result = new ResponsedResult { Result = success };
            if (success)
            {
                result.Value = response;
            }
            else
            {
                result.ErrorInfo = response;
            }
            return result;
        }

        /// <summary>
        /// GET 请求
        /// </summary>
        public static ResponsedResult GetHttp(string url, bool keepAlive = false, string token = "")
        {
            string response;
            bool success = HttpHelper.Send("GET", url, null, token, null, HttpHelper.DEFAULT_TIMEOUT, keepAlive, out response);
            return ToResponsedResult(success, response);
        }

        /// <summary>
        /// POST 请求
        /// </summary>
        public static ResponsedResult PostHttp(string url, string postData, bool keepAlive = false, string token = "", string contentType = FORM_CONTENT_TYPE)
        {
            string response;
            bool success = HttpHelper.Send("POST", url, postData ?? "", token, contentType, HttpHelper.DEFAULT_TIMEOUT, keepAlive, out response);
            return ToResponsedResult(success, response);
        }

        /// <summary>
        /// POST JSON 请求体
        /// </summary>
        public static ResponsedResult PostHttp2(string url, string postData)
        {
            return PostHttp(url, postData, false, "", "application/json;charset=UTF-8");
        }

        /// <summary>
        /// PUT 请求
        /// </summary>
        public static ResponsedResult PutHttp(string url, string postData)
        {
            string response;
            bool success = HttpHelper.Send("PUT", url, postData ?? "", "", "application/json;charset=UTF-8", HttpHelper.DEFAULT_TIMEOUT, false, out response);
            return ToResponsedResult(success, response);
        }

        /// <summary>
        /// DELETE 请求
        /// </summary>
        public static ResponsedResult DeleteHttp(string url)
        {
            string response;
            bool success = HttpHelper.Send("DELETE", url, null, "", null, HttpHelper.DEFAULT_TIMEOUT, false, out response);
            return ToResponsedResult(success, response);
        }

        /// <summary>
        /// GET 请求并转为 HandleResult
        /// </summary>
        public static HandleResult<T> GetHttpResult<T>(string url, bool needParseResult = true, int timeout = HttpHelper.DEFAULT_TIMEOUT)
        {
            string response;
            bool success = HttpHelper.Send("GET", url, null, "", null, timeout, false, out response);
            return ToHandleResult<T>(success, response, needParseResult);
        }

        /// <summary>
        /// POST 请求并转为 HandleResult
        /// </summary>
        public static HandleResult<T> PostHttpResult<T>(string url, string postData, bool needParseResult = true, string token = "", string contentType = FORM_CONTENT_TYPE)
        {
            string response;
            bool success = HttpHelper.Send("POST", url, postData ?? "", token, contentType, HttpHelper.DEFAULT_TIMEOUT, false, out response);
            return ToHandleResult<T>(success, response, needParseResult);
        }

        /// <summary>
        /// GET 请求，网络失败时重试
        /// </summary>
        public static HandleResult<T> TryGetHttpResult<T>(string url, bool needParseResult = true, int timeout = HttpHelper.DEFAULT_TIMEOUT, int tryTimes = 3)
        {
            HandleResult<T> result = null;
            for (int i = 0; i < Math.Max(1, tryTimes); i++)
            {
                result = GetHttpResult<T>(url, needParseResult, timeout);
                if (!result.ContinueRequest)
                {
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// POST 请求，网络失败时重试
        /// </summary>
        public static HandleResult<T> TryPostHttpResult<T>(string url, string postData, bool needParseResult = true, int tryTimes = 3, string token = "", string contentType = FORM_CONTENT_TYPE)
        {
            HandleResult<T> result = null;
            for (int i = 0; i < Math.Max(1, tryTimes); i++)
            {
                result = PostHttpResult<T>(url, postData, needParseResult, token, contentType);
                if (!result.ContinueRequest)
                {
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// 响应转 HandleResult：网络失败时 ContinueRequest 为 true（可重试）
        /// </summary>
        private static HandleResult<T> ToHandleResult<T>(bool success, string response, bool needParseResult)
        {
            var result = new HandleResult<T>();
            if (!success)
            {
                result.SetFail(response);
                result.ContinueRequest = true;
                return result;
            }
            result.ContinueRequest = false;
            try
            {
                if (needParseResult)
                {
                    JObject json = JObject.Parse(response);
                    result.ResultCode = json.Value<int?>("ResultCode") ?? 1;
                    result.Message = json.Value<string>("Message") ?? "";
                    result.Data = ConvertData<T>(json["Data"]);
                }
                else
                {
                    result.ResultCode = 0;
                    result.Data = typeof(T) == typeof(string) ? (T)(object)response : JsonConvert.DeserializeObject<T>(response);
                }
            }
            catch (Exception ex)
            {
                result.SetFail("返回数据解析失败:" + ex.Message);
            }
            return result;
        }

        private static T ConvertData<T>(JToken token)
        {
            if (token == null || token.Type == JTokenType.Null)
            {
                return default(T);
            }
            if (typeof(T) == typeof(string) && token.Type != JTokenType.String)
            {
                return (T)(object)token.ToString(Formatting.None);
            }
            return token.ToObject<T>();
        }

        /// <summary>
        /// URL 编码（UTF-8）
        /// </summary>
        public static string UrlEncode(string value)
        {
            return WebUtility.UrlEncode(value ?? "");
        }

        /// <summary>
        /// URL 解码（UTF-8）
        /// </summary>
        public static string UrlDecode(string value)
        {
            return WebUtility.UrlDecode(value ?? "");
        }
    }
}
