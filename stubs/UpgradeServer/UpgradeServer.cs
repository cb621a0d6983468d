// Stands in for the vendor's update server (/qiantaiweb/clientfile/v8/): answers clientversion.ashx from clientversion.txt and serves the update zip files, all from one local folder.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace UpgradeServer
{
    /// <summary>
    /// 本地升级服务器：UpgradeServer.exe 端口 [文件夹]，文件夹缺省为本程序所在目录
    /// </summary>
    static class Program
    {
        const string Prefix = "/qiantaiweb/clientfile/v8/";

        static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            string folder = args.Length > 1 ? Path.GetFullPath(args[1]) : AppDomain.CurrentDomain.BaseDirectory;
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("UpgradeServer: http://127.0.0.1:" + port + Prefix + " <- " + folder);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Answer(context, folder);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
                context.Response.Close();
            }
        }

        /// <summary>
        /// clientversion.ashx 回答 clientversion.txt 的内容；其余路径回答文件夹里的同名文件，没有则 404
        /// </summary>
        static void Answer(HttpListenerContext context, string folder)
        {
            string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
            byte[] body = null;
            if (path.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase) && !path.Contains(".."))
            {
                string name = path.Substring(Prefix.Length);
                if (name.Equals("clientversion.ashx", StringComparison.OrdinalIgnoreCase))
                {
                    string versionFile = Path.Combine(folder, "clientversion.txt");
                    body = File.Exists(versionFile) ? Encoding.UTF8.GetBytes(File.ReadAllText(versionFile).Trim()) : null;
                    context.Response.ContentType = "text/plain; charset=utf-8";
                }
                else if (File.Exists(Path.Combine(folder, name)))
                {
                    body = File.ReadAllBytes(Path.Combine(folder, name));
                    context.Response.ContentType = "application/octet-stream";
                }
            }
            Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " " + (body == null ? 404 : 200));
            if (body == null)
            {
                context.Response.StatusCode = 404;
                return;
            }
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
