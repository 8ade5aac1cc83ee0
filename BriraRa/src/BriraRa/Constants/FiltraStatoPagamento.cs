using System;

namespace BriraRa.Constants
{
    /// <summary>
    /// Payment states of the dues to list, combined as flags: not yet due, unpaid, overdue RD.
    /// Da riscuotere (to collect) are the unpaid ones and the overdue RDs.
    /// </summary>
    [Flags]
    public enum FiltraStatoPagamento
    {
        InEssere = 1,
        Insolute = 2,
        RDScadute = 4,
        DaRiscuotere = Insolute | RDScadute,
        Tutte = InEssere | Insolute | RDScadute,
        Tutti = Tutte,
        Insoluti = Insolute
    }
}
