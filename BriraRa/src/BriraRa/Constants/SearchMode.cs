namespace BriraRa.Constants
{
    /// <summary>
    /// How the search text matches: at the start of the field or anywhere in it.
    /// </summary>
    public enum SearchMode
    {
        StartWith,
        Contains
    }
}
