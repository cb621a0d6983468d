using System;
using System.IO;
using System.Net;
using System.Text;

namespace Com.Dalvedex.Common
{
    /// <summary>
    /// HTTP 请求（带 Bearer 令牌），返回响应文本
    /// </summary>
    public static class HttpHelper
    {
        /// <summary>
        /// 默认超时（毫秒）
        /// </summary>
        public const int DEFAULT_TIMEOUT = 20000;

        /// <summary>
        /// 发送请求，成功返回 true 和响应文本，失败返回 false 和错误信息
        /// </summary>
        internal static bool Send(string method, string url, string body, string token, string contentType, int timeout, bool keepAlive, out string response)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = method;
                request.Timeout = timeout;
                request.ReadWriteTimeout = timeout;
                request.KeepAlive = keepAlive;
                if (!string.IsNullOrEmpty(token))
                {
                    request.Headers[HttpRequestHeader.Authorization] = "Bearer " + token;
                }
                if (!string.IsNullOrEmpty(contentType))
                {
                    request.ContentType = contentType;
                }
                if (body != null && method != "GET")
                {
                    byte[] data = Encoding.UTF8.GetBytes(body);
                    request.ContentLength = data.Length;
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(data, 0, data.Length);
                    }
                }
                using (HttpWebResponse webResponse = (HttpWebResponse)request.GetResponse())
                {
                    response = GetResponseString(webResponse);
                }
                return true;
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse)
            {
                using (HttpWebResponse errorResponse = (HttpWebResponse)ex.Response)
                {
                    response = ((int)errorResponse.StatusCode).ToString() + " " + errorResponse.StatusDescription + " " + GetResponseString(errorResponse);
                }
                Log.WriteLog("HttpHelper Send() " + method + " " + url + ":" + response);
                return false;
            }
            catch (Exception ex)
            {
                response = ex.Message;
                Log.WriteLog("HttpHelper Send() " + method + " " + url + ":" + ex.ToString());
                return false;
            }
        }

        private static string Request(string method, string url, string param, string token, string contentType)
        {
            string response;
            return Send(method, url, param, token, contentType, DEFAULT_TIMEOUT, false, out response) ? response : "";
        }

        /// <summary>
        /// POST，失败返回空字符串
        /// </summary>
        public static string PostHttp(string url, string param, string token, string contentType)
        {
            return Request("POST", url, param ?? "", token, contentType);
        }

        /// <summary>
        /// GET，param 为查询串（可为空），失败返回空字符串
        /// </summary>
        public static string GetHttp(string url, string param, string token, string contentType)
        {
            if (!string.IsNullOrEmpty(param))
            {
                url += (url.Contains("?") ? "&" : "?") + param;
            }
            return Request("GET", url, null, token, contentType);
        }

        /// <summary>
        /// DELETE，param 为请求体，失败返回空字符串
        /// </summary>
        public static string DeleteHttp(string url, string param, string token, string contentType)
        {
            return Request("DELETE", url, param, token, contentType);
        }

        /// <summary>
        /// 以 multipart/form-data 上传文件（字段名 file），失败返回空字符串
        /// </summary>
        public static string HttpUploadFile(string url, string token, params string[] files)
        {
            try
            {
                string boundary = "----" + DateTime.Now.Ticks.ToString("x");
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.Timeout = DEFAULT_TIMEOUT;
                request.ContentType = "multipart/form-data; boundary=" + boundary;
                if (!string.IsNullOrEmpty(token))
                {
                    request.Headers[HttpRequestHeader.Authorization] = "Bearer " + token;
                }
                using (MemoryStream content = new MemoryStream())
                {
                    foreach (string file in files)
                    {
                        byte[] header = Encoding.UTF8.GetBytes("--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" +
                            Path.GetFileName(file) + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                        content.Write(header, 0, header.Length);
                        byte[] data = File.ReadAllBytes(file);
                        content.Write(data, 0, data.Length);
                        content.Write(Encoding.UTF8.GetBytes("\r\n"), 0, 2);
                    }
                    byte[] end = Encoding.UTF8.GetBytes("--" + boundary + "--\r\n");
                    content.Write(end, 0, end.Length);
                    request.ContentLength = content.Length;
                    using (Stream stream = request.GetRequestStream())
                    {
                        content.WriteTo(stream);
                    }
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    return GetResponseString(response);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("HttpHelper HttpUploadFile() " + url + ":" + ex.ToString());
                return "";
            }
        }

        /// <summary>
        /// 创建 GET 请求并返回响应
        /// </summary>
        public static HttpWebResponse CreateGetHttpResponse(string url, int timeout, string userAgent, CookieCollection cookies)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.Timeout = timeout;
            if (!string.IsNullOrEmpty(userAgent))
            {
                request.UserAgent = userAgent;
            }
            if (cookies != null)
            {
                request.CookieContainer = new CookieContainer();
                request.CookieContainer.Add(cookies);
            }
            return (HttpWebResponse)request.GetResponse();
        }

        /// <summary>
        /// 读取响应文本（UTF-8）
        /// </summary>
        public static string GetResponseString(HttpWebResponse response)
        {
            using (Stream stream = response.GetResponseStream())
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
