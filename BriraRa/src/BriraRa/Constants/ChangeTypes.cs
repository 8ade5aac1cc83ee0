namespace BriraRa.Constants
{
    /// <summary>
    /// Which changed rows of a document to return.
    /// </summary>
    public enum ChangeTypes
    {
        None,
        Deleted,
        All
    }
}
