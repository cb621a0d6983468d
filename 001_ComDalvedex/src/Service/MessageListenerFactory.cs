/*
 * Keeps one cached listener per listener type and is the single place to start, stop and query
 * them and to dispatch what they receive. GetInstance builds a listener on first request and
 * caches it. Start only proceeds when this machine's serial number matches the configured binding,
 * and then starts the Mqtt listener in the cloud environment. Listeners call HandleMessage with
 * incoming data, which goes to the IMessageCallback set in the static constructor or by
 * SetMessageCallBack. Stop stops every cached listener and empties the cache, so the next
 * GetInstance builds fresh ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Dalvedex.Common;

namespace Com.Dalvedex.Service
{
    public class MessageListenerFactory
    {
        /// <summary>
        /// 处理消息回调类，比如服务端如果把socket客户端就是本地消息也发送的话这里要注意处理
        /// 如果要实现的话需要将之前写的MessageHandler声明的默认赋给它就行了
        /// </summary>
        private static IMessageCallback Callback = null;

        static MessageListenerFactory()
        {
            SetMessageCallBack(new MessageHandler());
        }

        public static void SetMessageCallBack(IMessageCallback callback)
        {
            Callback = callback;
        }

        private static SortedList<E_MESSAGE_LISTENER_TYPE, IMessageListener> listeners = new SortedList<E_MESSAGE_LISTENER_TYPE, IMessageListener>();

        private static object lockObject = new object();

        public static IMessageListener GetInstance(E_MESSAGE_LISTENER_TYPE type)
        {
            // Returns the cached listener when present; a failed construction is not cached, so a
            // later call tries again.
            if (listeners.ContainsKey(type)) return listeners[type];

            IMessageListener listener = null;
            try
            {
                if (type == E_MESSAGE_LISTENER_TYPE.SiganlR)
                {
                    listener = new SignalRListener("wx", Settings.MessageCenterUrl);
                }
                else if (type == E_MESSAGE_LISTENER_TYPE.Mqtt)
                {
                    listener = new MqttListenner();
                }
            }
            catch (Exception excep)
            {
                Log.WriteLog("MessageListenerFactory GetInstance():\r\n" + type.ToString() + "  " + excep.ToString());
                DesktopInterop.ShowMessage(type.ToString() + "初始化失败");
            }
            if (!object.Equals(null, listener))
            {
                listeners.Add(type, listener);
            }
            return listener;
        }

        public static void Start(bool isForced=false)
        {
            lock (lockObject)
            {
                string localBondString = Settings.GetSystemConfig("BindingWeiXinListener", "");
                // Proceeds only when BindingWeiXinListener is non-blank and equals the local
                // SerialNum, ignoring case; an unbound or differently bound machine starts
                // nothing.
                if (!(
                    !string.IsNullOrWhiteSpace(localBondString) 
                    &&
                    string.Equals(localBondString, Settings.GetLocalSetting<string>("SerialNum", ""), StringComparison.CurrentCultureIgnoreCase)
                    ))
                {
                    return;
                }

                if (Settings.GetRuntimeEnvironment == E_Runtime_Environment.Cloud
                    && Settings.GetSystemConfig("MqttListenerMode", "1") == "1")
                {
                    StartListener(E_MESSAGE_LISTENER_TYPE.Mqtt, isForced);
                }
            }
        }
        public static void StartListener(E_MESSAGE_LISTENER_TYPE type, bool isForced)
        {
            IMessageListener listener = GetInstance(type);
            if (!object.Equals(null, listener))
            {
                // A listener that is already connected or still connecting is left alone, so
                // repeated Start calls do not restart it.
                if (listener.Status == E_MESSAGE_CONNECT_STATE.CONNECTED ||
                    listener.Status == E_MESSAGE_CONNECT_STATE.CONNECTING)
                {
                    return;
                }

                listener.Start(isForced);
            }
        }
        public static void Stop()
        {
            lock (lockObject)
            {
                foreach (var item in listeners.Values)
                {
                    StopListener(item);
                }
                listeners.Clear();
            }
        }
        protected static void StopListener(IMessageListener listener)
        {
            // Status is set to DISCONNECTED before the transport is stopped, so GetStatus and
            // StartListener see it as stopped at once.
            listener.Status = E_MESSAGE_CONNECT_STATE.DISCONNECTED;
            listener.Stop();
        }

        public static E_MESSAGE_CONNECT_STATE GetStatus()
        {
            E_MESSAGE_CONNECT_STATE returnStatus = E_MESSAGE_CONNECT_STATE.DISCONNECTED;
            // Reports CONNECTED when the first listener examined is connected or has been out of
            // CONNECTED for under two minutes; e.g. a listener that dropped 90 seconds ago still
            // reports CONNECTED. Only listeners down two minutes or more fall through, and the
            // result is the status of the last such one, or DISCONNECTED when the cache is empty.
            IMessageListener[] listenerValues = listeners.Values.ToArray();

            foreach (var item in listenerValues)
            {
                try
                {
                    if (item.Status == E_MESSAGE_CONNECT_STATE.CONNECTED)
                    {
                        return E_MESSAGE_CONNECT_STATE.CONNECTED;
                    }
                    if (item.DisconnectedDuration.TotalMinutes >= 2)
                    {
                        returnStatus = item.Status;
                    }
                    else
                    {
                        return E_MESSAGE_CONNECT_STATE.CONNECTED;
                    }
                }
                catch { }
            }
            return returnStatus;
        }

        public static void InitMessageHandler()
        {
            if (Callback != null)
                Callback.Init();
        }

        public static void HandleMessage(ReceivedMessage message, E_MESSAGE_LISTENER_TYPE type)
        {
            // Messages whose data is blank after trimming are dropped before reaching the
            // callback.
            if (string.IsNullOrEmpty(message.Data.ToString().Trim()))
            {
                return;
            }
            if (!object.Equals(null, Callback))
            {
                Callback.HandleMessage(message, type);
            }
        }

        private static event ConnectionBlockHandler BlockEvent;
        /// <summary>
        /// Each call adds another handler; registering the same handler twice makes OnBlockNotify
        /// call it twice.
        /// </summary>
        public static void SetBlockNotifyEvent(ConnectionBlockHandler handler)
        {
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
