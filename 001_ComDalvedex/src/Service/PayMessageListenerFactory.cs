/*
 * Manages a single payment listener kept apart from the general message listeners, and turns a
 * payment request into one send over it. When connected, Pay sends the data stored by InitParm at
 * once. Otherwise Pay marks the request pending and starts the connection, and HandleMessage sends
 * it when the server reports STATUS_CONN_SUCC. Other non-empty text from the server goes to the
 * one callback registered with SetReceivePay. Stop discards the instance so the next Start builds
 * a new one.
 */
using System;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;

namespace Com.Dalvedex.Service
{
    /// <summary>
    /// 支付专用消息订阅工厂
    /// 实现与点餐端消息订阅隔离
    /// </summary>
    public class PayMessageListenerFactory
    {
        private const string STATSU_CONN_FAIL = "STATSU_CONN_FAIL";
        private const string STATUS_CONN_SUCC = "STATUS_CONN_SUCC";

        /// <summary>
        /// 工厂获取订阅连接实例
        /// </summary>
        /// <param name="type">请求连接类型</param>
        /// <returns></returns>
        public static IMessageListener GetInstance(string type)
        {
            // The type argument only matters on the first call; after that the existing instance
            // is returned whatever type is asked for.
            if (!object.Equals(null, instance))
            {
                return instance;
            }

            SysGroupUser user = UserManager.CurrentUser;
            // Without a logged-in user no listener is created and callers get null.
            if (object.Equals(null, user))
            {
                return null;
            }

            instance = new PaySignalRListener(type);
            return instance;
        }


        /// <summary>
        /// Set by Pay when it has to connect first; cleared and acted on when the
        /// connection-success message arrives.
        /// </summary>
        private static bool OrderToPay = false;
        /// <summary>
        /// 工厂类唯一类实例对象
        /// </summary>
        private static IMessageListener instance = null;
        /// <summary>
        /// 实例初始化传入的参数
        /// </summary>
        private static string sendData = "";

        /// <summary>
        /// 支付端初始化收款信息
        /// </summary>
        /// <param name="data"></param>
        public static void InitParm(string data)
        {
            sendData = data;
        }
        /// <summary>
        /// 支付端开始订阅
        /// </summary>
        public static void Start()
        {
            // Starting through this overload always asks for a forced connection.
            Start(true);
        }
        /// <summary>
        /// 支付端开始订阅
        /// </summary>
        /// <param name="isForced">是否强制连接</param>
        public static void Start(bool isForced)
        {
            if (!object.Equals(null, instance))
            {
                if (instance.Status == E_MESSAGE_CONNECT_STATE.CONNECTED ||
                    instance.Status == E_MESSAGE_CONNECT_STATE.CONNECTING)
                {
                    return;
                }

                instance.Start(isForced);
            }
            else
            {
                GetInstance("pay");
                if (!object.Equals(null, instance))
                {
                    instance.Start(isForced);
                }
            }
        }
        /// <summary>
        /// 停止订阅
        /// </summary>
        public static void Stop()
        {
            if (object.Equals(null, instance))
            {
                return;
            }

            // An instance already marked DISCONNECTED is kept as it is rather than stopped and
            // discarded.
            if (instance.Status == E_MESSAGE_CONNECT_STATE.DISCONNECTED)
            {
                return;
            }

            instance.Status = E_MESSAGE_CONNECT_STATE.DISCONNECTED;
            instance.Stop();
            // Dropping the instance makes GetInstance build a new listener, with the current user
            // and settings, on the next Start.
            instance = null;
        }
        /// <summary>
        /// 获取订阅连接状态
        /// </summary>
        /// <returns></returns>
        public static E_MESSAGE_CONNECT_STATE GetStatus()
        {
            if (object.Equals(null, instance))
            {
                return E_MESSAGE_CONNECT_STATE.DISCONNECTED;
            }
            else
            {
                return instance.Status;
            }
        }

        /// <summary>
        /// 操作响应，目前只支持字符串类型的
        /// </summary>
        /// <param name="message"></param>
        public static void HandleMessage(object message)
        {
            // The argument arrives as an object because PaySignalRListener queues this method on
            // the thread pool with the message as its state.
            string messageStr = message.ToString().Trim();

            // A failed connection is reported to the log and the user; success only matters when a
            // payment is waiting for it.
            if (STATSU_CONN_FAIL == messageStr)
            {
                Log.WriteLog("无法连接到支付中心，请重试！");
                DesktopInterop.ShowMessage("无法连接到支付中心，请重试！");
            }
            else if (STATUS_CONN_SUCC == messageStr)
            {
                if (OrderToPay)
                {
                    OrderToPay = false;
                    RealPay();
                }
            }
            else if (!string.IsNullOrEmpty(messageStr))
            {
                OnReceivePayCallBack(messageStr);
            }
        }

        /// <summary>
        /// 支付回调订阅(receiveData)
        /// </summary>
        public delegate void ReceivePayCallBack(string receiveData);

        private static event ReceivePayCallBack ReceivePayCallEvent;
        /// <summary>
        /// 异步监听自定义事件
        /// </summary>
        /// <param name="callback"></param>
        public static void SetReceivePay(ReceivePayCallBack callback)
        {
            // Only the first callback is kept: while one is registered, later calls are ignored
            // rather than replacing it.
            if (object.Equals(null, ReceivePayCallEvent))
            {
                ReceivePayCallEvent += callback;
            }
        }
        /// <summary>
        /// 回调用户自定义事件
        /// </summary>
        /// <param name="message"></param>
        private static void OnReceivePayCallBack(string message)
        {
            if (!object.Equals(ReceivePayCallEvent, null))
            {
                ReceivePayCallEvent(message);
            }
        }

        /// <summary>
        /// 发起订阅收款请求
        /// </summary>
        public static void Pay()
        {
            // Example: with no instance yet, Pay creates and starts one, and the payment is sent
            // when STATUS_CONN_SUCC comes back; with a connected instance it is sent immediately.
            if (instance == null ||
                    instance.Status != E_MESSAGE_CONNECT_STATE.CONNECTED)
            {
                OrderToPay = true;
                Start();
            }
            else
            {
                RealPay();
            }
        }

        private static void RealPay()
        {
            // Sends whatever InitParm stored last, which is an empty string if InitParm was never
            // called.
            instance.Send(sendData);
            Log.WriteLog("发起支付，参数：" + sendData);
        }

        private static event ConnectionBlockHandler BlockEvent;
        public static void SetBlockNotifyEvent(ConnectionBlockHandler handler)
        {
            // Handlers accumulate; each call adds one more.
            BlockEvent += handler;
        }
        public static void OnBlockNotify()
        {
            if (!object.Equals(null, BlockEvent))
            {
                BlockEvent();
            }
        }

    }
}
