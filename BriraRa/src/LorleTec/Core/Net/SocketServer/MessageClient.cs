using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace LorleTec.Core.Net.SocketServer
{
    /// <summary>
    /// The client end of the link: one TCP connection, opened on construction, on which each request goes out
    /// in a framed message (UTF-16LE text, or the bytes of a stream) and one framed reply is read back.
    /// </summary>
    public class MessageClient : MessageNetwork, IDisposable
    {
        private readonly string host;
        private readonly int port;
        private TcpClient tcpClient;
        private int lastTimeout = 30000;

        /// <summary>
        /// Reconnects before a request when the server has closed the connection.
        /// </summary>
        public bool AutoReconnect { get; set; }

        public event EventHandler Reconnecting;

        /// <summary>
        /// Raised while a reply is read: Count is its length, Received the bytes read so far.
        /// </summary>
        public event EventHandler<ProgressEventArgs> Progress;

        public MessageClient(string host, int port)
        {
            this.host = host;
            this.port = port;
            Connect();
        }

        private void Connect()
        {
            tcpClient = new TcpClient();
            tcpClient.NoDelay = true;
            try
            {
                tcpClient.Connect(host, port);
            }
            catch (SocketException ex)
            {
                // Callers tell the errors apart by the Windows Sockets numbers (10061 refused ...) that ErrorCode holds
                // on the device.
                throw new SocketException((int)ex.SocketErrorCode);
            }
        }

        private void EnsureConnected()
        {
            if (AutoReconnect && !IsSocketConnected(tcpClient?.Client))
            {
                Reconnecting?.Invoke(this, EventArgs.Empty);
                tcpClient?.Dispose();
                Connect();
            }
        }

        /// <summary>
        /// Sends a text request and returns the reply's bytes; TimeoutException when no reply comes in time.
        /// </summary>
        public byte[] Send(string request, int timeoutMs)
        {
            lastTimeout = timeoutMs;
            return Send(Encoding.Unicode.GetBytes(request), timeoutMs);
        }

        /// <summary>
        /// Sends the stream's bytes (a file part) and returns the reply's bytes.
        /// </summary>
        public byte[] Send(Stream stream)
        {
            using (var buffer = new MemoryStream())
            {
                stream.CopyTo(buffer);
                return Send(buffer.ToArray(), lastTimeout);
            }
        }

        private byte[] Send(byte[] data, int timeoutMs)
        {
            EnsureConnected();
            tcpClient.ReceiveTimeout = timeoutMs;
            tcpClient.SendTimeout = timeoutMs;
            var network = tcpClient.GetStream();
            SendMessage(network, data);
            try
            {
                return ReadMessage(network, (count, received) => Progress?.Invoke(this, new ProgressEventArgs(count, received)));
            }
            catch (IOException ex) when (ex.InnerException is SocketException se && se.SocketErrorCode == SocketError.TimedOut)
            {
                throw new TimeoutException(string.Format("Nessuna risposta dal server entro {0} ms", timeoutMs), ex);
            }
        }

        public void Dispose()
        {
            tcpClient?.Dispose();
            tcpClient = null;
        }
    }
}
