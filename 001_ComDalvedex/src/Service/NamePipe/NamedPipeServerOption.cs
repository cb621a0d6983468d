using System;
using System.Text;

namespace Com.Dalvedex.Service.NamePipe
{
    /// <summary>
    /// 服务类配置
    /// </summary>
    public class NamedPipeServerOption
    {
        /// <summary>
        /// 服务端命名管道名称
        /// </summary>
        public string PipeName { get; set; }
        /// <summary>
        /// 最大服务端实例数量
        /// </summary>
        public int MaxServerInstance { get; set; }
        /// <summary>
        /// 字节缓存区大小
        /// </summary>
        /// <remarks>
        /// 默认1024，一般来说不用改动
        /// </remarks>
        public int BufferSize { get; set; }
        /// <summary>
        /// 字节码转换编码
        /// </summary>
        /// <remarks>
        /// 客户端和服务端字节数组的转换编码，一般为UTF8,UNICODE
        /// </remarks>
        public Encoding PipeEncoding { get; set; }
        /// <summary>
        /// 接收消息超时时间
        /// </summary>
        /// <remarks>
        /// 服务端等待客户端发送消息最大超时时间
        /// </remarks>
        public TimeSpan ReciveWaitTimeOut { get; set; }
        /// <summary>
        /// 方法调用消息超时时间
        /// </summary>
        /// <remarks>
        /// 点调用方法到返回结果最大超时时间
        /// </remarks>
        public TimeSpan InvokeMessageTimeOut { get; set; }
        /// <summary>
        /// 消息返回超时时间
        /// </summary>
        /// <remarks>
        /// 服务端将方法执行结果返回客户端最大超时时间
        /// </remarks>
        public TimeSpan SendTimeOut { get; set; }
        /// <summary>
        /// 接收客户端方法调用消息
        /// </summary>
        public Func<NamedPipeBaseServer, string, string> OnMessageRecived { get; set; }
    }
}
