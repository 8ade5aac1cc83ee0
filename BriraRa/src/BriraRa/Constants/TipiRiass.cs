namespace BriraRa.Constants
{
    /// <summary>
    /// Restocking type of a row when documents are generated.
    /// </summary>
    public enum TipiRiass
    {
        Default
    }

    /// <summary>
    /// Kind of note in TbNote.
    /// </summary>
    public enum TipoNota
    {
        Cliente
    }
}
