namespace One.Common.Constants
{
    /// <summary>
    /// Where a server address points.
    /// </summary>
    public enum ConnectionTypes
    {
        Unknown, Undefined, Local, Remote
    }
}
