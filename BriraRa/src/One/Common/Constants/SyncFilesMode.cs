namespace One.Common.Constants
{
    /// <summary>
    /// How files and statistics take part in a sync; SyncDisabled is None (SyncAll tests the mode against None).
    /// </summary>
    public enum SyncFilesMode
    {
        None,
        SyncDisabled = None,
        SyncDifferences,
        ForceInit
    }
}
