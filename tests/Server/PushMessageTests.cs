using System;
using System.Linq;
using System.Threading;
using System.Web;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Com.Dalvedex.Service;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dalvedex.Tests
{
    /// <summary>
    /// 云端推送的消息：监听器（MQTT、SignalR）收到后交给 MessageListenerFactory.HandleMessage，MessageHandler 按前缀分派
    /// </summary>
    public class PushMessageTests
    {
        public PushMessageTests()
        {
            Lib.Seed();
        }

        private static void Push(string text)
        {
            MessageListenerFactory.HandleMessage(new ReceivedMessage { MessageType = 0, Data = text }, E_MESSAGE_LISTENER_TYPE.Mqtt);
        }

        [Fact]
        public void PushedMessagesRefreshBaseDataUploadTheLogSettleABillAndFetchPreorders()
        {
            string orderID = LibraryTests.QuickMeal(2), marker = Guid.NewGuid().ToString("N");
            using (var server = new ProductServer())
            {
                // DataChanged:表名 —— 下载所列的表，清掉缓存
                JArray dish = JArray.Parse(JsonTool.Serialize(DataManager.Instance.ExecuteQueryReturnTable("SELECT * FROM BaseDish WHERE UID=?", new object[] { Lib.DishID })));
                dish[0]["UpdateTime"] = "2030-01-01T00:00:00";
                server.Put("basedata/BaseDish.json", dish.ToString());
                Assert.NotEqual(2030, BaseDataHandler.Instance.GetBaseDishList().First(d => d.UID == Lib.DishID).UpdateTime.Year);
                Push("DataChanged:BaseDish");
                Assert.True(SpinWait.SpinUntil(() => BaseDataHandler.Instance.GetBaseDishList().First(d => d.UID == Lib.DishID).UpdateTime.Year == 2030, 10000));

                // UploadLog:日期 —— 上传那天的日志
                Log.WriteLog(marker);
                Push("UploadLog:" + DateTime.Now.ToString("yyyy-MM-dd"));
                Assert.True(SpinWait.SpinUntil(() => (server.Get("uploads/ClientLog.json") ?? "").Contains(marker), 10000));

                // ADDJIESUAN:结算行 —— 桌边付付清的账单结账
                Push("ADDJIESUAN:" + JsonTool.Serialize(new { UID = marker, StoreID = 1, OrderID = orderID, CWKMID = Lib.CashID, CWKMName = "现金", ShouDaoMoney = 25, ShiShouMoney = 25, IsValid = 1, AddTime = DateTime.Now, AddUser = "" }));
                Assert.NotNull(EntityTool.GetEntity<HisOrderInfo>("UID='" + orderID + "'"));

                // PreOrderChanaged: —— 取服务器上本店的预订
                server.Put("preorder/HisPreordain.json", new JArray(new JObject { ["UID"] = marker, ["GroupID"] = 1, ["StoreID"] = 1 }).ToString());
                Push("PreOrderChanaged:1");
                Assert.Equal(1, DataManager.Instance.ExecuteQueryReturnTable("SELECT UID FROM HisPreordain WHERE UID=?", new object[] { marker }).Rows.Count);
            }
        }

        /// <summary>
        /// 支付端的 SignalR 连接（isMulty）：连接请求的查询串里 Multi=1
        /// </summary>
        [Fact]
        public void PaySignalRClientSendsTheMultiFlag()
        {
            string query = null;
            using (Lib.Serve(context => { query = query ?? context.Request.Url.Query; context.Response.StatusCode = 500; context.Response.Close(); }, out string url))
            {
                var client = new SignalRClient(1, "pay", url, true);
                client.ConnectAsync();
                client.Stop();
            }
            Assert.Equal("1", HttpUtility.ParseQueryString(query)["Multi"]);
        }
    }
}
