/*
 * Holds a decimal Esis value for one lot of one item in one warehouse of a company, identified by
 * ProgrLottoKey. The warehouse, item and lot properties read through HasOneRelation wrappers.
 * Until BindTo swaps those wrappers for ones whose delegates query repositories over the given
 * storage, the wrappers' delegates return null. Callers therefore bind an instance before reading
 * those properties. Equality and hashing use only the key.
 */
using One.Common.Entities;
using One.Core.Data;
using One.Repositories;
using BriraRa.Repositories;
using System;

namespace BriraRa.Entities
{
    /// <summary>
    /// Lot stock key: company, warehouse, item and lot. Item and lot compare case-insensitively.
    /// </summary>
    public class ProgrLottoKey
    {
        [KeyProperty(IsCompanyField = true)]
        public Int16 Az { get; set; }
        [KeyProperty]
        public Int32 CodMag { get; set; }
        [KeyProperty]
        public string CodArt { get; set; }
        [KeyProperty]
        public string CodLotto { get; set; }

        /// <summary>
        /// The default key has zero company and warehouse and empty item and lot codes; new
        /// ProgrLotto() and the shared Empty instance both get this key.
        /// </summary>
        public ProgrLottoKey() : this(0, 0, "", "")
        {
        }

        public ProgrLottoKey(Int16 az, Int32 codMag, string codArt, string codLotto)
        {
            this.Az = az;
            this.CodMag = codMag;
            this.CodArt = codArt;
            this.CodLotto = codLotto;
        }

        public override bool Equals(object obj)
        {
            ProgrLottoKey key = obj as ProgrLottoKey;
            if (key == null)
            {
                return false;
            }
            // string.Compare with ignoreCase true compares under the current culture, so item
            // "ab1" matches "AB1". A null code equals another null code but no non-null one.
            return this.Az == key.Az && this.CodMag == key.CodMag && string.Compare(this.CodArt, key.CodArt, true) == 0 && string.Compare(this.CodLotto, key.CodLotto, true) == 0;
        }

        public override int GetHashCode()
        {
            // The four values are joined into one string and hashed ignoring case under the
            // current culture, so keys that differ only in letter case hash alike, as Equals
            // requires. For example, Az 1, CodMag 5, CodArt "a" and CodLotto "L1" hash the text
            // "1-5-a-L1".
            return StringComparer.CurrentCultureIgnoreCase.GetHashCode(string.Format("{0}-{1}-{2}-{3}", this.Az, this.CodMag, this.CodArt, this.CodLotto));
        }
    }

    [ModelInfo("ProgrLotti")]
    public class ProgrLotto : OneEntity
    {
        public ProgrLotto():this(new ProgrLottoKey())
        {
        }

        /// <summary>
        /// Until BindTo runs these relations return null.
        /// </summary>
        private HasOneRelation<TbMag> tbMagRelation = new HasOneRelation<TbMag>(() => { return null; });
        private HasOneRelation<Articolo> articoloRelation = new HasOneRelation<Articolo>(() => { return null; });
        private HasOneRelation<ArticoloLotto> lottoRelation = new HasOneRelation<ArticoloLotto>(() => { return null; });


        /// <summary>
        /// The key is stored as given, and the relation fields keep their null-returning delegates
        /// until BindTo runs.
        /// </summary>
        public ProgrLotto(ProgrLottoKey key)
        {
            this.Key = key;
        }

        [CompositeKeyProperty]
        public ProgrLottoKey Key { get; protected set; }

        [DataProperty]
        public decimal Esis { get; set; }

        public TbMag TbMag { get { return tbMagRelation.Value; } }

        public Articolo Articolo { get { return articoloRelation.Value; } }

        public ArticoloLotto Lotto { get { return lottoRelation.Value; } }

        /// <summary>
        /// Instances with equal keys are equal even when their Esis values differ.
        /// </summary>
        public override bool Equals(object obj)
        {
            ProgrLotto other = obj as ProgrLotto;
            if (other == null)
            {
                return false;
            }
            return this.Key.Equals(other.Key);
        }

        public override int GetHashCode()
        {
            return this.Key.GetHashCode();
        }

        public override string ToString()
        {
            return $"{Esis}";
        }

        /// <summary>
        /// Empty is one shared instance, and Esis has a public setter, so a write through Empty is
        /// seen everywhere Empty is used.
        /// </summary>
        public static readonly ProgrLotto Empty = new ProgrLotto();

        /// <summary>
        /// The relations read with the key values at the time of access, so after a key change the
        /// values cached before it stay in use. They are rebuilt before base.BindTo so they use the
        /// new storage.
        /// </summary>
        public override void BindTo(ILocalStorage storage)
        {
            // Each delegate captures storage and casts it to OneStorage only when the relation is
            // read, so a storage of another type fails at that read rather than inside BindTo.
            this.tbMagRelation = new HasOneRelation<TbMag>(() => new TbMagRepository((OneStorage)storage).Read(new TbMagKey(Key.Az, Key.CodMag)));
            this.articoloRelation = new HasOneRelation<Articolo>(() => new ArticoliRepository((OneStorage)storage).Read(new ArticoloKey(Key.Az, Key.CodArt)));
            // The lot lookup uses company, item and lot codes; the warehouse code is not part of
            // ArticoloLottoKey here.
            this.lottoRelation = new HasOneRelation<ArticoloLotto>(() => new ArticoliLottiRepository((OneStorage)storage).Read(new ArticoloLottoKey(Key.Az, Key.CodArt, Key.CodLotto)));
            base.BindTo(storage);
        }

    }
}
