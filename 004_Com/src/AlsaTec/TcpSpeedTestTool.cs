using Com.Dalvedex.Common;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace AlsaTec
{
    /// <summary>
    /// 一键优化网络：测出云端域名各IP的TCP连接耗时，把最快的IP写入系统hosts文件
    /// </summary>
    public static class TcpSpeedTestTool
    {
        public static bool SetFastestWebConnectDns()
        {
            try
            {
                Uri uri = new Uri(Settings.Domain);
                IPAddress fastest = null;
                long fastestTime = long.MaxValue;
                foreach (IPAddress ip in Dns.GetHostAddresses(uri.Host).Where(o => o.AddressFamily == AddressFamily.InterNetwork))
                {
                    long time = TestConnectTime(ip, uri.Port);
                    if (time < fastestTime)
                    {
                        fastestTime = time;
                        fastest = ip;
                    }
                }
                if (fastest == null)
                {
                    Log.WriteLog("TcpSpeedTestTool: 无法连接" + uri.Host);
                    return false;
                }

                string hostsFile = Path.Combine(Environment.SystemDirectory, "drivers", "etc", "hosts");
                var lines = File.ReadAllLines(hostsFile)
                    .Where(o => !o.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).Skip(1).Contains(uri.Host, StringComparer.OrdinalIgnoreCase))
                    .ToList();
                lines.Add(fastest + " " + uri.Host);
                File.WriteAllLines(hostsFile, lines);
                Log.WriteLog("TcpSpeedTestTool: " + uri.Host + " -> " + fastest + " " + fastestTime + "ms");
                return true;
            }
            catch (Exception ex)
            {
                Log.WriteLog("TcpSpeedTestTool SetFastestWebConnectDns():\r\n" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// TCP连接耗时（毫秒），3秒内连不上返回long.MaxValue
        /// </summary>
        private static long TestConnectTime(IPAddress ip, int port)
        {
            using (TcpClient client = new TcpClient())
            {
                Stopwatch watch = Stopwatch.StartNew();
                try
                {
                    return client.ConnectAsync(ip, port).Wait(3000) ? watch.ElapsedMilliseconds : long.MaxValue;
                }
                catch (AggregateException)
                {
                    return long.MaxValue;
                }
            }
        }
    }
}
