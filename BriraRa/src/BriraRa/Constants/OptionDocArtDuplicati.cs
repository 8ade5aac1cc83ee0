namespace BriraRa.Constants
{
    /// <summary>
    /// What happens when an article already in the document is added again.
    /// </summary>
    public enum OptionDocArtDuplicati
    {
        Accorpa
    }
}
