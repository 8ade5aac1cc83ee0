/*
 * Stores a contact record (model "Contatti") in column-mapped auto-properties and builds display
 * strings from them for the address, tax identifier, phone line and name. Every instance is marked
 * Normale in StaRec and bound to Application.Current.One when constructed. The derived getters
 * read only the stored properties and treat null or empty values as absent. Equality and hashing
 * rest on ContattoKey alone.
 */
using One.Common.Entities;
using One.Core.Data;

namespace BriraRa.Entities
{
    [ModelInfo("Contatti")]
    public class Contatto : OneEntity
    {
        /// <summary>
        /// Built during type initialization, so the first use of the Contatto type already reads
        /// Application.Current.One.
        /// </summary>
        public static readonly Contatto Empty = new Contatto();

        public Contatto():this(new ContattoKey())
        {
        }

        /// <summary>
        /// Binding happens here, so a newly created contact is attached to the application's
        /// storage before any caller can bind it elsewhere.
        /// </summary>
        public Contatto(ContattoKey key)
        {
            this.Key = key;
            StaRec = Constants.FlagStarec.Normale;
            BindTo(Application.Current.One);
        }

        [CompositeKeyProperty]
        public ContattoKey Key
        {
            get;
            private set;
        }

        [DataProperty]
        public string Des
        {
            get;
            set;
        }

        [DataProperty]
        public string Ind
        {
            get;
            set;
        }

        [DataProperty]
        public string Cap
        {
            get;
            set;
        }

        [DataProperty]
        public string Citta
        {
            get;
            set;
        }

        [DataProperty]
        public string Prov
        {
            get;
            set;
        }

        [DataProperty]
        public string CodFis
        {
            get;
            set;
        }

        [DataProperty]
        public string ParIva
        {
            get;
            set;
        }

        [DataProperty]
        public string CodAge
        {
            get;
            set;
        }

        [DataProperty]
        public string CodAge2
        {
            get;
            set;
        }

        [DataProperty]
        public string CodAge3
        {
            get;
            set;
        }

        [DataProperty]
        public string CodAge4
        {
            get;
            set;
        }

        [DataProperty]
        public string CodAge5
        {
            get;
            set;
        }

        [DataProperty]
        public string Tel
        {
            get;
            set;
        }

        [DataProperty]
        public string Fax
        {
            get;
            set;
        }

        [DataProperty]
        public string Cel
        {
            get;
            set;
        }

        /// <summary>
        /// The property name differs from its column: NomeContatto is stored in the "Contatto"
        /// field.
        /// </summary>
        [DataProperty(FieldName = "Contatto")]
        public string NomeContatto
        {
            get;
            set;
        }

        [DataProperty]
        public string Email
        {
            get;
            set;
        }

        /// <summary>
        /// Mapped only from schema version 1 onward.
        /// </summary>
        [DataProperty(FromSchemaVersion = 1)]
        public string WebSite
        {
            get;
            set;
        }


        [DataProperty]
        public string Tipo
        {
            get;
            set;
        }
        [DataProperty]
        public string Note
        {
            get;
            set;
        }
        [DataProperty]
        public double Lat
        {
            get;
            set;
        }

        [DataProperty]
        public double Long
        {
            get;
            set;
        }

        /// <summary>
        /// Uses a whitespace test, so an Email of spaces counts as missing, unlike the
        /// IsNullOrEmpty checks in the getters below.
        /// </summary>
        public bool HasEmail => !string.IsNullOrWhiteSpace(this.Email);

        /// <summary>
        /// Each non-empty part gets a trailing space, and the last one is trimmed. Ind "A", Cap
        /// null and Citta "C" give "A C". With no parts the result is "".
        /// </summary>
        public string IndirizzoCompleto
        {
            get
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                if (!string.IsNullOrEmpty(Ind))
                {
                    sb.AppendFormat("{0} ", this.Ind);
                }
                if (!string.IsNullOrEmpty(Cap))
                {
                    sb.AppendFormat("{0} ", this.Cap);
                }
                if (!string.IsNullOrEmpty(Citta))
                {
                    sb.AppendFormat("{0} ", this.Citta);
                }
                if (!string.IsNullOrEmpty(Prov))
                {
                    sb.AppendFormat("{0} ", this.Prov);
                }
                return sb.ToString().TrimEnd(' ');
            }
        }

        /// <summary>
        /// The VAT number wins over the fiscal code. When both are empty the result is "".
        /// </summary>
        public string ParIvaInfo
        {
            get
            {
                string text = "";
                if (!string.IsNullOrEmpty(ParIva))
                {
                    text = string.Format("P.Iva {0}", this.ParIva);
                }
                else if (!string.IsNullOrEmpty(CodFis))
                {
                    text = string.Format("C.Fis {0}", this.CodFis);
                }
                return text;
            }
        }
        /// <summary>
        /// Tel and Cel are joined with " - " and prefixed with "Tel ". A non-empty address goes
        /// first, separated by one space. Tel "1", Cel "2" and address "X" give "X Tel 1 - 2".
        /// </summary>
        public string Details
        {
            get
            {
                string str = "";
                if (!string.IsNullOrEmpty(Tel))
                {
                    str = Tel;
                }
                if (!string.IsNullOrEmpty(Cel))
                {
                    if (str != "")
                    {
                        str = str + " - ";
                    }
                    str = str + Cel;
                }
                if (str != "")
                {
                    str = "Tel " + str;
                }
                if (!string.IsNullOrEmpty(IndirizzoCompleto))
                {
                    if (str != "")
                    {
                        str = " " + str;
                    }
                    str = IndirizzoCompleto + str;
                }
                return str;
            }
        }

        /// <summary>
        /// A null, empty or whitespace-only Des falls back to the fixed placeholder, so ToString
        /// never returns an empty name.
        /// </summary>
        public string SafeDisplayName
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Des))
                {
                    return Des;
                }
                return "<nessun nome>";
            }
        }

        public override string ToString()
        {
            return $"{SafeDisplayName}";
        }

        /// <summary>
        /// Compares keys only, so two loads of the same row are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var c = obj as Contatto;
            if (c == null)
                return false;

            return Key.Equals(c.Key);
        }

        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }
    }
}
