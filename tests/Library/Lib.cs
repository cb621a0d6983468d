using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;

namespace Dalvedex.Tests
{
    /// <summary>
    /// 库的测试共用一个临时程序目录（CanYin.db、Config.ini、Log 都在这里）和一份基础数据：
    /// 门店 1 的收银员（按登录的做法设 Cookie）、一个 12.5 元的菜、现金结算方式
    /// </summary>
    internal static class Lib
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "dalvedex-lib-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        public const string UserID = "user01", DishID = "dish01", CashID = "cash01";
        private static bool seeded;

        static Lib()
        {
            Directory.CreateDirectory(Root);
            Settings.ApplicationRootPath = Root;
            // 与客户端启动时一样先定各云端地址；云端指向本机一个没人听的端口，结算后的上传等立即失败
            Settings.SetLocalSettings("defaulturl", "http://localhost:" + FreePort());
            Settings.InitUrl();
            AppDomain.CurrentDomain.DomainUnload += (s, e) => { try { Directory.Delete(Root, true); } catch (IOException) { } };
        }

        public static void Seed()
        {
            lock (Root)
            {
                if (seeded) { return; }
                seeded = true;
                DateTime now = DateTime.Now;
                var user = new SysGroupUser { UID = UserID, GroupID = 1, StoreID = 1, UserID = "0001", TrueName = "收银员", Password = "", Telephone = "", PasswordBak = "", LastCheckTime = now, AddTime = now, AddUser = "", UpdateTime = now, UpdateUser = "", IsEnable = true };
                Check(user.Insert());
                UserManager.CurrentUserCookie = "EasyTimeStudio_CurrentUser=" + JsonTool.Serialize(user);
                Check(new BaseDishType { UID = "type01", TypeName = "热菜", IsEnable = true, AddTime = now, UpdateTime = now }.Insert());
                Check(new BaseDish { UID = DishID, TypeID = "type01", DishCode = "01", DishName = "宫保鸡丁", UnitName = "份", SalePrice = 12.5m, IsEnable = true, AddTime = now, UpdateTime = now }.Insert());
                Check(new BaseCaiWuKeMu { UID = CashID, CWKMName = "现金", CWKMCode = "01", IsEnable = true, StoreID = 1, AddUser = "", UpdateUser = "", Memo = "", IfShiShou = true, AddTime = now, UpdateTime = now }.Insert());
                // 基础数据有缓存（客户端启动时已读过）：与下载基础数据后一样清掉
                Cache.ClearAll();
            }
        }

        private static void Check(bool inserted)
        {
            if (!inserted) { throw new InvalidOperationException("基础数据写入失败，见 " + Log.LogFolder); }
        }

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// 本机 HTTP 服务：每个请求交给 handle；返回的 URL 不带结尾斜杠
        /// </summary>
        public static HttpListener Serve(Action<HttpListenerContext> handle, out string url)
        {
            url = "http://localhost:" + FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add(url + "/");
            listener.Start();
            new Thread(() =>
            {
                // 关闭（Dispose）后 Mono 的 IsListening 仍为 true：GetContext 失败即结束，不空转
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch (Exception) { return; }
                    try { handle(context); } catch (Exception) { }
                }
            }) { IsBackground = true }.Start();
            return listener;
        }
    }
}
