/*
 * Event data holding two long values, Count and Received, set once through the constructor and
 * read-only afterwards.
 */
using System;

namespace LorleTec.Core.Net.SocketServer
{
    public class ProgressEventArgs : EventArgs
    {
        public long Count { get; private set; }
        public long Received { get; private set; }


        public ProgressEventArgs(long count, long received)
        {
            Count = count;
            Received = received;
        }
    }
}
