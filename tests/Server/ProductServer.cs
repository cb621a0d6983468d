using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using Com.Dalvedex.Common;

namespace Dalvedex.Tests
{
    /// <summary>
    /// 产品服务器的替身（out/UpgradeServer.exe）在一个空闲端口和一个临时数据文件夹上运行；
    /// 客户端的 defaulturl 指向它（IsUseHttps=0），Dispose 时结束它并恢复原来的地址
    /// </summary>
    internal sealed class ProductServer : IDisposable
    {
        static readonly string OutDir = Path.GetDirectoryName(typeof(ProductServer).Assembly.Location);
        public readonly string Url, Folder;
        private readonly Process process;
        private readonly string previousUrl, previousHttps;

        public ProductServer()
        {
            Folder = Path.Combine(Path.GetTempPath(), "srv" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Url = "http://127.0.0.1:" + Lib.FreePort();
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(OutDir, "UpgradeServer.exe") + "\" " + new Uri(Url).Port + " \"" + Folder + "\"") { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = Folder };
            info.EnvironmentVariables["TMPDIR"] = Folder;
            process = Process.Start(info);
            process.OutputDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            for (int i = 0; i < 100 && !Answers(); i++)
            {
                Thread.Sleep(100);
            }
            previousUrl = Settings.GetLocalSetting<string>("defaulturl", "");
            previousHttps = Settings.GetLocalSetting<string>("IsUseHttps", "1");
            Settings.SetLocalSettings("defaulturl", Url);
            Settings.SetLocalSettings("IsUseHttps", "0");
            Settings.InitUrl();
        }

        /// <summary>
        /// 把一个数据文件写进服务器的文件夹（相对路径，"/" 分隔）
        /// </summary>
        public void Put(string relative, string text)
        {
            string file = Path.Combine(Folder, relative.Replace('/', Path.DirectorySeparatorChar));
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
        }

        /// <summary>
        /// 服务器文件夹里一个数据文件的内容；没有则 null
        /// </summary>
        public string Get(string relative)
        {
            string file = Path.Combine(Folder, relative.Replace('/', Path.DirectorySeparatorChar));
            return File.Exists(file) ? File.ReadAllText(file) : null;
        }

        private bool Answers()
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(Url + "/QiantaiWeb");
                request.Method = "HEAD";
                request.Timeout = 1000;
                request.GetResponse().Close();
                return true;
            }
            catch (WebException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            Settings.SetLocalSettings("defaulturl", previousUrl);
            Settings.SetLocalSettings("IsUseHttps", previousHttps);
            Settings.InitUrl();
            try
            {
                process.Kill();
                process.WaitForExit(5000);
            }
            catch (InvalidOperationException)
            {
            }
        }
    }
}
