/*
 * Wraps a ClientWebSocket that keeps reconnecting until it is stopped, together with generic
 * request and response envelopes for its messages. Start loops in Connect, waiting between failed
 * attempts, until a connection opens. ReceiveMessages then runs on its own thread, joins the parts
 * of each message and raises events. When the server closes the connection or a receive fails,
 * that thread raises OnDisconnected and calls Connect again, which starts a fresh receive thread.
 * The shared _isRunning flag, cleared by Stop, ends every retry path.
 */
using System;
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.IO;
using System.Text;
using System.Threading;

namespace Com.Dalvedex.Business.Service.AI
{
    public class WebSocketClient
    {
        public static string ECODE_SUCCESS = "00000";
        public static string ECODE_FAIL = "00001";
        public static string ECODE_NOT_FOUND = "00400";
        private ClientWebSocket _clientWebSocket;
        private Uri _serverUri;
        private int _reconnectDelay;
        private bool _isRunning;
        private Thread _receiveThread;

        public event Action<string> OnMessageReceived;
        public event Action OnConnected;
        public event Action OnDisconnected;

        /// <summary>
        /// reconnectDelay is passed to Thread.Sleep, so it is in milliseconds: the default 5000
        /// waits five seconds between attempts. A malformed uri makes the Uri constructor throw
        /// here.
        /// </summary>
        public WebSocketClient(string uri, int reconnectDelay = 5000)
        {
            _serverUri = new Uri(uri);
            _reconnectDelay = reconnectDelay;
            _clientWebSocket = new ClientWebSocket();
        }

        /// <summary>
        /// Blocks the calling thread until a connection opens, or until another thread calls Stop.
        /// </summary>
        public void Start()
        {
            _isRunning = true;
            Connect();
        }

        public void Stop()
        {
            // The flag is cleared first so that a receive thread failing during the close does not
            // start a new connection.
            _isRunning = false;
            if (_clientWebSocket.State == System.Net.WebSockets.WebSocketState.Open)
            {
                _clientWebSocket.CloseAsync(System.Net.WebSockets.WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).Wait();
            }
            // Waits for the receive thread to finish its current loop before returning.
            _receiveThread?.Join();
        }

        private void Connect()
        {
            while (_isRunning)
            {
                try
                {
                    // A new socket is made for each attempt because a ClientWebSocket can only be
                    // connected once.
                    _clientWebSocket = new ClientWebSocket();
                    _clientWebSocket.ConnectAsync(_serverUri, CancellationToken.None).Wait();
                    OnConnected?.Invoke();

                    _receiveThread = new Thread(ReceiveMessages);
                    _receiveThread.Start();
                    // The loop ends only after the receive thread has started, so failed attempts
                    // fall through to the retry delay.
                    break;
                }
                catch (AggregateException aggEx)
                {
                    // Wait wraps connect failures in an AggregateException, so each inner error is
                    // logged separately.
                    foreach (var ex in aggEx.InnerExceptions)
                    {
                        Console.WriteLine("连接时出现异常: " + ex.Message);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("未处理的异常: " + ex.Message);
                }

                // The check is repeated so that Stop during an attempt ends the loop without
                // waiting out the delay.
                if (_isRunning)
                {
                    Thread.Sleep(_reconnectDelay);
                    Console.WriteLine("尝试重新连接...");
                }
            }
        }

        public void SendMessage(string message)
        {
            // When the socket is not open the message is only logged, and is neither queued nor
            // resent.
            if (_clientWebSocket.State == System.Net.WebSockets.WebSocketState.Open)
            {
                var bytes = Encoding.UTF8.GetBytes(message);
                // The whole string is sent as one final Text frame.
                _clientWebSocket.SendAsync(new ArraySegment<byte>(bytes), System.Net.WebSockets.WebSocketMessageType.Text, true, CancellationToken.None).Wait();
            }
            else
            {
                Console.WriteLine("无法发送消息，WebSocket 未连接");
            }
        }

        private void ReceiveMessages()
        {
            try
            {
                while (_clientWebSocket.State == System.Net.WebSockets.WebSocketState.Open)
                {
                    // Each read returns at most 1024 bytes; reads are gathered until EndOfMessage,
                    // so a longer text message is delivered whole and decoded in one piece.
                    var buffer = new byte[1024];
                    // Result blocks this thread until a frame arrives, so this thread only ever
                    // reads.
                    var result = _clientWebSocket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).Result;
                    var stream = new MemoryStream();
                    stream.Write(buffer, 0, result.Count);
                    while (!result.EndOfMessage)
                    {
                        result = _clientWebSocket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).Result;
                        stream.Write(buffer, 0, result.Count);
                    }

                    // Binary messages are read in full but raise no event.
                    if (result.MessageType == System.Net.WebSockets.WebSocketMessageType.Text)
                    {
                        var receivedMessage = Encoding.UTF8.GetString(stream.ToArray());
                        OnMessageReceived?.Invoke(receivedMessage);
                    }
                    else if (result.MessageType == System.Net.WebSockets.WebSocketMessageType.Close)
                    {
                        Console.WriteLine("服务器请求关闭连接。");
                        _clientWebSocket.CloseAsync(System.Net.WebSockets.WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).Wait();
                        OnDisconnected?.Invoke();
                        // Connect runs on this receive thread and starts a new one, after which
                        // this thread leaves through the break.
                        AttemptReconnect();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one inside an event handler, ends this thread and leads
                // to a reconnect.
                Console.WriteLine("接收消息时发生异常: " + ex.Message);
                OnDisconnected?.Invoke();
                AttemptReconnect();
            }
        }

        private void AttemptReconnect()
        {
            // Does nothing once Stop has cleared the flag.
            if (_isRunning)
            {
                Console.WriteLine("连接断开，尝试重新连接...");
                Thread.Sleep(_reconnectDelay);
                Connect();
            }
        }
    }

    /// <summary>
    /// Request envelope: cmd selects the operation and data carries a payload of any type.
    /// </summary>
    public class WSRequest<T>
    {
        public int cmd { get; set; }
        public T data { get; set; }
    }

    /// <summary>
    /// Response envelope: code and message report the outcome alongside cmd and the typed payload.
    /// </summary>
    public class WSResponse<T>
    {
        public int cmd { get; set; }
        public string code { get; set; }
        public string message { get; set; }
        public T data { get; set; }
    }
}
