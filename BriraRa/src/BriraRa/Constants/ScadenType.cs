namespace BriraRa.Constants
{
    /// <summary>
    /// Which dues a list of payments due shows.
    /// </summary>
    public enum ScadenType
    {
        Tutte,
        SoloScad,
        SoloIns,
        SoloRDScad,
        SoloDdtSosp,
        SoloDaRiscuotere
    }
}
