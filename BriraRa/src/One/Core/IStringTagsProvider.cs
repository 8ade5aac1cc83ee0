namespace One.Core
{
    /// <summary>
    /// Replaces the tags it knows in a text with their values.
    /// </summary>
    public interface IStringTagsProvider
    {
        string SubstituteTags(string data);
    }
}
