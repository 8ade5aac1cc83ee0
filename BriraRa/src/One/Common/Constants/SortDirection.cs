namespace One.Common.Constants
{
    /// <summary>
    /// Direction of a sort.
    /// </summary>
    public enum SortDirection
    {
        Ascending,
        Descending
    }
}
