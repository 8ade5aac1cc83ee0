/*
 * Defines the persisted Anag and AnagDest entities, each with a composite key class (AnagKey,
 * AnagDestKey), plus AnagScaden and a helper that groups Articolo items. Every Anag binds to the
 * application's storage when constructed. It builds relations to TbPaga, CanComm, TbClsAna,
 * Contatto and ProgrAnag that are read from their repositories on first access. Changing CodPag or
 * CodCanComm resets the matching relation and raises change notifications. Both entities compare
 * and hash only through their keys, and the keys ignore case on their text parts. Read-only
 * properties build display strings from the stored fields.
 */
using System;
using System.Text;
using One.Core.Data;
using System.Linq.Expressions;
using One.Common.Entities;
using One.Common.ViewModels;
using System.Collections.Generic;
using One.Repositories;
using BriraRa.Repositories;
using System.Linq;
using BriraRa.Constants;

namespace BriraRa.Entities
{
    [ModelInfo("Anag")]
    public class Anag : OneEntity
    {
        /// <summary>
        /// These relation holders stay null until BindTo assigns them. The constructor always calls
        /// BindTo, so the CodPag and CodCanComm setters can call Reset on them safely.
        /// </summary>
        private HasOneRelation<TbPaga> tbPaga;
        private HasOneRelation<CanComm> canComm;
        private HasOneRelation<TbClsAna> tbClsSco;
        private HasOneRelation<Contatto> contatto;
        private HasOneRelation<ProgrAnag> progrAnag;
        /// <summary>
        /// These backing fields start as empty strings rather than null, so a relation resolved
        /// before either code is set builds its repository key with "".
        /// </summary>
        private string codPag = "";
        private string codCanComm = "";


        /// <summary>
        /// The key can only be set by the constructor, and Equals and GetHashCode depend on it
        /// alone.
        /// </summary>
        [CompositeKeyProperty]
        public AnagKey Key { get; private set; }

        [DataProperty]
        public string RagSoc { get; set; }

        [DataProperty]
        public string Ind { get; set; }

        [DataProperty]
        public string Cap { get; set; }

        [DataProperty]
        public string Citta { get; set; }

        [DataProperty]
        public string Prov { get; set; }

        [DataProperty]
        public string CodFis { get; set; }

        [DataProperty]
        public string ParIva { get; set; }

        [DataProperty]
        public int Abi { get; set; }

        [DataProperty]
        public int Cab { get; set; }

        [DataProperty]
        public string MobAbiDes { get; set; }

        [DataProperty]
        public string MobCabDes { get; set; }

        [DataProperty]
        public string CodPag
        {
            get { return codPag; }
            set
            {
                // SetAndNotifyIfChanged returns true only for a new value. Only in that case is
                // the cached TbPaga dropped, so its next read queries the repository with the new
                // code, and listeners of TbPaga are told to re-read it.
                if (SetAndNotifyIfChanged(ref codPag, value))
                {
                    codPag = value;
                    tbPaga.Reset();
                    NotifyPropertyChanged(() => TbPaga);
                }
            }
        }

        [DataProperty]
        public decimal Sco1 { get; set; }

        [DataProperty]
        public decimal Sco2 { get; set; }

        [DataProperty]
        public string CodList { get; set; }

        [DataProperty]
        public string CodPorto { get; set; }

        [DataProperty]
        public string CodVett { get; set; }

        [DataProperty]
        public string CodDest { get; set; }

        [DataProperty]
        public string CodCauTra { get; set; }

        [DataProperty]
        public byte CodSped { get; set; }

        [DataProperty]
        public string CodIva { get; set; }

        [DataProperty]
        public string CodClsSco { get; set; }

        [DataProperty]
        public string CodAge { get; set; }

        [DataProperty]
        public string CodAge2 { get; set; }

        [DataProperty(FromSchemaVersion = 1)]
        public string CodAge3 { get; set; }

        [DataProperty(FromSchemaVersion = 1)]
        public string CodAge4 { get; set; }

        [DataProperty(FromSchemaVersion = 1)]
        public string CodAge5 { get; set; }

        [DataProperty]
        public string Tel { get; set; }

        [DataProperty]
        public string Fax { get; set; }

        [DataProperty]
        public string Cel { get; set; }

        [DataProperty]
        public string Contatto { get; set; }

        [DataProperty]
        public string Email { get; set; }

        [DataProperty(FromSchemaVersion = 6)]
        public string EmailPec { get; set; }

        [DataProperty(FromSchemaVersion = 1)]
        public string WebSite { get; set; }

        [DataProperty]
        public string StaRap { get; set; }

        [DataProperty]
        public string TipoBlocco { get; set; }

        [DataProperty]
        public byte TipoUm { get; set; }

        [DataProperty]
        public int AnaCodGrp { get; set; }

        [DataProperty]
        public bool Ces { get; set; }
        
        [DataProperty]
        public string Note { get; set; }

        [DataProperty]
        public byte GiornoCons { get; set; }

        [DataProperty]
        public string CodDocTipo { get; set; }

        [DataProperty]
        public decimal PercValReso { get; set; }

        [DataProperty]
        public string CodDocPro { get; set; }

        [DataProperty]
        public double Lat { get; set; }

        [DataProperty]
        public double Long { get; set; }

        [DataProperty(FromSchemaVersion = 6)]
        public string FECodUffPA { get; set; }

        [DataProperty(FromSchemaVersion = 6)]
        public bool FEDis { get; set; }

        [DataProperty(FromSchemaVersion = 13)]
        public double Rating { get; set; }

        [DataProperty]
        public string SiglaRic { get; set; }

        [DataProperty(FromSchemaVersion = 17)]
        public string Iban { get; set; }

        [DataProperty(FromSchemaVersion = 19)]
        public string CodCanComm
        {
            get { return codCanComm; }
            set
            {
                // Same pattern as CodPag: a real change discards the cached CanComm and raises a
                // notification for the CanComm property.
                if (SetAndNotifyIfChanged(ref codCanComm, value))
                {
                    codCanComm = value;
                    canComm.Reset();
                    NotifyPropertyChanged(() => CanComm);
                }
            }
        }

        /// <summary>
        /// Each accessor resolves its relation on first read, using the key values current at that
        /// moment. The result stays cached until Reset is called, and only CodPag and CodCanComm
        /// trigger a Reset.
        /// </summary>
        public TbPaga TbPaga { get { return tbPaga.Value; } }

        public CanComm CanComm { get { return canComm.Value; } }

        public TbClsAna TbClsSco { get { return tbClsSco.Value; } }

        /// <summary>
        /// The Lazy builds AnagScaden once, on first read, which runs the repository queries.
        /// Nothing in this class rebuilds it afterwards.
        /// </summary>
        public AnagScaden Scaden { get { return esposizione.Value; } }

        public Contatto Lead { get { return contatto.Value; } }

        public ProgrAnag ProgrAnag { get { return progrAnag.Value; } }

        /// <summary>
        /// Creating this shared instance runs the constructor, so Application.Current.One must be
        /// usable when the Anag type is first touched.
        /// </summary>
        public static readonly Anag Empty = new Anag();

        /// <summary>
        /// The initializer runs before the constructor body, so BindTo's assignment replaces this
        /// fallback for every constructed Anag.
        /// </summary>
        private Lazy<AnagScaden> esposizione = new Lazy<AnagScaden>(() => AnagScaden.None);

        /// <summary>
        /// Only the lambdas are created here; no repository is read until a relation or Scaden is
        /// accessed. Each lambda casts storage to OneStorage, so any other ILocalStorage fails with
        /// an InvalidCastException only at that first access. The base BindTo runs after all
        /// relations exist.
        /// </summary>
        public override void BindTo(ILocalStorage storage)
        {
            this.tbPaga = new HasOneRelation<TbPaga>(() => new TbPagaRepository((OneStorage)storage).Read(new TbPagaKey(Key.Az, CodPag)));
            this.canComm = new HasOneRelation<CanComm>(() => new CanCommRepository((OneStorage)storage).Read(new CanCommKey(Key.Az, CodCanComm)));
            this.tbClsSco = new HasOneRelation<TbClsAna>(() => new TbClsAnaRepository((OneStorage)storage).Read(new TbClsAnaKey(Key.Az, "L", CodClsSco)));
            this.esposizione = new Lazy<AnagScaden>(() => new AnagScaden(storage, this));
            // The contact is read with the Anag's own key, not with a separate code.
            this.contatto = new HasOneRelation<Contatto>(() => new ContattiRepository((OneStorage)storage).Read(Key));
            this.progrAnag = new HasOneRelation<ProgrAnag>(() => new ProgrAnagRepository((OneStorage)storage).Read(new ProgrAnagKey(Key.Az, Key.Tipo, Key.Cod, "")));
            base.BindTo(storage);
        }

        public Anag() : this(new AnagKey())
        {
        }

        /// <summary>
        /// Sets StaRec to FlagStarec.Normale and binds to the application storage, so a new Anag
        /// can resolve its relations without further setup.
        /// </summary>
        public Anag(AnagKey key)
        {
            this.Key = key;
            StaRec = FlagStarec.Normale;
            BindTo(Application.Current.One);
        }

        /// <summary>
        /// Whitespace-only addresses count as missing. OnPropertyChanged keeps these flags'
        /// notifications in step with Email and EmailPec.
        /// </summary>
        public bool HasEmail { get { return !string.IsNullOrWhiteSpace(Email); } }
        public bool HasEmailPec { get { return !string.IsNullOrWhiteSpace(EmailPec); } }

        /// <summary>
        /// Joins the non-empty parts in the order Ind, Cap, Citta, Prov, each followed by one
        /// space. For example, Ind "X", Cap empty, Citta "Y", Prov "Z" gives "X Y Z " before
        /// trimming. All parts empty gives "".
        /// </summary>
        public string IndirizzoCompleto
        {
            get
            {
                StringBuilder info = new StringBuilder();

                if (!string.IsNullOrEmpty(Ind))
                {
                    info.AppendFormat("{0} ", Ind);
                }

                if (!string.IsNullOrEmpty(Cap))
                {
                    info.AppendFormat("{0} ", Cap);
                }

                if (!string.IsNullOrEmpty(Citta))
                {
                    info.AppendFormat("{0} ", Citta);
                }

                if (!string.IsNullOrEmpty(Prov))
                {
                    info.AppendFormat("{0} ", Prov);
                }

                // Only trailing spaces are removed; spaces inside a part are kept.
                return info.ToString().TrimEnd(' ');
            }
        }

        /// <summary>
        /// HasEmail and HasEmailPec are computed, so they have no setter to raise their own
        /// notification. The check compares the literal property names, so renaming Email or
        /// EmailPec requires updating these strings.
        /// </summary>
        protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.PropertyName == "Email")
            {
                this.NotifyPropertyChanged(() => HasEmail);
            }
            else if (e.PropertyName == "EmailPec")
            {
                this.NotifyPropertyChanged(() => HasEmailPec);
            }
        }

        /// <summary>
        /// The VAT number wins when both are present; the tax code appears only if ParIva is null
        /// or empty, and the result is "" when both are missing.
        /// </summary>
        public string ParIvaInfo
        {
            get
            {
                string d = "";

                if (!string.IsNullOrEmpty(ParIva))
                {
                    d = string.Format("P.Iva {0}", ParIva);
                }
                else if (!string.IsNullOrEmpty(CodFis))
                {
                    d = string.Format("C.Fis {0}", CodFis);
                }

                return d;
            }
        }

        /// <summary>
        /// The phones are assembled first, then the address is prefixed. With Tel "1", Cel "2" and
        /// address "A" the result is "A Tel 1 - 2". Only Cel "2" gives "Tel 2", and no phones gives
        /// just the address.
        /// </summary>
        public string Details
        {
            get
            {
                string d = "";

                if (!string.IsNullOrEmpty(Tel))
                {
                    d = Tel;
                }

                if (!string.IsNullOrEmpty(Cel))
                {
                    if (d != "")
                    {
                        d += " - ";
                    }

                    d += Cel;
                }

                if (d != "")
                {
                    d = "Tel " + d;
                }

                // IndirizzoCompleto is rebuilt on each of the two reads here.
                if (!string.IsNullOrEmpty(IndirizzoCompleto))
                {
                    if (d != "")
                    {
                        d = " " + d;
                    }

                    d = IndirizzoCompleto + d;
                }

                return d;
            }
        }

        /// <summary>
        /// Whitespace-only RagSoc falls back to the fixed placeholder text, so ToString never
        /// returns null or blank.
        /// </summary>
        public string SafeDisplayName
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(RagSoc))
                {
                    return RagSoc;
                }

                return "<nessun nome>";
            }
        }

        public override string ToString()
        {
            return SafeDisplayName;
        }

        /// <summary>
        /// Two Anag instances are equal when their keys are equal, whatever their other fields
        /// hold, so collections treat a reloaded record as the same item.
        /// </summary>
        public override bool Equals(object obj)
        {
            var entity = obj as Anag;
            if (entity == null)
            {
                return false;
            }

            return Key.Equals(entity.Key);
        }

        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }

        /// <summary>
        /// True for any CodClsSco other than exactly "1", including null and "".
        /// </summary>
        public bool HasPromo { get { return CodClsSco != "1"; } }
    }

    /// <summary>
    /// Composite key for Anag: the company field Az plus Tipo and Cod. The default constructor
    /// gives 0, "" and 0, which is also Empty.
    /// </summary>
    public class AnagKey
    {
        public AnagKey() : this(0, "", 0)
        {
        }

        public AnagKey(short az, string tipo, int cod)
        {
            this.Az = az;
            this.Tipo = tipo;
            this.Cod = cod;
        }

        [KeyProperty(IsCompanyField = true)]
        public short Az { get; set; }

        [KeyProperty]
        public string Tipo { get; set; }

        [KeyProperty]
        public int Cod { get; set; }

        public override bool Equals(object obj)
        {
            var group = obj as AnagKey;

            if (group == null)
            {
                return false;
            }

            // Tipo is compared ignoring case, so GetHashCode must give equal hashes for keys that
            // differ only in Tipo case; it hashes the text ignoring case.
            return Az == group.Az && Cod == group.Cod && string.Compare(Tipo, group.Tipo, true) == 0;
        }

        /// <summary>
        /// Hashes the formatted text "Az-Tipo-Cod" ignoring case. For example, (1, "c", 5) and (1,
        /// "C", 5) both hash "1-c-5" the same way. A null Tipo formats as empty.
        /// </summary>
        public override int GetHashCode()
        {
            return StringComparer.CurrentCultureIgnoreCase.GetHashCode(string.Format("{0}-{1}-{2}", Az, Tipo, Cod));
        }

        /// <summary>
        /// Cod is the current time as HHmmssff parsed to an int. For example, 13:45:07.12 gives
        /// 13450712, and the largest possible value, 23595999, fits in an int. Calls within the
        /// same hundredth of a second yield the same Cod, and values repeat every day.
        /// </summary>
        public static AnagKey CreateNewTempKey(short az)
        {
            return new AnagKey(az, TipoAna.Mobile, int.Parse(DateTime.Now.ToString("HHmmssff")));
        }

        public static readonly AnagKey Empty = new AnagKey();
    }

    /// <summary>
    /// The None instance leaves both flags false and is used until storage is bound.
    /// </summary>
    public class AnagScaden
    {
        public static readonly AnagScaden None = new AnagScaden();

        private AnagScaden() { }

        /// <summary>
        /// With null storage both flags stay false. HasScadenze is queried only when
        /// HasInsolutiOrRDScadute is false; otherwise it stays false, so it is a second query
        /// rather than an independent fact.
        /// </summary>
        public AnagScaden(ILocalStorage storage, Anag anag)
        {
            if (storage != null)
            {
                var scadenRepository = new ScadenRepository((OneStorage)storage);
                this.HasInsolutiOrRDScadute = scadenRepository.HasInsolutiOrRDScadute(anag);
                if (!this.HasInsolutiOrRDScadute)
                {
                    this.HasScadenze = scadenRepository.HasScaden(anag);
                }
            }
        }

        public bool HasInsolutiOrRDScadute { get; private set; }

        public bool HasScadenze { get; private set; }
    }

    /// <summary>
    /// Unlike Anag, AnagDest has no relations and its constructor never binds to storage.
    /// </summary>
    [ModelInfo]
    public class AnagDest : OneEntity
    {
        public static readonly AnagDest Empty = new AnagDest();

        [CompositeKeyProperty]
        public AnagDestKey Key { get; protected set; }

        [DataProperty]
        public string RagSoc { get; set; }

        [DataProperty]
        public string Ind { get; set; }

        [DataProperty]
        public string Cap { get; set; }

        [DataProperty]
        public string Citta { get; set; }

        [DataProperty]
        public string Prov { get; set; }

        [DataProperty]
        public string CodAge { get; set; }

        [DataProperty(FromSchemaVersion = 1)]
        public string CodAge2 { get; set; }

        [DataProperty(FromSchemaVersion = 1)]
        public string CodAge3 { get; set; }

        [DataProperty(FromSchemaVersion = 1)]
        public string CodAge4 { get; set; }

        [DataProperty(FromSchemaVersion = 1)]
        public string CodAge5 { get; set; }

        [DataProperty]
        public string AnaTipoCol { get; set; }

        [DataProperty]
        public int AnaCodCol { get; set; }

        [DataProperty]
        public decimal PercValReso { get; set; }

        [DataProperty(FromSchemaVersion = 2)]
        public string Tel { get; set; }

        [DataProperty(FromSchemaVersion = 2)]
        public string Cel { get; set; }

        [DataProperty(FromSchemaVersion = 2)]
        public string Fax { get; set; }

        [DataProperty(FromSchemaVersion = 2)]
        public string Email { get; set; }

        [DataProperty(FromSchemaVersion = 2)]
        public string Contatto { get; set; }

        [DataProperty(FromSchemaVersion = 13)]
        public double Lat { get; set; }

        [DataProperty(FromSchemaVersion = 13)]
        public double Long { get; set; }

        public string IndirizzoCompleto
        {
            get
            {
                StringBuilder info = new StringBuilder();

                if (!string.IsNullOrEmpty(Ind))
                {
                    info.AppendFormat("{0} ", Ind);
                }

                if (!string.IsNullOrEmpty(Cap))
                {
                    info.AppendFormat("{0} ", Cap);
                }

                if (!string.IsNullOrEmpty(Citta))
                {
                    info.AppendFormat("{0} ", Citta);
                }

                if (!string.IsNullOrEmpty(Prov))
                {
                    info.AppendFormat("{0} ", Prov);
                }

                return info.ToString().TrimEnd(' ');
            }
        }

        /// <summary>
        /// Each non-empty value gets its label and a trailing space, and the final space is
        /// trimmed. For example, only Cel "3" and Email "e" gives "Cel.: 3 Email: e".
        /// </summary>
        public string Telefoni
        {
            get
            {
                StringBuilder info = new StringBuilder();

                if (!string.IsNullOrEmpty(Tel))
                {
                    info.AppendFormat("Tel.: {0} ", Tel);
                }

                if (!string.IsNullOrEmpty(Cel))
                {
                    info.AppendFormat("Cel.: {0} ", Cel);
                }

                if (!string.IsNullOrEmpty(Fax))
                {
                    info.AppendFormat("Fax: {0} ", Fax);
                }

                if (!string.IsNullOrEmpty(Email))
                {
                    info.AppendFormat("Email: {0} ", Email);
                }

                return info.ToString().TrimEnd(' ');
            }
        }

        public AnagDest() : this(new AnagDestKey())
        {
        }

        /// <summary>
        /// Only the key is set; StaRec and all data fields keep their defaults.
        /// </summary>
        public AnagDest(AnagDestKey key)
        {
            this.Key = key;
        }

        public static decimal GetPercValReso(string anaTipo, int anaCod, string codDest)
        {
            return decimal.Zero;
        }

        public override bool Equals(object obj)
        {
            var entity = obj as AnagDest;
            if (entity == null)
            {
                return false;
            }

            return Key.Equals(entity.Key);
        }

        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }

        /// <summary>
        /// Null fields format as empty text, so the separators always appear. For example, RagSoc
        /// "R" with everything else null gives "R -  ()".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} - {1} {2} ({3})", RagSoc, Cap, Ind, Prov);
        }
    }

    /// <summary>
    /// Composite key for AnagDest: company Az, the owning Anag's AnaTipo and AnaCod, and the
    /// destination's own Cod.
    /// </summary>
    public class AnagDestKey
    {
        public AnagDestKey() : this(0, "", 0, "")
        {
        }

        public AnagDestKey(short az, string anaTipo, int anaCod, string cod)
        {
            this.Az = az;
            this.AnaTipo = anaTipo;
            this.AnaCod = anaCod;
            this.Cod = cod;
        }

        [KeyProperty(IsCompanyField = true)]
        public short Az { get; set; }

        [KeyProperty]
        public string AnaTipo { get; set; }

        [KeyProperty]
        public int AnaCod { get; set; }

        [KeyProperty]
        public string Cod { get; set; }

        public override bool Equals(object obj)
        {
            var group = obj as AnagDestKey;

            if (group == null)
            {
                return false;
            }

            // AnaTipo and Cod compare ignoring case, and GetHashCode ignores their case too.
            return Az == group.Az && AnaCod == group.AnaCod && string.Compare(AnaTipo, group.AnaTipo, true) == 0 && string.Compare(Cod, group.Cod, true) == 0;
        }

        /// <summary>
        /// Hashes "Az-AnaTipo-AnaCod-Cod" ignoring case, matching Equals, which ignores the case of
        /// both text parts.
        /// </summary>
        public override int GetHashCode()
        {
            return StringComparer.CurrentCultureIgnoreCase.GetHashCode(string.Format("{0}-{1}-{2}-{3}", Az, AnaTipo, AnaCod, Cod));
        }

        /// <summary>
        /// Cod is the time text itself, not parsed, so leading zeros stay: 09:05:03.04 gives
        /// "09050304". Calls within the same hundredth of a second produce the same key.
        /// </summary>
        public static AnagDestKey CreateNewTempKey(short az, string anaTipo, int anaCod)
        {
            return new AnagDestKey(az, anaTipo, anaCod, DateTime.Now.ToString("HHmmssff"));
        }

        public static readonly AnagDestKey Empty = new AnagDestKey();
    }

    public class ArticoliGroup : GroupedItemsViewModel<Articolo>
    {
        public ArticoliGroup(string key) : base(key)
        {
        }

        /// <summary>
        /// Optionally sorts the items, then puts each one into a group keyed by the upper-cased
        /// first character of its Cod, or into one group keyed "" when groupByCod is false. Items
        /// keep their sorted or input order within each group. The groups are returned sorted by
        /// key.
        /// </summary>
        public static System.Collections.ObjectModel.ObservableCollection<ArticoliGroup> CreateGroups(IEnumerable<Articolo> articoli, bool groupByCod, Func<Articolo, string> articoliOrderBy = null)
        {
            var groups = new Dictionary<string, ArticoliGroup>();

            IEnumerable<Articolo> articoliOrdered = null;
            if (articoliOrderBy != null)
            {
                articoliOrdered = articoli.OrderBy(articoliOrderBy);
            }
            else
            {
                articoliOrdered = articoli;
            }

            foreach (var article in articoliOrdered)
            {
                // Substring(0, 1) requires Cod to be non-empty when groupByCod is true; an empty
                // Cod throws ArgumentOutOfRangeException and a null Cod throws
                // NullReferenceException. ToUpperInvariant makes "a1" and "A2" share group "A".
                string key = groupByCod ? article.Key.Cod.Substring(0, 1).ToUpperInvariant() : "";
                ArticoliGroup g;
                if (!groups.TryGetValue(key, out g))
                {
                    g = new ArticoliGroup(key);
                    groups.Add(key, g);
                }

                g.entities.Add(article);
            }

            return new System.Collections.ObjectModel.ObservableCollection<ArticoliGroup>(groups.Values.OrderBy(x => x.Key));
        }
    }
}
