using System;
using System.Net;
using System.Net.Sockets;

namespace LorleTec.Core.Net.SocketServer
{
    /// <summary>
    /// A connection accepted by a server: its id, socket and the client's address.
    /// </summary>
    public class TcpSessionInfo
    {
        public TcpSessionInfo(Socket socket)
        {
            Id = Guid.NewGuid();
            Socket = socket;
            RemoteEndPoint = socket.RemoteEndPoint as IPEndPoint;
        }

        public Guid Id { get; private set; }

        public Socket Socket { get; private set; }

        public IPEndPoint RemoteEndPoint { get; private set; }
    }
}
