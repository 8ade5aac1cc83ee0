/*
 * Event data carrying one TcpSessionInfo, fixed by the constructor; subclasses may also set
 * Session.
 */
using System;

namespace LorleTec.Core.Net.SocketServer
{
    public class SessionEventArgs : EventArgs
    {
        // The Session object
        public TcpSessionInfo Session { get; protected set; }

        public SessionEventArgs(TcpSessionInfo session)
        {
            Session = session;
        }
    }
}
