namespace LorleTec.Core.Net.SocketServer
{
    /// <summary>
    /// A connection accepted by a server.
    /// </summary>
    public class TcpSessionInfo
    {
    }
}
