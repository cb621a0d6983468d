/*
 * Connects a SignalRClient to the listener base class. Client connect, disconnect and reconnecting
 * events set Status, and Start and Stop run the client. Received text is either handled as a
 * server control message or forwarded to MessageListenerFactory.HandleMessage. Control messages
 * from the current connection can stop all factory listeners, and an alert-block restarts them
 * when this machine's serial number is the bound one.
 */
using System;
using System.Threading;
using Com.Dalvedex.Common;

namespace Com.Dalvedex.Service
{
    /// <summary>
    /// SignalR消息侦听
    /// </summary>
    public class SignalRListener : BaseMessageListener
    {
        protected SignalRClient _client;

        public SignalRListener(string topic, string url)
        {
            ListenerType = E_MESSAGE_LISTENER_TYPE.SiganlR;

            // NewClient is virtual and called here, so a derived listener's override runs before
            // the derived constructor body; PaySignalRListener uses it to ask for a
            // multi-connection client.
            _client = NewClient(UserManager.CurrentStoreID, topic, url);
            _client.ConnectSuccessEvent += client_ConnectSuccessEvent;
            _client.DisconnectEvent += client_DisconnectEvent;
            _client.ReconnectingEvent += client_ReconnectingEvent;
            _client.ReceivedEvent += client_ReceivedEvent;
        }

        protected virtual SignalRClient NewClient(int storeID, string topic, string url)
        {
            return new SignalRClient(storeID, topic, url, false);
        }

        public override void Start(bool isForced)
        {
            if (!object.Equals(null, _client))
            {
                // Status becomes CONNECTING before the connect is queued, so the factories'
                // CONNECTED-or-CONNECTING check rejects another Start while this one is in flight.
                Status = E_MESSAGE_CONNECT_STATE.CONNECTING;
                ThreadPool.QueueUserWorkItem(o =>
                {
                    _client.ConnectAsync(isForced);
                });
            }
        }

        public override void Stop()
        {
            if (!object.Equals(null, _client))
            {
                _client.Stop();
            }
        }

        public override void Send(string data)
        {
            if (!object.Equals(null, _client))
            {
                _client.Send(data);
            }
        }

        protected virtual void client_ReceivedEvent(object sender, string message)
        {
            try
            {
                SignalRClient senderClient = sender as SignalRClient;
                if (object.Equals(null, senderClient))
                {
                    return;
                }
                if (object.Equals(null, _client))
                {
                    return;
                }

                // Control strings are acted on only when they come from the current connection;
                // from any other connection they are swallowed below.
                if (string.Equals(senderClient.ConnectionID, _client.ConnectionID))
                {
                    if (string.Equals("STATUS_CONN_ALERT_BLOCK", message))
                    {
                        Log.WriteLog(_client.ListenerName + "： _client_ReceivedEvent():STATUS_CONN_ALERT_BLOCK");
                        if (!object.Equals(null, _client))
                        {
                            MessageListenerFactory.Stop();
                            Log.WriteLog(_client.ListenerName + "： _client_ReceivedEvent():已存在其它连接,停止侦听");

                            // After stopping, the listeners are restarted with a forced connection
                            // only if the bound serial number matches the local SerialNum,
                            // ignoring case.
                            string serialNum = Settings.GetSerialNumOfBindedListenner();
                            if (!string.IsNullOrWhiteSpace(serialNum)
                                && string.Equals(serialNum, Settings.GetLocalSetting<string>("SerialNum", ""), StringComparison.CurrentCultureIgnoreCase))
                            {
                                Log.WriteLog(_client.ListenerName + "：已锁定，自动启动侦听");
                                MessageListenerFactory.Start(true);
                            }
                            return;
                        }
                    }
                    else if (string.Equals("STATUS_CONN_BLOCK", message))
                    {
                        Log.WriteLog("SignalRListener _client_ReceivedEvent():STATUS_CONN_BLOCK");
                        if (!object.Equals(null, _client))
                        {
                            // A plain block stops every factory listener and leaves them stopped.
                            MessageListenerFactory.Stop();
                            Log.WriteLog(_client.ListenerName + "：SignalRClient _client_ReceivedEvent():阻塞");
                            return;
                        }
                    }
                    else if (string.Equals("STATUS_CONN_SUCC", message))
                    {
                        return;
                    }
                }
                else if (string.Equals("STATUS_CONN_ALERT_BLOCK", message)
                    || string.Equals("STATUS_CONN_BLOCK", message)
                    || string.Equals("STATUS_CONN_SUCC", message))
                {
                    return;
                }

                // Every other message, from this connection or another, is handed to the factory
                // on the thread pool as MessageType 1.
                ThreadPool.QueueUserWorkItem(o =>
                {
                    MessageListenerFactory.HandleMessage(new ReceivedMessage() { MessageType = 1, Data = message }, E_MESSAGE_LISTENER_TYPE.SiganlR);
                });
            }
            catch { }
        }
    }
}
