namespace BriraRa.Constants
{
    /// <summary>
    /// How a statistics view (StatViste.Tipo) is shown.
    /// </summary>
    public enum TipiStat : byte
    {
        Tabular,
        Plot,
        Graph,
        ResultCard,
        Report
    }

    /// <summary>
    /// Sort direction of a statistics dimension.
    /// </summary>
    public enum OrderMode
    {
        Asc,
        Desc
    }
}
