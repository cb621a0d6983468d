// Stands in for MQTTnet v4 (net48 builds are not served): client options and the client's event arguments.
using System;
using System.Net.Sockets;

namespace MQTTnet.Client
{
    /// <summary>
    /// 连接参数（MQTT 3.1.1 over TCP）
    /// </summary>
    public class MqttClientOptions
    {
        public string ClientId { get; set; } = Guid.NewGuid().ToString("N");
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Server { get; set; }
        public int Port { get; set; } = 1883;
        public AddressFamily AddressFamily { get; set; } = AddressFamily.Unspecified;
        public bool CleanSession { get; set; } = true;
        public TimeSpan KeepAlivePeriod { get; set; } = TimeSpan.FromSeconds(15);
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(10);
    }

    public class MqttClientOptionsBuilder
    {
        private readonly MqttClientOptions options = new MqttClientOptions();

        public MqttClientOptionsBuilder WithClientId(string clientId)
        {
            options.ClientId = clientId;
            return this;
        }

        public MqttClientOptionsBuilder WithCredentials(string userName, string password)
        {
            options.UserName = userName;
            options.Password = password;
            return this;
        }

        public MqttClientOptionsBuilder WithTcpServer(string server, int port = 1883, AddressFamily addressFamily = AddressFamily.Unspecified)
        {
            options.Server = server;
            options.Port = port;
            options.AddressFamily = addressFamily;
            return this;
        }

        public MqttClientOptionsBuilder WithCleanSession(bool cleanSession = true)
        {
            options.CleanSession = cleanSession;
            return this;
        }

        public MqttClientOptions Build()
        {
            if (string.IsNullOrEmpty(options.Server))
            {
                throw new InvalidOperationException("MQTT 未设置服务器地址");
            }
            return options;
        }
    }

    /// <summary>
    /// CONNACK 的内容；MQTT 3.1.1 不分配客户端标识，AssignedClientIdentifier 为 null
    /// </summary>
    public class MqttClientConnectResult
    {
        public int ResultCode { get; set; }
        public bool IsSessionPresent { get; set; }
        public string AssignedClientIdentifier { get; set; }
    }

    public class MqttClientConnectedEventArgs : EventArgs
    {
        public MqttClientConnectedEventArgs(MqttClientConnectResult connectResult)
        {
            ConnectResult = connectResult;
        }

        public MqttClientConnectResult ConnectResult { get; }
    }

    public enum MqttClientDisconnectReason
    {
        NormalDisconnection = 0,
        UnspecifiedError = 128
    }

    public class MqttClientDisconnectedEventArgs : EventArgs
    {
        public MqttClientDisconnectedEventArgs(bool clientWasConnected, MqttClientDisconnectReason reason, Exception exception)
        {
            ClientWasConnected = clientWasConnected;
            Reason = reason;
            Exception = exception;
        }

        public bool ClientWasConnected { get; }
        public MqttClientDisconnectReason Reason { get; }
        public Exception Exception { get; }
    }

    public class MqttApplicationMessageReceivedEventArgs : EventArgs
    {
        public MqttApplicationMessageReceivedEventArgs(string clientId, MqttApplicationMessage applicationMessage)
        {
            ClientId = clientId;
            ApplicationMessage = applicationMessage;
        }

        public string ClientId { get; }
        public MqttApplicationMessage ApplicationMessage { get; }
    }
}
