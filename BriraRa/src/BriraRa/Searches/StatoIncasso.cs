using System;

namespace BriraRa.Searches
{
    /// <summary>
    /// Collection states of the documents to list, combined as flags; no flag means no filter.
    /// </summary>
    [Flags]
    public enum StatoIncasso
    {
        NessunFiltro = 0,
        NonIncassati = 1,
        ParzialmenteIncassati = 2,
        Incassati = 4,
        None = NessunFiltro,
        Tutti = NessunFiltro
    }
}
