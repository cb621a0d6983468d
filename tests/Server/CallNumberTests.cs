using System;
using System.Threading;
using Com.Dalvedex.Common;
using Com.Dalvedex.Service;
using Xunit;

namespace Dalvedex.Tests
{
    /// <summary>
    /// 叫号通知微信：页面的 callNumInformMiniProgram 上报叫号信息（UpdateHuaDan）
    /// </summary>
    public class CallNumberTests
    {
        public CallNumberTests()
        {
            Lib.Seed();
        }

        [Fact]
        public void CallNumberReportReachesTheWeiXinMiniProgram()
        {
            string orderID = LibraryTests.QuickMeal(1);
            using (var server = new ProductServer())
            {
                LibraryTests.PayCashAndClose(orderID, 12.5m);
                Assert.True(Settings.SetSystemConfig("IsUploadCallNumInfo", "1"));
                try
                {
                    JavaScriptInterop.Instance.callNumInformMiniProgram();
                    Assert.True(SpinWait.SpinUntil(() => (server.Get("weixin/huadan.json") ?? "").Contains(orderID), 10000));
                }
                finally
                {
                    Settings.SetSystemConfig("IsUploadCallNumInfo", "0");
                }
            }
        }
    }
}
