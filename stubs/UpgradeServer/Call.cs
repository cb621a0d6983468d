// Part of the stand-in for the vendor's product server: one request to AjaxHandler.ashx as the handlers read it.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UpgradeServer
{
    /// <summary>
    /// 一次请求：路径的根（QiantaiWeb、BaseDataWeb、MemberWeb 等）、methodName、查询串、表单和正文
    /// </summary>
    class Call
    {
        /// <summary>
        /// 路径的第一段，如 QiantaiWeb
        /// </summary>
        public string Base { get; private set; }

        /// <summary>
        /// methodName（或 MethodName）；/ZaiHuiApi/ 下的路径为 ZaiHuiApi
        /// </summary>
        public string Method { get; private set; }

        /// <summary>
        /// 请求的路径（已解码）
        /// </summary>
        public string Path { get; private set; }

        public string HttpMethod { get; private set; }

        public NameValueCollection Query { get; private set; }

        /// <summary>
        /// 表单（正文是 application/x-www-form-urlencoded 时），否则为空
        /// </summary>
        public NameValueCollection Form { get; private set; }

        /// <summary>
        /// 正文原文
        /// </summary>
        public string Body { get; private set; }

        public Call(HttpListenerContext context)
        {
            Path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
            Base = Path.TrimStart('/').Split('/')[0];
            HttpMethod = context.Request.HttpMethod;
            Query = HttpUtility.ParseQueryString(context.Request.Url.Query, Encoding.UTF8);
            using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                Body = reader.ReadToEnd();
            }
            string contentType = context.Request.ContentType ?? "";
            Form = contentType.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase) ? HttpUtility.ParseQueryString(Body, Encoding.UTF8) : new NameValueCollection();
            Method = Path.IndexOf("/ZaiHuiApi/", StringComparison.OrdinalIgnoreCase) >= 0 ? "ZaiHuiApi" : (Query["methodName"] ?? Query["MethodName"]);
        }

        /// <summary>
        /// 查询串或表单里的值（名字不分大小写），都没有时为 null
        /// </summary>
        public string this[string key]
        {
            get { return Query[key] ?? Form[key]; }
        }

        /// <summary>
        /// 正文（或表单 / 查询串里名为 key 的值）按 JSON 解析
        /// </summary>
        public JToken Json(string key = null)
        {
            string text = key == null ? Body : this[key];
            return string.IsNullOrWhiteSpace(text) ? null : JToken.Parse(text);
        }

        /// <summary>
        /// 客户端 WebTool 读的回答：{ResultCode, Message, Data}
        /// </summary>
        public static string Result(int resultCode, string message, object data)
        {
            return JsonConvert.SerializeObject(new JObject
            {
                ["ResultCode"] = resultCode,
                ["Message"] = message ?? "",
                ["Data"] = data == null ? JValue.CreateNull() : JToken.FromObject(data)
            });
        }
    }
}
