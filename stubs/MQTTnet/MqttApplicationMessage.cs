// Stands in for MQTTnet v4 (net48 builds are not served): application messages, topic filters and QoS levels.
using System;
using System.Text;
using MQTTnet.Packets;
using MQTTnet.Protocol;

namespace MQTTnet.Protocol
{
    public enum MqttQualityOfServiceLevel
    {
        AtMostOnce = 0,
        AtLeastOnce = 1,
        ExactlyOnce = 2
    }
}

namespace MQTTnet.Packets
{
    /// <summary>
    /// 订阅的主题及服务质量
    /// </summary>
    public class MqttTopicFilter
    {
        public string Topic { get; set; }
        public MqttQualityOfServiceLevel QualityOfServiceLevel { get; set; }
    }
}

namespace MQTTnet
{
    /// <summary>
    /// 一条发布/收到的消息
    /// </summary>
    public class MqttApplicationMessage
    {
        public string Topic { get; set; }
        public ArraySegment<byte> PayloadSegment { get; set; } = new ArraySegment<byte>(new byte[0]);
        public MqttQualityOfServiceLevel QualityOfServiceLevel { get; set; }
        public bool Retain { get; set; }
    }

    public class MqttApplicationMessageBuilder
    {
        private readonly MqttApplicationMessage message = new MqttApplicationMessage();

        public MqttApplicationMessageBuilder WithTopic(string topic)
        {
            message.Topic = topic;
            return this;
        }

        /// <summary>
        /// 文本按 UTF-8 写入
        /// </summary>
        public MqttApplicationMessageBuilder WithPayload(string payload)
        {
            message.PayloadSegment = new ArraySegment<byte>(Encoding.UTF8.GetBytes(payload ?? ""));
            return this;
        }

        public MqttApplicationMessageBuilder WithQualityOfServiceLevel(MqttQualityOfServiceLevel level)
        {
            message.QualityOfServiceLevel = level;
            return this;
        }

        public MqttApplicationMessageBuilder WithRetainFlag(bool retain)
        {
            message.Retain = retain;
            return this;
        }

        public MqttApplicationMessage Build()
        {
            if (string.IsNullOrEmpty(message.Topic))
            {
                throw new InvalidOperationException("MQTT 消息缺少主题");
            }
            return message;
        }
    }

    public class MqttTopicFilterBuilder
    {
        private readonly MqttTopicFilter filter = new MqttTopicFilter();

        public MqttTopicFilterBuilder WithTopic(string topic)
        {
            filter.Topic = topic;
            return this;
        }

        public MqttTopicFilter Build()
        {
            if (string.IsNullOrEmpty(filter.Topic))
            {
                throw new InvalidOperationException("MQTT 订阅缺少主题");
            }
            return filter;
        }
    }
}
