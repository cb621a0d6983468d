using Com.Dalvedex.Common;
using System.Threading;

namespace Com.Dalvedex.Service
{
    /// <summary>
    /// 支付端处理监听，与消息订阅处理隔离
    /// </summary>
    public class PaySignalRListener : SignalRListener
    {
        /// <summary>
        /// 初始化订阅资源
        /// </summary>
        /// <param name="topic"></param>
        public PaySignalRListener(string topic)
            : base(topic, Settings.PayCenterUrl + "/PayCenter")
        { }

        /// <summary>
        /// 初始化请求类连接
        /// </summary>
        /// <param name="storeID"></param>
        /// <param name="topic"></param>
        /// <param name="url"></param>
        /// <returns></returns>
        protected override SignalRClient NewClient(int storeID, string topic, string url)
        {
            // Pay clients pass isMulty = true, which adds the Multi flag to the query string.
            return new SignalRClient(storeID, topic, url, true);
        }

        /// <summary>
        /// 订阅连接消息处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="message"></param>
        protected override void client_ReceivedEvent(object sender, string message)
        {
            try
            {
                // Each payment message is handled on the thread pool, so the SignalR receive
                // thread is not blocked by payment handling.
                ThreadPool.QueueUserWorkItem(PayMessageListenerFactory.HandleMessage, message);
            }
            catch { }
        }
    }
}
