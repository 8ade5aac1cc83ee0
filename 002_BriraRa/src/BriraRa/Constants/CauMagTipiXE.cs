namespace BriraRa.Constants
{
    /// <summary>
    /// The kind of a warehouse cause (TbCauMag.TipoXE) for the documents the server makes on an XE load or
    /// unload: 0 when the cause is neither.
    /// </summary>
    public enum CauMagTipiXE : byte
    {
        Entrata = 1,
        Uscita = 2
    }
}
