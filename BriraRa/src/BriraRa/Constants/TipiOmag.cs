namespace BriraRa.Constants
{
    /// <summary>
    /// Gift type of a document row (DocRig.TipoOmag); 0 is a normal, paid row.
    /// </summary>
    public enum TipiOmag : byte
    {
        Normale = 0,
        Omaggio,
        ScontoMerceNC
    }
}
