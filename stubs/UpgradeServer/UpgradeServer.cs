// Stands in for the vendor's product server: the update files (/qiantaiweb/clientfile/v8/), the AjaxHandler.ashx methods under
// QiantaiWeb, BaseDataWeb, MemberWeb, WeiXinWeb, WeChatAPI and PreordainWeb (answered by the Handlers files from the data folder),
// any file of the data folder by its path, and the Date header, all on one local port.
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;

namespace UpgradeServer
{
    /// <summary>
    /// 本地的产品服务器：UpgradeServer.exe 端口 [文件夹]，文件夹缺省为本程序所在目录（数据都在这个文件夹里）
    /// </summary>
    static class Program
    {
        const string Prefix = "/qiantaiweb/clientfile/v8/";

        static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            string folder = args.Length > 1 ? Path.GetFullPath(args[1]) : AppDomain.CurrentDomain.BaseDirectory;
            Store.Folder = folder;
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            Console.WriteLine("UpgradeServer: http://127.0.0.1:" + port + "/ <- " + folder);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(state =>
                {
                    try
                    {
                        Answer(context, folder);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                        context.Response.StatusCode = 500;
                    }
                    try
                    {
                        context.Response.Close();
                    }
                    catch (Exception)
                    {
                    }
                });
            }
        }

        /// <summary>
        /// HEAD 只回答头（含 Date）；AjaxHandler.ashx 交给同名的 Handlers 方法；clientversion.ashx 回答 clientversion.txt 的内容；
        /// 其余路径回答文件夹里的同名文件（升级文件在 /qiantaiweb/clientfile/v8/ 下取文件夹根上的文件），没有则 404
        /// </summary>
        static void Answer(HttpListenerContext context, string folder)
        {
            string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
            context.Response.Headers[HttpResponseHeader.Date] = DateTime.UtcNow.ToString("r");
            byte[] body = null;
            if (context.Request.HttpMethod == "HEAD")
            {
                body = new byte[0];
            }
            else if (path.EndsWith("/AjaxHandler.ashx", StringComparison.OrdinalIgnoreCase) || path.IndexOf("/ZaiHuiApi/", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                Call call = new Call(context);
                MethodInfo method = typeof(Handlers).GetMethod(call.Method ?? "", BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
                string text;
                if (method == null)
                {
                    context.Response.StatusCode = 404;
                    text = Call.Result(1, "未知的方法：" + call.Method, null);
                }
                else
                {
                    try
                    {
                        text = (string)method.Invoke(null, new object[] { call });
                    }
                    catch (TargetInvocationException ex)
                    {
                        Console.WriteLine(ex.InnerException);
                        context.Response.StatusCode = 500;
                        text = Call.Result(1, ex.InnerException.Message, null);
                    }
                }
                body = Encoding.UTF8.GetBytes(text ?? "");
                context.Response.ContentType = "application/json; charset=utf-8";
            }
            else if (!path.Contains(".."))
            {
                string name = path.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase) ? path.Substring(Prefix.Length) : path.TrimStart('/');
                if (path.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase) && name.Equals("clientversion.ashx", StringComparison.OrdinalIgnoreCase))
                {
                    string versionFile = Path.Combine(folder, "clientversion.txt");
                    body = File.Exists(versionFile) ? Encoding.UTF8.GetBytes(File.ReadAllText(versionFile).Trim()) : null;
                    context.Response.ContentType = "text/plain; charset=utf-8";
                }
                else if (Store.FindFile(name) != null)
                {
                    body = File.ReadAllBytes(Store.FindFile(name));
                    context.Response.ContentType = "application/octet-stream";
                }
            }
            Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " " + (body == null ? 404 : context.Response.StatusCode));
            if (body == null)
            {
                context.Response.StatusCode = 404;
                return;
            }
            context.Response.ContentLength64 = body.Length;
            if (body.Length > 0)
            {
                context.Response.OutputStream.Write(body, 0, body.Length);
            }
        }
    }
}
