/*
 * Holds stock figures for one article under one TbMag code, keyed by company, CodMag and CodArt,
 * and derives availability from them. Until BindTo supplies storage, the TbMag and Articolo
 * relations use placeholder factories that return null. BindTo swaps in repository reads keyed
 * from the entity's key. Equality and hashing go through the key, whose CodArt comparison ignores
 * case.
 */
using System;
using One.Common.Entities;
using One.Core.Data;
using BriraRa.Repositories;

namespace BriraRa.Entities
{
    [ModelInfo("ProgrSta")]
    public class ProgrSta : OneEntity
    {
        public ProgrSta() : this(new ProgrStaKey()) { }

        HasOneRelation<TbMag> tbMagRelation = new HasOneRelation<TbMag>(() => null);
        HasOneRelation<Articolo> articoloRelation = new HasOneRelation<Articolo>(() => null);

        public ProgrSta(ProgrStaKey key)
        {
            this.Key = key;
        }

        [CompositeKeyProperty]
        public ProgrStaKey Key { get; protected set; }

        /// <summary>
        /// Giacenza magazzino
        /// </summary>
        [DataProperty]
        public decimal Esis { get; set; }

        /// <summary>
        /// Q.tà totale Ordini Vendita in essere
        /// </summary>
        [DataProperty]
        public decimal TotOrdVen { get; set; }

        /// <summary>
        /// Q.tà totale Ordini Acquisto in essere
        /// </summary>
        [DataProperty]
        public decimal TotOrdAcq { get; set; }

        [DataProperty]
        public bool ArtEsisDisp { get; set; }

        /// <summary>
        /// Disp = Esist - OrdV
        /// </summary>
        public decimal DispEffettiva
        {
            // A negative TotOrdVen counts as zero, e.g. Esis 100 with TotOrdVen 30 gives 70, and
            // with TotOrdVen -5 gives 100.
            get { return this.Esis - Math.Max(this.TotOrdVen, 0); }
        }

        public TbMag TbMag
        {
            get { return tbMagRelation.Value; }
        }

        public Articolo Articolo
        {
            get { return articoloRelation.Value; }
        }

        /// <summary>
        /// Disp = Esist - OrdV + OrdA
        /// </summary>
        public decimal Disponibilita
        {
            // Adds TotOrdAcq, also floored at zero, e.g. Esis 100, TotOrdVen 30 and TotOrdAcq 20
            // give 90.
            get { return this.Esis - Math.Max(this.TotOrdVen, 0) + Math.Max(this.TotOrdAcq, 0); }
        }

        /// <summary>
        /// A shared default instance with key (0, 0, "") and unbound relations, so its TbMag and
        /// Articolo come from the null placeholders.
        /// </summary>
        public static readonly ProgrSta Empty = new ProgrSta();

        public override bool Equals(object obj)
        {
            var other = obj as ProgrSta;
            if (other == null)
            {
                return false;
            }
            // Only keys are compared, so two records for the same article and TbMag code with
            // different Esis are equal.
            return this.Key.Equals(other.Key);
        }

        public override int GetHashCode()
        {
            return this.Key.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("{0}", Esis);
        }

        public override void BindTo(ILocalStorage storage)
        {
            // storage is cast to OneStorage inside each lambda, so any other ILocalStorage makes
            // the cast throw InvalidCastException when the lambda runs.
            this.tbMagRelation = new HasOneRelation<TbMag>(() => new TbMagRepository((One.Repositories.OneStorage)storage).Read(new TbMagKey(this.Key.Az, this.Key.CodMag)));
            this.articoloRelation = new HasOneRelation<Articolo>(() => new ArticoliRepository((One.Repositories.OneStorage)storage).Read(new ArticoloKey(this.Key.Az, this.Key.CodArt)));
            base.BindTo(storage);
        }
    }

    public class ProgrStaKey
    {
        [KeyProperty(IsCompanyField = true)]
        public short Az { get; set; }

        [KeyProperty()]
        public int CodMag { get; set; }

        [KeyProperty()]
        public string CodArt { get; set; }

        public ProgrStaKey()
            : this(0, 0, "")
        {
        }

        public ProgrStaKey(short az, int codMag, string codArt)
        {
            this.Az = az;
            this.CodMag = codMag;
            this.CodArt = codArt;
        }

        public override bool Equals(object obj)
        {
            var other = obj as ProgrStaKey;
            if (other == null)
            {
                return false;
            }

            // CodArt is compared ignoring case, and GetHashCode hashes it the same way.
            return this.Az == other.Az && this.CodMag == other.CodMag && string.Compare(this.CodArt, other.CodArt, true) == 0;
        }

        public override int GetHashCode()
        {
            return string.Format("{0}-{1}-{2}", Az, CodMag, StringComparer.CurrentCultureIgnoreCase.GetHashCode(CodArt ?? "")).GetHashCode();
        }
    }
}
