/*
 * Holds a document key, a date, a unit code, a quantity, a price and six percentage discounts.
 * PrzNetto applies the discounts in cascade to get a net price, and ScoDes shows the non-zero
 * discounts as a plus-joined string.
 */
using System;
using BriraRa.Entities;

namespace BriraRa.Repositories
{
    public class ArticoloUltVen
    {
        public DocTesKey DocKey { get; set; }
        public DateTime Data { get; set; }
        public string CodUm { get; set; }
        public decimal Qta { get; set; }
        public decimal Prz { get; set; }
        public decimal Sco1 { get; set; }
        public decimal Sco2 { get; set; }
        public decimal Sco3 { get; set; }
        public decimal Sco4 { get; set; }
        public decimal Sco5 { get; set; }
        public decimal Sco6 { get; set; }

        /// <summary>
        /// Each discount applies to what is left after the previous ones, not to Prz, and only the
        /// final value is rounded to two decimals, with Math.Round's default to-even rule at
        /// midpoints. For example, Prz 100 with Sco1 10 and Sco2 5 gives 90 and then 85.50, not 85.
        /// </summary>
        public decimal PrzNetto
        {
            get
            {
                decimal res = Prz;
                decimal sconto = res - (res * Sco1 / 100);
                sconto = sconto - (sconto * Sco2 / 100);
                sconto = sconto - (sconto * Sco3 / 100);
                sconto = sconto - (sconto * Sco4 / 100);
                sconto = sconto - (sconto * Sco5 / 100);

                return Math.Round(sconto - (sconto * Sco6 / 100),2);
            }
        }

        /// <summary>
        /// Zero discounts are skipped and the rest are joined with "+", so 10, 0, 5 gives "10+5"
        /// and all zeros give "". The ##0 format shows no decimals, so a fractional discount
        /// appears without its fraction.
        /// </summary>
        public string ScoDes
        {
            get
            {
                string sconto = "";
                if (Sco1 != 0) sconto += $"{Sco1:##0}";
                if (Sco2 != 0) { if (!string.IsNullOrEmpty(sconto)) sconto += "+"; sconto += $"{Sco2:##0}";}
                if (Sco3 != 0) { if (!string.IsNullOrEmpty(sconto)) sconto += "+"; sconto += $"{Sco3:##0}";}
                if (Sco4 != 0) { if (!string.IsNullOrEmpty(sconto)) sconto += "+"; sconto += $"{Sco4:##0}";}
                if (Sco5 != 0) { if (!string.IsNullOrEmpty(sconto)) sconto += "+"; sconto += $"{Sco5:##0}";}
                if (Sco6 != 0) { if (!string.IsNullOrEmpty(sconto)) sconto += "+"; sconto += $"{Sco6:##0}"; }

                return sconto;
            }
        }

    }
}
