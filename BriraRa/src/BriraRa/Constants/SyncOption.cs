namespace BriraRa.Constants
{
    /// <summary>
    /// The sync options offered by the connections page.
    /// </summary>
    public enum SyncOption
    {
        Normale,
        SoloDati,
        Statistiche,
        XECarico,
        XEScarico,
        FineGiornata,
        DatiECatalogo,
        ScaricaIFileDiSupporto,
        EliminaDatiEInizializza,
        EliminaDatiETrasferisciImmagini
    }
}
