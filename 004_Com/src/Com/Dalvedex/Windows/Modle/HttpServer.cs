using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using Com.Dalvedex.Common;
using Com.Dalvedex.Handlers;
using Com.Dalvedex.Print;
using Conm.Dalvedex.Service;

namespace Com.Dalvedex.Windows.Modle
{
    /// <summary>
    /// 本地HTTP服务（端口取本机设置portnum，默认8090）
    /// /AjaxHandler.ashx?methodName=处理类 交给AjaxHandler；
    /// /printremote?method=ReceiveToPrint 接收其他收银机的打印；
    /// /sqlliteremote?method=方法名 供其他收银机ExecuteRemote调用；
    /// 其余路径（如 /WinRemote?methodName=方法名）交给WinRemote调用RemoteObj的方法
    /// </summary>
    public class HttpServer
    {
        private static readonly HttpServer instance = new HttpServer();
        private HttpListener listener;

        public static HttpServer Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// 被H5页面远程调用的对象
        /// </summary>
        public object RemoteObj { get; set; }

        /// <summary>
        /// 启动监听，端口被占用或无权限时抛出HttpListenerException
        /// </summary>
        public void Start()
        {
            string port = Settings.GetLocalSetting<string>("portnum", "8090");
            listener = new HttpListener();
            listener.Prefixes.Add("http://+:" + port + "/");
            listener.Start();
            Thread thread = new Thread(Listen);
            thread.IsBackground = true;
            thread.Start(listener);
            Log.WriteLog("本地服务已启动,端口:" + port);
        }

        /// <summary>
        /// 停止监听
        /// </summary>
        public void Stop()
        {
            if (listener == null)
            {
                return;
            }
            try
            {
                // Mono 的 Close 不把 IsListening 置为 false，监听线程会不停地重试并写日志：先 Stop
                listener.Stop();
                listener.Close();
            }
            catch (Exception ex)
            {
                Log.WriteLog("HttpServer Stop():" + ex.Message);
            }
            listener = null;
        }

        private void Listen(object state)
        {
            HttpListener httpListener = (HttpListener)state;
            while (httpListener.IsListening)
            {
                try
                {
                    HttpListenerContext context = httpListener.GetContext();
                    ThreadPool.QueueUserWorkItem(o => ProcessRequest(context));
                }
                catch (Exception ex)
                {
                    if (httpListener.IsListening)
                    {
                        Log.WriteLog("HttpServer Listen():" + ex.Message);
                    }
                }
            }
        }

        private void ProcessRequest(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath.TrimEnd('/');
            try
            {
                if (string.Equals(path, "/AjaxHandler.ashx", StringComparison.OrdinalIgnoreCase))
                {
                    AjaxHandler.ProcessRequest(context);
                }
                else if (string.Equals(path, "/printremote", StringComparison.OrdinalIgnoreCase))
                {
                    WriteText(context, Convert.ToString(Invoke(PrintServer.Instance, context)));
                }
                else if (string.Equals(path, "/sqlliteremote", StringComparison.OrdinalIgnoreCase))
                {
                    WriteText(context, Convert.ToString(Invoke(RemoteObj, context)));
                }
                else
                {
                    WinRemote.ProcessRequest(context, RemoteObj);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("HttpServer ProcessRequest():" + context.Request.Url + "\r\n" + ex.ToString());
                try
                {
                    context.Response.StatusCode = 500;
                    context.Response.Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// 按参数method反射调用目标对象的方法，POST内容为JSON参数数组
        /// </summary>
        private static object Invoke(object target, HttpListenerContext context)
        {
            string body = "";
            if (string.Equals("post", context.Request.HttpMethod, StringComparison.OrdinalIgnoreCase))
            {
                using (StreamReader reader = new StreamReader(context.Request.InputStream))
                {
                    body = reader.ReadToEnd();
                }
            }
            MethodInfo method = target.GetType().GetMethod(context.Request.QueryString["method"]);
            ParameterInfo[] parameters = method.GetParameters();
            object[] args = string.IsNullOrWhiteSpace(body) ? new object[0] : JsonTool.Deserialize<object[]>(body);
            object[] values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                object value = i < args.Length ? args[i] : parameters[i].DefaultValue;
                if (value is Newtonsoft.Json.Linq.JArray)
                {
                    value = JsonTool.Deserialize<object[]>(JsonTool.Serialize(value));
                }
                else if (value != null && !parameters[i].ParameterType.IsInstanceOfType(value))
                {
                    value = Convert.ChangeType(value, parameters[i].ParameterType);
                }
                values[i] = value;
            }
            return method.Invoke(target, values);
        }

        private static void WriteText(HttpListenerContext context, string text)
        {
            byte[] buffer = Encoding.UTF8.GetBytes(text ?? "");
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.ContentLength64 = buffer.Length;
            context.Response.OutputStream.Write(buffer, 0, buffer.Length);
            context.Response.OutputStream.Close();
        }
    }
}
