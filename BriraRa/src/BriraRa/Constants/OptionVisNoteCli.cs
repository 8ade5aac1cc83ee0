namespace BriraRa.Constants
{
    /// <summary>
    /// Whether the customer's notes are shown when a document's customer is chosen, and which.
    /// </summary>
    public enum OptionVisNoteCli
    {
        Disabilitata,
        AnagNota,
        NoVisNoteCliente = Disabilitata
    }
}
