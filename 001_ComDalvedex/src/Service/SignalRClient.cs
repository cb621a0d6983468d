/*
 * Wraps one SignalR connection for a store and topic, keeps it alive with its own heartbeat and
 * reconnect loop, and raises events for connection changes and received text. ConnectAsync builds
 * the connection on first use and starts it. State changes then drive OnConnectSuccess, which
 * starts the heartbeat timer, and OnDisconnect, after which Reconnect waits for the local network
 * and calls ConnectAsync again unless Stop was called. The timer sends BEATHEART and disconnects
 * when no reply has come within the configured minutes, which in turn leads to the reconnect path.
 * Calls that touch the connection are serialized on lockObj.
 */
using System;
using System.Threading;
using Microsoft.AspNet.SignalR.Client;
using Com.Dalvedex.Common;
using System.Threading.Tasks;

namespace Com.Dalvedex.Service
{
    public class SignalRClient
    {
        private string _url = "";
        private string _param = "";
        private int _storeID = 0;
        private string _topic = "";

        private Connection _connection { get; set; }
        /// <summary>
        /// Set by Stop to mark a manual shutdown, so the Disconnected state change does not start
        /// Reconnect; BuildConnection clears it.
        /// </summary>
        private bool _connectStop = false;

        public string ListenerName { get; set; }

        public string ConnectionID
        {
            get
            {
                // Returns an empty string when there is no connection or reading the ID throws, so
                // callers can compare IDs without checks.
                if (object.Equals(null, _connection))
                {
                    return "";
                }
                string connectionID = "";
                try
                {
                    connectionID = _connection.ConnectionId;
                }
                catch { }
                return connectionID;
            }
        }

        readonly object lockObj = new object();

        readonly object lockTimerObj = new object();

        System.Timers.Timer _tmrHeart;

        /// <summary>
        /// Time of the last BEATHEART reply or successful connect; the timer compares it with
        /// _heartReconnectMinutes.
        /// </summary>
        System.DateTime _HeartTime;
        /// <summary>
        /// 心跳计数间隔（秒）
        /// </summary>
        private int _heartInterval = 20;
        /// <summary>
        /// 考虑此时间内没收到心跳包，重连
        /// </summary>
        private int _heartReconnectMinutes = 2;
        /// <summary>
        /// 断线重连间隔
        /// </summary>
        private int _reconnectInterval = 10;
        /// <summary>
        /// 单次最大重连间隔（秒）
        /// </summary>
        private int _maxReconnectInterval = 60;
        /// <summary>
        /// 为true时，在连接自动重连时断开连接，改由断线重连处理
        /// </summary>
        private bool _isStopWhenAutoReconnect = true;
        /// <summary>
        /// 心跳状态改变消息通知间隔（分钟）
        /// </summary>
        private int _heartChangedNotifyInterval = 5;

        /// <summary>
        /// 最近一次连接时间
        /// </summary>
        private DateTime _latestConnectTime;
        /// <summary>
        /// 最近一次断开连接时间
        /// </summary>
        private DateTime _latestDisconnectTime;
        /// <summary>
        /// 最近一次断开连接的连接ID
        /// </summary>
        private string _disconnectConnectionID;

        #region 行为方法

        public delegate void ConnectionEventHandler(object sender);

        /// <summary>
        /// 连接成功事件
        /// </summary>
        public event ConnectionEventHandler ConnectSuccessEvent;
        /// <summary>
        /// 连接断开事件
        /// </summary>
        public event ConnectionEventHandler DisconnectEvent;
        /// <summary>
        /// 断线重连事件
        /// </summary>
        public event ConnectionEventHandler ReconnectingEvent;
        /// <summary>
        /// 重连成功事件
        /// </summary>
        public event ConnectionEventHandler ReconnectedEvent;

        public delegate void ReceivedEventHandler(object sender, string message);
        /// <summary>
        /// 收到消息事件
        /// </summary>
        public event ReceivedEventHandler ReceivedEvent;

        public delegate void BeatHeartStatusEventHandler(object sender, bool isReconnected, DateTime lastTime);
        /// <summary>
        /// 心跳状态改变时通知
        /// </summary>
        public static event BeatHeartStatusEventHandler BeatHeartStatusChangedEvent;


        #endregion 行为方法

        public SignalRClient(int storeID, string topic, string url, bool isMulty = false)
        {
            ListenerName = "SignalR(" + topic + ")";

            _storeID = storeID;
            _topic = topic;
            _url = url;
            // Example: storeID 12, topic "pay" and isMulty true give StoreID=12&Type=pay&Multi=1;
            // BuildConnection later appends &IsForce=0 or &IsForce=1.
            _param = "StoreID=" + _storeID.ToString() + "&Type=" + _topic + (isMulty ? "&Multi=1" : "");

            // Starting an hour back keeps the 10-second connect guard and the 20-second disconnect
            // guard from blocking the first connect and disconnect.
            _latestConnectTime = DateTime.Now.AddHours(-1);
            _latestDisconnectTime = DateTime.Now.AddHours(-1);

            // Must run before the timer is created, since the timer interval uses the configured
            // _heartInterval; with the default of 20 it is 20000 ms.
            InitSystemParams();

            // The static event is process-wide, so this marks every unobserved task exception as
            // observed, and each new client adds one more subscription.
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

            _tmrHeart = new System.Timers.Timer(_heartInterval * 1000);
            _tmrHeart.Elapsed += _tmrHeart_Elapsed;
        }
        private void InitSystemParams()
        {
            string MessageListenerParams = Settings.GetSystemConfig("MessageListenerParams", "");
            // Without MessageListenerParams only ReconnectInterval is read, default 10 seconds.
            if (string.IsNullOrEmpty(MessageListenerParams))
            {
                string reconnectInterval = Settings.GetSystemConfig("ReconnectInterval", "10");
                if (!string.IsNullOrWhiteSpace(reconnectInterval))
                {
                    _reconnectInterval = int.Parse(reconnectInterval);
                }
                return;
            }
            // Expected order: heartbeat seconds, heartbeat-timeout minutes, reconnect seconds,
            // maximum reconnect seconds, 1 to stop on auto-reconnect, heartbeat-notify minutes.
            // Parsing stops at the first missing or bad value, which keeps the values already
            // parsed and the defaults for the rest; e.g. "30,3,15" sets the first three and leaves
            // the last three at their defaults.
            string[] ps = MessageListenerParams.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                _heartInterval = int.Parse(ps[0]);
                _heartReconnectMinutes = int.Parse(ps[1]);
                _reconnectInterval = int.Parse(ps[2]);
                _maxReconnectInterval = int.Parse(ps[3]);
                _isStopWhenAutoReconnect = int.Parse(ps[4]) == 1;
                _heartChangedNotifyInterval = int.Parse(ps[5]);
            }
            catch
            {
            }
        }

        bool _isInTimer = false;
        private void _tmrHeart_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Skips a tick while the previous one is still running, since a slow Send or
            // Disconnect can outlast the timer interval.
            lock (lockTimerObj)
            {
                if (_isInTimer) return;
                _isInTimer = true;
            }

            try
            {
                lock (lockObj)
                {
                    if (object.Equals(null, _connection) || _connection.State != ConnectionState.Connected)
                    {
                        return;
                    }
                    // No heartbeat is sent or checked within 10 seconds of connecting.
                    if (_latestConnectTime.AddSeconds(10).CompareTo(DateTime.Now) >= 0)
                    {
                        return;
                    }

                    if (!object.Equals(null, _HeartTime))
                    {
                        // Example: with the default 2 minutes and the last reply 130 seconds ago,
                        // the connection is dropped; the resulting Disconnected state change
                        // starts Reconnect.
                        if (DateTime.Now.CompareTo(_HeartTime.AddMinutes(_heartReconnectMinutes)) > 0)
                        {
                            Log.WriteLog(ListenerName + "：" + _heartReconnectMinutes + "分钟以上未收到心跳包回复，重启连接");
                            Disconnect();
                            return;
                        }
                    }

                    // The send is not awaited; the reply arrives through OnReceived, which
                    // refreshes _HeartTime.
                    _connection.Send("BEATHEART");
                }
            }
            catch (Exception excep)
            {
                Log.WriteLog(ListenerName + "：SignalRClient _tmrHeart_Elapsed:\r\n" + excep);
            }
            finally
            {
                _isInTimer = false;
            }
        }

        #region 成员方法
        protected void OnConnectSuccess()
        {
            if (!object.Equals(null, ConnectSuccessEvent))
            {
                ConnectSuccessEvent(this);
            }

            if (!_tmrHeart.Enabled)
            {
                _tmrHeart.Start();
            }
            // Resetting the heartbeat time here starts the timeout window afresh, so a time left
            // from before the drop cannot cause a disconnect on the first tick.
            _HeartTime = DateTime.Now;
        }
        protected void OnDisconnect()
        {
            // The timer is stopped first so no heartbeat runs against a connection that is going
            // down.
            _tmrHeart.Stop();
            if (!object.Equals(null, DisconnectEvent))
            {
                DisconnectEvent(this);
            }
        }
        protected void OnReconnecting()
        {
            if (!object.Equals(null, ReconnectingEvent))
            {
                ReconnectingEvent(this);
            }

            lock (lockObj)
            {
                // When enabled, SignalR's own reconnect attempt is cut short by disconnecting,
                // which leaves recovery to Reconnect through the Disconnected state change.
                if (_isStopWhenAutoReconnect)
                {
                    Disconnect();
                }
            }
        }
        protected void OnReconnected()
        {
            if (!object.Equals(null, ReconnectedEvent))
            {
                ReconnectedEvent(this);
            }
        }
        protected void OnReceived(string message)
        {
            // Heartbeat replies only refresh _HeartTime and are never passed to ReceivedEvent
            // subscribers.
            if (string.Equals(message, "BEATHEART"))
            {
                _HeartTime = DateTime.Now;
                return;
            }

            if (!object.Equals(null, ReceivedEvent))
            {
                ReceivedEvent(this, message);
            }
        }

        /// <summary>
        /// Raised with true on every connect, and with false when a drop follows more than
        /// _heartChangedNotifyInterval minutes without a heartbeat; all clients share the
        /// subscribers because the event is static.
        /// </summary>
        protected void OnBeatHeartChanged(bool isConnected)
        {
            if (!object.Equals(null, BeatHeartStatusChangedEvent))
            {
                BeatHeartStatusChangedEvent(this, isConnected, _HeartTime);
            }
        }

        #endregion 成员方法
        private static void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            e.SetObserved();
        }

        bool isReConnect = false;

        #region 连接管理
        public void ConnectAsync(bool isForced = false)
        {
            // A client without a URL or query parameters never connects.
            if (string.IsNullOrEmpty(_url.Trim()) || string.IsNullOrEmpty(_param.Trim()))
            {
                return;
            }

            lock (lockObj)
            {
                try
                {
                    if (object.Equals(null, _connection))
                    {
                        BuildConnection(isForced);
                    }
                    else
                    {
                        if (_connection.State == ConnectionState.Connected)
                        {
                            // A connection made less than 10 seconds ago is left untouched.
                            if (_latestConnectTime.AddSeconds(10).CompareTo(DateTime.Now) >= 0)
                            {
                                Log.WriteLog(ListenerName + "：离上次消息侦听连接时间小于10s");
                                return;
                            }
                        }

                        // The IsForce flag is fixed in the query string when the connection is
                        // built, so a change in isForced means disconnecting and building a new
                        // connection; e.g. an existing IsForce=0 connection asked for isForced
                        // true is rebuilt with IsForce=1.
                        if (_connection.QueryString.Contains("IsForce=1") != isForced)
                        {
                            //状态发生改变，重置连接
                            Log.WriteLog(ListenerName + "：" + _connection.QueryString);

                            Disconnect();
                            BuildConnection(isForced);
                        }
                    }

                    // Only a fully Disconnected connection is started; one that is connecting,
                    // reconnecting or connected is left as it is.
                    if (_connection.State != ConnectionState.Disconnected)
                    {
                        return;
                    }

                    Log.WriteLog(ListenerName + "：消息侦听Start");
                    // Blocks for at most 10 seconds; a start still running after that finishes
                    // later and is reported through StateChanged.
                    _connection.Start().Wait(10000);
                    Log.WriteLog(ListenerName + "：消息侦听Start End");
                }
                catch (AggregateException)
                {
                    #region 已知连接异常

                    //不处理
                    #endregion
                }
                catch (OperationCanceledException)
                {
                    #region 已知连接异常

                    //不处理
                    #endregion
                }
                catch (Exception excep)
                {
                    Log.WriteLog(ListenerName + "：SignalRClient ConnectAsync():\r\n" + excep);
                }
            }

        }

        private void BuildConnection(bool isForced)
        {
            // Clearing the stop flag lets a client that was stopped earlier reconnect
            // automatically again once rebuilt.
            _connectStop = false;
            _connection = new Connection(_url,
                _param + "&IsForce=" + (isForced ? 1 : 0));
            _connection.Closed += Connection_Closed;
            _connection.Received += Connection_Received;
            _connection.Reconnecting += Connection_Reconnecting;
            _connection.Reconnected += Connection_Reconnected;
            _connection.StateChanged += Connection_StateChanged;

            _connection.Error += Connection_Error;
        }
        #endregion 连接管理

        #region 连接状态改变事件
        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="data"></param>
        public void Send(string data)
        {
            lock (lockObj)
            {
                try
                {
                    if (!object.Equals(null, _connection))
                    {
                        // Data sent while not connected is dropped without error; a send waits up
                        // to 5 seconds.
                        if (_connection.State == ConnectionState.Connected)
                        {
                            _connection.Send(data).Wait(5000);
                        }
                    }
                }
                catch (Exception excep)
                {
                    Log.WriteLog(ListenerName + "：SignalRClient send():\r\n" + excep);
                }
            }
        }

        private void Connection_Error(Exception obj)
        {
        }
        private void Connection_Reconnecting()
        {
            Log.WriteLog(ListenerName + "：消息侦听重连中");

            OnReconnecting();
        }
        private void Connection_Reconnected()
        {
            Log.WriteLog(ListenerName + "：消息侦听重连成功");
            OnReconnected();
        }
        private void Connection_StateChanged(StateChange obj)
        {
            if (obj.NewState.Equals(ConnectionState.Connected))
            {
                Log.WriteLog(ListenerName + "：消息侦听connected");

                // Recorded before OnConnectSuccess so the 10-second guards in ConnectAsync and the
                // timer count from this connect.
                _latestConnectTime = DateTime.Now;
                OnConnectSuccess();
                OnBeatHeartChanged(true);
            }
            else if (obj.NewState.Equals(ConnectionState.Disconnected))
            {
                Log.WriteLog(ListenerName + "：消息侦听disconnected");

                OnDisconnect();

                //是否手动关闭

                if (!_connectStop)
                {
                    // After an unplanned drop, subscribers hear of a lost heartbeat only if the
                    // last one is more than _heartChangedNotifyInterval minutes old, 5 by default.
                    if (!object.Equals(null, _HeartTime))
                    {
                        if (DateTime.Now.CompareTo(_HeartTime.AddMinutes(_heartChangedNotifyInterval)) > 0)
                        {
                            OnBeatHeartChanged(false);
                        }
                    }

                    Log.WriteLog(ListenerName + "：消息侦听Reconnect");

                    // Reconnect runs on the thread that raised the state change and may sleep
                    // there for whole reconnect intervals.
                    Reconnect();
                }
            }
        }

        private void Reconnect()
        {
            lock (lockObj)
            {
                // The isReConnect flag lets only one reconnect loop run at a time; later calls
                // return at once.
                if (isReConnect)
                {
                    return;
                }
                isReConnect = true;
            }

            if (_connection.State == ConnectionState.Connected)
            {
                isReConnect = false;
                return;
            }

            // Waits in steps of _reconnectInterval seconds until the connection comes back or the
            // local network is reported up. For example, with 10 seconds and the network back
            // after 25, the checks at 10 and 20 keep waiting and the check at 30 breaks out.
            while (!object.Equals(null, _connection) && _connection.State == ConnectionState.Disconnected)
            {
                Thread.Sleep(_reconnectInterval * 1000);

                if (_connection.State == ConnectionState.Connected)
                {
                    isReConnect = false;
                    return;
                }

                if (IsNetConnected())
                {
                    break;
                }
            }

            isReConnect = false;
            if (_connectStop)
            {
                return;
            }
            // The new attempt always asks for a forced connection and runs on the thread pool, so
            // ConnectAsync rebuilds a connection that was not forced.
            ThreadPool.QueueUserWorkItem(o =>
            {
                ConnectAsync(true);
            });
        }

        private void Connection_Received(string obj)
        {
            OnReceived(obj);
        }
        private void Connection_Closed()
        {
        }
        #endregion 连接状态改变事件

        #region 断开连接管理
        /// <summary>
        /// 手动断开连接
        /// </summary>
        public void Stop()
        {
            // Later calls are ignored until BuildConnection clears the flag.
            if (_connectStop)
            {
                return;
            }
            // Set before disconnecting so the Disconnected state change does not start Reconnect.
            _connectStop = true;

            lock (lockObj)
            {
                Disconnect();
            }
        }

        public void Disconnect()
        {
            if (!object.Equals(null, _connection))
            {
                // Nothing happens without a connection or when it is already disconnected.
                if (_connection.State == ConnectionState.Disconnected)
                {
                    return;
                }

                try
                {
                    // A second disconnect of the same connection ID within 20 seconds is skipped,
                    // for example when the heartbeat timeout and OnReconnecting both act on one
                    // connection.
                    if (_latestDisconnectTime.AddSeconds(20).CompareTo(DateTime.Now) >= 0
                        && string.Equals(_disconnectConnectionID, _connection.ConnectionId))
                    {
                        Log.WriteLog(ListenerName + "：离上次断开侦听时间小于20s");
                        return;
                    }

                    _latestDisconnectTime = DateTime.Now;
                    _disconnectConnectionID = _connection.ConnectionId;

                    // Stop gets a 10-second timeout and the caller waits at most 20 seconds. The
                    // continuation only runs when the stop task faults, and it reads the exception
                    // so that it is observed. Otherwise the continuation is canceled and Wait
                    // throws an AggregateException, which is ignored below.
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            _connection.Stop(new TimeSpan(0, 0, 10));
                        }
                        catch (Exception)
                        {

                        }
                    }).ContinueWith(t =>
                    {
                        var ex = t.Exception;
                    }, TaskContinuationOptions.OnlyOnFaulted).Wait(20000);
                }
                catch (AggregateException)
                {
                    #region 已知连接异常

                    //不处理
                    #endregion
                }
                catch (OperationCanceledException)
                {
                    #region 已知连接异常

                    //不处理
                    #endregion
                }
                catch (Exception excep)
                {
                    Log.WriteLog(ListenerName + "：SignalRClient Disconnect():\r\n" + excep);
                }
            }
        }
        #endregion 断开连接管理

        /// <summary>
        /// Reconnect uses this to decide when the local network is back and a new attempt is worth
        /// making.
        /// </summary>
        protected bool IsNetConnected()
        {
            return CommonTool.LocalConnectionStatus();
        }
    }
}
