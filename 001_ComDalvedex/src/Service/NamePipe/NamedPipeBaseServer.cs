/*
 * Serves one named-pipe client at a time per instance. Start blocks for a connection, reads the
 * request, runs the configured handler and writes its reply; ReStart then disconnects and
 * schedules Start again on a new task, so an instance loops until disposed. Reading is
 * asynchronous: OnStreamRead appends each chunk to PipeMessage and signals ResetEvent once a short
 * chunk arrives, while BeginRecivedMessage waits on that event with a timeout. The same ResetEvent
 * is then reused to wait for the handler, so the two phases must run in this order, and each phase
 * resets the event first. Dispose sets the flag that ends the restart loop and tears down the
 * stream.
 */
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

namespace Com.Dalvedex.Service.NamePipe
{
    /// <summary>
    /// Many instances listen on one pipe name. PipeServerID numbers them 1, 2, 3 and so on from a
    /// process-wide counter.
    /// </summary>
    public class NamedPipeBaseServer : IDisposable
    {
        /// <summary>
        /// 服务端计数器
        /// </summary>
        static int PipeServerIDOP = 0;

        /// <summary>
        /// 返回服务端实例下标
        /// </summary>
        public int PipeServerID { get; }
        /// <summary>
        /// 命名管道
        /// </summary>
        readonly NamedPipeServerStream PipeStream;
        /// <summary>
        /// 是否已释放
        /// </summary>
        volatile bool disposed;
        /// <summary>
        /// 服务器缓存
        /// </summary>
        public byte[] PipeBuffer { get; }
        /// <summary>
        /// 收集到的消息
        /// </summary>
        public List<byte> PipeMessage { get; }
        /// <summary>
        /// 配置信息
        /// </summary>
        public NamedPipeServerOption Config { get; }
        /// <summary>
        /// 消息是否完整
        /// </summary>
        public ManualResetEvent ResetEvent { get; }

        /// <summary>
        /// 服务端实现类
        /// </summary>
        /// <param name="Config"></param>
        public NamedPipeBaseServer(NamedPipeServerOption Config)
        {
            // Interlocked keeps ids unique when instances are created on parallel tasks, as the
            // factory does.
            this.PipeServerID = Interlocked.Increment(ref PipeServerIDOP);
            this.PipeMessage = new List<byte>();

            this.Config = Config;
            // This is the read chunk size. A chunk that fills the whole buffer tells OnStreamRead
            // that more data may follow.
            this.PipeBuffer = new byte[Config.BufferSize];

            // -1 allows as many instances as the system permits, so all servers share one name.
            // Byte mode: Mono supports no message mode (it throws PlatformNotSupportedException).
            this.PipeStream = new NamedPipeServerStream(
                Config.PipeName,
                PipeDirection.InOut, -1,
                PipeTransmissionMode.Byte,
                PipeOptions.Asynchronous
                );
            // Created unsignaled; each phase resets it again before waiting.
            this.ResetEvent = new ManualResetEvent(false);
        }

        /// <summary>
        /// 启动服务端
        /// </summary>
        public void Start()
        {
            // Any failure in the cycle, such as the stream being closed by Dispose, lands in the
            // catch and goes through ReStart. ReStart stops there once disposed is set.
            try
            {
                //开始等待客户端连接
                PipeStream.WaitForConnection();

                //开始接受信息
                var RecivedMessage = BeginRecivedMessage();

                //开始执行客户端方法
                var InvokeMessage = BeginInvokeMessage(RecivedMessage);

                //开始发送信息
                SendMessage(InvokeMessage);

                //关闭命名管道，重新创建命名管道
                ReStart();
            }
            catch (Exception)
            {
                //关闭命名管道，重新创建命名管道
                ReStart();
            }
        }

        /// <summary>
        /// 开始接受信息
        /// </summary>
        /// <returns></returns>
        string BeginRecivedMessage()
        {
            // Clears any signal left from the previous cycle so the wait below ends only on this
            // read.
            ResetEvent.Reset();
            //开始接受信息
            PipeStream.BeginRead(PipeBuffer, 0, PipeBuffer.Length, OnStreamRead, null);

            //接受消息超时，返回null
            if (!ResetEvent.WaitOne(Config.ReciveWaitTimeOut))
            {
                return null;
            }

            // The whole accumulated message is decoded at once, so multi-byte characters split
            // across chunks still decode correctly.
            var messageStr = Config.PipeEncoding.GetString(PipeMessage.ToArray());

            return messageStr;
        }

        void OnStreamRead(IAsyncResult reciveResult)
        {
            int length;
            try
            {
                // A failed EndRead, for example after the stream is closed, ends reading silently
                // and leaves the waiting side to time out.
                length = PipeStream.EndRead(reciveResult);
            }
            catch (Exception)
            {
                return;
            }

            // A zero-length read means the client closed its end. It adds nothing and never
            // signals, so the wait runs to its timeout.
            if (length > 0)
            {
                var data = new byte[length];
                // Copies only the bytes actually read, because PipeBuffer is overwritten by the
                // next chunk.
                Array.Copy(PipeBuffer, 0, data, 0, data.Length);
                PipeMessage.AddRange(data);

                // Keep reading while a chunk fills the buffer. Example: a 2500-byte message with a
                // 1024-byte buffer arrives as 1024, 1024 and 452 bytes.
                if (length == PipeBuffer.Length)
                {
                    PipeStream.BeginRead(PipeBuffer, 0, PipeBuffer.Length, OnStreamRead, null);
                }
                else
                {
                    ResetEvent.Set();
                }
            }
        }

        /// <summary>
        /// 开始执行方法
        /// </summary>
        /// <returns></returns>
        string BeginInvokeMessage(string RecivedMessage)
        {
            // The event is reset a second time because it is still set from the completed read.
            ResetEvent.Reset();
            //方法执行结果
            string InvokeMessage = null;
            //接受信息后，为空
            if (string.IsNullOrEmpty(RecivedMessage))
            {
                // Null or empty input returns null at once, so no reply is written.
                return InvokeMessage;
            }

            //开始执行服务端方法
            var handler = Config.OnMessageRecived;
            if (handler != null)
            {
                // The handler runs on the thread pool so the wait below can cap it at
                // InvokeMessageTimeOut. With no handler, nothing sets the event and the wait
                // always runs the full timeout.
                Task.Run(() =>
                {
                    InvokeMessage = handler(this, RecivedMessage);
                    ResetEvent.Set();
                });
            }
            //等待返回结果
            ResetEvent.WaitOne(Config.InvokeMessageTimeOut);

            return InvokeMessage;
        }

        /// <summary>
        /// 发送信息
        /// </summary>
        /// <param name="InvokeMessage"></param>
        void SendMessage(string InvokeMessage)
        {
            try
            {
                // A null or empty result writes nothing, so the client gets no reply before the
                // pipe is disconnected.
                if (!string.IsNullOrEmpty(InvokeMessage))
                {
                    byte[] sendData = Config.PipeEncoding.GetBytes(InvokeMessage);
                    //发送信息给客户端
                    this.PipeStream.Write(sendData, 0, sendData.Length);
                    this.PipeStream.Flush();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 重启服务端
        /// </summary>
        public void ReStart()
        {
            // Once disposed, the loop ends here instead of scheduling another Start.
            if (disposed)
            {
                return;
            }
            // Clears the previous request's bytes; without this the next message would be appended
            // to the old one.
            this.PipeMessage.Clear();
            if (PipeStream.IsConnected)
            {
                try
                {
                    // Disconnect frees this instance for the next client. Errors are ignored so
                    // the restart still happens.
                    PipeStream.Disconnect();
                }
                catch { }
            }
            // A new task, rather than a direct call, keeps the stack from growing each time Start
            // and ReStart call each other.
            Task.Factory.StartNew((() =>
            {
                Start();
            }));
        }

        public void Dispose()
        {
            // Set first so that any exception this teardown causes inside Start does not schedule
            // another restart.
            disposed = true;
            try
            {
                PipeStream.Disconnect();
            }
            catch { }
            try
            {
                PipeStream.Close();
                PipeStream.Dispose();
            }
            catch
            { }
            try
            {
                ResetEvent.Dispose();
            }
            catch { }
        }
    }
}
