using System;
using System.IO;
using System.Net;
using System.Threading;
using Com.Dalvedex.Business;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Com.Dalvedex.Handlers;
using Com.Dalvedex.Service;
using Xunit;

namespace Dalvedex.Tests
{
    /// <summary>
    /// 登录后的刷新时钟（TimerEvent 每 10 秒调 AsynchronousOP.operate）：上传未上传的营业数据，上传完成后发出排队的请求（addRequestToQueue）
    /// </summary>
    public class BackgroundTests
    {
        public BackgroundTests()
        {
            Lib.Seed();
        }

        [Fact]
        public void FlushTick_UploadsTheOrderAndSendsTheQueuedRequest_AlsoAfterATickThatFoundTheClockWrong()
        {
            string noUpload = Settings.GetLocalSetting<string>("noupload", "1");
            Settings.SetLocalSettings("noupload", "0");
            Settings.SetLocalSettings("useFPKeXian", "1");
            string skewed;
            // 时钟差两天的服务器：校准不了本机时间，这一次不上传
            using (Lib.Serve(c => { c.Response.Headers[HttpResponseHeader.Date] = DateTime.UtcNow.AddDays(2).ToString("r"); c.Response.Close(); }, out skewed))
            using (var server = new ProductServer())
            {
                try
                {
                    string orderID = LibraryTests.QuickMeal(1);
                    LibraryTests.PayCashAndClose(orderID, 12.5m);
                    JavaScriptInterop.Instance.addRequestToQueue(Settings.WeiXinUrl + "/AjaxHandler.ashx?MethodName=CouponForQianTai", "POST", "application/x-www-form-urlencoded", "[{\"UID\":\"q1\",\"OrderID\":\"" + orderID + "\"}]");

                    Settings.SetLocalSettings("defaulturl", skewed);
                    Settings.InitUrl();
                    AsynchronousOP.getInstance.operate();
                    Assert.Null(server.Get("uploads/1/HisOrderInfo.json"));

                    // 服务器有两张广告图片和一张启动图片：这一次下载它们，之后的请求仍立即得到回答
                    server.Put("adpictures.json", "[{\"UID\":\"a1\",\"FilePath\":\"/ad/a1.jpg\",\"Memo\":\"1\",\"FileName\":\"a1.jpg\"},{\"UID\":\"a2\",\"FilePath\":\"/ad/a2.jpg\",\"Memo\":\"2\",\"FileName\":\"a2.jpg\"}]");
                    server.Put("startpictures.json", "[{\"FilePath\":\"/ad/start.png\",\"ButtonColor\":\"#fff\",\"TextColor\":\"#000\"}]");
                    foreach (string picture in new[] { "QiantaiWeb/ad/a1.jpg", "QiantaiWeb/ad/a2.jpg", "BaseDataWeb/ad/start.png" })
                    {
                        server.Put(picture, new string('x', 100000));
                    }
                    Settings.SetLocalSettings("defaulturl", server.Url);
                    Settings.InitUrl();
                    AsynchronousOP.getInstance.operate();
                    Assert.Equal(2, Directory.GetFiles(Settings.ApplicationRootPath + "PlayPic").Length);
                    Assert.Equal(100000, new FileInfo(Path.Combine(Directory.GetCurrentDirectory(), "image", "startBG.png")).Length);
                    Assert.True(WebTool.GetHttpResult<string>(Settings.ServerUrl + "/AjaxHandler.ashx?methodName=GetClientStartPictureURL", true, 5000).CompleteSuccess);
                    Assert.Contains(orderID, server.Get("uploads/1/HisOrderInfo.json"));
                    Assert.Equal(1, Convert.ToInt32(DataManager.Instance.ExecuteScalar("SELECT count(*) FROM UploadedData WHERE UID = '" + orderID + "'")));
                    // 上传完成后排队的请求在后台发出
                    Assert.True(SpinWait.SpinUntil(() => Convert.ToInt32(DataManager.Instance.ExecuteScalar("SELECT count(*) FROM RequestQueue WHERE IsSuccess = 1 AND Params LIKE '%" + orderID + "%'")) == 1, 10000));
                    Assert.Contains(orderID, server.Get("uploads/ActivityQuanList.json"));
                }
                finally
                {
                    Settings.SetLocalSettings("noupload", noUpload);
                    Settings.SetLocalSettings("useFPKeXian", "0");
                    File.Delete(Path.Combine(Directory.GetCurrentDirectory(), "image", "startBG.png"));
                }
            }
        }

        /// <summary>
        /// 排队的请求留到下次启动：登录后刷新时钟的第一次上传完成时发出（各自在新的进程里：排队，然后重新启动、离线登录）
        /// </summary>
        [Fact]
        public void RequestQueuedBeforeARestart_IsSentAfterTheFirstUploadOfTheNextLogin()
        {
            string app = Path.Combine(Path.GetTempPath(), "rq" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(app);
            Ui.SaveDriver(app, typeof(BackgroundTests).GetMethod("Drive"));
            using (var server = new ProductServer())
            {
                File.WriteAllText(Path.Combine(app, "Config.ini"), "[Setting]\r\ndefaulturl=" + server.Url + "\r\nIsUseHttps=0\r\nnoupload=0\r\njiaohaoport=" + Lib.FreePort() + "\r\n");
                foreach (string step in new[] { "queue", "login" })
                {
                    Ui.RunDriver(app, step, 90000);
                }
                Assert.Contains("o1", server.Get("uploads/1/HisOrderInfo.json"));
                Assert.Contains("q1", server.Get("uploads/ActivityQuanList.json") ?? "");
            }
        }

        /// <summary>
        /// 由测试生成的 Driver.exe 调用：queue 排一个请求；login 写一张待上传的账单、离线登录，等到请求发出（至多 40 秒）
        /// </summary>
        public static void Drive(string[] args)
        {
            Settings.InitUrl();
            if (args[0] == "queue")
            {
                JavaScriptInterop.Instance.addRequestToQueue(Settings.WeiXinUrl + "/AjaxHandler.ashx?MethodName=CouponForQianTai", "POST", "application/x-www-form-urlencoded", "[{\"UID\":\"q1\"}]");
                Environment.Exit(0);
            }
            string user = "{\"UID\":\"u1\",\"GroupID\":1,\"StoreID\":1,\"UserID\":\"0001\",\"TrueName\":\"收银员\"}";
            DataManager.Instance.ExecuteNonQuery("INSERT INTO HisOrderInfo(UID,StoreID,BanCiHaoID,AddTime) VALUES(?,?,?,?)", new object[] { "o1", 1, "bc1", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") });
            JavaScriptInterop.Instance.setCurrentUser("EasyTimeStudio_CurrentUser=" + user);
            LoginHandler.Instance.LoginSuccessWork(user, false, "0001");
            SpinWait.SpinUntil(() => Convert.ToInt32(DataManager.Instance.ExecuteScalar("SELECT count(*) FROM RequestQueue WHERE IsSuccess = 1")) == 1, 40000);
            Environment.Exit(0);
        }
    }
}
