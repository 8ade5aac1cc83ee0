using System;

namespace BriraRa.Constants
{
    public class FlagInvio
    {
        public FlagInvio()
        {
        }

        /// <summary>
        /// Stampa (4) is a separate bit, so the combined values add up: StampaFax is 4 + 1 = 5 and
        /// StampaFaxEmail is 4 + 1 + 2 = 7.
        /// </summary>
        public readonly static Byte Nessuno = 0;		// Niente	
        public readonly static Byte Fax = 1;			// P.E.C. o FAX                (TbDocTipo.FlgInvio)
        public readonly static Byte EMail = 2;			// EMail                       (TbDocTipo.FlgInvio - non più utilizzato, usare solo come info a cliente)
        public readonly static Byte FaxEmail = 3;		// P.E.C. o FAX e EMail        (TbDocTipo.FlgInvio - non più utilizzato, usare solo come info a cliente)
        public readonly static Byte Stampa = 4;			// Stampa                      (TbDocTipo.FlgInvio)
        public readonly static Byte StampaFax = 5;			// Stampa e Fax/PEC            (TbDocTipo.FlgInvio - non più utilizzato, usare solo come info a cliente)
        public readonly static Byte StampaEmail = 6;		// Stampa e EMail              (TbDocTipo.FlgInvio - non più utilizzato, usare solo come info a cliente)
        public readonly static Byte StampaFaxEmail = 7;		// Stampa, Fax/PEC e EMail     (TbDocTipo.FlgInvio - non più utilizzato, usare solo come info a cliente)
    }
}
