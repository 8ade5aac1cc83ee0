using System;
using System.Linq;

namespace LorleTec.Core.Net.SocketServer
{
    /// <summary>The event passed after data has been received from a client.</summary>
    public class DataEventArgs : SessionEventArgs
    {
        /// <summary>Gets the actual data received from the client.</summary>
        public byte[] Data { get; protected internal set; }
        /// <summary>Gets the exception that may have occurred when receiving data from the cient.</summary>
        public Exception Exception { get; protected internal set; }
        /// <summary>Class constructor.</summary>
        /// <param name="session">The session.</param>
        public DataEventArgs(TcpSessionInfo session) : base(session) { this.Data = null; this.Exception = null; }
        /// <summary>Class constructor.</summary>
        /// <param name="session">The session.</param>
        /// <param name="data">The actual data received from the client.</param>
        public DataEventArgs(TcpSessionInfo session, byte[] data) : this(session) { this.Data = data; }
        /// <summary>Class constructor.</summary>
        /// <param name="session">The session.</param>
        /// <param name="ex">The exception that may have occurred when receiving data from the cient.</param>
        public DataEventArgs(TcpSessionInfo session, Exception ex) : this(session) { this.Exception = ex; }
    }
}
