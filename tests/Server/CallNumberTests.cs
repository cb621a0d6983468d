using System;
using System.Threading;
using Com.Dalvedex.Common;
using Com.Dalvedex.Service;
using Com.Dalvedex.Service.Interface;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dalvedex.Tests
{
    /// <summary>
    /// 叫号通知微信：页面的 callNumInformMiniProgram 上报叫号信息（UpdateHuaDan）；手机叫号（MobileCallNumberInterface，程序里没有入口，直接调用）取会员电话、叫号和过号发取餐消息
    /// </summary>
    public class CallNumberTests
    {
        public CallNumberTests()
        {
            Lib.Seed();
        }

        [Fact]
        public void CalledAndPassedNumbersReachTheWeiXinMiniProgram()
        {
            string orderID = LibraryTests.QuickMeal(1);
            using (var server = new ProductServer())
            {
                server.Put("members/cards.json", MemberTests.Card);
                JObject found = LibraryTests.Call("PayHandler", "SearchMember", orderID, "8001", "", "", "");
                Assert.Equal(0, LibraryTests.Call("OperationHandler", "UpdateRelatedMember", orderID, found["Data"][0].ToString()).Value<int>("ResultCode"));
                LibraryTests.PayCashAndClose(orderID, 12.5m);
                Assert.True(Settings.SetSystemConfig("IsUploadCallNumInfo", "1"));
                Settings.SetLocalParam("IsEnableMobileCallNumber", "1");
                try
                {
                    JavaScriptInterop.Instance.callNumInformMiniProgram();
                    Assert.True(SpinWait.SpinUntil(() => (server.Get("weixin/huadan.json") ?? "").Contains(orderID), 10000));

                    Assert.Equal("13800000001", JObject.Parse(MobileCallNumberInterface.GetOrderDetail(orderID)).Value<string>("Phone"));
                    Assert.Equal(0, JObject.Parse(MobileCallNumberInterface.JiaoHaoAll(orderID, "")).Value<int>("ResultCode"));
                    Assert.Equal(0, JObject.Parse(MobileCallNumberInterface.GuoHaoMethod(orderID, "")).Value<int>("ResultCode"));
                    Assert.True(SpinWait.SpinUntil(() => (server.Get("weixin/ziti.json") ?? "").Contains("取餐成功") && server.Get("weixin/ziti.json").Contains("取餐通知"), 10000));
                    Assert.Contains(orderID, server.Get("weixin/afternumber.json"));
                }
                finally
                {
                    Settings.SetSystemConfig("IsUploadCallNumInfo", "0");
                    Settings.SetLocalParam("IsEnableMobileCallNumber", "");
                }
            }
        }
    }
}
