/*
 * Holds a document header and keeps its dependent data in step as its fields change. BindTo must
 * run first: it creates the repositories and the relations read on demand (Anag, AnagDest,
 * TbListino, TbDocPro, TbAgente and others) over the given storage. EndInit then loads the
 * TbDocTipo for the key and, for a document not yet stored, fills header defaults from the
 * document type, the TbDocPro record and the Anag record. Code setters such as CodPag, CodVett or
 * AnaCod reload the matching lookup row or reset a relation so its next read uses the new code,
 * while OnPropertyChanged marks the document dirty. Client checks build a list of ValidationIssue
 * objects and settle each one through the UserMessage and UserPassword events; Validate adds
 * budget, margin and return checks through UserQuestion, and the payment, FidoResiduo and return
 * totals are computed against the OriginalValue snapshot that CommitPrecValues refreshes.
 */
using One.Core.Data;
using BriraRa.Constants;
using BriraRa.Repositories;
using One.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using One.Common.Constants;
using One.Core;
using LorleTec.Core.Data;
using LorleTec.Foundations;

namespace BriraRa.Entities
{
    /// <summary>
    /// The repositories and relation objects this class reads are only assigned in BindTo, so any
    /// setter or property that touches Anag, AnagDest, storage or a repository field fails with a
    /// null reference if it runs before BindTo.
    /// </summary>
    public class DocTes : DocTesEntity
    {
        #region Properties

        /// <summary>
        /// Backing fields for the running totals. CalcolaPagamenti, CalcolaFidoResiduo and
        /// CalcolaMaxResoAmmesso write them through their properties, so every change raises a
        /// notification; they are not persisted by this class.
        /// </summary>
        private decimal totDocDaPag;
        private decimal totDdtSosp;
        private decimal totFatSosp;
        private decimal totInsSosp;
        private decimal totSosp;
        private decimal impPagFat;
        private decimal impPagIns;
        public decimal totImpNoPromo;
        public decimal totProv1NoPromo;
        private decimal fidoResiduo;
        private decimal fidoCon;
        private decimal maxResoAmmesso;
        private decimal resUti;
        /// <summary>
        /// Starts as true, so the fido check in GetValidationIssuesCliente is skipped (both ways of
        /// setting fidoOk require !HasUnlimitedFido) until PropDatiCliente reads the real flag from
        /// ProgrAnagRepository.
        /// </summary>
        private bool hasUnlimitedFido = true;
        /// <summary>
        /// Starts empty; the DataCons setter refills it after initialization when the document is
        /// new or this code is still empty.
        /// </summary>
        private string codGCons = "";
        /// <summary>
        /// Set to true by OnPropertyChanged for data properties changed outside initialization;
        /// cleared by EndInit and SaveCompleted.
        /// </summary>
        bool isDirty;
        private HasManyRelation<ScadenPag> scadenPagsRelation;
        /// <summary>
        /// Loaded from the TbAzienda record in BindTo. A value of zero turns off the margin check
        /// in ValidateMargineOperativo.
        /// </summary>
        protected decimal percMar;
        protected bool propDefQta = true;
        /// <summary>
        /// Defaults to false, and Bloccato reports true while it is false, so a document reads as
        /// blocked until UpdateDependencyProperty("AnaCod") or the AnaCod setter has validated the
        /// client.
        /// </summary>
        bool isClienteValido;
        /// <summary>
        /// A percentage (4 means 4%), filled by AssignPercResoAmmessa and divided by 100 in
        /// CalcolaMaxResoAmmesso.
        /// </summary>
        internal decimal percResoAmmesso;
        public string CodCauPrec;
        public int CodMagPrec;
        public string CodCauContrPrec;
        public int CodMagContrPrec;
        protected bool codDocProDaCliente;
        private const string NOT_FILLED = "<NOT_FILLED>";
        #endregion

        #region Eventi

        /// <summary>
        /// Every raise in this class checks for a subscriber first, so with no handler attached the
        /// message is simply not shown and the code goes on.
        /// </summary>
        public event DocTes.UserMessageEventHandler UserMessage;
        /// <summary>
        /// Validate passes its own result as the out argument, so whatever the handler writes (true
        /// or false) becomes the return value of Validate.
        /// </summary>
        public event OnUserQuestion UserQuestion;
        /// <summary>
        /// The handler writes whether the password was accepted; MessageOrPassword then sets StaDoc
        /// to Sospeso and clears the issue's Cancel flag on true.
        /// </summary>
        public event OnUserPassword UserPassword;
        /// <summary>
        /// Raised by the AnaCod setter after PropDatiCliente has refilled the header from the new
        /// Anag record.
        /// </summary>
        public event OnHeaderChanged HeaderChanged;
        /// <summary>
        /// Raised with the Anag note text when the option is AnagNota and that note is not blank;
        /// otherwise with an empty text when TbNote holds client notes.
        /// </summary>
        public event OnVisNoteCliente VisNoteCliente;

        public delegate void OnVisNoteCliente(OptionVisNoteCli tipo, string nota, string anatipo, int anacod);
        public delegate void OnUserQuestion(string message, out bool cancel);
        public delegate void OnUserPassword(string message, out bool valid);
        public delegate void OnHeaderChanged();
        public delegate void UserMessageEventHandler(string message);
        #endregion

        /// <summary>
        /// Read by OnPropertyChanged to decide which property names count as data properties and so
        /// mark the document dirty.
        /// </summary>
        protected static EntityMetadata Metadata { get; private set; }

        /// <summary>
        /// Runs once per type, before the first DocTes is used, so the metadata is shared by all
        /// instances.
        /// </summary>
        static DocTes() // Static Ctor
        {
            Metadata = EntityMetadata.GetMetadata(typeof(DocTes));
        }
        /// <summary>
        /// Starts with an empty key; key.Az or key.Tipo left unset makes EndInit use a blank
        /// TbDocTipo instead of reading one.
        /// </summary>
        public DocTes() : this(new DocTesKey()) { }

        public DocTes(DocTesKey key) : base(key) { }
        /// <summary>
        /// Indica se il documento contiene righe corpo.
        /// </summary>
        public virtual bool HasRows { get { return false; } }

        /// <summary>
        /// Numero di righe corpo del documento.
        /// </summary>
        public virtual int RowCount { get { return 0; } }

        /// <summary>
        /// CodGCons è il campo chiave delle ditte gemine
                /// Il tag G_CONS è stato riempito con il numero dello slot di consegna? p.s.Ricordarsi che non è più valida la vecchia regola
        /// che se vi erano scaglioni di consegna per ogni giorno il codice di gruppo era vuoto
        /// Mentre nel caso di scaglioni comuni i codici di gruppo erano riempiti con il codice dello scaglione di consegna generico.
        /// </summary>
        public string CodGCons
        {
            get { return codGCons; }
            private set
            {
                if (codGCons != value)
                {
                    codGCons = value;
                }
            }
        }
        /// <summary>
        /// The setter notifies "IsDirty", which OnPropertyChanged uses to clear SyncUid on a stored
        /// document once it turns dirty.
        /// </summary>
        public bool IsDirty
        {
            get { return isDirty; }
            set { SetAndNotifyIfChanged(ref isDirty, value); }
        }
        /// <summary>
        /// Somma dei prov1 delle righe (TotProv1 = SumProv1/Scale[App.DecPrezzo])
        /// </summary>
        public virtual decimal TotProv1 { get; set; }
        /// <summary>
        /// Sconto commerciale : il tag S_COMM nel Doc viene inizializzato con lo sconto di commerciale del cliente 
		/// (se c’è la funzione di anagrafica secondaria con l’indicazione di codice pagamento allora la variazione venne fatta
        /// in quel modulo. Il S_COMM viene riportato nei termini di pagamento del documento SOLO se è più alto dello sconto
        /// di netto del pagamento. (Ricordarsi che la funzione “ricalcola sconti” deve ricalcolare anche questo).
        /// </summary>
        public override decimal ScoComm { get { return base.ScoComm; }
            // Notifies only on a real change. The CodPag setter and
            // UpdateDependencyProperty("CodPag") overwrite it with the Sco of the new TbPaga, so a
            // value typed by hand is lost when the payment code changes after initialization.
            set
            {
                if (base.ScoComm != value)
                {
                    base.ScoComm = value;                    
                    NotifyPropertyChanged("ScoComm");
                }
            }
        }
        /// <summary>
        /// Il codice pagamento è preso dal documento e se questo è vuoto si prende dall’anagrafica cliente.
        /// Se  il codice non è vuoto e quello dell’anagrafica è diverso allora si richiede all’utente l’uso del codice pagamento delll’anagrafica principale.
        /// </summary>
        public override string CodPag
        {
            get
            {
                return base.CodPag;
            }
            // The condition is !Initializing || !Exists: a stored document being loaded keeps its
            // saved ScoComm, while a new document, or any change made after initialization, takes
            // the Sco of the new TbPaga row.
            set
            {
                if (base.CodPag != value)
                {
                    base.CodPag = value;
                    // Writes the tbPaga field directly, so the TbPaga property raises no
                    // notification from here; the key pairs the document's company key.Az with the
                    // new code.
                    tbPaga = new TbPagaRepository((OneStorage)storage).Read(new TbPagaKey(key.Az, base.CodPag));
                    if (!Initializing || !Exists)
                        ScoComm = tbPaga.Sco;
                }
            }
        }
        /// <summary>
        /// Il codice causale di trasporto è preso dal documento e se questo è vuoto si prende dall’anagrafica cliente.
        /// </summary>
        public override string CodCauTra
        {
            get
            {
                return base.CodCauTra;
            }
            set
            {
                if (base.CodCauTra != value)
                {
                    base.CodCauTra = value;
                    // Each new code rereads the TbCauTra row straight into the field; with an
                    // equal value nothing is reread.
                    tbCauTra = new TbCauTraRepository((OneStorage)storage).Read(new TbCauTraKey(key.Az, base.CodCauTra));
                }
            }
        }
        /// <summary>
        /// Il codice vettore è preso dal documento e se questo è vuoto si prende dall’anagrafica cliente.
        /// </summary>
        public override string CodVett
        {
            get
            {
                return base.CodVett;
            }
            set
            {
                if (base.CodVett != value)
                {
                    base.CodVett = value;
                    // Same pattern as CodCauTra: the TbVett row is reread only when the code
                    // actually changes.
                    tbVett = new TbVettRepository((OneStorage)storage).Read(new TbVettKey(key.Az, base.CodVett));
                }
            }
        }
        /// <summary>
        /// Il codice porto è preso dal documento e se questo è vuoto si prende dall’anagrafica cliente.
        /// </summary>
        public override string CodPorto
        {
            get
            {
                return base.CodPorto;
            }
            set
            {
                if (base.CodPorto != value)
                {
                    base.CodPorto = value;
                    // Same pattern: the TbPorto row is reread only when the code actually changes.
                    tbPorto = new TbPortoRepository((OneStorage)storage).Read(new TbPortoKey(key.Az, base.CodPorto));
                }

            }
        }
        /// <summary>
        /// Il campo ScoPag, cioè lo sconto sul pagamento del termine di pagamento, viene sempre ricalcolato ad ogni completamento delle testate.
        /// </summary>
        public override decimal ScoPag
        {
            get
            {
                return base.ScoPag;
            }
            set
            {
                if (base.ScoPag != value)
                {
                    base.ScoPag = value;
                }
            }
        }

        public override decimal Sco1
        {
            get
            {
                return base.Sco1;
            }
            set
            {
                if (base.Sco1 != value)
                {
                    base.Sco1 = value;
                    // Sco1 raises its own notification, so its change also reaches
                    // OnPropertyChanged and marks the document dirty once initialization is over.
                    NotifyPropertyChanged("Sco1");
                }
            }
        }

        #region TbPaga
        /// <summary>
        /// The four lookup rows below (TbPaga, TbCauTra, TbVett, TbPorto) have private setters used
        /// by UpdateDependencyProperty, which notify; the code setters above write the fields
        /// directly without notification.
        /// </summary>
        private TbPaga tbPaga;
        public TbPaga TbPaga
        {
            get { return tbPaga; }
            private set { SetAndNotifyIfChanged(ref tbPaga, value); }
        }
        #endregion
        #region TbCauTra
        private TbCauTra tbCauTra;
        public TbCauTra TbCauTra
        {
            get { return tbCauTra; }
            private set { SetAndNotifyIfChanged(ref tbCauTra, value); }
        }
        #endregion
        #region TbVett
        private TbVett tbVett;
        public TbVett TbVett
        {
            get { return tbVett; }
            private set { SetAndNotifyIfChanged(ref tbVett, value); }
        }
        #endregion
        #region TbPorto
        private TbPorto tbPorto;
        public TbPorto TbPorto
        {
            get { return tbPorto; }
            private set { SetAndNotifyIfChanged(ref tbPorto, value); }
        }
        #endregion

        #region Metodi statici
        /// <summary>
        /// Restituisce la serie preferenziale: tbDocTipo = tbAgenti (in cascata)
        /// </summary>
        public static string PropSerie(string tipoDoc)
        {
            // Tries three sources in turn and keeps the first non-empty value: the TbDocTipo of
            // the given type for the current profile's company, then the profile's agent, then the
            // profile's warehouse. Example: if the type has no PropSerie and the agent's is "A",
            // the result is "A" and the warehouse is never read.
            string propSerie = "";

            try
            {
                TbDocTipo tbDocTipoSerie = new TbDocTipoRepository(Application.Current.One).Read(new TbDocTipoKey(Application.Current.CurrentProfile.CodAz, tipoDoc));
                if (tbDocTipoSerie.Exists)
                {
                    propSerie = tbDocTipoSerie.PropSerie;
                }

                if (string.IsNullOrEmpty(propSerie))
                {
                    propSerie = Application.Current.CurrentProfile.TbAgente.PropSerie;
                }
                if (string.IsNullOrEmpty(propSerie))
                {
                    propSerie = Application.Current.CurrentProfile.TbMag.PropSerie;
                }
            }
            catch
            {
                throw;
            }

            // Returns "" rather than null when the warehouse value is null too, so callers can
            // compare the result without a null check.
            return propSerie ?? "";
        }
        #endregion

        /// <summary>
        /// Copies the current data properties into OriginalValue. CalcolaPagamenti and
        /// CalcolaFidoResiduo subtract OriginalValue amounts, so after this call those totals treat
        /// the current values as the saved baseline.
        /// </summary>
        internal void CommitPrecValues()
        {
            CopyTo(OriginalValue, CopyMode.DataProperties);
        }

        #region Relations

        #region Anag
        /// <summary>
        /// Built in BindTo with a lambda that reads key.Az, AnaTipo and AnaCod when it runs;
        /// AnaTipo and AnaCod setters call Reset so the next read uses the new codes.
        /// </summary>
        private HasOneRelation<Anag> anag;
        /// <summary>
        /// Ritorna l'anagrafica relativa alla testata documento corrente
        /// </summary>
        public Anag Anag
        {
            get
            {
                return anag.Value;
            }
        }
        #endregion
        #region AnagDest
        /// <summary>
        /// Keyed by company, AnaTipo, AnaCod and CodDest; reset by each of the AnaTipo, AnaCod and
        /// CodDest setters.
        /// </summary>
        private HasOneRelation<AnagDest> anagDest;
        /// <summary>
        /// Ritorna l'anagrafica relativa alla testata documento corrente
        /// </summary>
        public AnagDest AnagDest
        {
            get
            {
                return anagDest.Value;
            }
        }
        #endregion
        #region TbMagsAnag
        /// <summary>
        /// Reset by UpdateDependencyProperty when AnaCod, AnaTipo or CodDest change, so the
        /// warehouse list follows the current Anag and destination.
        /// </summary>
        private HasManyRelation<TbMag> tbMagsAnag;
        public IList<TbMag> TbMagsAnag
        {
            get
            {
                return tbMagsAnag.Value;
            }
        }
        #endregion
        #region TbListino
        /// <summary>
        /// Listino prezzi
        /// </summary>
        public override string CodList
        {
            get
            {
                return base.CodList;
            }
            set
            {
                if (base.CodList != value)
                {
                    // Resets the listino relation and notifies TbListino so a bound view rereads
                    // it with the new CodList.
                    base.CodList = value;
                    tbListino.Reset();
                    NotifyPropertyChanged("TbListino");
                }
            }
        }

        private HasOneRelation<TbListino> tbListino;
        public TbListino TbListino
        {
            get
            {
                return tbListino.Value;
            }
        }
        #endregion
        #region TbDocTipo
        /// <summary>
        /// A plain field, not a relation: set only in EndInit from key.Tipo, and a new empty
        /// TbDocTipo when the key has no company or type. PropDatiTestata and PropDatiCliente read
        /// it.
        /// </summary>
        protected TbDocTipo tbDocTipo;
        /// <summary>
        /// Anagrafica tipi documento
        /// </summary>
        public TbDocTipo TbDocTipo
        {
            get
            {
                return tbDocTipo;
            }
        }
        #endregion
        #region TbDocPro
        /// <summary>
        /// Reset by the CodDocPro setter; PropDatiTestata and PropDatiCliente read CodCauTra,
        /// AnaTipo and AnaCod from it.
        /// </summary>
        private HasOneRelation<TbDocPro> tbDocPro;
        /// <summary>
        /// Anagrafica documenti di provenienza
        /// </summary>
        public TbDocPro TbDocPro
        {
            get
            {
                return tbDocPro.Value;
            }
        }

        public override string CodDocPro
        {
            get
            {
                return base.CodDocPro;
            }
            set
            {
                if (base.CodDocPro != value)
                {
                    // The notification is skipped while Initializing, but the relation is reset in
                    // both cases, so the next TbDocPro read uses the new code.
                    base.CodDocPro = value;
                    tbDocPro.Reset();
                    if (!Initializing)
                        NotifyPropertyChanged(() => TbDocPro);
                }
            }
        }
        #endregion
        #region TbAge
        /// <summary>
        /// Data del documento: per i documenti nuovi ricalcola anche la data di consegna
        /// </summary>
        public override DateTime Data
        {
            get
            {
                return base.Data;
            }
            set
            {
                // No equality check here: every assignment, even of the same date, can recompute
                // DataCons.
                base.Data = value;
                // Reads as DataCons.Year < 1970 || (!Initializing && !Exists): an unset delivery
                // date is always filled, while a set one is recomputed only for a new document
                // edited after initialization.
                if (DataCons.Year < 1970 || !Initializing && !Exists)
                {
                    // Keeps the document date and takes the current hour and minute, with seconds
                    // at zero. Example: Data 10 March, now 15:20, DocTipo "BV" with
                    // PropDataConsHoursBV = 24 gives 11 March 15:20; any DocTipo not listed adds
                    // no hours.
                    DateTime targetTime = new DateTime(Data.Year, Data.Month, Data.Day, DateTime.Now.Hour, DateTime.Now.Minute, 0);

                    switch (DocTipo)
                    {
                        case "BV":
                        case "FV":
                            targetTime = targetTime.AddHours(Application.Current.Options.PropDataConsHoursBV);
                            break;
                        case "PV":
                        case "OV":
                            targetTime = targetTime.AddHours(Application.Current.Options.PropDataConsHours);
                            break;
                    }

                    // DayOfWeek numbers run Sunday = 0 to Saturday = 6 and are matched as text
                    // against GiorniCons; "7" is also taken as Sunday, but only for days reached
                    // inside the loop.
                    int dayOfWeek = (int)targetTime.DayOfWeek;

                    if (!(Application.Current.Options.GiorniCons.Contains(dayOfWeek.ToString())))
                    {
                        // The loop runs at most a full week, so it always ends. If no allowed day
                        // is reached in that many steps, the last day tried is used.
                        for (int i = 0; i < (Application.Current.Options.GiorniCons.Length > 0 ? 7 : 0); i++)
                        {
                            // Example: target is Saturday (6) and GiorniCons holds "1" to "5"; the
                            // first step gives Sunday (0), which does not match and no "7" is
                            // present, the second gives Monday (1), which matches and ends the
                            // loop.
                            targetTime = targetTime.AddDays(1);
                            if (Application.Current.Options.GiorniCons.Contains(((int)targetTime.DayOfWeek).ToString()) ||
                               targetTime.DayOfWeek == DayOfWeek.Sunday && Application.Current.Options.GiorniCons.Contains("7"))
                            {
                                break;
                            }
                        }
                    }
                    // Only the date is stored, so the hour added above matters only when it moves
                    // the target past midnight.
                    DataCons = targetTime.Date;
                }
            }
        }

        private HasOneRelation<TbAgente> tbAgente;
        /// <summary>
        /// Anagrafica agenti
        /// </summary>
        public TbAgente TbAgente
        {
            get
            {
                return tbAgente.Value;
            }
        }
        public override string CodAge
        {
            get
            {
                return base.CodAge;
            }
            set
            {
                // Compared without case, so changing "a01" to "A01" counts as no change and
                // triggers no budget reload.
                if (string.Compare(base.CodAge, value, true) != 0)
                {
                    base.CodAge = value;
                    if (!Initializing)
                    {
                        // Ricalcola valori di budget
                        new BudgetRepository(Application.Current.One).GetBudget(CodAge, CodBudget, Data, ref budgetTot, ref budgetResiduo);
                        NotifyPropertyChanged(() => TbAgente);
                        NotifyPropertyChanged(() => BudgetTot);
                        NotifyPropertyChanged(() => BudgetResiduo);
                    }
                }
            }
        }

        #endregion
        #region ScadenPag
        /// <summary>
        /// Posizioni incasso -> ScadenPag
        /// </summary>
        public IList<ScadenPag> ScadenPags
        {
            get
            {
                return scadenPagsRelation.Value;
            }
        }
        #endregion
        #endregion

        public override void SaveCompleted(ILocalStorage storage)
        {
            base.SaveCompleted(storage);
            // Cleared after the base save so a freshly saved document no longer reports pending
            // changes.
            IsDirty = false;
        }

        #region Initialization

        public override void EndInit()
        {
            // All header setup below runs only when initCounter is 1; with any other value EndInit
            // only clears IsDirty and calls the base.
            if (initCounter == 1) // MAI capitato
            {
                // tbDocTipo must be loaded before PropDatiTestata, which reads its CodDocPro,
                // AnaTipo, AnaCod, FlgInvio and InvEmAge. A type that is not found throws a
                // WarningException with the type code in the message.
                if (key.Az != 0 && !String.IsNullOrEmpty(key.Tipo))
                {
                    tbDocTipo = TbDocTipoRepository.Read(new TbDocTipoKey(key.Az, key.Tipo));
                    if (!tbDocTipo.Exists)
                        throw new One.Core.WarningException(String.Format("Tipo documento '{0}' non presente o non supportato.", key.Tipo));

                    DocTipo = tbDocTipo.DocTipo;
                }
                else tbDocTipo = new TbDocTipo();

                // Loads the lookup rows for the current codes and validates the client before
                // defaults are filled, so a stored document has TbPaga, TbVett and the others
                // ready.
                UpdateAllDependencyProperties();
                if (!Exists)
                {
                    // Only for a document not yet stored: fills the header defaults and sets
                    // DataPag to SqlDateMin, which OnPropertyChanged treats as no payment date
                    // yet.
                    PropDatiTestata();
                    this.DataPag = LorleTec.Core.Data.SqlLiterals.SqlDateMin;
                }

                if (!Exists)
                    AssignPercResoAmmessa();

                // Budget and FidoResiduo are computed for stored and new documents alike, after
                // the defaults above have set CodAge and CodBudget.
                new BudgetRepository(Application.Current.One).GetBudget(CodAge, this.CodBudget, Data, ref budgetTot, ref budgetResiduo);
                CalcolaFidoResiduo();
            }

            // Cleared because the setters run above mark the document dirty, and a freshly loaded
            // or initialized document should not report changes.
            IsDirty = false;
            base.EndInit();
        }
        /// <summary>
        /// Repository fields are created in BindTo over the bound storage; they stay null until
        /// then.
        /// </summary>
        protected internal TbDocProRepository TbDocProRepository;
        protected internal TbDocTipoRepository TbDocTipoRepository;
        protected internal AnagRepository AnagRepository;
        protected internal ArticoliRepository ArticoliRepository;
        protected internal ArticoliUmRepository ArticoliUmRepository;
        protected internal TbCauMagRepository TbCauMagRepository;
        protected internal TbIvaRepository TbIvaRepository;
        protected internal ProgrAnagRepository ProgrAnagRepository;
        protected internal ListiniRepository ListiniRepository;
        protected internal ScontiRepository ScontiRepository;
        protected internal ScadenRepository ScadenRepository;
        protected internal ScadenPagRepository ScadenPagRepository;
        /// <summary>
        /// Per motivi di riprovvigione l'App. deve assegnare al documento il CodAge del agente ripartitore, sempre se esite.
        /// Stesso discorso vale per la Consegna.
        /// </summary>
        public override void BindTo(ILocalStorage storage)
        {
            // Every repository is built on the same storage cast to OneStorage; a storage of
            // another type makes the cast throw.
            TbDocTipoRepository = new TbDocTipoRepository((OneStorage)storage);
            TbDocProRepository = new TbDocProRepository((OneStorage)storage);
            AnagRepository = new AnagRepository((OneStorage)storage);
            ArticoliRepository = new ArticoliRepository((OneStorage)storage);
            ArticoliUmRepository = new ArticoliUmRepository((OneStorage)storage);
            TbCauMagRepository = new TbCauMagRepository((OneStorage)storage);
            TbIvaRepository = new TbIvaRepository((OneStorage)storage);
            ProgrAnagRepository = new ProgrAnagRepository((OneStorage)storage);
            ListiniRepository = new ListiniRepository((OneStorage)storage);
            ScontiRepository = new ScontiRepository((OneStorage)storage);
            ScadenRepository = new ScadenRepository((OneStorage)storage);
            ScadenPagRepository = new ScadenPagRepository((OneStorage)storage);

            // The lambdas read AnaTipo, AnaCod, CodDest, CodList, CodDocPro and CodAge when they
            // run, not when they are created, so after a Reset the next read follows the current
            // codes.
            anag = new HasOneRelation<Anag>(() => AnagRepository.Read(new AnagKey(key.Az, AnaTipo, AnaCod)));
            anagDest = new HasOneRelation<AnagDest>(() => new AnagDestRepository((OneStorage)storage).Read(new AnagDestKey(Key.Az, AnaTipo, AnaCod, CodDest)));
            tbMagsAnag = new HasManyRelation<TbMag>(() => new TbMagRepository((OneStorage)storage).GetAll(key.Az, AnaTipo, AnaCod).ToList());
            tbListino = new HasOneRelation<TbListino>(() => new TbListiniRepository((OneStorage)storage).Read(new TbListinoKey(Key.Az, CodList)));
            tbDocPro = new HasOneRelation<TbDocPro>(() => new TbDocProRepository((OneStorage)storage).Read(new TbDocProKey(Key.Az, CodDocPro)));
            // Unlike the others, the agent relation reads through Application.Current.One rather
            // than the bound storage.
            tbAgente = new HasOneRelation<TbAgente>(() => new TbAgentiRepository(Application.Current.One).Read(new TbAgenteKey(Key.Az, CodAge)));
            scadenPagsRelation = new HasManyRelation<ScadenPag>(() =>
                {
                    var lista = new List<ScadenPag>();
                    // GetAllDocPags is called with the document key and true; the result is copied
                    // into a new list.
                    lista.AddRange(new ScadenPagRepository((OneStorage)storage).GetAllDocPags(Key, true));
                    return lista;
                });

            // The company record is read once per bind; changes to its PercMar show only after
            // BindTo runs again.
            TbAzienda compAnag = new TbAziendeRepository((OneStorage)storage).Read(key.Az);
            percMar = compAnag.PercMar;

            // The base bind runs last, after all relations exist.
            base.BindTo(storage);
        }
        /// <summary>
        /// Questa procedura poppola il testata documento.
        /// </summary>
        void PropDatiTestata()
        {
            // AnaTipo and AnaCod are resolved in turn: values already set, then TbDocPro, then
            // tbDocTipo, and for the type finally TipoAna.Cliente; AnaCod can stay 0. Example:
            // AnaTipo empty, TbDocPro.AnaTipo empty, tbDocTipo.AnaTipo "F" gives "F".
            string anaTipo = AnaTipo;
            int anaCod = AnaCod;

            // Setting Data also fills DataCons through the Data setter when no delivery date is
            // set yet.
            this.Data = DateTime.Now.Date;

            // CodDocPro is assigned before TbDocPro is read below, so the relation reset by its
            // setter returns the type's source record.
            if (!String.IsNullOrEmpty(tbDocTipo.CodDocPro))
                this.CodDocPro = tbDocTipo.CodDocPro;

            if (string.IsNullOrEmpty(anaTipo))
                anaTipo = TbDocPro.AnaTipo;
            if (anaCod == 0)
                anaCod = TbDocPro.AnaCod;

            if (string.IsNullOrEmpty(anaTipo))
                anaTipo = tbDocTipo.AnaTipo;
            if (anaCod == 0)
                anaCod = tbDocTipo.AnaCod;

            if (string.IsNullOrEmpty(anaTipo))
                anaTipo = TipoAna.Cliente;

            this.AnaTipo = anaTipo;
            this.AnaCod = anaCod;

            CodBudget = Application.Current.Options.OptionCodBudget ?? "";

            Targa = Application.Current.Targa;
            FlgInvio = tbDocTipo.FlgInvio;
            InvEmAge = tbDocTipo.InvEmAge;
            // Filled from TbDocPro here, then filled again the same way by PropDatiCliente, which
            // also falls back to Anag.
            CodCauTra = TbDocPro.CodCauTra;
            // The warehouse comes from the profile agent's CodMag and is read only for its
            // CicloXE.
            TbMag tbMag=new TbMagRepository((OneStorage)storage).Read(new TbMagKey(key.Az, Application.Current.CurrentProfile.TbAgente.CodMag));
            CicloXE = tbMag.CicloXE;
            this.IdTurno = Application.Current.CurrentProfile.TbAgente.IdUltTurno;
            // Runs last so the Anag values override the defaults set above.
            PropDatiCliente();
        }

        public void PropDatiCliente()
        {
            // Set to true here; the flag is not read within this class.
            codDocProDaCliente = true;

            // Stesso ordine dell'importazione
            if (!String.IsNullOrEmpty(Anag.CodDocPro))
                CodDocPro = Anag.CodDocPro;
            else
            {
                // Provenienza da DocumentType...
                var list = new TbDocProRepository((OneStorage)storage).GetAll(tbDocTipo.DocTipo, "", Key.Serie).ToList();
                TbDocPro tbDocPro = (list.Count > 0) ? list[0]: null;
                if (tbDocPro != null && tbDocPro.Exists)
                    this.CodDocPro = tbDocPro.Key.Cod;
            }

            CodDest = Anag.CodDest;
            this.CodList = Anag.CodList;
            this.Abi = Anag.Abi;
            this.Cab = Anag.Cab;
            this.AbiDes = Anag.MobAbiDes;
            this.CabDes = Anag.MobCabDes;

            // The agent is chosen in order: with GesSuperAgente "" the destination's CodAge, then
            // the Anag's; with "2" the profile's parent agent; last the profile's CodAge. "0"
            // counts as empty. Example: GesSuperAgente "2" and no parent agent gives "", so the
            // profile's CodAge is used.
            string codAge = string.Empty;

            if (Application.Current.Options.GesSuperAgente == "") // gestione Semplice
            {
                // Provenienza dall'anag Cliente / Dest
                if (AnagDest.Exists)
                    codAge = AnagDest.CodAge;

                if (string.IsNullOrEmpty(codAge) || codAge == "0")
                    codAge = Anag.CodAge;
            }

            // Solo se è vuoto lo compilo con l'agente del padre
            if (string.IsNullOrEmpty(codAge) || codAge == "0")
            {
                if (Application.Current.Options.GesSuperAgente == "2")// oppure è a due livelli (utente attivo è super quello di zona super agente)
                {
                    codAge = Application.Current.CurrentProfile.TbAgentePadre?.Key?.Cod ?? "";
                }
            }


            // ...altrimenti si usa l'agente del profilo corrente
            if (string.IsNullOrEmpty(codAge) || codAge == "0")
                codAge = Application.Current.CurrentProfile.CodAge;

            CodAge = codAge;

            // The CodPag setter rereads TbPaga and may reset ScoComm to its Sco.
            CodPag = Anag.CodPag;
            CodSped = Anag.CodSped;
            CodVett = Anag.CodVett;
            CodPorto = Anag.CodPorto;
            CodCauTra = TbDocPro.CodCauTra;
            // Falls back to the Anag code only when the TbDocPro value is exactly "".
            if (CodCauTra == "")
                CodCauTra = Anag.CodCauTra;

            // The note is copied only with the PropNoteCli option on and a non-blank Anag note, so
            // an existing document note is otherwise kept.
            if (Application.Current.Options.PropNoteCli && Anag.Note.Trim() != "")
                Note = Anag.Note;

            // Read per company, Anag and destination; while it stays true the fido check in
            // GetValidationIssuesCliente does not run.
            HasUnlimitedFido = ProgrAnagRepository.UnlimitedFido(Key.Az, AnaTipo, AnaCod, CodDest);
        }
        #region Gemelle
        /// <param name ="dataCons">Data consegna da utilizzare per la ricerca</param>
        /// <returns>Codice gruppo consegna per il cliente</returns>
        internal string PropDatiAnagGCons(DateTime dataCons)
        {
            return "";
        }
        #endregion

        #endregion
        #region Eventi/Proprietà

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // Resets the agent relation so TbAgente follows a CodAge change made after
            // initialization.
            if (!Initializing && e.PropertyName == "CodAge")
            {
                tbAgente.Reset();
            }

            // Dependencies are updated before the base raises the change, so handlers already see
            // the new lookup rows.
            UpdateDependencyProperty(e.PropertyName);
            base.OnPropertyChanged(e);

            if (!Initializing)
            {
                // Only properties the metadata marks as data properties set IsDirty; derived
                // values such as the totals leave it alone.
                if (Metadata.IsDataProperty(e.PropertyName))
                    IsDirty = true;

                // Handles the "IsDirty" notification raised by the line above: an existing
                // document with a SyncUid loses it as soon as it turns dirty.
                if (e.PropertyName == "IsDirty" && IsDirty && !String.IsNullOrEmpty(SyncUid) && Exists)
                    // Indica al motore di sincronizzazione che il documento è stato modificato in maniera significativa.
                    SyncUid = "";

                // A nonzero ImpPag gives DataPag the current time if it still holds SqlDateMin; an
                // earlier date is kept. Setting ImpPag back to zero resets DataPag only on a
                // document not yet stored.
                if (e.PropertyName == "ImpPag")
                {
                    if (ImpPag != decimal.Zero)
                    {
                        if (this.DataPag == LorleTec.Core.Data.SqlLiterals.SqlDateMin)
                            this.DataPag = DateTime.Now;
                    }
                    else if (!Exists)
                        this.DataPag = LorleTec.Core.Data.SqlLiterals.SqlDateMin;
                }

            }
        }

        private void UpdateAllDependencyProperties()
        {
            // Refreshes the lookup rows and the client validation for the codes already loaded;
            // AnaTipo and CodDest are not listed because they only reset the warehouse list.
            foreach (string propertyName in new string[] { "CodCauTra", "CodPag", "CodVett", "CodPorto", "AnaCod" })
            {
                UpdateDependencyProperty(propertyName);
            }
        }

        /// <summary>
        /// Questo metodo aggiorna le dipendenze nel documento
        /// </summary>
        /// <param name="changedPropertyName">Il nome della proprietà modificata</param>
        private void UpdateDependencyProperty(string changedPropertyName)
        {
            if (changedPropertyName == "CodCauTra")
            {
                // A null code is read with an empty key instead, so the lookup is always replaced
                // by some row.
                this.TbCauTra = new TbCauTraRepository((OneStorage)storage).Read(new TbCauTraKey(key.Az, CodCauTra ?? ""));
            }
            else if (changedPropertyName == "CodPag")
            {
                this.TbPaga = new TbPagaRepository((OneStorage)storage).Read(new TbPagaKey(key.Az, CodPag ?? ""));

                // After initialization each payment code change copies the TbPaga discount into
                // ScoComm.
                if (!Initializing)
                    ScoComm = tbPaga.Sco;
            }
            else if (changedPropertyName == "CodVett")
            {
                this.TbVett = new TbVettRepository((OneStorage)storage).Read(new TbVettKey(key.Az, CodVett ?? ""));
            }
            else if (changedPropertyName == "CodPorto")
            {
                this.TbPorto = new TbPortoRepository((OneStorage)storage).Read(new TbPortoKey(key.Az, CodPorto ?? ""));
            }
            else if (changedPropertyName == "AnaCod")
            {
                // Validation can raise UserMessage and UserPassword, and a password accepted there
                // sets StaDoc to Sospeso; the result only sets IsClienteValido and does not undo
                // the change.
                IsClienteValido = ValidateCliente() != FlagValidate.Bloccante;
                tbMagsAnag.Reset();
            }
            else if (changedPropertyName == "AnaTipo" || changedPropertyName == "CodDest")
            {
                tbMagsAnag.Reset();
            }
        }
        private void AssignPercResoAmmessa()
        {
            // With NoCheck the previous percentage is kept unchanged.
            if (Application.Current.Options.CheckResi == OptionGenericCheck.NoCheck)
                return;

            // The destination percentage is used first; zero falls back to the Anag's PercValReso.
            percResoAmmesso = AnagDest.GetPercValReso(AnaTipo, AnaCod, CodDest);
            if (percResoAmmesso == 0)
                percResoAmmesso = Anag.PercValReso;
        }

        
        public bool PropDefQta
        {
            get
            {
                return propDefQta;
            }
        }
        /// <summary>
        /// Example: Totale 100, TotOmag 10 give TotDocDaPag 90; repository DDT total 500 less the
        /// saved version (Totale 80 - TotOmag 10 - ImpPag 20 = 50) gives TotDdtSosp 450; with
        /// TotFatSosp 150 and TotInsSosp 30, TotSosp is 90 + 450 + 150 + 30 = 720.
        /// </summary>
        protected void CalcolaPagamenti()
        {
            TotDocDaPag = Totale - TotOmag;

            // With no Anag code the three repository totals are taken as zero instead of being
            // queried.
            if (AnaCod != 0)
            {
                var docTesRepo = new DocTesRepository((OneStorage)storage);

                TotDdtSosp = docTesRepo.GetTotImportoDocumenti(AnaTipo, AnaCod, CodDest);
                TotFatSosp = docTesRepo.GetTotImportoFatturato(AnaTipo, AnaCod) - docTesRepo.GetTotImportoPagato(AnaTipo, AnaCod);
                TotInsSosp = docTesRepo.GetTotImportoFatturatoInsoluto(AnaTipo, AnaCod);
            }
            else
            {
                TotDdtSosp = decimal.Zero;
                TotFatSosp = decimal.Zero;
                TotInsSosp = decimal.Zero;
            }

            // Removes the saved version of this document from the DDT total, so TotSosp counts the
            // current TotDocDaPag in its place.
            TotDdtSosp -= OriginalValue.Totale - OriginalValue.TotOmag - OriginalValue.ImpPag;

            TotSosp = TotDocDaPag + TotDdtSosp + TotFatSosp + TotInsSosp;

            // Both sums read ScadenPag rows for this document; PagChangedEvent is raised only
            // after every total is set.
            ImpPagFat = GetTotIncassoFat();
            ImpPagIns = GetTotIncassoIns();

            OnPagChanged();
        }
        private string DepAliPrec { get; set; }

        public override string AnaTipo
        {
            get
            {
                return base.AnaTipo;
            }
            set
            {
                // Compared without case; a real change resets both Anag relations so they reread
                // with the new type.
                if (string.Compare(base.AnaTipo, value, true) != 0)
                {
                    base.AnaTipo = value;
                    anag.Reset();
                    anagDest.Reset();
                }
            }
        }

        /// <summary>
        /// Variazione anagrafica cliente: se l'anagrafica viene variata la documento diventa sospeso
        /// </summary>
        public override int AnaCod
        {
            get
            {
                return base.AnaCod;
            }
            set
            {
                if (base.AnaCod != value)
                {
                    // Kept so the previous code can be restored when the change is refused.
                    int anaCodPrec = base.AnaCod;
                    base.AnaCod = value;
                    // Both relations are reset before anything reads Anag below, so the checks see
                    // the new record.
                    anagDest.Reset(); // comunque anche se codana è uguale ma quell'altro viene settao dopo devo resettarlo

                    anag.Reset();
                    if (!Initializing)
                    {
                        // HasRows is false in this class, so this refusal only applies where a
                        // derived type reports rows; the restore notification lets bound views
                        // show the old code again.
                        if (Application.Current.Options.GestRiass == 1 && HasRows)
                        {
                            // restore old value first
                            base.AnaCod = anaCodPrec;
                            NotifyPropertyChanged(() => AnaCod);
                            if (UserMessage != null)
                                UserMessage("Attenzione, non è possibile cambiare il cliente quando sono presenti righe corpo.");
                        }
                        else
                        {
                            if (Anag.Exists)
                            {
                                // StaDoc is set to Normale before validating because the insoluti,
                                // RD and fido checks are skipped for a Sospeso document; an
                                // accepted password sets Sospeso again.
                                StaDoc = FlagStatoDoc.Normale;
                                // bloccante serve x pv & co.
                                IsClienteValido = ValidateCliente() != FlagValidate.Bloccante;
                                // A blocking result restores the old code and resets the
                                // relations, so PropDatiCliente below refills the header from the
                                // previous Anag.
                                if (!IsClienteValido)
                                {
                                    anag.Reset();
                                    anagDest.Reset();
                                    base.AnaCod = anaCodPrec;
                                }
                                // The warning is shown only when a nonzero code is replaced, not
                                // on the first choice of client.
                                if (anaCodPrec != 0 && UserMessage != null)
                                    UserMessage("Attenzione, saranno aggiornati i dati del cliente (es. cod. pagamento, abi, cab, etc..)");
                                PropDatiCliente();
                                if (HeaderChanged != null)
                                    HeaderChanged();
                                // With AnagNota and a non-blank Anag note the note text is sent;
                                // in every other case, except NoVisNoteCliente, an empty text is
                                // sent when TbNote holds client notes.
                                OptionVisNoteCli cliNote = Application.Current.Options.VisNoteCliente;
                                if (cliNote != OptionVisNoteCli.NoVisNoteCliente && VisNoteCliente != null)
                                {
                                    if (cliNote == OptionVisNoteCli.AnagNota && Anag.Note.Trim() != "")
                                        VisNoteCliente(cliNote, Anag.Note, AnaTipo, AnaCod);
                                    else if (TbNote.ExistNotes(TipoNota.Cliente, AnaTipo, AnaCod, ""))
                                        VisNoteCliente(cliNote, "", AnaTipo, AnaCod);
                                }
                            }
                            // Notified even when the new Anag does not exist, so views can show
                            // that no client was found.
                            NotifyPropertyChanged(() => Anag);
                        }
                    }
                    // Recomputed on every code change, also during initialization.
                    AssignPercResoAmmessa();
                }
            }
        }
        public override IEnumerable<ValidationIssue> GetValidationIssuesCliente()
        {
            // The letters B, I, R and F select each check in the option strings: SbloccoCliente
            // gives the second constructor argument, AvvertiBloccaCliente decides Cancel, and
            // BloccoCliente turns on the automatic checks.
            List<ValidationIssue> issues = new List<ValidationIssue>();
            if (Anag.StaRec == FlagStarec.Bloccato)
            {
                issues.Add(new ValidationIssue("Cliente con blocco fisso in anagrafica", Application.Current.Options.SbloccoCliente.IndexOf('B') != -1));
            }
            else
                if (Anag.StaRec == FlagStarec.Annullato)
                issues.Add(new ValidationIssue("Cliente annullato"));
                    

            // With a Contanti payment type only the Bloccato and Annullato issues can be produced.
            if (TbPaga.Tipo != TipiPaga.Contanti)
            {

                // Manual mode uses the block type stored on Anag; automatic mode needs 'I' in
                // BloccoCliente and a positive TotInsSosp, which stays zero until CalcolaPagamenti
                // runs. A Sospeso document skips both.
                if (((Application.Current.Options.BloccoClienteManuale && Anag.TipoBlocco == FlagTipoBlocco.Insoluti) && StaDoc != FlagStatoDoc.Sospeso) ||
                    ((!Application.Current.Options.BloccoClienteManuale && Application.Current.Options.BloccoCliente.IndexOf('I') != -1 && TotInsSosp > decimal.Zero) && StaDoc != FlagStatoDoc.Sospeso))
                {
                    // Cancel ends up true, so the issue blocks, unless AvvertiBloccaCliente
                    // contains 'I'.
                    bool allowCancel = Application.Current.Options.AvvertiBloccaCliente.IndexOf('I') != -1;
                    issues.Add(new FidoValidationIssue("Cliente con insoluti", Application.Current.Options.SbloccoCliente.IndexOf('I') != -1) { Cancel = !allowCancel });
                }

                if (((Application.Current.Options.BloccoClienteManuale && Anag.TipoBlocco == FlagTipoBlocco.RDScadute) && StaDoc != FlagStatoDoc.Sospeso) ||
                    ((!Application.Current.Options.BloccoClienteManuale && Application.Current.Options.BloccoCliente.IndexOf('R') != -1 && TotRDScadDaData > decimal.Zero) && StaDoc != FlagStatoDoc.Sospeso))
                {
                    bool allowCancel = Application.Current.Options.AvvertiBloccaCliente.IndexOf('R') != -1;
                    // Example: GGEsposEntro 5 gives "Cliente con RD scadute (-5gg)"; with 0 no
                    // suffix is added.
                    string message = "Cliente con RD scadute" + ((Application.Current.Options.GGEsposEntro != 0) ? " (-" + Application.Current.Options.GGEsposEntro.ToString() + "gg)" : "");
                    // The third argument is !allowCancel, set the same way as Cancel on the
                    // insoluti issue.
                    issues.Add(new ValidationIssue(message, Application.Current.Options.SbloccoCliente.IndexOf('R') != -1, !allowCancel));
                }

                // Manual mode: the check runs for a limited fido whose Anag block type is
                // FuoriFido and a document that is not Sospeso.
                bool fidoOk = (!HasUnlimitedFido && ((Application.Current.Options.BloccoClienteManuale &&
                    Anag.TipoBlocco == FlagTipoBlocco.FuoriFido) && !(StaDoc == FlagStatoDoc.Sospeso)));

                // With the automatic 'F' check, the credit check runs for limited credit when the
                // document is not suspended.
                if (!fidoOk && !Application.Current.Options.BloccoClienteManuale && Application.Current.Options.BloccoCliente.IndexOf('F') != -1)
                    fidoOk = !HasUnlimitedFido && (StaDoc != FlagStatoDoc.Sospeso);

                if (fidoOk)
                {
                    // FidoResiduo is recomputed before the comparison so the message shows the
                    // current value.
                    CalcolaFidoResiduo();
                    // In manual mode the issue is added whatever FidoResiduo is; in automatic mode
                    // only when it is below zero. Example: FidoResiduo -50 shows "Cliente fuori
                    // fido concesso: " followed by -50 in the amount format.
                    if (Application.Current.Options.BloccoClienteManuale ||
                        (!Application.Current.Options.BloccoClienteManuale && FidoResiduo < decimal.Zero))
                    {
                        bool allowCancel = Application.Current.Options.AvvertiBloccaCliente.IndexOf('F') != -1;
                        bool displayMessage = Application.Current.Options.SbloccoCliente.IndexOf('F') != -1;
                        issues.Add(new FidoValidationIssue("Cliente fuori fido concesso: " + FidoResiduo.ToString(DisplayFormats.FORMAT_IMPORTO), displayMessage) { Cancel = !allowCancel });
                    }
                }
            }

            return issues;
        }

        public override bool Bloccato
        {
            get
            {
                // A document counts as blocked when the base says so or when the last client
                // validation failed.
                return base.Bloccato || !IsClienteValido;
            }
        }

        public bool IsClienteValido
        {
            get { return isClienteValido; }
            private set { SetAndNotifyIfChanged(ref isClienteValido, value); }
        }
        FlagValidate ValidateCliente()
        {
            FlagValidate val = FlagValidate.Valido;
            // Documents of type "PV", compared without case, pass with no client checks at all.
            if (string.Compare(DocTipo, "PV", true) != 0) // preventivi possono passare liberi
            {
                // The issue list is built in full before the loop, so a StaDoc set to Sospeso by
                // an accepted password does not remove the issues that follow; the loop stops at
                // the first refused issue and later ones are never shown.
                foreach (ValidationIssue validation in GetValidationIssuesCliente())
                {
                    if (!MessageOrPassword(validation))
                    {
                        val = FlagValidate.Bloccante;
                        break;
                    }
                }
            }
            return val;
        }

        private bool MessageOrPassword(ValidationIssue issue)
        {
            bool valid = false;
            // The password path runs only with a subscriber and an issue that asks the user; its
            // answer replaces the issue's Cancel flag.
            if (UserPassword != null && issue.ShouldQueryUser)
            {
                UserPassword(issue.Message, out valid);
                if (valid)
                    StaDoc = FlagStatoDoc.Sospeso;
                issue.Cancel = !valid;
            }
            else if (UserMessage != null)
            {
                // Without the password path only the message is shown, and the Cancel flag set
                // when the issue was built decides: false lets the issue pass.
                UserMessage(issue.Message);
            }

            return !issue.Cancel;
        }

        public override DateTime DataCons
        {
            get
            {
                return base.DataCons;
            }
            set
            {
                if (base.DataCons != value)
                {
                    base.DataCons = value;
                    if (!Initializing)
                    {
                        // Only after initialization, and only for a new document or one whose
                        // CodGCons is still empty.
                        if (!Exists || String.IsNullOrEmpty(CodGCons))
                        {
                            CodGCons = PropDatiAnagGCons(DataCons);
                        }
                    }
                }
            }
        }
        public override string CodDest
        {
            get
            {
                return base.CodDest;
            }
            set
            {
                // Compared with case, unlike AnaTipo and CodAge; a change resets the destination
                // relation and recomputes the return percentage from the new destination.
                if (base.CodDest != value)
                {
                    base.CodDest = value;
                    anagDest.Reset();
                    AssignPercResoAmmessa();
                    NotifyPropertyChanged(() => AnagDest);
                }
            }
        }

        public override string CodBudget
        {
            get
            {
                return base.CodBudget;
            }
            set
            {
                // Compared without case; after initialization a change reloads budgetTot and
                // budgetResiduo for the current agent and date.
                if (string.Compare(base.CodBudget, value, true) != 0)
                {
                    base.CodBudget = value;
                    if (!Initializing)
                        // Ricalcola valori di budget
                        new BudgetRepository(Application.Current.One).GetBudget(CodAge, CodBudget, Data, ref budgetTot, ref budgetResiduo);
                }
            }
        }

        public decimal TotRDScad
        {
            get
            {
                // Recomputed from the repository on every read. Rows are open RD and Contanti
                // scadenze of the Anag up to now, filtered by the profile agent's PrivVisSca; each
                // adds its open amount. Example: Imp 100 with ImpPagSum 40 adds 60.
                DateTime rdScadIn = DateTime.Now;
                var scadenzePerTempoTemp= ScadenRepository.GetAllOpenScaden(Anag.Key.Az, Anag.Key.Tipo, Anag.Key.Cod, LorleTec.Core.Data.SqlLiterals.SqlDateMin, rdScadIn, 
                    (FiltroScadenze)Application.Current.CurrentProfile.TbAgente.PrivVisSca, 0, FiltraStatoPagamento.Tutte, new[] { TipoScaden.RD, TipoScaden.Contanti }).ToList();

                decimal sum = default(decimal);
                foreach (var scaden in scadenzePerTempoTemp)
                {
                    sum += scaden.Imp - scaden.ImpPagSum;
                }

                return sum;
            }
        }
        public decimal TotRDScadDaData
        {
            get
            {
                // Same sum as TotRDScad, but the upper date bound is moved back by GGEsposEntro
                // days; with 0 it matches TotRDScad.
                DateTime rdScadIn = DateTime.Now.AddDays(-Application.Current.Options.GGEsposEntro);

                var scadenzePerTempoTemp= ScadenRepository.GetAllOpenScaden(Anag.Key.Az, Anag.Key.Tipo, Anag.Key.Cod, LorleTec.Core.Data.SqlLiterals.SqlDateMin, rdScadIn,
                    (FiltroScadenze)Application.Current.CurrentProfile.TbAgente.PrivVisSca, 0, FiltraStatoPagamento.Tutte, new[] { TipoScaden.RD, TipoScaden.Contanti }).ToList();

                decimal sum = default(decimal);
                foreach (var scaden in scadenzePerTempoTemp)
                {
                    sum += scaden.Imp - scaden.ImpPagSum;
                }

                return sum;
            }
        }

        /// <summary>
        /// The total properties below all go through SetAndNotifyIfChanged, so setting an equal
        /// value raises nothing.
        /// </summary>
        public decimal TotDocDaPag
        {
            get
            {
                return totDocDaPag;
            }
            set
            {
                SetAndNotifyIfChanged(ref totDocDaPag, value);
            }
        }

        public decimal TotDdtSosp
        {
            get
            {
                return totDdtSosp;
            }
            set
            {
                SetAndNotifyIfChanged(ref totDdtSosp, value);
            }
        }

        public decimal TotSosp
        {
            get
            {
                return totSosp;
            }
            set
            {
                SetAndNotifyIfChanged(ref totSosp, value);
            }
        }

        public decimal ImpPagFat
        {
            get
            {
                return impPagFat;
            }
            set
            {
                SetAndNotifyIfChanged(ref impPagFat, value);
            }
        }

        public decimal TotFatSosp
        {
            get
            {
                return totFatSosp;
            }
            set
            {
                SetAndNotifyIfChanged(ref totFatSosp, value);
            }
        }

        public decimal TotInsSosp
        {
            get
            {
                return totInsSosp;
            }
            set
            {
                SetAndNotifyIfChanged(ref totInsSosp, value);
            }
        }

        public decimal ImpPagIns
        {
            get
            {
                return impPagIns;
            }
            set
            {
                SetAndNotifyIfChanged(ref impPagIns, value);
            }
        }

        public decimal FidoResiduo
        {
            get
            {
                return fidoResiduo;
            }
            set
            {
                SetAndNotifyIfChanged(ref fidoResiduo, value);
            }
        }

        public decimal FidoCon
        {
            get
            {
                return fidoCon;
            }
            set
            {
                SetAndNotifyIfChanged(ref fidoCon, value);
            }
        }

        public bool HasUnlimitedFido
        {
            get
            {
                return hasUnlimitedFido;
            }
            set
            {
                SetAndNotifyIfChanged(ref hasUnlimitedFido, value);
            }
        }

        public decimal MaxResoAmmesso
        {
            get
            {
                return maxResoAmmesso;
            }
            set
            {
                SetAndNotifyIfChanged(ref maxResoAmmesso, value);
            }
        }

        public decimal ResUti
        {
            get
            {
                return resUti;
            }
            set
            {
                SetAndNotifyIfChanged(ref resUti, value);
            }
        }
        /// <summary>
        /// Backed by public fields, so a direct write to totImpNoPromo or totProv1NoPromo bypasses
        /// the notification; ValidateMargineOperativo reads these properties.
        /// </summary>
        public decimal TotImpNoPromo
        {
            get { return totImpNoPromo; }
            set { SetAndNotifyIfChanged(ref totImpNoPromo, value); }
        }

        public decimal TotProv1NoPromo
        {
            get { return totProv1NoPromo; }
            set { SetAndNotifyIfChanged(ref totProv1NoPromo, value); }
        }


        protected void CalcolaFidoResiduo()
        {
            // The granted fido is read per company, Anag and destination on every call.
            FidoCon = ProgrAnagRepository.GetFidoConcesso(Key.Az, AnaTipo, AnaCod, CodDest);
            decimal totImpPag = default(decimal);
            // With ModoFido 1 the residual is FidoCon less all open agent scadenze amounts;
            // otherwise the repository residual is used and paid amounts come from every ScadenPag
            // of the Anag key.
            if (Application.Current.Options.ModoFido == 1)
            {
                decimal totImpDaIncassare = default(decimal);

                foreach (var s in ScadenRepository.GetAllOpenScaden(Key.Az, AnaTipo, AnaCod, FiltroScadenze.SoloAgente, 0, FiltraStatoPagamento.Tutte))
                {
                    totImpDaIncassare += s.Imp;
                    totImpPag += s.ImpPagSum;
                }

                FidoResiduo = FidoCon - totImpDaIncassare;
            }
            else
            {
                FidoResiduo = ProgrAnagRepository.GetFidoResiduo(Key.Az, AnaTipo, AnaCod, CodDest);

                foreach (ScadenPag sp in ScadenPagRepository.GetAll(Anag.Key))
                    totImpPag += sp.ImpPag;
            }

            // Adds the payments and the change in this document's ImpPag, then subtracts the
            // growth of Totale since OriginalValue. Example (ModoFido 1): FidoCon 1000, open Imp
            // 600, paid 200, ImpPag 50, original ImpPag 0, Totale 300, original 0 give 400 + 250 -
            // 300 = 350.
            FidoResiduo = FidoResiduo + ((totImpPag + ImpPag) - OriginalValue.ImpPag) - (Totale - OriginalValue.Totale);
        }

        protected void CalcolaMaxResoAmmesso()
        {
            decimal totFat;
            decimal totSco;
            decimal totReso;

            DocTesRepository tesrepo = new DocTesRepository((OneStorage)storage);
            // Totals are read for the Anag, destination and the month of Data.
            tesrepo.GetTotRes(AnaTipo, AnaCod, CodDest, Data.Month, out totFat, out totSco, out totReso);
            // Example: totFat 2000, totSco 500 and percResoAmmesso 4 give (2500 * 4 / 100) = 100,
            // then rounded with MoneyRound.
            MaxResoAmmesso = ((totFat + totSco) * percResoAmmesso / 100).MoneyRound();
            ResUti = totReso;

            // ResoChanged is raised after both MaxResoAmmesso and ResUti are set.
            OnResoChanged();
        }

        protected virtual void OnResoChanged()
        {
            // Protected and virtual, so derived types can change or extend how the event is
            // raised.
            if (ResoChanged != null)
                ResoChanged(this, EventArgs.Empty);
        }

        public event EventHandler PagChangedEvent;

        protected virtual void OnPagChanged()
        {
            // Raised at the end of CalcolaPagamenti once all payment totals are set.
            if (PagChangedEvent != null)
                PagChangedEvent(this, EventArgs.Empty);
        }

        public event EventHandler ResoChanged;
        #endregion

        #region Validazioni

        private void EsplodiKit()
        {

        }

        public virtual bool Validate()
        {
            // The checks form a single else-if chain in a fixed order (Anag, client, budget,
            // margin, returns), so only the first failing one is reported per call.
            bool res = true;

            if (!Anag.Exists)
            {
                if (UserMessage != null)
                    UserMessage("Indicare il cliente");
                res = false;
            }
            else if (ValidateCliente() != FlagValidate.Valido)
            {
                res = false;
            }
            else if (!String.IsNullOrEmpty(CodBudget) && BudgetResiduo <= decimal.Zero)
            {
                // With no UserQuestion subscriber res stays true and an exhausted budget does not
                // stop validation.
                if (UserQuestion != null)
                    UserQuestion("Attenzione è terminato il budget omaggi.\r\nProseguire ugualmente?", out res);
            }
            else if (!ValidateMargineOperativo())
            {
                    var text = "Attenzione l'imponibile del documento è inferiore al margine operativo.";

                    // Blocca refuses outright; any other check mode asks the user, and with no
                    // subscriber the document passes.
                    if (Application.Current.Options.CheckMarOp == OptionGenericCheck.Blocca)
                    {
                        if (UserMessage != null)
                            UserMessage(text);

                        res = false;
                    }
                    else if (UserQuestion != null)
                    {
                        UserQuestion(text, out res);
                    }
            }
            else if (ValidateResi())
            {
                if (Application.Current.Options.CheckResi == OptionGenericCheck.Blocca)
                {
                    if (UserMessage != null)
                        UserMessage("Attenzione è stato superato il totale reso disponibile");

                    res = false;
                }
                else if (UserQuestion != null)
                {
                    UserQuestion("Attenzione è stato superato il totale reso disponibile.\r\nProseguire ugualmente?", out res);
                }
            }

            return res;
        }

        protected bool ValidateMargineOperativo()
        {
            // Passes when the company has no margin percentage or the check is off.
            if (percMar == decimal.Zero || Application.Current.Options.CheckMarOp == OptionGenericCheck.NoCheck)
                return true;

            // Example: TotImpNoPromo 1000 and TotProv1NoPromo 100 allow a TotMarOp of at most 900;
            // 950 fails.
            return this.TotMarOp <= (this.TotImpNoPromo - this.TotProv1NoPromo);
        }

        private bool ValidateResi()
        {
            if (Application.Current.Options.CheckResi == OptionGenericCheck.NoCheck)
                return false;

            // Example: MaxResoAmmesso 100 and ResUti 70 leave 30; a TotReso of 40 exceeds it and
            // returns true.
            return TotReso > MaxResoAmmesso - ResUti;
        }

        /// <summary>
        /// Mostra il messaggio all'utente.
        /// </summary>
        protected virtual void OnUserMessage(string message)
        {

            // Protected and virtual so derived types can route messages differently; with no
            // subscriber the message is dropped.
            if (UserMessage != null)
                UserMessage(message);

            return;
        }
        #endregion

        #region Incasso

        /// <summary>
        /// Restituisce il totale degli importi dei pagamenti legati al documento, esclusi gli insoluti.
        /// </summary>
        private decimal GetTotIncassoFat()
        {
            // Reads the rows for this key with false; Sum over an empty result gives zero.
            return new ScadenPagRepository((OneStorage)storage).GetAll(key, false).Sum(scadenPag => scadenPag.ImpPag);
        }

        /// <summary>
        /// Restituisce il totale degli importi dei pagamenti degli insoluti legati al documento.
        /// </summary>
        private decimal GetTotIncassoIns()
        {
            // Same query with true; with no rows the total is zero.
            return new ScadenPagRepository((OneStorage)storage).GetAll(key, true).Sum(scadenPag => scadenPag.ImpPag);
        }
        #endregion
    }
}
