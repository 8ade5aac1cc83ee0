namespace BriraRa.Constants
{
    /// <summary>
    /// How a document check reacts: not at all, with a warning, or by blocking.
    /// </summary>
    public enum OptionGenericCheck
    {
        Nessuno,
        Avverti,
        Blocca,
        Nessun = Nessuno,
        NoCheck = Nessuno
    }
}
