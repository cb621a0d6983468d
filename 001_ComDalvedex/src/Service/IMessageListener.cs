using System;
using Com.Dalvedex.Common;

namespace Com.Dalvedex.Service
{
    /// <summary>
    /// 消息监听接口（SignalR / MQTT / 支付中心）
    /// </summary>
    public interface IMessageListener
    {
        /// <summary>
        /// 连接状态
        /// </summary>
        E_MESSAGE_CONNECT_STATE Status { get; set; }

        /// <summary>
        /// 断开连接持续时长
        /// </summary>
        TimeSpan DisconnectedDuration { get; }

        /// <summary>
        /// 开始监听
        /// </summary>
        void Start(bool isForced);

        /// <summary>
        /// 停止监听
        /// </summary>
        void Stop();

        /// <summary>
        /// 发送消息
        /// </summary>
        void Send(string data);
    }

    /// <summary>
    /// 收到消息后的处理接口
    /// </summary>
    public interface IMessageCallback
    {
        /// <summary>
        /// 初始化
        /// </summary>
        void Init();

        /// <summary>
        /// 处理收到的消息
        /// </summary>
        void HandleMessage(ReceivedMessage message, E_MESSAGE_LISTENER_TYPE type);
    }

    /// <summary>
    /// 消息连接被阻断时的通知委托
    /// </summary>
    public delegate void ConnectionBlockHandler();
}
