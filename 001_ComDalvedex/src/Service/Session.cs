using System.Net.Sockets;

namespace Com.Dalvedex.Service
{
    /// <summary>
    /// 客户端连接会话，以套接字句柄作为会话标识
    /// </summary>
    public class Session
    {
        private readonly SessionId _id;
        private readonly Socket _clientSocket;

        public Session(Socket clientSocket)
        {
            _clientSocket = clientSocket;
            _id = new SessionId((int)clientSocket.Handle);
        }

        /// <summary>
        /// 会话标识
        /// </summary>
        public SessionId ID
        {
            get
            {
                return _id;
            }
        }

        /// <summary>
        /// 客户端套接字
        /// </summary>
        public Socket ClientSocket
        {
            get
            {
                return _clientSocket;
            }
        }
    }
}
