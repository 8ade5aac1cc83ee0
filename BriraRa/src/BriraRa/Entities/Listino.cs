/*
 * Price-list entity stored under the "Listini" model and identified by an eleven-field composite
 * key of company, article, account, code, unit, two class codes, a date range and a quantity. Only
 * Prz, CodPromo and Netto carry DataProperty; the six discount percentages are plain properties.
 * PrzNetto turns the list price into a net price by applying those discounts one after another,
 * unless Netto marks the price as already net.
 */
using System;

using One.Common.Entities;
using One.Core.Data;

using LorleTec.Core.Data;

namespace BriraRa.Entities
{
    [ModelInfo("Listini")]
    public class Listino : OneEntity
    {
        public Listino() : this(new ListinoKey()) { }

        public Listino(ListinoKey key)
        {
            Key = key;
        }

        [CompositeKeyProperty]
        public ListinoKey Key { get; protected set; }

        [DataProperty]
        public decimal Prz { get; set; }

        [DataProperty]
        public string CodPromo { get; set; }

        [DataProperty]
        public bool Netto { get; set; }
        
        public decimal Sco1 { get; set; }
        
        public decimal Sco2 { get; set; }
        
        public decimal Sco3 { get; set; }
        
        public decimal Sco4 { get; set; }
        
        public decimal Sco5 { get; set; }
        
        public decimal Sco6 { get; set; }

        /// <summary>
        /// When Netto is false each discount applies to what the previous one left: Prz 100, Sco1
        /// 10, Sco2 5 and the rest 0 give 100 × 0.90 × 0.95 = 85.5, then rounded to
        /// Application.Current.Options.NrDecPrz decimals. When Netto is true Prz is returned
        /// unrounded.
        /// </summary>
        public decimal PrzNetto
        {
            get
            {
                decimal value = Prz;
                if (!Netto)
                    value = Math.Round(Prz * (100 - Sco1) / 100 * (100 - Sco2) / 100 * (100 - Sco3) / 100 * (100 - Sco4) / 100 * (100 - Sco5) / 100 * (100 - Sco6) / 100, Application.Current.Options.NrDecPrz);
                return value;
            }
        }

        /// <summary>
        /// One shared instance built with the default key, so all its key fields hold the defaults
        /// set below.
        /// </summary>
        public static readonly Listino Empty = new Listino();
    }

    public class ListinoKey
    {
        [KeyProperty(IsCompanyField = true)]
        public short Az { get; set; }

        [KeyProperty]
        public string CodArt { get; set; }

        [KeyProperty]
        public string AnaTipo { get; set; }

        [KeyProperty]
        public int AnaCod { get; set; }

        [KeyProperty]
        public string Cod { get; set; }

        [KeyProperty]
        public string CodUm { get; set; }

        [KeyProperty]
        public string CodClsAna { get; set; }

        [KeyProperty]
        public string CodClsArt { get; set; }
        
        [KeyProperty]
        public DateTime DaData { get; set; }
        
        [KeyProperty]
        public DateTime AData { get; set; }

        [KeyProperty]
        public decimal AQta { get; set; }

        /// <summary>
        /// Defaults: company 0, empty text fields, a validity range from SqlLiterals.SqlDateMin to
        /// SqlDateMax and quantity zero.
        /// </summary>
        public ListinoKey() : this(0, "", "", 0, "", "", "", "", SqlLiterals.SqlDateMin, SqlLiterals.SqlDateMax, decimal.Zero) { }

        public ListinoKey(short az, string codArt, string anaTipo, int anaCod, string cod, string codUm, string codClsAna, string codClsArt, DateTime daData, DateTime aData, decimal aQta)
        {
            Az = az;
            CodArt = codArt;
            AnaTipo = anaTipo;
            AnaCod = anaCod;
            Cod = cod;
            CodUm = codUm;
            CodClsAna = codClsAna;
            CodClsArt = codClsArt;
            DaData = daData;
            AData = aData;
            AQta = aQta;
        }

        /// <summary>
        /// Null or a non-ListinoKey object gives false; the dates and the quantity must match
        /// exactly.
        /// </summary>
        public override bool Equals(object obj)
        {
            ListinoKey key = obj as ListinoKey;
            if (key == null)
                return false;

            // Text fields are compared without regard to case.
            return Az == key.Az && AnaCod == key.AnaCod && string.Compare(CodArt, key.CodArt, true) == 0 && string.Compare(AnaTipo, key.AnaTipo, true) == 0 && string.Compare(Cod, key.Cod, true) == 0 && string.Compare(CodUm, key.CodUm, true) == 0 && string.Compare(CodClsAna, key.CodClsAna, true) == 0 && string.Compare(CodClsArt, key.CodClsArt, true) == 0
                && DaData == key.DaData && AData == key.AData && AQta == key.AQta;
        }

        /// <summary>
        /// The fields are joined with hyphens and that text is hashed ignoring case.
        /// </summary>
        public override int GetHashCode()
        {
            // The hash includes AnaTipo, Cod and the other text fields without regard to case, as
            // Equals does.
            return StringComparer.CurrentCultureIgnoreCase.GetHashCode(string.Format("{0}-{1}-{2}-{3}-{4}-{5}-{6}-{7}-{8}-{9}", Az, AnaCod, AnaTipo, Cod, CodUm, CodClsAna, CodClsArt, DaData, AData, AQta));
        }
    }
}
