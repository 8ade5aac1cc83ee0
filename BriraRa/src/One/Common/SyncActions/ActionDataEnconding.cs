namespace One.Common.SyncActions
{
    /// <summary>
    /// How the data of an action request is written: as it is, or base64 of its UTF-8 bytes.
    /// </summary>
    public enum ActionDataEnconding
    {
        None,
        Base64
    }
}
