namespace BriraRa.Searches
{
    /// <summary>
    /// Values of SearchDocumentOptions.SyncState, the filter on DocTes.SyncSta; Undefined is the
    /// first entry of the browser's picker ("Tutti") and filters nothing.
    /// </summary>
    public static class DocSyncState
    {
        public const int Undefined = 0;
    }
}
