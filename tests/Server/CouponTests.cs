using System;
using System.Threading;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Com.Dalvedex.Handlers;
using Com.Dalvedex.Service;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dalvedex.Tests
{
    /// <summary>
    /// 团购券经客户端自己的入口（页面调用的 JavaScriptInterop 方法、callHandler 的 ThirdPlatformCouponHandler）走到产品服务器的替身
    /// </summary>
    public class CouponTests
    {
        public CouponTests()
        {
            Lib.Seed();
        }

        /// <summary>
        /// 服务器券文件里的一张券；文件正被写时为 null
        /// </summary>
        private static JObject Coupon(ProductServer server, int index)
        {
            try
            {
                return (JObject)JArray.Parse(server.Get("coupons.json"))[index];
            }
            catch (JsonReaderException)
            {
                return null;
            }
        }

        [Fact]
        public void MeituanCouponIsUsedUpByVerifyAndGivenBackByRefund()
        {
            using (var server = new ProductServer())
            {
                server.Put("coupons.json", "[{\"Code\":\"mt001\",\"Platform\":\"meituan\",\"Deal\":\"deal01\",\"Title\":\"宫保鸡丁\",\"GroupType\":1,\"BuyPrice\":10,\"MarketPrice\":12.5,\"Left\":1,\"State\":\"valid\"}]");
                JObject verified = JObject.Parse(JObject.Parse(JavaScriptInterop.Instance.verifyMtCoupon(1, "mt001", 1, "order-mt", "js-mt", "10", "10", "12.5")).Value<string>("Value"));
                Assert.True(verified.Value<int>("ResultCode") == 0, verified.ToString());
                Assert.Equal("used", Coupon(server, 0).Value<string>("State"));
                // 用完的券再验被拒绝
                JObject again = JObject.Parse(JObject.Parse(JavaScriptInterop.Instance.verifyMtCoupon(1, "mt001", 1, "order-mt", "js-mt", "10", "10", "12.5")).Value<string>("Value"));
                Assert.Contains("已使用", again.Value<string>("Message"));

                JavaScriptInterop.Instance.refundMtCoupon("1", "js-mt", new JArray("mt001"), "");
                Assert.True(SpinWait.SpinUntil(() => Coupon(server, 0)?.Value<int>("Left") == 1, 5000));
                Assert.Equal("valid", Coupon(server, 0).Value<string>("State"));
            }
        }

        [Fact]
        public void DouyinRefundReportsAnEarlierCodesFailureAfterALaterSuccess()
        {
            using (var server = new ProductServer())
            {
                server.Put("coupons.json", "[{\"Code\":\"dy009\",\"Platform\":\"douyin\",\"Left\":0,\"State\":\"used\",\"Verifies\":[{\"OrderID\":\"order-dy9\",\"Num\":1}]}]");
                string shown = null, called = null;
                DesktopInterop.MethodCallOneParamStringDelegate onMessage = m => { if (m != null && m.Contains("dy-none")) { shown = m; } };
                DesktopInterop.LoadUrlSpecialTypeDelegate onUrl = (t, u) => { if (u.Contains("js-dy9")) { called = u; } };
                DesktopInterop.OnShowMessage += onMessage;
                DesktopInterop.OnLoadUrlSpecialType += onUrl;
                try
                {
                    JavaScriptInterop.Instance.refundDyCoupon("1", "1", "js-dy9", new[] { "dy-none", "dy009" }, "order-dy9", "refunded");
                    Assert.True(SpinWait.SpinUntil(() => shown != null || called != null, 5000));
                    Assert.Null(called);
                    Assert.Equal(1, Coupon(server, 0).Value<int>("Left"));
                }
                finally
                {
                    DesktopInterop.OnShowMessage -= onMessage;
                    DesktopInterop.OnLoadUrlSpecialType -= onUrl;
                }
            }
        }

        [Fact]
        public void ThirdPlatformCouponIsBookedOnTheBillAndRefundGivesItBack()
        {
            MemberTests.Subject("mtss01", "美团团购实收");
            MemberTests.Subject("mtyh01", "美团团购优惠");
            // 抖音的实收科目在类型“抖音”下（交班单按类型 1032 读它）
            if (EntityTool.GetEntity<BaseCaiWuKeMuType>("UID='1032'") == null)
            {
                Assert.True(new BaseCaiWuKeMuType { UID = "1032", Name = "抖音", AddUser = "", UpdateUser = "", AddTime = DateTime.Now, UpdateTime = DateTime.Now }.Insert());
            }
            MemberTests.Subject("dyss01", "抖音团购实收", "1032");
            MemberTests.Subject("dyyh01", "抖音团购优惠");
            using (var server = new ProductServer())
            {
                server.Put("coupons.json", "[{\"Code\":\"mt002\",\"Platform\":\"meituan\",\"Deal\":\"deal02\",\"Title\":\"宫保鸡丁\",\"GroupType\":1,\"BuyPrice\":10,\"MarketPrice\":12.5,\"Left\":2,\"State\":\"valid\"},"
                    + "{\"Code\":\"dy002\",\"Platform\":\"douyin\",\"Deal\":\"deal03\",\"Title\":\"宫保鸡丁\",\"GroupType\":1,\"BuyPrice\":10,\"MarketPrice\":12.5,\"Left\":2,\"State\":\"valid\"}]");
                foreach (var c in new[] { new { Index = 0, Code = "mt002", Type = 1, ShiShou = "mtss01", YouHui = "mtyh01" }, new { Index = 1, Code = "dy002", Type = 3, ShiShou = "dyss01", YouHui = "dyyh01" } })
                {
                    string orderID = LibraryTests.QuickMeal(1);
                    JObject queried = LibraryTests.Call("ThirdPlatformCouponHandler", "GetThirdPlatformCouponInfo", orderID, c.Code, c.Type, "0");
                    Assert.True(queried.Value<int>("ResultCode") == 0, queried.ToString());
                    Assert.Equal(1, queried["Data"].Value<int>("orderMaxNum"));

                    JObject checkedIn = LibraryTests.Call("ThirdPlatformCouponHandler", "CheckThirdPlatformCoupon", orderID, c.Code, queried["Data"].ToString(), c.Type);
                    Assert.True(checkedIn.Value<int>("ResultCode") == 0, checkedIn.ToString());
                    Assert.Equal(1, Coupon(server, c.Index).Value<int>("Left"));
                    OrderJieSuan shiShou = EntityTool.GetEntity<OrderJieSuan>("OrderID='" + orderID + "' AND CWKMID='" + c.ShiShou + "'");
                    Assert.Equal(10m, shiShou.ShiShouMoney);
                    Assert.Equal(2.5m, EntityTool.GetEntity<OrderJieSuan>("OrderID='" + orderID + "' AND CWKMID='" + c.YouHui + "'").ShiShouMoney);

                    // 撤销实收：券还回服务器，实收和优惠两行作废
                    JObject refunded = LibraryTests.Call("PayHandler", "Refund", shiShou.UID);
                    Assert.True(refunded.Value<int>("ResultCode") == 0, refunded.ToString());
                    Assert.Equal(2, Coupon(server, c.Index).Value<int>("Left"));
                    Assert.Empty(BusinessHandler.Instance.GetOrderJieSuanList(orderID));
                }
            }
        }
    }
}
