/*
 * Defines a stored document row entity whose key has six parts (company, type, year, series,
 * number, row). It carries document-level fields such as totals, TesSco1, TesSco2 and TesScoC, and
 * row fields such as article, quantities, price and six discounts. Each persisted property with a
 * backing field starts from a non-null default and sets its value through SetAndNotifyIfChanged.
 * The evasion fields are mapped only from schema version 5. Two computed properties derive from
 * the stored values: IsVen classifies the document type, and InfoPrezzo renders price and
 * discounts as one display string using the application's display formats.
 */
using System;
using System.Linq;
using System.Text;
using One.Common.Entities;
using One.Core.Data;
using LorleTec.Core.Data;

namespace BriraRa.Entities
{
    /// <summary>
    /// Adds no members to DocRigKey; the six arguments go straight to the base constructor in the
    /// same order.
    /// </summary>
    public class DocStorKey : DocRigKey
    {
        public DocStorKey() { }

        public DocStorKey(short az, string tipo, short anno, string serie, int nr, int riga)
            : base(az, tipo, anno, serie, nr, riga)
        {
        }
    }

    /// <summary>
    /// ModelInfo names the model DocStor for this entity.
    /// </summary>
    [ModelInfo("DocStor")]
    public class DocStorEntity : OneEntity
    {
        /// <summary>
        /// The parameterless form builds a fresh DocStorKey, so Key starts non-null.
        /// </summary>
        public DocStorEntity() : this(new DocStorKey()) { }

        /// <summary>
        /// base() is called explicitly, then the key is stored as given, without a null check.
        /// </summary>
        public DocStorEntity(DocStorKey key)
            : base()
        {
            this.key = key;
        }

        private DocStorKey key;

        /// <summary>
        /// Strings start empty and the two dates at SqlLiterals.SqlDateMin; numeric fields without
        /// an initializer start at zero.
        /// </summary>
        string anaTipo = "";
        DateTime data = SqlLiterals.SqlDateMin;
        int anaCod;
        string codAge = "";
        string codDest = "";
        string docTipo = "";
        decimal tesSco1 = 0;
        decimal tesSco2 = 0;
        decimal tesScoC = 0;
        decimal totImp;
        decimal totIva;
        decimal totale;

        string codArt = "";
        string desArt = "";
        DateTime dataCons = SqlLiterals.SqlDateMin;
        string codUm = "";

        /// <summary>
        /// Each property below with a backing field follows the same pattern: the getter returns
        /// the field and the setter assigns it only through SetAndNotifyIfChanged, so writing the
        /// field directly would bypass that call.
        /// </summary>
        [DataProperty()]
        public virtual DateTime Data
        {
            get { return this.data; }

            set { this.SetAndNotifyIfChanged(ref this.data, value); }
        }

        [DataProperty()]
        public virtual string DocTipo
        {
            get { return this.docTipo; }

            set { this.SetAndNotifyIfChanged(ref this.docTipo, value); }
        }

        [DataProperty()]
        public virtual string AnaTipo
        {
            get { return this.anaTipo; }

            set { this.SetAndNotifyIfChanged(ref this.anaTipo, value); }
        }

        [DataProperty()]
        public virtual int AnaCod
        {
            get { return this.anaCod; }

            set { this.SetAndNotifyIfChanged(ref this.anaCod, value); }
        }

        [DataProperty()]
        public virtual string CodDest
        {
            get { return this.codDest; }

            set { this.SetAndNotifyIfChanged(ref this.codDest, value); }
        }

        [DataProperty()]
        public virtual decimal TotImp
        {
            get { return this.totImp; }

            set { this.SetAndNotifyIfChanged(ref this.totImp, value); }
        }

        [DataProperty()]
        public virtual decimal TotIva
        {
            get { return this.totIva; }

            set { this.SetAndNotifyIfChanged(ref this.totIva, value); }
        }

        [DataProperty()]
        public virtual decimal TesSco1
        {
            get { return this.tesSco1; }

            set { this.SetAndNotifyIfChanged(ref this.tesSco1, value); }
        }

        [DataProperty()]
        public virtual decimal TesSco2
        {
            get { return this.tesSco2; }

            set { this.SetAndNotifyIfChanged(ref this.tesSco2, value); }
        }

        [DataProperty()]
        public virtual decimal TesScoC
        {
            get { return this.tesScoC; }

            set { this.SetAndNotifyIfChanged(ref this.tesScoC, value); }
        }

        [DataProperty()]
        public virtual decimal Totale
        {
            get { return this.totale; }

            set { this.SetAndNotifyIfChanged(ref this.totale, value); }
        }

        [DataProperty()]
        public virtual string DesArt
        {
            get { return this.desArt; }

            set { this.SetAndNotifyIfChanged(ref this.desArt, value); }
        }

        [DataProperty()]
        public virtual DateTime DataCons
        {
            get { return this.dataCons; }

            set { this.SetAndNotifyIfChanged(ref this.dataCons, value); }
        }

        [DataProperty()]
        public virtual string CodArt
        {
            get { return this.codArt; }

            set { this.SetAndNotifyIfChanged(ref this.codArt, value); }
        }

        [DataProperty()]
        public virtual string CodUm
        {
            get { return this.codUm; }

            set { this.SetAndNotifyIfChanged(ref this.codUm, value); }
        }

        /// <summary>
        /// Qta with CodUm and QtaMag with CodUmMag form two quantity and unit pairs for the same
        /// row; this code keeps them independent and converts neither.
        /// </summary>
        decimal qta = 0;

        [DataProperty()]
        public virtual decimal Qta
        {
            get { return this.qta; }

            set { this.SetAndNotifyIfChanged(ref this.qta, value); }
        }

        string codUmMag = "";

        [DataProperty()]
        public virtual string CodUmMag
        {
            get { return this.codUmMag; }

            set { this.SetAndNotifyIfChanged(ref this.codUmMag, value); }
        }

        decimal qtaMag = 0;

        [DataProperty()]
        public virtual decimal QtaMag
        {
            get { return this.qtaMag; }

            set { this.SetAndNotifyIfChanged(ref this.qtaMag, value); }
        }

        byte tipoOmag;

        [DataProperty()]
        public virtual byte TipoOmag
        {
            get { return this.tipoOmag; }

            set { this.SetAndNotifyIfChanged(ref this.tipoOmag, value); }
        }

        decimal prz;

        [DataProperty()]
        public virtual decimal Prz
        {
            get { return this.prz; }

            set { this.SetAndNotifyIfChanged(ref this.prz, value); }
        }

        decimal sco1;

        [DataProperty()]
        public virtual decimal Sco1
        {
            get { return this.sco1; }

            set { this.SetAndNotifyIfChanged(ref this.sco1, value); }
        }

        decimal sco2;

        [DataProperty()]
        public virtual decimal Sco2
        {
            get { return this.sco2; }

            set { this.SetAndNotifyIfChanged(ref this.sco2, value); }
        }

        decimal sco3;

        [DataProperty()]
        public virtual decimal Sco3
        {
            get { return this.sco3; }

            set { this.SetAndNotifyIfChanged(ref this.sco3, value); }
        }

        decimal sco4;

        [DataProperty()]
        public virtual decimal Sco4
        {
            get { return this.sco4; }

            set { this.SetAndNotifyIfChanged(ref this.sco4, value); }
        }

        decimal sco5;

        [DataProperty()]
        public virtual decimal Sco5
        {
            get { return this.sco5; }

            set { this.SetAndNotifyIfChanged(ref this.sco5, value); }
        }

        decimal sco6;

        [DataProperty()]
        public virtual decimal Sco6
        {
            get { return this.sco6; }

            set { this.SetAndNotifyIfChanged(ref this.sco6, value); }
        }

        decimal przNetto;

        [DataProperty()]
        public virtual decimal PrzNetto
        {
            get { return this.przNetto; }

            set { this.SetAndNotifyIfChanged(ref this.przNetto, value); }
        }

        decimal imp;

        [DataProperty()]
        public virtual decimal Imp
        {
            get { return this.imp; }

            set { this.SetAndNotifyIfChanged(ref this.imp, value); }
        }

        /// <summary>
        /// Unlike most of its neighbours, CodAge is not virtual, so subclasses cannot override it.
        /// </summary>
        [DataProperty()]
        public string CodAge
        {
            get
            {
                return this.codAge;
            }
            set
            {
                this.SetAndNotifyIfChanged(ref this.codAge, value);
            }
        }

        string evas = "";

        /// <summary>
        /// Indica se il documento ha delle evasioni effettuate per identificare evasioni totali e/o parziali.
        /// Valori possibili:
        /// T = EVASIONE TOTALE
        /// P = PARZIALE
        /// </summary>
        [DataProperty(FromSchemaVersion = 5)]
        public string Evas
        {
            get
            {
                return this.evas;
            }
            set
            {
                this.SetAndNotifyIfChanged(ref this.evas, value);
            }
        }

        decimal qtaEvas = 0;
        /// <summary>
        /// QtaEvas, like Evas and the DocCol* properties, is mapped only from schema version 5 on.
        /// </summary>
        [DataProperty(FromSchemaVersion = 5)]
        public virtual decimal QtaEvas
        {
            get
            {
                return this.qtaEvas;
            }
            set
            {
                this.SetAndNotifyIfChanged(ref this.qtaEvas, value);
            }
        }

        //coordinate testata riferimento per evasione con N.Righe + di 1
        [DataProperty(FromSchemaVersion = 5)]
        public string DocColTipo { get; set; }

        /// <summary>
        /// The DocCol* properties are auto-properties, so their setters do not go through
        /// SetAndNotifyIfChanged as the other fields do.
        /// </summary>
        [DataProperty(FromSchemaVersion = 5)]
        public Int16 DocColAnno { get; set; }

        [DataProperty(FromSchemaVersion = 5)]
        public string DocColSerie { get; set; }

        [DataProperty(FromSchemaVersion = 5)]
        public int DocColNr { get; set; }

        [DataProperty(FromSchemaVersion = 5)]
        public int DocColRiga { get; set; }

        /// <summary>
        /// The setter is protected, so only this class and its subclasses can replace the key after
        /// construction.
        /// </summary>
        [CompositeKeyProperty]
        public virtual DocStorKey Key
        {
            get { return key; }
            protected set { key = value; }
        }

        /// <summary>
        /// Returns false only for DocTipo OA, BA or FA in any case; every other value, including
        /// empty or null, returns true, e.g. 'ba' gives false and 'FT' gives true.
        /// </summary>
        public bool IsVen
        {
            get
            {
                // A null DocTipo becomes an empty string, and ToUpper makes the check
                // case-insensitive.
                var docTipo = this.docTipo?.ToUpper() ?? "";
                return !(docTipo == "OA" || docTipo == "BA" || docTipo == "FA");
            }
        }

        /// <summary>
        /// Rebuilt on every read from the current Prz and Sco1 to Sco6 values, using
        /// Application.Current's formats, so Application.Current must be set.
        /// </summary>
        public string InfoPrezzo
        {
            get
            {
                StringBuilder infoPrz = new StringBuilder();
                // Each non-zero discount is appended in order from Sco1 to Sco6, with a plus sign
                // between it and any earlier one; zero discounts are skipped, so Sco1 0, Sco2 10
                // and Sco3 5 yield the two formatted values joined as 10+5.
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
                // The discount label is inserted at the front only when at least one discount was
                // written.
                if (infoPrz.Length > 0)
                    infoPrz.Insert(0, " Sc. ");
                // The price goes in front last, so the final form is '€ price Sc. d1+d2'; with Prz
                // 0 the text starts at ' Sc. ', and with no price and no discounts it is empty.
                if (Prz != 0)
                    infoPrz.Insert(0, string.Format("€ {0}", Prz.ToString(Application.Current.PriceDisplayFormat)));
                return infoPrz.ToString();
            }
        }
    }
}
