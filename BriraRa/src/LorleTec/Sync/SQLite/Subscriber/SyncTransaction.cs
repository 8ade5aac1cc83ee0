using System;
using LorleTec.Sync.Common;

namespace LorleTec.Sync.SQLite.Subscriber
{
    /// <summary>
    /// One send or receive of a group (or of a single table) by the subscriber.
    /// </summary>
    public class SyncTransaction : ISyncTransaction
    {
        public SyncTransaction(SyncTransactionDirection direction)
        {
            // The id names files and folders, and the server's part names are split on '_': it holds none.
            Id = Guid.NewGuid().ToString("N");
            Direction = direction;
        }

        public string Id { get; private set; }

        public SyncTransactionDirection Direction { get; private set; }

        public TableFilesGroup Group { get; internal set; }

        public TableFile TableFile { get; internal set; }
    }

    /// <summary>
    /// The table being worked on and how far (0..1; infinite when the total is unknown).
    /// </summary>
    public class TableProgressEventArgs : ProgressEventArgs
    {
        public TableProgressEventArgs(string tableName, double progress) : base(progress)
        {
            TableName = tableName;
        }

        public string TableName { get; private set; }
    }
}
