namespace BriraRa.Constants
{
    /// <summary>
    /// The kind of a warehouse cause (TbCauMag.TipoXE): the row editor offers the Entrata causes in the documents
    /// and the Uscita causes in a van's restocking.
    /// </summary>
    public enum CauMagTipiXE : byte
    {
        Entrata = 0,
        Uscita = 1
    }
}
