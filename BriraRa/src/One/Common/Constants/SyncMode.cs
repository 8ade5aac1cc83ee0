namespace One.Common.Constants
{
    /// <summary>
    /// Direction of a sync.
    /// </summary>
    public enum SyncMode
    {
        None, Upload, Download, Both
    }
}
