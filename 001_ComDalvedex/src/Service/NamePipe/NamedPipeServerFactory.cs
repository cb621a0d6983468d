/*
 * Creates and tracks a fixed pool of NamedPipeBaseServer instances that all listen on one pipe
 * name. Start applies the caller's settings on top of the defaults and launches MaxServerInstance
 * servers, each on its own task where it runs its blocking accept loop. Stop disposes every
 * tracked server and empties the registry.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Threading.Tasks;

namespace Com.Dalvedex.Service.NamePipe
{
    /// <summary>
    /// 服务端创建类
    /// </summary>
    public class NamedPipeServerFactory
    {
        /// <summary>
        /// 多个服务端实例集合
        /// </summary>
        private static ConcurrentDictionary<int, NamedPipeBaseServer> serverList = new ConcurrentDictionary<int, NamedPipeBaseServer>();


        /// <summary>
        /// 启动服务端
        /// </summary>
        /// <param name="options"></param>
        /// <remarks>
        /// 初始化命名管道
        /// </remarks>
        public static void Start(Action<NamedPipeServerOption> options)
        {
            //判断是否重复Start
            if (serverList.Count > 0)
                return;
            // The defaults cover only buffer size, instance count and encoding. The options
            // delegate must set PipeName, OnMessageRecived and the timeouts, because an unset
            // TimeSpan is zero and the waits would return immediately.
            var config = GetDefaultOptions();
            options(config);

            // With the default of 10, ten servers accept clients concurrently, all sharing the one
            // config object.
            for (int i = 0; i < config.MaxServerInstance; i++)
            {
                // Copies the loop variable so each task records its own key.
                int index = i;
                //创建最大实例数量的服务端实例
                Task.Factory.StartNew((() =>
                {
                    var server = new NamedPipeBaseServer(config);
                    // Keys are the loop indices 0 to MaxServerInstance-1, which are separate from
                    // PipeServerID.
                    serverList.TryAdd(index, server);

                    // Start blocks in WaitForConnection, which is why it runs on the task started
                    // for this server.
                    server.Start();
                }));
            }
        }

        /// <summary>
        /// 停止服务端实例
        /// </summary>
        public static void Stop()
        {
            foreach (var server in serverList.Values)
            {
                server.Dispose();
            }
            // Clearing the registry lets a later Start pass the repeat check and build a fresh
            // pool.
            serverList.Clear();
        }

        /// <summary>
        /// 预设配置信息
        /// </summary>
        /// <returns></returns>
        private static NamedPipeServerOption GetDefaultOptions()
        {
            return new NamedPipeServerOption
            {
                BufferSize = 1024,
                MaxServerInstance = 10,
                PipeEncoding = Encoding.UTF8
            };
        }
    }
}
