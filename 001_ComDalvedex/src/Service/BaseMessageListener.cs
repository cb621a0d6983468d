/*
 * Tracks a message listener's connection state and how long it has been out of the CONNECTED
 * state, and leaves the actual transport to subclasses through Start, Stop and Send. Subclasses
 * route their client's connect, disconnect and reconnecting callbacks into the Status setter. That
 * setter records when the listener first left CONNECTED and raises a shared static event for
 * listeners other than the Mqtt type.
 */
using System;
using Com.Dalvedex.Common;

namespace Com.Dalvedex.Service
{
    /// <summary>
    /// 异步响应本地消息基类
    /// </summary>
    public abstract class BaseMessageListener : IMessageListener
    {

        public delegate void ConnectStatusChangedEventHandler(E_MESSAGE_CONNECT_STATE status);
        /// <summary>
        /// 异步相应本地消息委托
        /// </summary>
        public static event ConnectStatusChangedEventHandler ConnectChangedEvent;

        protected E_MESSAGE_CONNECT_STATE _mStatus;

        public E_MESSAGE_CONNECT_STATE Status
        {
            get
            {
                return _mStatus;
            }
            set
            {
                // Only real changes are processed; setting the same value again neither moves the
                // timestamp nor raises the event.
                if (_mStatus != value)
                {
                    _mStatus = value;

                    if (_mStatus != E_MESSAGE_CONNECT_STATE.CONNECTED)
                    {
                        // The timestamp is set only on the first move away from CONNECTED. For
                        // example, CONNECTED, then CONNECTING, then DISCONNECTED keeps the time of
                        // the CONNECTING change.
                        if (!_isDisconnected)
                        {
                            _isDisconnected = true;
                            _disconnectedChangedTime = DateTime.Now;
                        }
                    }
                    else
                    {
                        _isDisconnected = false;
                    }

                    if (!object.Equals(null, ConnectChangedEvent)
                        && ListenerType != E_MESSAGE_LISTENER_TYPE.Mqtt)
                    {
                        ConnectChangedEvent(_mStatus);
                    }
                }
            }
        }

        protected DateTime _disconnectedChangedTime;
        protected bool _isDisconnected = false;

        /// <summary>
        /// GetStatus in MessageListenerFactory compares this with two minutes to decide whether a
        /// drop is still reported as connected.
        /// </summary>
        public TimeSpan DisconnectedDuration
        {
            get
            {
                if (_mStatus == E_MESSAGE_CONNECT_STATE.CONNECTED ||
                    object.Equals(null, _disconnectedChangedTime))
                {
                    return TimeSpan.Zero;
                }
                else
                {
                    return DateTime.Now - _disconnectedChangedTime;
                }
            }
        }

        public E_MESSAGE_LISTENER_TYPE ListenerType { get; set; }

        public BaseMessageListener()
        {
        }

        protected void client_ReconnectingEvent(object sender)
        {
            Status = E_MESSAGE_CONNECT_STATE.CONNECTING;
        }

        protected void client_DisconnectEvent(object sender)
        {
            Status = E_MESSAGE_CONNECT_STATE.DISCONNECTED;
        }

        protected void client_ConnectSuccessEvent(object sender)
        {
            Status = E_MESSAGE_CONNECT_STATE.CONNECTED;
        }

        public abstract void Start(bool isForced);

        public abstract void Stop();

        public abstract void Send(string data);
    }
}
