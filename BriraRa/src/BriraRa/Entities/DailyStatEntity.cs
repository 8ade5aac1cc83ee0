/*
 * Holds one day's counters and totals for the Doc* and Sca* groups, which callers set; only the
 * combined payment totals and the visited-client count are computed here.
 */
using One.Core.Data;

namespace BriraRa.Entities
{
    public class DailyStatEntity : Entity
    {
        public int DocClientiVisitati { get; set; }

        public int DocEmessi { get; set; }

        public int AltriDocEmessi { get; set; }

        public int DocSospesi { get; set; }

        public int DocDaInviare { get; set; }

        public decimal TotDocSosp { get; set; }

        public decimal TotDoc { get; set; }

        public decimal TotDocDaInviare { get; set; }

        public decimal TotDocImpOmag { get; set; }

        public decimal TotDocPag { get; set; }

        public decimal TotDocPagAbb { get; set; }

        public int ScaClientiVisitati { get; set; }

        public decimal TotScaPag { get; set; }

        public decimal TotScaPagAbb { get; set; }

        /// <summary>
        /// Sum of the two payment totals, e.g. TotDocPag 120 and TotScaPag 80 give 200; TotPagAbb
        /// adds the Abb pair the same way.
        /// </summary>
        public decimal TotPag
        {
            get
            {
                return this.TotDocPag + this.TotScaPag;
            }
        }

        public decimal TotPagAbb
        {
            get
            {
                return this.TotDocPagAbb + this.TotScaPagAbb;
            }
        }

        /// <summary>
        /// A plain sum of the two counts, so a client counted in both groups counts twice.
        /// </summary>
        public int ClientiVisitati { get { return DocClientiVisitati + ScaClientiVisitati; } }

        public int Chiamate { get; set; }
    }
}
