namespace One.Common.Constants
{
    /// <summary>
    /// What the user asked of the sync page.
    /// </summary>
    public enum SynchronizeMode
    {
        Initialize, SendAndReceive
    }
}
