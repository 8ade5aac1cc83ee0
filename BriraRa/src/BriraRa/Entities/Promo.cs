/*
 * Defines a promotion header that loads its rows and totals them by promotion type, plus the
 * promotion row with its discounted amount and price label, and the row key. Promo's row list
 * exists only after BindTo, and its TotImp and TotQtaMag are computed on first read and then
 * cached. PromoRig builds InfoPrezzo during EndInit and reads its Articolo through a relation set
 * in BindTo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using One.Core.Data;
using BriraRa.Repositories;

namespace BriraRa.Entities
{
    public class Promo : PromoTes
    {
        HasManyRelation<PromoRig> promoRigRelation;
        Lazy<decimal> totImp;
        Lazy<decimal> totQta;

        public Promo() : this(new PromoTesKey()) { }

        /// <summary>
        /// Both totals are Lazy, so each is computed on the first read and keeps that value even if
        /// Tipo or the rows change later.
        /// </summary>
        public Promo(PromoTesKey key) : base(key) 
        {
            totImp = new Lazy<decimal>(() =>
            {
                Decimal totImpLocal = 0;
                // Kit sums every row; Sco3x2 and Sco4x3 take only the first row, with 0 when there
                // are no rows; any other Tipo leaves 0.
                switch (this.Tipo)
                {
                    case Constants.TipiPromo.Kit:
                        foreach (var x in PromoRigCollection)
                            totImpLocal += x.TotImp;
                        break;
                    case Constants.TipiPromo.Sco3x2:
                    case Constants.TipiPromo.Sco4x3:
                        // For the Sco types the total is the first row's unit Prz, not a
                        // discounted line amount, e.g. a row with Prz 5 and QtaMag 3 gives TotImp
                        // 5 and TotQtaMag 3.
                        totImpLocal = PromoRigCollection.FirstOrDefault()?.Prz ?? 0;
                        break;
                }
                return totImpLocal;
            });

            totQta = new Lazy<decimal>(() =>
            {
                decimal totQtaLocal = 0;
                switch (this.Tipo)
                {
                    case Constants.TipiPromo.Kit:
                        foreach (var x in PromoRigCollection)
                            totQtaLocal += x.QtaMag;
                        break;
                    case Constants.TipiPromo.Sco3x2:
                    case Constants.TipiPromo.Sco4x3:
                        totQtaLocal = PromoRigCollection.FirstOrDefault()?.QtaMag ?? 0;
                        break;
                }
                return totQtaLocal;
            });
        }

        /// <summary>
        /// Elenco delle righe
        /// </summary>
        public IList<PromoRig> PromoRigCollection
        {
            // promoRigRelation is null until BindTo runs, so reading this property, TotImp or
            // TotQtaMag before binding throws NullReferenceException.
            get { return this.promoRigRelation.Value; }
        }

        public override void BindTo(ILocalStorage storage)
        {
            // base.BindTo runs first, then the row relation is created; a null or empty Key.Cod
            // yields an empty list without touching the repository.
            base.BindTo(storage);
            this.promoRigRelation = new HasManyRelation<PromoRig>(() => 
            {
                return (!string.IsNullOrEmpty(Key.Cod)) ? new List<PromoRig>(new PromoRigRepository((One.Repositories.OneStorage)storage).GetAllValid(Key)) : new List<PromoRig>();
            });
        }

        public decimal TotImp
        {
            get {
                return totImp.Value;
            }
        }

        public decimal TotQtaMag
        {
            get {
                return totQta.Value;
            }
        }

        /// <summary>
        /// Empty item
        /// </summary>
        public new static readonly Promo Empty = new Promo();
    }

    public class PromoRig : PromoRigEntity
    {
        HasOneRelation<Articolo> articolo;

        public PromoRig() : this(new PromoRigKey()) { }

        public PromoRig(PromoRigKey key) : base(key) { }

        /// <summary>
        /// Multiplies price by QtaMag, reduces the result by each of the six percentage discounts
        /// in turn, then applies MoneyRound. For example, Prz 10, QtaMag 3, Sco1 10 and Sco2 5 give
        /// 30 × 0.90 × 0.95 = 25.65 before rounding.
        /// </summary>
        public decimal TotImp
        {
            get
            {
                return (LorleTec.Foundations.DecimalExtensions.MoneyRound(this.Prz * QtaMag *
                        (100 - Sco1) / 100 * (100 - Sco2) / 100 * (100 - Sco3) / 100 * (100 - Sco4) / 100 * (100 - Sco5) / 100 * (100 - Sco6) / 100));
            }
        }

        public Articolo Articolo
        {
            get
            {
                return articolo.Value;
            }
        }

        /// <summary>
        /// Set only by EndInit, so it is null until EndInit has run.
        /// </summary>
        public string InfoPrezzo { get; private set; }

        public override void BindTo(ILocalStorage storage)
        {
            base.BindTo(storage);
            // Reads the article by the key's Az and the row's own CodArt, not a key field;
            // articolo is null before BindTo.
            articolo = new HasOneRelation<Articolo>(() => new ArticoliRepository((One.Repositories.OneStorage)storage).Read(new ArticoloKey(this.Key.Az, this.CodArt)));
        }

        public override void EndInit()
        {
            // Builds the same text as DocStorEntity.InfoPrezzo, but only once at initialisation,
            // so later changes to Prz or the discounts do not update InfoPrezzo.
            StringBuilder infoPrz = new StringBuilder();
            if (Sco1 != 0)
            {
                if (infoPrz.Length > 0)
                    infoPrz.Append("+");
                infoPrz.Append(Sco1.ToString(Application.Current.DiscountDisplayFormat));
            }
            if (Sco2 != 0)
            {
                if (infoPrz.Length > 0)
                    infoPrz.Append("+");
                infoPrz.Append(Sco2.ToString(Application.Current.DiscountDisplayFormat));
            }
            if (Sco3 != 0)
            {
                if (infoPrz.Length > 0)
                    infoPrz.Append("+");
                infoPrz.Append(Sco3.ToString(Application.Current.DiscountDisplayFormat));
            }
            if (Sco4 != 0)
            {
                if (infoPrz.Length > 0)
                    infoPrz.Append("+");
                infoPrz.Append(Sco4.ToString(Application.Current.DiscountDisplayFormat));
            }
            if (Sco5 != 0)
            {
                if (infoPrz.Length > 0)
                    infoPrz.Append("+");
                infoPrz.Append(Sco5.ToString(Application.Current.DiscountDisplayFormat));
            }
            if (Sco6 != 0)
            {
                if (infoPrz.Length > 0)
                    infoPrz.Append("+");
                infoPrz.Append(Sco6.ToString(Application.Current.DiscountDisplayFormat));
            }
            if (infoPrz.Length > 0)
                infoPrz.Insert(0, " Sc. ");
            if (Prz != 0)
                infoPrz.Insert(0, string.Format("€ {0}", Prz.ToString(Application.Current.PriceDisplayFormat)));

            InfoPrezzo = infoPrz.ToString();
            base.EndInit();
        }
    }

    public class PromoRigKey
    {
        [KeyProperty(IsCompanyField = true)]
        public short Az { get; set; }

        [KeyProperty()]
        public string Cod { get; set; }

        [KeyProperty()]
        public int Riga { get; set; }

        /// <summary>
        /// Leaves Cod null and Az and Riga at zero.
        /// </summary>
        public PromoRigKey()
        {
        }

        public PromoRigKey(short az, string cod, int riga)
        {
            this.Az = az;
            this.Cod = cod;
            this.Riga = riga;
        }

        public override bool Equals(object obj)
        {
            var other = obj as PromoRigKey;
            if (other == null)
            {
                return false;
            }

            return this.Az == other.Az && this.Riga == other.Riga && string.Compare(this.Cod, other.Cod, true) == 0;
        }

        public override int GetHashCode()
        {
            // Hashes the 'Az.Cod.Riga' text ignoring case, matching the case-insensitive Cod in
            // Equals, so (1, 'KIT', 2) and (1, 'kit', 2) hash alike.
            return StringComparer.CurrentCultureIgnoreCase.GetHashCode(string.Format("{0}.{1}.{2}", Az, Cod, Riga));
        }
    }
}
