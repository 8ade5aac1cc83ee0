using System.Net.Sockets;

namespace LorleTec.Core.Net.SocketServer
{
    /// <summary>
    /// A connection accepted by a server.
    /// </summary>
    public class TcpSessionInfo
    {
        public TcpSessionInfo(Socket socket)
        {
            Socket = socket;
        }

        public Socket Socket { get; private set; }
    }
}
