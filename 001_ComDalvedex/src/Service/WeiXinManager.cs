/*
 * Static entry points for starting and stopping web order intake, combining the polling timer in
 * TimerEvent with the listener from MessageListenerFactory. StartWeiXin and StopWeiXin hand their
 * work to the thread pool and return at once, and StartWeiXin does nothing while the listener
 * reports Connected.
 */
using System.Threading;
using Com.Dalvedex.Business;
using Com.Dalvedex.Common;

namespace Com.Dalvedex.Service
{
    public sealed class WeiXinManager
    {
        public static void StartWeiXin()
        {
            //在线消息服务已连接，直接返回
            if (MessageConnectStatus == E_MESSAGE_CONNECT_STATE.Connected)
            {
                return;
            }
            // The timer starts first, so one immediate query runs before the listener is started
            // with false.
            ThreadPool.QueueUserWorkItem((o =>
            {
                TimerEvent.Instance.StartWeiXinTimer();
                MessageListenerFactory.Start(false);
            }));
        }
        public static void StopWeiXin()
        {
            ThreadPool.QueueUserWorkItem((o =>
            {
                TimerEvent.Instance.StopWeiXinTimer();
                MessageListenerFactory.Stop();
            }));
        }

        public static E_MESSAGE_CONNECT_STATE MessageConnectStatus
        {
            get
            {
                return MessageListenerFactory.GetStatus();
            }
        }


        /// <summary>
        /// 设置阻塞通知
        /// </summary>
        /// <param name="handler"></param>
        public static void SetMessageBlockEvent(ConnectionBlockHandler handler)
        {
            MessageListenerFactory.SetBlockNotifyEvent(handler);
        }

        /// <summary>
        /// message server 消息侦听
        /// </summary>
        public static void StartMessageListener()
        {
            // Runs on the caller's thread and passes true, unlike StartWeiXin.
            MessageListenerFactory.Start(true);
        }

        public static void GetWeiXinOrderManual()
        {
            // Queued so the manual fetch does not block the caller.
            ThreadPool.QueueUserWorkItem((o =>
            {
                WebOrderHandler.GetWebOrderManual();
            }));
        }
    }
}
