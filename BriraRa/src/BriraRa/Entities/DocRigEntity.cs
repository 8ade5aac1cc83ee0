/*
 * Holds one persisted document line: the key identifying it, the stored line fields, and amounts
 * derived from them that are never stored. Every stored property writes its backing field through
 * SetAndNotifyIfChanged. The QtaEvas and Imp setters use its result to also announce ImpEvas and
 * ImpNonEvas. The derived amounts all start from QtaEvasRow, which picks between QtaEvas and
 * QtaMag according to Evas. OnPropertyChanged copies a changed CodUm into CodUmPrz unless
 * Initializing is set. Construction runs field initializers first, then stores the key, then
 * Defaults overwrites the three unit fields.
 */
using System;
using One.Core.Data;
using One.Common.Entities;
using System.ComponentModel;
using LorleTec.Core.Data;

using BriraRa.Entities;

namespace BriraRa.Entities
{
    /// <summary>
    /// Persisted document line. Setters raise change notifications only when the value actually
    /// changes.
    /// </summary>
    [ModelInfo("DocRig")]
    public class DocRigEntity : OneEntity, IOriginalValues<DocRigEntity>
    {
        /// <summary>
        /// Backing field for OriginalValue. It stays null until that getter is first read, and
        /// within this class nothing else assigns it.
        /// </summary>
        private DocRigEntity originalValue;

        /// <summary>
        /// A parameterless instance gets an empty key whose fields hold their type defaults.
        /// </summary>
        public DocRigEntity() : this(new DocRigKey())
        {
        }

        /// <summary>
        /// Strings start as "" rather than null. A fresh line therefore has an empty PromoCod, so
        /// IsPromo is false, and an Evas that is not "S", so QtaEvasRow reads QtaEvas.
        /// </summary>
        private string docTipo = "";
        private string desArt = "";
        private string desAna = "";
        private string codIva = "";
        private string codUmMag = "";
        private string note = "";
        private string codUmAnag = "";
        private string codGCons = "";
        private byte tipoNote = 0;
        private decimal qtaAnag = 0;
        private decimal qtaOmag = 0;
        private decimal percQtaOmag = 0;
        private byte tipoVend = 0;
        private decimal przList = 0;
        private decimal przNettoStd = 0;
        /// <summary>
        /// Starts at the SqlLiterals minimum date constant rather than default(DateTime).
        /// </summary>
        private DateTime dataCons = SqlLiterals.SqlDateMin;

        private string codArt = "";
        private string codUm = "";
        private decimal qta = 0;
        private decimal qtaMag = 0;
        /// <summary>
        /// Only the value "S", compared without regard to case, changes QtaEvasRow. The "" default
        /// and any other text leave the fulfilled quantity to QtaEvas.
        /// </summary>
        private string evas = "";
        private decimal qtaEvas = 0;
        /// <summary>
        /// IsOmag tests this field against 0, so any nonzero byte counts.
        /// </summary>
        private byte tipoOmag = 0;
        private decimal prz = 0;
        private bool flgPrzNetto = false;
        private decimal sco1 = 0;
        private decimal sco2 = 0;
        private decimal sco3 = 0;
        private decimal sco4 = 0;
        private decimal sco5 = 0;
        private decimal sco6 = 0;
        private decimal prov1 = 0;
        private decimal prov2 = 0;
        private decimal prov3 = 0;
        private decimal prov4 = 0;
        private decimal prov5 = 0;
        private decimal provVal1 = 0;
        private decimal provVal2 = 0;
        private decimal provVal3 = 0;
        private decimal provVal4 = 0;
        private decimal provVal5 = 0;
        private decimal totProv1 = 0;
        private decimal totProv2 = 0;
        private decimal totProv3 = 0;
        private decimal totProv4 = 0;
        private decimal totProv5 = 0;
        /// <summary>
        /// Base amount for ImpEvas, ImpNonEvas and, in its fallback branch, ImpPrzList; its setter
        /// also refreshes the first two.
        /// </summary>
        private decimal imp = 0m;
        private decimal impAcq = 0;
        private decimal przNetto = 0;
        private string codUmPrz = "";
        private string codCau = "";
        private int codMag = 0;
        private string codCauContr = "";
        private int codMagContr = 0;
        private int anaCodCes = 0;
        private int anaCodGrp = 0;
        private string codList = "";
        private int ord = 0;
        private int rigaCol = 0;
        private string depAli = "";
        private string codAge1 = "";
        private string codAge2 = "";
        private string codAge3 = "";
        private string codAge4 = "";
        private string codAge5 = "";
        /// <summary>
        /// A non-empty code marks the line as part of a promotion; see IsPromo and its two
        /// variants.
        /// </summary>
        private string promoCod = "";
        /// <summary>
        /// Read only together with promoCod: 0 means header and anything else means row, but only
        /// when promoCod is non-empty.
        /// </summary>
        private int promoRiga = 0;

        /// <summary>
        /// Protected so subclasses can read it, and the Key setter is also protected. A replaced
        /// key raises no change notification, because it bypasses SetAndNotifyIfChanged.
        /// </summary>
        protected DocRigKey key;

        #region Constructors
        /// <summary>
        /// Stores the given key reference as is, with no null check or copy. The parameterless
        /// constructor reaches this with a new, empty DocRigKey.
        /// </summary>
        public DocRigEntity(DocRigKey key)
        {
            this.key = key;
            // Field initializers have already run by this point, so these defaults replace the ""
            // the three unit fields got above.
            Defaults();
        }

        /// <summary>
        /// New lines start with all three units of measure set to "Nr".
        /// </summary>
        private void Defaults()
        {
            // Assigns the fields directly, so no change events fire and OnPropertyChanged does not
            // copy "Nr" into CodUmPrz. A new line therefore has CodUm "Nr" but CodUmPrz "".
            codUm = codUmMag = codUmAnag = "Nr";
        }

        #endregion

        #region IOriginalValues<T> Members
        /// <summary>
        /// Created lazily as an empty entity on first read, so it never returns null.
        /// </summary>
        public virtual DocRigEntity OriginalValue
        {
            get
            {
                // The snapshot comes from the parameterless constructor. It has an empty key, the
                // three units set to "Nr" and every other field at its initializer, not this
                // line's current values.
                if (this.originalValue == null)
                {
                    this.originalValue = new DocRigEntity();
                }

                return this.originalValue;
            }
        }
        #endregion


        #region Key
        /// <summary>
        /// Marks Key as the composite identifier; the individual parts are the DocRigKey properties
        /// tagged with KeyPropertyAttribute.
        /// </summary>
        [CompositeKeyProperty]
        public virtual DocRigKey Key
        {
            get { return key; }
            // Only this class and subclasses may swap the key. Code outside must change the parts
            // of the returned DocRigKey instead.
            protected set { this.key = value; }
        }
        #endregion


        #region Campi

        /// <summary>
        /// DataProperty marks the persisted members. ImpEvas, QtaEvasRow, IsPromo and the other
        /// members without it are computed on every read and never stored.
        /// </summary>
        [DataProperty]
        public virtual string DocTipo
        {
            get { return docTipo; }
            set { this.SetAndNotifyIfChanged(ref docTipo, value); }
        }


        [DataProperty]
        public virtual string CodArt
        {
            get { return codArt; }
            set { this.SetAndNotifyIfChanged(ref codArt, value); }
        }

        [DataProperty]
        public virtual string DesArt
        {
            get { return desArt; }
            set { this.SetAndNotifyIfChanged(ref desArt, value); }
        }

        [DataProperty]
        public virtual string DesAna
        {
            get { return desAna; }
            set { this.SetAndNotifyIfChanged(ref desAna, value); }
        }

        [DataProperty]
        public virtual string CodIva
        {
            get { return codIva; }
            set { this.SetAndNotifyIfChanged(ref codIva, value); }
        }

        [DataProperty]
        public virtual string CodUm
        {
            get { return codUm; }
            set { this.SetAndNotifyIfChanged(ref codUm, value); }
        }

        [DataProperty]
        public virtual string CodUmMag
        {
            get { return codUmMag; }
            set { this.SetAndNotifyIfChanged(ref codUmMag, value); }
        }

        /// <summary>
        /// Persisted only from schema version 8 onward.
        /// </summary>
        [DataProperty(FromSchemaVersion = 8)]
        public virtual string CodUmPrz
        {
            get { return codUmPrz; }
            set { this.SetAndNotifyIfChanged(ref codUmPrz, value); }
        }

        [DataProperty]
        public virtual string Note
        {
            get { return note; }
            set { this.SetAndNotifyIfChanged(ref note, value); }
        }

        [DataProperty]
        public virtual byte TipoNote
        {
            get { return tipoNote; }
            set { this.SetAndNotifyIfChanged(ref tipoNote, value); }
        }

        [DataProperty]
        public virtual string CodUmAnag
        {
            get { return codUmAnag; }
            set { this.SetAndNotifyIfChanged(ref codUmAnag, value); }
        }

        [DataProperty]
        public virtual decimal QtaAnag
        {
            get { return qtaAnag; }
            set { this.SetAndNotifyIfChanged(ref qtaAnag, value); }
        }

        [DataProperty]
        public virtual decimal QtaOmag
        {
            get { return qtaOmag; }
            set { this.SetAndNotifyIfChanged(ref qtaOmag, value); }
        }

        [DataProperty]
        public virtual decimal PercQtaOmag
        {
            get { return percQtaOmag; }
            set { this.SetAndNotifyIfChanged(ref percQtaOmag, value); }
        }

        [DataProperty]
        public virtual byte TipoVend
        {
            get { return tipoVend; }
            set { this.SetAndNotifyIfChanged(ref tipoVend, value); }
        }

        [DataProperty]
        public virtual decimal PrzList
        {
            get { return przList; }
            set { this.SetAndNotifyIfChanged(ref przList, value); }
        }

        [DataProperty]
        public virtual decimal PrzNettoStd
        {
            get { return przNettoStd; }
            set { this.SetAndNotifyIfChanged(ref przNettoStd, value); }
        }

        [DataProperty]
        public virtual string CodGCons
        {
            get { return codGCons; }
            set { this.SetAndNotifyIfChanged(ref codGCons, value); }
        }

        [DataProperty]
        public virtual DateTime DataCons
        {
            get { return dataCons; }
            set { this.SetAndNotifyIfChanged(ref dataCons, value); }
        }

        [DataProperty]
        public virtual decimal Qta
        {
            get { return qta; }
            set { this.SetAndNotifyIfChanged(ref qta, value); }
        }

        [DataProperty]
        public virtual decimal QtaMag
        {
            get { return qtaMag; }
            set { this.SetAndNotifyIfChanged(ref qtaMag, value); }
        }

        /// <summary>
        /// Unlike most fields here, Evas and the properties from Ord onward are not virtual, so
        /// derived classes cannot override them.
        /// </summary>
        [DataProperty]
        public string Evas
        {
            get { return evas; }
            set { this.SetAndNotifyIfChanged(ref evas, value); }
        }

        [DataProperty]
        public virtual decimal QtaEvas
        {
            get { return qtaEvas; }
            set
            {
                // ImpEvas and ImpNonEvas depend on QtaEvas, so bindings are told to refresh them
                // too.
                if (this.SetAndNotifyIfChanged(ref qtaEvas, value))
                {
                    this.NotifyPropertyChanged(() => this.ImpEvas);
                    this.NotifyPropertyChanged(() => this.ImpNonEvas);
                }
            }
        }

        [DataProperty]
        public virtual byte TipoOmag
        {
            get { return tipoOmag; }
            set { this.SetAndNotifyIfChanged(ref tipoOmag, value); }
        }

        [DataProperty]
        public virtual decimal Prz
        {
            get { return prz; }
            set { this.SetAndNotifyIfChanged(ref prz, value); }
        }

        [DataProperty]
        public virtual bool FlgPrzNetto
        {
            get { return flgPrzNetto; }
            set { this.SetAndNotifyIfChanged(ref flgPrzNetto, value); }
        }

        [DataProperty]
        public virtual decimal Sco1
        {
            get { return sco1; }
            set { this.SetAndNotifyIfChanged(ref sco1, value); }
        }

        [DataProperty]
        public virtual decimal Sco2
        {
            get { return sco2; }
            set { this.SetAndNotifyIfChanged(ref sco2, value); }
        }

        [DataProperty]
        public virtual decimal Sco3
        {
            get { return sco3; }
            set { this.SetAndNotifyIfChanged(ref sco3, value); }
        }

        [DataProperty]
        public virtual decimal Sco4
        {
            get { return sco4; }
            set { this.SetAndNotifyIfChanged(ref sco4, value); }
        }

        [DataProperty]
        public virtual decimal Sco5
        {
            get { return sco5; }
            set { this.SetAndNotifyIfChanged(ref sco5, value); }
        }

        [DataProperty]
        public virtual decimal Sco6
        {
            get { return sco6; }
            set { this.SetAndNotifyIfChanged(ref sco6, value); }
        }

        [DataProperty]
        public virtual decimal Prov1
        {
            get { return prov1; }
            set { this.SetAndNotifyIfChanged(ref prov1, value); }
        }

        [DataProperty]
        public virtual decimal Prov2
        {
            get { return prov2; }
            set { this.SetAndNotifyIfChanged(ref prov2, value); }
        }

        [DataProperty]
        public virtual decimal Prov3
        {
            get { return prov3; }
            set { this.SetAndNotifyIfChanged(ref prov3, value); }
        }

        [DataProperty]
        public virtual decimal Prov4
        {
            get { return prov4; }
            set { this.SetAndNotifyIfChanged(ref prov4, value); }
        }

        [DataProperty]
        public virtual decimal Prov5
        {
            get { return prov5; }
            set { this.SetAndNotifyIfChanged(ref prov5, value); }
        }

        [DataProperty]
        public virtual decimal ProvVal1
        {
            get { return provVal1; }
            set { this.SetAndNotifyIfChanged(ref provVal1, value); }
        }

        [DataProperty]
        public virtual decimal ProvVal2
        {
            get { return provVal2; }
            set { this.SetAndNotifyIfChanged(ref provVal2, value); }
        }

        [DataProperty]
        public virtual decimal ProvVal3
        {
            get { return provVal3; }
            set { this.SetAndNotifyIfChanged(ref provVal3, value); }
        }

        [DataProperty]
        public virtual decimal ProvVal4
        {
            get { return provVal4; }
            set { this.SetAndNotifyIfChanged(ref provVal4, value); }
        }

        [DataProperty]
        public virtual decimal ProvVal5
        {
            get { return provVal5; }
            set { this.SetAndNotifyIfChanged(ref provVal5, value); }
        }

        [DataProperty]
        public virtual decimal TotProv1
        {
            get { return totProv1; }
            set { this.SetAndNotifyIfChanged(ref totProv1, value); }
        }

        [DataProperty]
        public virtual decimal TotProv2
        {
            get { return totProv2; }
            set { this.SetAndNotifyIfChanged(ref totProv2, value); }
        }

        [DataProperty]
        public virtual decimal TotProv3
        {
            get { return totProv3; }
            set { this.SetAndNotifyIfChanged(ref totProv3, value); }
        }

        [DataProperty]
        public virtual decimal TotProv4
        {
            get { return totProv4; }
            set { this.SetAndNotifyIfChanged(ref totProv4, value); }
        }

        [DataProperty]
        public virtual decimal TotProv5
        {
            get { return totProv5; }
            set { this.SetAndNotifyIfChanged(ref totProv5, value); }
        }

        [DataProperty]
        public virtual decimal Imp
        {
            get { return imp; }
            set
            {
                // Same dependency as QtaEvas: both derived amounts are notified when Imp changes.
                if (this.SetAndNotifyIfChanged(ref imp, value))
                {
                    this.NotifyPropertyChanged(() => this.ImpEvas);
                    this.NotifyPropertyChanged(() => this.ImpNonEvas);
                }
            }
        }

        [DataProperty]
        public virtual decimal ImpAcq
        {
            get { return impAcq; }
            set { this.SetAndNotifyIfChanged(ref impAcq, value); }
        }

        [DataProperty]
        public virtual decimal PrzNetto
        {
            get { return przNetto; }
            set { this.SetAndNotifyIfChanged(ref przNetto, value); }
        }

        [DataProperty]
        public virtual string CodCau
        {
            get { return codCau; }
            set { this.SetAndNotifyIfChanged(ref codCau, value); }
        }

        [DataProperty]
        public virtual int CodMag
        {
            get { return codMag; }
            set { this.SetAndNotifyIfChanged(ref codMag, value); }
        }

        [DataProperty]
        public virtual string CodCauContr
        {
            get { return codCauContr; }
            set { this.SetAndNotifyIfChanged(ref codCauContr, value); }
        }

        [DataProperty]
        public virtual int CodMagContr
        {
            get { return codMagContr; }
            set { this.SetAndNotifyIfChanged(ref codMagContr, value); }
        }

        [DataProperty]
        public virtual int AnaCodCes
        {
            get { return anaCodCes; }
            set { this.SetAndNotifyIfChanged(ref anaCodCes, value); }
        }

        [DataProperty]
        public virtual int AnaCodGrp
        {
            get { return anaCodGrp; }
            set { this.SetAndNotifyIfChanged(ref anaCodGrp, value); }
        }

        [DataProperty]
        public virtual string CodList
        {
            get { return codList; }
            set { this.SetAndNotifyIfChanged(ref codList, value); }
        }

        [DataProperty]
        public int Ord
        {
            get { return ord; }
            set { this.SetAndNotifyIfChanged(ref ord, value); }
        }

        [DataProperty]
        public int RigaCol
        {
            get { return rigaCol; }
            set { this.SetAndNotifyIfChanged(ref rigaCol, value); }
        }


        [DataProperty]
        public virtual string DepAli
        {
            get { return depAli; }
            set { this.SetAndNotifyIfChanged(ref depAli, value); }
        }


        [DataProperty]
        public string CodAge1
        {
            get { return codAge1; }
            set { this.SetAndNotifyIfChanged(ref codAge1, value); }
        }

        [DataProperty]
        public string CodAge2
        {
            get { return codAge2; }
            set { this.SetAndNotifyIfChanged(ref codAge2, value); }
        }

        [DataProperty]
        public string CodAge3
        {
            get { return codAge3; }
            set { this.SetAndNotifyIfChanged(ref codAge3, value); }
        }

        [DataProperty]
        public string CodAge4
        {
            get { return codAge4; }
            set { this.SetAndNotifyIfChanged(ref codAge4, value); }
        }

        [DataProperty]
        public string CodAge5
        {
            get { return codAge5; }
            set { this.SetAndNotifyIfChanged(ref codAge5, value); }
        }

        [DataProperty]
        public string PromoCod
        {
            get { return promoCod; }
            set { this.SetAndNotifyIfChanged(ref promoCod, value); }
        }

        [DataProperty]
        public int PromoRiga
        {
            get { return promoRiga; }
            set { this.SetAndNotifyIfChanged(ref promoRiga, value); }
        }

        /// <summary>
        /// Unit amount per warehouse quantity, rounded to 4 decimals, times the fulfilled quantity.
        /// For example, Imp 100 and QtaMag 3 give 33.3333; with QtaEvasRow 2 the result is 66.6666.
        /// When QtaMag is 0 the result is 0.
        /// </summary>
        public decimal ImpEvas
        {
            get
            {
                // The unit amount is rounded before it is multiplied, so the rounding error grows
                // with the quantity. Math.Round on decimal rounds halves to even by default, so an
                // exact unit of 2.50005 becomes 2.5000, not 2.5001. With Evas "S" the multiplier
                // is QtaMag itself.
                return Math.Round(this.qtaMag != 0 ? this.imp / this.qtaMag : 0m, 4) * this.QtaEvasRow;
            }
        }

        public decimal ImpNonEvas
        {
            get
            {
                // Because of the 4-decimal rounding, a fully fulfilled line can leave a small
                // remainder here. In the example above, with QtaEvasRow 3 the result is 100 -
                // 99.9999 = 0.0001.
                decimal retVal = this.Imp - this.ImpEvas;
                //Evito che ci siano valori negativi
                return retVal < 0 ? 0m : retVal;
            }
        }

        /// <summary>
        /// Line amount with the unfulfilled quantity priced at list price and the fulfilled
        /// quantity at net price. For example, QtaMag 10, fulfilled 4, PrzList 5 and PrzNetto 4
        /// give 6*5 + 4*4 = 46.
        /// </summary>
        public decimal ImpPrzList
        {
            get
            {
                // A zero remaining quantity covers Evas "S", since QtaEvasRow then equals QtaMag;
                // for example, QtaMag 10 with Evas "S" returns Imp unchanged. If QtaEvasRow
                // exceeds QtaMag, the list part turns negative but the sum may not. QtaMag 2,
                // fulfilled 3, PrzList 5 and PrzNetto 4 give -5 + 12 = 7, which is kept.
                decimal retVal = 0m;

                // With nothing left to fulfil, or no positive list price, the line amount Imp is
                // used as is.
                if (this.QtaMag - QtaEvasRow == 0 || this.PrzList <= 0)
                    retVal = this.Imp;
                else
                    retVal = (this.QtaMag - QtaEvasRow) * this.PrzList + QtaEvasRow * this.PrzNetto;

                // Negative results are clamped to 0.
                return retVal < 0 ? 0m : retVal;
            }
        }

        public decimal ImpPrzListNonEvas
        {
            // Continuing the ImpPrzList example with Imp 40: ImpEvas is round(40 / 10, 4) * 4 =
            // 16. That gives 46 - 16 = 30, even though the fulfilled part of ImpPrzList was priced
            // at PrzNetto.
            get
            {
                // Subtracts the fulfilled amount taken from Imp, not from list price, and clamps
                // the result at 0 like ImpNonEvas.
                decimal retVal = this.ImpPrzList - this.ImpEvas;
                //Evito che ci siano valori negativi
                return retVal < 0 ? 0m : retVal;
            }
        }

        /// <summary>
        /// Evas equal to "S" in any case counts the whole QtaMag as fulfilled, whatever QtaEvas
        /// holds; any other value uses QtaEvas.
        /// </summary>
        public decimal QtaEvasRow
        {
            get
            {
                // string.Compare with ignoreCase true uses the current culture. A null Evas
                // compares as smaller than "S", so it falls to QtaEvas just like "" does.
                return string.Compare(this.Evas, "S", true) != 0 ? this.QtaEvas : this.QtaMag;
            }
        }

        /// <summary>
        /// Not clamped, so it goes negative when QtaEvas exceeds QtaMag.
        /// </summary>
        public decimal QtaNonEvas
        {
            // For example, QtaMag 5 with QtaEvas 7 and Evas "" gives -2. The same line with Evas
            // "S" gives 0, because QtaEvasRow then equals QtaMag.
            get { return this.QtaMag - QtaEvasRow; }
        }

        public bool IsOmag
        {
            get
            {
                // Any nonzero TipoOmag, whatever its value, makes the line count as omag.
                return this.TipoOmag != 0;
            }
        }

        /// <summary>
        /// Any non-empty PromoCod marks the line as part of a promotion. PromoRiga 0 marks its
        /// header, and any other value marks a row within it.
        /// </summary>
        public bool IsPromo
        {
            // Reads the field, not the property, so an overriding PromoCod getter would not affect
            // it. Both null and "" give false.
            get { return !string.IsNullOrEmpty(this.promoCod); }
        }

        public bool IsPromoHeader
        {
            // For example, any non-empty PromoCod with PromoRiga 0 is a header. An empty PromoCod
            // with PromoRiga 3 is neither header nor row, because IsPromo is false.
            get { return this.IsPromo && this.promoRiga == 0; }
        }

        public bool IsPromoRow
        {
            // IsPromoHeader and IsPromoRow never both hold. When IsPromo is true, exactly one of
            // them does.
            get { return this.IsPromo && this.promoRiga != 0; }
        }

        /// <summary>
        /// While not initializing, changing CodUm overwrites CodUmPrz with the same unit. A price
        /// unit loaded from storage is therefore kept, but any later unit edit replaces it.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // The base call runs first, so listeners see CodUm before the CodUmPrz assignment
            // below raises its own notification. That nested call re-enters this method with
            // "CodUmPrz", which does not match, so it does not recurse further.
            base.OnPropertyChanged(e);
            if (!Initializing)
            {
                // The check matches the property name as a case-sensitive literal. Renaming CodUm
                // without updating this string would stop the copy into CodUmPrz without any
                // error. If CodUmPrz already equals the new unit, the assignment changes nothing
                // and raises no further event.
                if (e.PropertyName == "CodUm")
                    this.CodUmPrz = this.CodUm;
            }

        }

    }
    #endregion
}
