namespace BriraRa.Searches
{
    /// <summary>
    /// Customer search filter on payments due; the default, Tutti, filters nothing.
    /// </summary>
    public enum FiltroScad
    {
        Tutti = 0,
        SoloConScadenzeAperte,
        SoloDaRiscuotere
    }
}
