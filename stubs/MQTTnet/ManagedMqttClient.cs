// Stands in for MQTTnet v4's managed client (MQTTnet.Extensions.ManagedClient, not served for net48): a small MQTT 3.1.1 client over TcpClient that keeps the connection up, re-subscribes after reconnecting and sends queued messages.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet.Client;
using MQTTnet.Extensions.ManagedClient;
using MQTTnet.Packets;
using MQTTnet.Protocol;

namespace MQTTnet
{
    public class MqttFactory
    {
        public IManagedMqttClient CreateManagedMqttClient()
        {
            return new ManagedMqttClient();
        }
    }
}

namespace MQTTnet.Extensions.ManagedClient
{
    public class ManagedMqttClientOptions
    {
        public MqttClientOptions ClientOptions { get; set; }
        /// <summary>
        /// 断线或连接失败后，等待多久再重连
        /// </summary>
        public TimeSpan AutoReconnectDelay { get; set; } = TimeSpan.FromSeconds(5);
    }

    public class ManagedMqttClientOptionsBuilder
    {
        private readonly ManagedMqttClientOptions options = new ManagedMqttClientOptions();

        public ManagedMqttClientOptionsBuilder WithAutoReconnectDelay(TimeSpan delay)
        {
            options.AutoReconnectDelay = delay;
            return this;
        }

        public ManagedMqttClientOptionsBuilder WithClientOptions(MqttClientOptions clientOptions)
        {
            options.ClientOptions = clientOptions;
            return this;
        }

        public ManagedMqttClientOptions Build()
        {
            if (options.ClientOptions == null)
            {
                throw new InvalidOperationException("MQTT 未设置客户端参数");
            }
            return options;
        }
    }

    public interface IManagedMqttClient
    {
        bool IsConnected { get; }
        event Func<MqttClientConnectedEventArgs, Task> ConnectedAsync;
        event Func<MqttClientDisconnectedEventArgs, Task> DisconnectedAsync;
        event Func<EventArgs, Task> ConnectionStateChangedAsync;
        event Func<MqttApplicationMessageReceivedEventArgs, Task> ApplicationMessageReceivedAsync;
        Task StartAsync(ManagedMqttClientOptions options);
        Task StopAsync(bool cleanDisconnect = true);
        Task SubscribeAsync(IEnumerable<MqttTopicFilter> topicFilters);
        Task EnqueueAsync(MqttApplicationMessage applicationMessage);
    }

    /// <summary>
    /// 托管客户端：StartAsync 后在后台保持连接（断开后按 AutoReconnectDelay 重连），
    /// 订阅和待发消息在连上后发出；事件在后台线程上触发。
    /// </summary>
    public class ManagedMqttClient : IManagedMqttClient
    {
        private static readonly string[] refusedReasons = { "", "不支持的协议版本", "客户端标识被拒绝", "服务不可用", "用户名或密码错误", "未授权" };

        private readonly object startLock = new object();
        private readonly object writeLock = new object();
        private readonly ConcurrentQueue<MqttApplicationMessage> outgoing = new ConcurrentQueue<MqttApplicationMessage>();
        private readonly Dictionary<string, MqttTopicFilter> subscriptions = new Dictionary<string, MqttTopicFilter>();
        private readonly List<MqttTopicFilter> newSubscriptions = new List<MqttTopicFilter>();
        private readonly SemaphoreSlim signal = new SemaphoreSlim(0);
        private ManagedMqttClientOptions options;
        private CancellationTokenSource stopSource;
        private Task loopTask;
        private bool cleanDisconnect;
        private bool resubscribeAll;
        private TcpClient tcpClient;
        private NetworkStream stream;
        private Exception connectionError;
        private volatile bool connected;
        private DateTime lastPing;
        private DateTime lastReceived;
        private int packetId;

        public event Func<MqttClientConnectedEventArgs, Task> ConnectedAsync;
        public event Func<MqttClientDisconnectedEventArgs, Task> DisconnectedAsync;
        public event Func<EventArgs, Task> ConnectionStateChangedAsync;
        public event Func<MqttApplicationMessageReceivedEventArgs, Task> ApplicationMessageReceivedAsync;

        public bool IsConnected
        {
            get { return connected; }
        }

        public Task StartAsync(ManagedMqttClientOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }
            lock (startLock)
            {
                if (stopSource != null)
                {
                    return Task.FromException(new InvalidOperationException("The managed client is already started."));
                }
                this.options = options;
                stopSource = new CancellationTokenSource();
                CancellationToken token = stopSource.Token;
                loopTask = Task.Run(() => MaintainConnectionAsync(token));
            }
            return Task.CompletedTask;
        }

        public Task StopAsync(bool cleanDisconnect = true)
        {
            lock (startLock)
            {
                if (stopSource == null)
                {
                    return Task.CompletedTask;
                }
                this.cleanDisconnect = cleanDisconnect;
                stopSource.Cancel();
                stopSource = null;
                signal.Release();
                return loopTask;
            }
        }

        public Task SubscribeAsync(IEnumerable<MqttTopicFilter> topicFilters)
        {
            lock (subscriptions)
            {
                foreach (MqttTopicFilter filter in topicFilters)
                {
                    subscriptions[filter.Topic] = filter;
                    newSubscriptions.Add(filter);
                }
            }
            signal.Release();
            return Task.CompletedTask;
        }

        public Task EnqueueAsync(MqttApplicationMessage applicationMessage)
        {
            outgoing.Enqueue(applicationMessage ?? throw new ArgumentNullException(nameof(applicationMessage)));
            signal.Release();
            return Task.CompletedTask;
        }

        private async Task MaintainConnectionAsync(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                if (!connected)
                {
                    MqttClientConnectResult result;
                    try
                    {
                        result = Connect(token);
                    }
                    catch (Exception ex)
                    {
                        CloseConnection();
                        if (token.IsCancellationRequested)
                        {
                            break;
                        }
                        await RaiseAsync(DisconnectedAsync, new MqttClientDisconnectedEventArgs(false, MqttClientDisconnectReason.UnspecifiedError, ex)).ConfigureAwait(false);
                        await DelayAsync(options.AutoReconnectDelay, token).ConfigureAwait(false);
                        continue;
                    }
                    await RaiseAsync(ConnectedAsync, new MqttClientConnectedEventArgs(result)).ConfigureAwait(false);
                    await RaiseAsync(ConnectionStateChangedAsync, EventArgs.Empty).ConfigureAwait(false);
                }
                try
                {
                    SendPending();
                    await signal.WaitAsync(TimeSpan.FromSeconds(1), token).ConfigureAwait(false);
                }
                catch (OperationCanceledException) when (token.IsCancellationRequested)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Interlocked.CompareExchange(ref connectionError, ex, null);
                }
                Exception error = Interlocked.Exchange(ref connectionError, null);
                if (error != null && !token.IsCancellationRequested)
                {
                    CloseConnection();
                    await RaiseAsync(DisconnectedAsync, new MqttClientDisconnectedEventArgs(true, MqttClientDisconnectReason.UnspecifiedError, error)).ConfigureAwait(false);
                    await RaiseAsync(ConnectionStateChangedAsync, EventArgs.Empty).ConfigureAwait(false);
                    await DelayAsync(options.AutoReconnectDelay, token).ConfigureAwait(false);
                }
            }

            // 已停止：按要求发送 DISCONNECT 后断开
            if (connected)
            {
                if (cleanDisconnect)
                {
                    try
                    {
                        WritePacket(0xE0, new byte[0]);
                    }
                    catch (Exception)
                    {
                    }
                }
                CloseConnection();
                await RaiseAsync(DisconnectedAsync, new MqttClientDisconnectedEventArgs(true, MqttClientDisconnectReason.NormalDisconnection, null)).ConfigureAwait(false);
                await RaiseAsync(ConnectionStateChangedAsync, EventArgs.Empty).ConfigureAwait(false);
            }
            else
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// 建立 TCP 连接，发送 CONNECT 并等待 CONNACK；成功后启动接收线程
        /// </summary>
        private MqttClientConnectResult Connect(CancellationToken token)
        {
            MqttClientOptions o = options.ClientOptions;
            TcpClient client = o.AddressFamily == AddressFamily.Unspecified ? new TcpClient() : new TcpClient(o.AddressFamily);
            tcpClient = client;
            Task connecting = client.ConnectAsync(o.Server, o.Port);
            try
            {
                if (!connecting.Wait((int)o.Timeout.TotalMilliseconds, token))
                {
                    throw new TimeoutException("连接 MQTT 服务器超时：" + o.Server + ":" + o.Port);
                }
            }
            catch (AggregateException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
            NetworkStream s = client.GetStream();
            s.ReadTimeout = (int)o.Timeout.TotalMilliseconds;
            lock (writeLock)
            {
                stream = s;
            }
            connectionError = null;

            List<byte> body = new List<byte>();
            AddString(body, "MQTT");
            body.Add(4);
            body.Add((byte)((o.UserName != null ? 0x80 : 0) | (o.UserName != null && o.Password != null ? 0x40 : 0) | (o.CleanSession ? 0x02 : 0)));
            AddUInt16(body, (int)o.KeepAlivePeriod.TotalSeconds);
            AddString(body, o.ClientId ?? "");
            if (o.UserName != null)
            {
                AddString(body, o.UserName);
                if (o.Password != null)
                {
                    AddString(body, o.Password);
                }
            }
            WritePacket(0x10, body.ToArray());

            byte[] ack;
            byte header = ReadPacket(s, out ack);
            if (header >> 4 != 2 || ack.Length < 2)
            {
                throw new IOException("MQTT 服务器没有回应 CONNACK");
            }
            if (ack[1] != 0)
            {
                throw new IOException("MQTT 服务器拒绝连接，返回码 " + ack[1] + (ack[1] < refusedReasons.Length ? " " + refusedReasons[ack[1]] : ""));
            }
            s.ReadTimeout = Timeout.Infinite;
            lastReceived = DateTime.UtcNow;
            lastPing = lastReceived;
            lock (subscriptions)
            {
                resubscribeAll = true;
            }
            connected = true;
            Thread reader = new Thread(() => ReceiveLoop(s)) { IsBackground = true, Name = "MQTT receive" };
            reader.Start();
            return new MqttClientConnectResult { ResultCode = ack[1], IsSessionPresent = (ack[0] & 1) != 0 };
        }

        /// <summary>
        /// 发出订阅、排队的消息和心跳；服务器久无回应时抛出异常
        /// </summary>
        private void SendPending()
        {
            List<MqttTopicFilter> filters;
            lock (subscriptions)
            {
                filters = resubscribeAll ? new List<MqttTopicFilter>(subscriptions.Values) : new List<MqttTopicFilter>(newSubscriptions);
                newSubscriptions.Clear();
                resubscribeAll = false;
            }
            if (filters.Count > 0)
            {
                List<byte> body = new List<byte>();
                AddUInt16(body, NextPacketId());
                foreach (MqttTopicFilter filter in filters)
                {
                    AddString(body, filter.Topic);
                    body.Add((byte)filter.QualityOfServiceLevel);
                }
                WritePacket(0x82, body.ToArray());
            }

            MqttApplicationMessage message;
            while (outgoing.TryPeek(out message))
            {
                List<byte> body = new List<byte>();
                AddString(body, message.Topic);
                if (message.QualityOfServiceLevel != MqttQualityOfServiceLevel.AtMostOnce)
                {
                    AddUInt16(body, NextPacketId());
                }
                ArraySegment<byte> payload = message.PayloadSegment;
                for (int i = 0; i < payload.Count; i++)
                {
                    body.Add(payload.Array[payload.Offset + i]);
                }
                WritePacket((byte)(0x30 | ((int)message.QualityOfServiceLevel << 1) | (message.Retain ? 1 : 0)), body.ToArray());
                outgoing.TryDequeue(out message);
            }

            TimeSpan keepAlive = options.ClientOptions.KeepAlivePeriod;
            if (keepAlive > TimeSpan.Zero)
            {
                if (DateTime.UtcNow - lastReceived > TimeSpan.FromTicks(keepAlive.Ticks * 3 / 2))
                {
                    throw new TimeoutException("MQTT 服务器在心跳周期内没有回应");
                }
                // 每个心跳周期发一次 PINGREQ，服务器的 PINGRESP 刷新 lastReceived
                if (DateTime.UtcNow - lastPing >= keepAlive)
                {
                    WritePacket(0xC0, new byte[0]);
                    lastPing = DateTime.UtcNow;
                }
            }
        }

        private void ReceiveLoop(NetworkStream s)
        {
            try
            {
                while (true)
                {
                    byte[] body;
                    byte header = ReadPacket(s, out body);
                    lastReceived = DateTime.UtcNow;
                    int type = header >> 4;
                    if (type == 3)
                    {
                        // PUBLISH：交给订阅者，QoS 1 回 PUBACK，QoS 2 回 PUBREC
                        int qos = (header >> 1) & 3;
                        int topicLength = (body[0] << 8) | body[1];
                        int offset = 2 + topicLength;
                        byte[] id = new byte[0];
                        if (qos > 0)
                        {
                            id = new byte[] { body[offset], body[offset + 1] };
                            offset += 2;
                        }
                        byte[] payload = new byte[body.Length - offset];
                        Array.Copy(body, offset, payload, 0, payload.Length);
                        MqttApplicationMessage message = new MqttApplicationMessage
                        {
                            Topic = Encoding.UTF8.GetString(body, 2, topicLength),
                            PayloadSegment = new ArraySegment<byte>(payload),
                            QualityOfServiceLevel = (MqttQualityOfServiceLevel)qos,
                            Retain = (header & 1) != 0
                        };
                        RaiseAsync(ApplicationMessageReceivedAsync, new MqttApplicationMessageReceivedEventArgs(options.ClientOptions.ClientId, message)).GetAwaiter().GetResult();
                        if (qos == 1)
                        {
                            WritePacket(0x40, id);
                        }
                        else if (qos == 2)
                        {
                            WritePacket(0x50, id);
                        }
                    }
                    else if (type == 5)
                    {
                        // PUBREC（本端以 QoS 2 发布）：回 PUBREL
                        WritePacket(0x62, new byte[] { body[0], body[1] });
                    }
                    else if (type == 6)
                    {
                        // PUBREL（服务器以 QoS 2 发来）：回 PUBCOMP
                        WritePacket(0x70, new byte[] { body[0], body[1] });
                    }
                    else if (type == 9)
                    {
                        for (int i = 2; i < body.Length; i++)
                        {
                            if (body[i] == 0x80)
                            {
                                Trace.WriteLine("MQTT 服务器拒绝了一个订阅");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // 本端已关闭的连接不再报告
                if (ReferenceEquals(stream, s))
                {
                    Interlocked.CompareExchange(ref connectionError, ex, null);
                    signal.Release();
                }
            }
        }

        private void CloseConnection()
        {
            connected = false;
            lock (writeLock)
            {
                stream = null;
            }
            TcpClient client = Interlocked.Exchange(ref tcpClient, null);
            if (client != null)
            {
                client.Close();
            }
        }

        private void WritePacket(byte header, byte[] body)
        {
            List<byte> packet = new List<byte> { header };
            int length = body.Length;
            do
            {
                byte digit = (byte)(length % 128);
                length /= 128;
                packet.Add((byte)(length > 0 ? digit | 0x80 : digit));
            } while (length > 0);
            packet.AddRange(body);
            byte[] bytes = packet.ToArray();
            lock (writeLock)
            {
                if (stream == null)
                {
                    throw new IOException("MQTT 未连接");
                }
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        private static byte ReadPacket(Stream s, out byte[] body)
        {
            byte header = ReadBytes(s, 1)[0];
            int length = 0;
            int shift = 0;
            byte digit;
            do
            {
                digit = ReadBytes(s, 1)[0];
                length |= (digit & 0x7F) << shift;
                shift += 7;
            } while ((digit & 0x80) != 0 && shift < 28);
            body = ReadBytes(s, length);
            return header;
        }

        private static byte[] ReadBytes(Stream s, int count)
        {
            byte[] buffer = new byte[count];
            int offset = 0;
            while (offset < count)
            {
                int read = s.Read(buffer, offset, count - offset);
                if (read == 0)
                {
                    throw new EndOfStreamException("MQTT 服务器关闭了连接");
                }
                offset += read;
            }
            return buffer;
        }

        private int NextPacketId()
        {
            return (Interlocked.Increment(ref packetId) & 0x7FFFFFFF) % 65535 + 1;
        }

        private static void AddUInt16(List<byte> buffer, int value)
        {
            buffer.Add((byte)(value >> 8));
            buffer.Add((byte)value);
        }

        private static void AddString(List<byte> buffer, string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            AddUInt16(buffer, bytes.Length);
            buffer.AddRange(bytes);
        }

        private static async Task DelayAsync(TimeSpan delay, CancellationToken token)
        {
            try
            {
                await Task.Delay(delay, token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
            }
        }

        private static async Task RaiseAsync<T>(Func<T, Task> handlers, T args)
        {
            if (handlers == null)
            {
                return;
            }
            foreach (Func<T, Task> handler in handlers.GetInvocationList())
            {
                try
                {
                    await handler(args).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("MQTT 事件处理出错：" + ex);
                }
            }
        }
    }
}
