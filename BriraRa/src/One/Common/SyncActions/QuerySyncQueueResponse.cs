namespace One.Common.SyncActions
{
    /// <summary>
    /// The server's answer to query-sync-queue: how many requests it has still to work through.
    /// </summary>
    public class QuerySyncQueueResponse
    {
        public int Count { get; set; }
    }
}
