/*
 * Models a discount row stored under the model name "Sconti": Sconto carries six percentage fields
 * and an eleven-part ScontoKey. The key is filled through its full constructor, which the
 * parameterless one feeds with blank codes, zero numbers and the SQL date limits. Equals and
 * GetHashCode let keys be matched and hashed, with text compared ignoring case.
 */
using One.Common.Entities;
using One.Core.Data;

using System;

using LorleTec.Core.Data;

namespace BriraRa.Entities
{
    /// <summary>
    /// This holds six stacked discount percentages for each article, customer, class, promotion,
    /// date range and quantity.
    /// </summary>
    [ModelInfo("Sconti")]
    public class Sconto : OneEntity
    {
        /// <summary>
        /// The key can be replaced only from inside the class or a subclass; callers choose it
        /// through the constructor.
        /// </summary>
        [CompositeKeyProperty]
        public ScontoKey Key { get; protected set; }

        /// <summary>
        /// A new Sconto gets its own fresh empty key, not a shared instance.
        /// </summary>
        public Sconto() : this(new ScontoKey()) { }

        public Sconto(ScontoKey key)
        {
            Key = key;
        }

        /// <summary>
        /// Unlike Sco1 to Sco6 on Listino, these percentages carry DataProperty, so they are part
        /// of the stored data.
        /// </summary>
        [DataProperty]
        public decimal Sco1 { get; set; }

        [DataProperty]
        public decimal Sco2 { get; set; }

        [DataProperty]
        public decimal Sco3 { get; set; }

        [DataProperty]
        public decimal Sco4 { get; set; }

        [DataProperty]
        public decimal Sco5 { get; set; }

        [DataProperty]
        public decimal Sco6 { get; set; }
    }

    public class ScontoKey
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
        public string CodPromo { get; set; }

        [KeyProperty]
        public string CodClsAna { get; set; }

        [KeyProperty]
        public string CodClsArt { get; set; }

        /// <summary>
        /// The dates take part in equality exactly, so the same day with a different time of day
        /// gives a different key.
        /// </summary>
        [KeyProperty]
        public DateTime DaData { get; set; }
        
        [KeyProperty]
        public DateTime AData { get; set; }

        [KeyProperty]
        public decimal AQta { get; set; }

        /// <summary>
        /// An empty key spans the full SQL date range with blank codes and a zero quantity.
        /// </summary>
        public ScontoKey() : this(0, "", "", 0, "", "", "", "", SqlLiterals.SqlDateMin, SqlLiterals.SqlDateMax, decimal.Zero) { }

        /// <summary>
        /// Values are stored as given with no checks, so null codes are kept; string.Compare in
        /// Equals treats two nulls as equal.
        /// </summary>
        public ScontoKey(short az, string codArt, string anaTipo, int anaCod, string cod, string codPromo, string codClsAna, string codClsArt, DateTime daData, DateTime aData, decimal aQta)
        {
            Az = az;
            CodArt = codArt;
            AnaTipo = anaTipo;
            AnaCod = anaCod;
            Cod = cod;
            CodPromo = codPromo;
            CodClsAna = codClsAna;
            CodClsArt = codClsArt;
            DaData = daData;
            AData = aData;
            AQta = aQta;
        }

        public override bool Equals(object obj)
        {
            ScontoKey key = obj as ScontoKey;
            // A null argument or an object of another type never equals a key.
            if (key == null)
                return false;

            // Text is compared without regard to case.
            return Az == key.Az && string.Compare(CodArt, key.CodArt, true) == 0 && AnaCod == key.AnaCod && string.Compare(AnaTipo, key.AnaTipo, true) == 0 && string.Compare(Cod, key.Cod, true) == 0 && string.Compare(CodPromo, key.CodPromo, true) == 0 && string.Compare(CodClsAna, key.CodClsAna, true) == 0 && string.Compare(CodClsArt, key.CodClsArt, true) == 0
                && DaData == key.DaData && AData == key.AData && AQta == key.AQta;
        }

        public override int GetHashCode()
        {
            // The hash ignores the case of the text, as Equals does.
            return StringComparer.CurrentCultureIgnoreCase.GetHashCode(string.Format("{0}-{1}-{2}-{3}-{4}-{5}-{6}-{7}-{8}-{9}", Az, AnaCod, AnaTipo, Cod, CodPromo, CodClsAna, CodClsArt, DaData, AData, AQta));
        }
    }
}
