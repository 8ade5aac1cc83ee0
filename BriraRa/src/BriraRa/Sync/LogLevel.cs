namespace BriraRa.Sync
{
    /// <summary>
    /// Level of a message sent to the server's log (log-message sends its name).
    /// </summary>
    public enum LogLevel
    {
        Error
    }
}
