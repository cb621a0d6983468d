/*
 * Event data carrying the Session a network event concerns; the constructor rejects null, so
 * Client is never null.
 */
using System;

namespace Com.Dalvedex.Service
{
    public class NetEventArgs : EventArgs
    {
        private Session _client;
        public NetEventArgs(Session client)
        {
            if (client == null)
            {
                throw new ArgumentNullException();
            }
            _client = client;
        }

        public Session Client
        {
            get
            {
                return _client;
            }
        }
    }
}
