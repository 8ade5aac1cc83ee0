using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using One.Common.Constants;
using One.Common.Entities;
using One.Core;
using One.Core.Data;
using BriraRa.Repositories;
using BriraRa.Constants;
using LorleTec.Core.Data;
using BriraRa.Exceptions;
using System.Data.SqlTypes;

namespace BriraRa.Entities
{
    /// <summary>
    /// Chiave primaria di un documento. 
    /// </summary>
    public class DocTesKey
    {
        int? hashCode = null;

        /// <summary>
        /// Inizializza una nuova istanza di DocTesKey. 
        /// </summary>
        public DocTesKey()
        {
        }

        /// <summary>
        /// Inizializza una nuova istanza di DocTesKey coi valori indicati.
        /// </summary>
        /// <param name="az">Codice azienda.</param>
        /// <param name="tipo">Codice tipo documento.</param>
        /// <param name="anno">Anno documento.</param>
        /// <param name="serie">Serie documento.</param>
        /// <param name="nr">Numero documento.</param>
        public DocTesKey(Int16 az, string tipo, Int16 anno, string serie, Int32 nr)
        {
            this.Az = az;
            this.Tipo = tipo;
            this.Anno = anno;
            this.Serie = serie;
            this.Nr = nr;
        }

        /// <summary>
        /// Codice azienda attiva.
        /// </summary>
        [KeyProperty(IsCompanyField = true)]
        public Int16 Az { get; set; }

        /// <summary>
        /// Codice tipo documento.
        /// </summary>
        [KeyProperty]
        public string Tipo { get; set; }

        /// <summary>
        /// Anno documento.
        /// </summary>
        [KeyProperty]
        public Int16 Anno { get; set; }

        /// <summary>
        /// Serie documento.
        /// </summary>
        [KeyProperty]
        public string Serie { get; set; }

        /// <summary>
        /// Numero documento.
        /// </summary>
        [KeyProperty]
        public Int32 Nr { get; set; }

        /// <summary>
        /// Metodo statico per la creazione di una nuova chiave primaria di un documento.
        /// </summary>
        /// <param name="codAz">Codice azienda.</param>
        /// <param name="anno">Anno documento.</param>
        /// <param name="codDocTipo">Codice tipo documento.</param>
        /// <returns>La nuova chiave</returns>
        public static DocTesKey Next(Int16 codAz, Int16 anno, string codDocTipo)
        {
            // Serie is derived from the document type through DocTes.PropSerie before the lookup,
            // so the numerator row used depends on that mapping.
            return Next(codAz, codDocTipo, anno, DocTes.PropSerie(codDocTipo));
        }

        /// <summary>
        /// Metodo statico per la creazione di una nuova chiave primaria di un documento.
        /// </summary>
        /// <param name="codAz">Codice azienda.</param>
        /// <param name="codDocTipo">Codice tipo documento.</param>
        /// <param name="anno">Anno documento.</param>
        /// <param name="serie">Serie documento.</param>
        /// <returns>La nuova chiave</returns>
        public static DocTesKey Next(Int16 codAz, string codDocTipo, Int16 anno, string serie)
        {
            // A type code is required before any lookup; null and empty are both rejected with
            // ArgumentException.
            if (string.IsNullOrEmpty(codDocTipo)) { throw new ArgumentException("codice tipo documento"); }
            try
            {
                var key = new DocTesKey();
                key.Az = codAz;
                key.Tipo = codDocTipo;
                key.Anno = anno;
                key.Serie = serie;

                // Both repositories read from the shared Application.Current.One connection, so
                // this method depends on the application being initialized.
                var tb_tipo = (new TbDocTipoRepository(Application.Current.One)).Read(new TbDocTipoKey(key.Az, key.Tipo));
                if (!tb_tipo.Exists)
                {
                    throw new One.Core.WarningException("Tipo documento inesistente: " + key.Tipo);
                }

                // The numerator is looked up by the counter code of the document type together
                // with year and series, so two document types that share a counter code draw from
                // the same sequence.
                var tb_nume = (new TbNumeRepository(Application.Current.One)).Read(new TbNumeKey(key.Az, tb_tipo.CodNume, key.Anno, key.Serie));
                if (!tb_nume.Exists)
                {
                    throw new One.Core.WarningException(String.Format("Numeratore inesistente: tipo={0} anno={1} serie={2}", key.Tipo, key.Anno, key.Serie));
                }

                // The new number is the numerator's last used value plus one; the numerator row
                // itself is only read here, so the caller has to persist the updated counter when
                // the document is saved.
                key.Nr = tb_nume.Nr + 1;
                // Must run after Nr is set, because it checks and may raise exactly that number.
                ValidateKey(key, tb_nume.Nr, tb_nume.Data);

                return key;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Adjusts key.Nr in place when the proposed number is already taken. If a document with
        /// this key exists and the highest stored number is at least the proposed one, the key
        /// moves just past that maximum: numerator at 41 gives a proposed 42, a stored maximum of
        /// 45 gives 46. If the key exists yet the maximum is below the proposed number, the clash
        /// cannot be resolved this way and ExistsDocException is raised. The nrNume and dataNume
        /// arguments are not read here.
        /// </summary>
        private static void ValidateKey(DocTesKey key, int nrNume, DateTime dataNume)
        {
            var repo = new DocumentiRepository(Application.Current.One);

            if (repo.Exists(key))
            {
                var m = repo.GetMaxNr(key.Az, key.Tipo, key.Anno, key.Serie);
                if (key.Nr <= m)
                {
                    key.Nr = m + 1;
                }
                else
                {
                    throw new Exceptions.ExistsDocException("Documento esistente.");
                }
            }
        }

        /// <summary>
        /// Indica se l'istanza corrente è uguale all'oggetto specificato.
        /// </summary>
        /// <param name="obj">L'oggetto da confrontare con l'istanza corrente.</param>
        public override bool Equals(object obj)
        {
            DocTesKey other = obj as DocTesKey;
            if (other == null) return false;
            // Tipo and Serie are compared without regard to case and the numeric fields exactly;
            // two keys with null Tipo or Serie on both sides count as equal, because
            // string.Compare orders null as equal to null.
            return (this.Az == other.Az)
                && (this.Anno == other.Anno)
                && (this.Nr == other.Nr)
                && (string.Compare(this.Tipo, other.Tipo, true) == 0)
                && (string.Compare(this.Serie, other.Serie, true) == 0);
        }

        /// <summary>
        /// Restituisce il codice hash per l'istanza corrente.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                if (!this.hashCode.HasValue)
                {
                    // Computed once from the key fields and cached, so changing Az, Tipo, Anno,
                    // Serie or Nr after the first call leaves a stale hash; don't mutate a key
                    // while it sits in a dictionary or set. The hash comes from the exact text of
                    // Tipo and Serie, while Equals ignores case, so keys differing only in letter
                    // case compare equal but can hash differently.
                    this.hashCode = (string.Format("{0}-{1}-{2}-{3}-{4}", this.Az, this.Tipo, this.Anno, this.Serie, this.Nr)).GetHashCode();
                }
                return this.hashCode.Value;
            }
        }
    }

    /// <summary>
    /// Rappresenta un documento commerciale nel dispositivo Mobile.
    /// </summary>
    [ModelInfo("DocTes")]
    public class DocTesEntity : OneEntity, IOriginalValues<DocTesEntity>
    {
        private DocTesEntity originalValue = null;
        private Lazy<bool> isBlocked;
        protected decimal budgetTot;
        protected decimal budgetResiduo;
        protected int idTurno;
        protected int cicloXE;
        protected DocTesKey key;

        protected bool IsBloccatoSyncSta
        {
            // Blocked by sync state only when SyncSta is 2 and synchronization has not been
            // disabled for this document.
            get { return SyncSta == 2 && !SyncDis; }
        }

        protected bool IsParzialmenteEvaso
        {
            get
            {
                // Evaluated once and cached, so the repository query runs at most once per
                // instance.
                if (!isParzialmenteEvaso.HasValue)
                {
                    // Lo controllo solo sugli ordini
                    if ((this.DocTipo == "OV" || this.DocTipo == "BV")
                        && Application.Current.Options.ReadCheckOrdEva != OptionGenericCheck.Nessun)
                    {
                        var repo = new DocumentiRepository(Application.Current.One);
                        // Queries by this.key, so the key must already be filled in when Bloccato
                        // is first read.
                        isParzialmenteEvaso = repo.IsPartialDelivered(this.key);
                    }
                    else
                    {
                        isParzialmenteEvaso = false;
                    }
                }

                return isParzialmenteEvaso.GetValueOrDefault();
            }
        }

        private bool? isParzialmenteEvaso;

        /// <summary>Inizializza una nuova istanza di DocTes con una chiave vuota.</summary>
        public DocTesEntity() : this(new DocTesKey()) { }

        /// <summary>Inizializza una nuova istanza di DocTes con la chiave specificata.</summary>
        public DocTesEntity(DocTesKey key)
        {
            this.key = key;
            // Lazy evaluation means the block state and MessaggioBlocco are worked out once, on
            // the first read of Bloccato, from the values the fields hold at that moment; later
            // changes to Bozza, SyncSta, SyncDis or the evasion state do not refresh it.
            this.isBlocked = new Lazy<bool>(() =>
            {
                bool blocked = false;

                // Drafts are never blocked and never get a message.
                if (!this.Bozza)
                {
                    // A synced state takes priority: when it applies, the partial delivery check
                    // is not made at all.
                    if (this.IsBloccatoSyncSta)
                    {
                        var strBlocco = "Documento bloccato."
                            + ((Application.Current.CurrentProfile.TbAgente.PrivDoc == 1) ? "\r\nPer apportare modifiche è necessario eseguire una sincronizzazione." : "");

                        blocked = true;

                        this.MessaggioBlocco = strBlocco;
                    }
                    else if (IsParzialmenteEvaso)
                    {
                        string messaggio;

                        if (Application.Current.Options.ReadCheckOrdEva == OptionGenericCheck.Blocca)
                        {
                            messaggio = "Documento bloccato poiche' parzialmente evaso.";
                            blocked = true;
                        }
                        else
                        {
                            messaggio = "Attenzione documento parzialmente evaso.";
                        }

                        this.MessaggioBlocco = messaggio;
                    }
                }

                return blocked;
            });
        }

        /// <summary>Chiave primaria del documento.</summary>
        [CompositeKeyProperty]
        public virtual DocTesKey Key
        {
            get { return key; }
            protected set { key = value; }
        }

        /// <summary>Valori originali dell'istanza attualmente in uso.</summary>
        public virtual DocTesEntity OriginalValue
        {
            get
            {
                // Created on first access as a fresh default instance; until something fills it
                // in, every field holds its default, so BudgetResiduo subtracts the whole current
                // TotOmag.
                if (originalValue == null)
                {
                    originalValue = new DocTesEntity();
                }
                return originalValue;
            }
        }

        /// <summary>Data documento.</summary>
        [DataProperty]
        public virtual DateTime Data { get { return this.data; } set { SetAndNotifyIfChanged(ref this.data, value); } }
        private DateTime data;

        /// <summary>Tipo documento</summary>
        [DataProperty]
        public virtual string DocTipo { get { return this.docTipo; } set { SetAndNotifyIfChanged(ref this.docTipo, value); } }
        private string docTipo = "";

        /// <summary>Tipo anagrafica collegata al documento.</summary>
        [DataProperty]
        public virtual string AnaTipo { get { return this.anaTipo; } set { SetAndNotifyIfChanged(ref this.anaTipo, value); } }
        private string anaTipo = "";

        /// <summary>Codice dell'anagrafica.</summary>
        [DataProperty]
        public virtual int AnaCod { get { return this.anaCod; } set { SetAndNotifyIfChanged(ref this.anaCod, value); } }
        private int anaCod;

        /// <summary>Codice della destinazione del documento.</summary>
        [DataProperty]
        public virtual string CodDest { get { return this.codDest; } set { SetAndNotifyIfChanged(ref this.codDest, value); } }
        private string codDest = "";

        /// <summary>Codice ABI banca.</summary>
        [DataProperty]
        public virtual int Abi { get { return this.abi; } set { SetAndNotifyIfChanged(ref this.abi, value); } }
        private int abi = 0;

        /// <summary>Codice CAB banca/sportello.</summary>
        [DataProperty]
        public virtual int Cab { get { return this.cab; } set { SetAndNotifyIfChanged(ref this.cab, value); } }
        private int cab = 0;

        /// <summary>Denominazione banca.</summary>
        [DataProperty]
        public virtual string AbiDes { get { return this.abiDes; } set { SetAndNotifyIfChanged(ref this.abiDes, value); } }
        private string abiDes = "";

        /// <summary>Denominazione filiale.</summary>
        [DataProperty]
        public virtual string CabDes { get { return this.cabDes; } set { SetAndNotifyIfChanged(ref this.cabDes, value); } }
        private string cabDes = "";

        /// <summary>Codice porto per trasporto.</summary>
        [DataProperty]
        public virtual string CodPorto { get { return this.codPorto; } set { SetAndNotifyIfChanged(ref this.codPorto, value); } }
        private string codPorto = "";

        /// <summary>Codice vettore per il trasporto.</summary>
        [DataProperty]
        public virtual string CodVett { get { return this.codVett; } set { SetAndNotifyIfChanged(ref this.codVett, value); } }
        private string codVett = "";

        /// <summary>
        /// Codice listino di riferimento.
        /// </summary>
        [DataProperty]
        public virtual string CodList { get { return this.codList; } set { SetAndNotifyIfChanged(ref this.codList, value); } }
        private string codList = "";

        /// <summary>Codice spedizione.</summary>
        [DataProperty]
        public virtual byte CodSped 
        { 
            get 
            { 
                return this.codSped; 
            }
            set 
            { 
                // DesSped is computed from codSped, so bindings to it are told to refresh only
                // when the code actually changes.
                if (this.SetAndNotifyIfChanged(ref this.codSped, value))
                {
                    NotifyPropertyChanged("DesSped");
                }
            }
        }
        private byte codSped = 0;

        /// <summary>
        /// Codice causale di trasporto.
        /// </summary>
        [DataProperty]
        public virtual string CodCauTra { get { return this.codCauTra; } set { SetAndNotifyIfChanged(ref this.codCauTra, value); } }
        private string codCauTra = "";

        /// <summary>Note relative.</summary>
        [DataProperty]
        public virtual string Note { get { return this.note; } set { SetAndNotifyIfChanged(ref this.note, value); } }
        private string note = "";

        /// <summary>Tipo note.</summary>
        [DataProperty]
        public virtual byte TipoNote { get { return this.tipoNote; } set { SetAndNotifyIfChanged(ref this.tipoNote, value); } }
        private byte tipoNote = 0;

        /// <summary>
        /// Flag invio.
        /// </summary>
        [DataProperty]
        public virtual byte FlgInvio { get { return this.flgInvio; } set { SetAndNotifyIfChanged(ref this.flgInvio, value); } }
        private byte flgInvio = 0;

        /// <summary>
        /// Flag invio in agente.
        /// </summary>
        [DataProperty]
        public virtual bool InvEmAge { get { return this.invEmAge; } set { SetAndNotifyIfChanged(ref this.invEmAge, value); } }
        private bool invEmAge;

        /// <summary>
        /// Indica se il documento verrà fatturato o meno.
        /// </summary>
        [DataProperty]
        public virtual bool NoFat { get { return this.noFat; } set { SetAndNotifyIfChanged(ref this.noFat, value); } }
        private bool noFat = false;

        /// <summary>
        /// Indica se il documento risulta evaso o meno.
        /// </summary>
        [DataProperty]
        public virtual string Evas { get { return this.evas; } set { SetAndNotifyIfChanged(ref this.evas, value); } }
        private string evas = "";

        /// <summary>Targa del mezzo per il trasporto.</summary>
        [DataProperty]
        public virtual string Targa { get { return this.targa; } set { SetAndNotifyIfChanged(ref this.targa, value); } }
        private string targa = "";

        /// <summary>
        /// Stato documento vendita.
        /// </summary>
        [DataProperty]
        public virtual byte StaDoc { get { return this.staDoc; } set { SetAndNotifyIfChanged(ref this.staDoc, value); } }
        private byte staDoc = 0;

        /// <summary>
        /// Codice documento di provenienza.
        /// </summary>
        [DataProperty]
        public virtual string CodDocPro { get { return this.codDocPro; } set { SetAndNotifyIfChanged(ref this.codDocPro, value); } }
        private string codDocPro = "";

        /// <summary>
        /// Somma incassi effettuati su quello specifico documento
        /// </summary>
        [DataProperty]
        public virtual decimal ImpPag { get { return this.impPag; } set { SetAndNotifyIfChanged(ref this.impPag, value); } }
        private decimal impPag = 0;

        /// <summary>
        /// Ultima data in cui è stato effettuato un pagamento.
        /// </summary>
        [DataProperty]
        public virtual DateTime DataPag
        {
            get { return this.dataPag; }
            set { SetAndNotifyIfChanged(ref this.dataPag, value); }
        }
        private DateTime dataPag = SqlLiterals.SqlDateMin;

        /// <summary>
        /// Totale della merce reso.
        /// </summary>
        [DataProperty]
        public virtual decimal TotReso { get { return this.totReso; } set { SetAndNotifyIfChanged(ref this.totReso, value); } }
        private decimal totReso = 0;

        /// <summary>
        /// Importo omaggio.
        /// </summary>
        [DataProperty]
        public virtual decimal ImpOmag { get { return this.impOmag; } set { SetAndNotifyIfChanged(ref this.impOmag, value); } }
        private decimal impOmag = 0;

        [DataProperty]
        public virtual decimal TotOmag { get { return this.totOmag; } set { SetAndNotifyIfChanged(ref this.totOmag, value); } }
        private decimal totOmag = 0;

        /// <summary>
        /// Totale della merce imponibile.
        /// </summary>
        [DataProperty]
        public virtual decimal TotImp
        {
            get { return this.totImp; }
            set { SetAndNotifyIfChanged(ref this.totImp, value); }
        }
        private decimal totImp = 0;

        public virtual decimal TotImpNetto
        {
            // Computed from the fields rather than stored; OnPropertyChanged raises a change
            // notice for it whenever TotImp or TotOmag changes.
            get { return totImp - totOmag; }
        }

        /// <summary>Ammontare delle imposte indirette.</summary>
        [DataProperty]
        public virtual decimal TotIva { get { return this.totIva; } set { SetAndNotifyIfChanged(ref this.totIva, value); } }
        private decimal totIva = 0;

        /// <summary>Ammontare delle spese speciali imballo</summary>
        [DataProperty(FromSchemaVersion = 18)]
        public virtual decimal ImpSpeImb { get { return this.impSpeImb; } set { SetAndNotifyIfChanged(ref this.impSpeImb, value); } }
        private decimal impSpeImb = 0;

        /// <summary>Ammontare delle spese speciali incasso</summary>
        [DataProperty(FromSchemaVersion = 18)]
        public virtual decimal ImpSpeInc { get { return this.impSpeInc; } set { SetAndNotifyIfChanged(ref this.impSpeInc, value); } }
        private decimal impSpeInc = 0;

        /// <summary>
        /// Somma spese speciali (analitico vedi: ImpSpeInc e ImpSpeImb)
        /// </summary>
        [DataProperty(FromSchemaVersion = 18)]
        public virtual decimal TotImpSpese { get { return this.totImpSpese; } set { SetAndNotifyIfChanged(ref this.totImpSpese, value); } }
        private decimal totImpSpese = 0;

        /// <summary>
        /// Somma di tutta la merce (imponibile + iva + spese accessorie)
        /// </summary>
        [DataProperty(FromSchemaVersion = 18)]
        public virtual decimal TotImpMerce { get { return this.totImpMerce; } set { SetAndNotifyIfChanged(ref this.totImpMerce, value); } }
        private decimal totImpMerce = 0;

        /// <summary>
        /// Totale documento, pari alla somma tra TotImp e TotIva.
        /// </summary>
        [DataProperty]
        public virtual decimal Totale { get { return this.totale; } set { SetAndNotifyIfChanged(ref this.totale, value); } }
        private decimal totale = 0;

        /// <summary>
        /// Ammontare totale dei colli di spedizione.
        /// </summary>
        [DataProperty]
        public virtual int TotColli { get { return this.totColli; } set { SetAndNotifyIfChanged(ref this.totColli, value); } }
        private int totColli = 0;

        /// <summary>
        /// Margine operativo totale.
        /// </summary>
        [DataProperty]
        public virtual decimal TotMarOp { get { return this.totMarOp; } set { SetAndNotifyIfChanged(ref this.totMarOp, value); } }
        private decimal totMarOp = 0;

        /// <summary>
        /// Ammontare totale del primo sconto.
        /// </summary>
        [DataProperty]
        public virtual decimal Sco1 { get { return this.sco1; } set { SetAndNotifyIfChanged(ref this.sco1, value); } }
        private decimal sco1 = 0;

        /// <summary>
        /// Ammontare totale del secondo sconto.
        /// </summary>
        [DataProperty]
        public virtual decimal Sco2 { get { return this.sco2; } set { SetAndNotifyIfChanged(ref this.sco2, value); } }
        private decimal sco2 = 0;

        /// <summary>
        /// Ammontare totale dello sconto su commissione
        /// </summary>
        [DataProperty]
        public virtual decimal ScoComm { get { return this.scoComm; } set { SetAndNotifyIfChanged(ref this.scoComm, value); } }
        private decimal scoComm = 0;

        /// <summary>
        /// Codice pagamento.
        /// </summary>
        [DataProperty]
        public virtual string CodPag { get { return this.codPag; } set { SetAndNotifyIfChanged(ref this.codPag, value); } }
        private string codPag = "";

        /// <summary>
        /// Percentuale di sconto pagamento.
        /// </summary>
        [DataProperty]
        public virtual decimal ScoPag { get { return this.scoPag; } set { SetAndNotifyIfChanged(ref this.scoPag, value); } }
        private decimal scoPag = 0M;

        /// <summary>Stato della sincronizzazione del documento.</summary>
        [DataProperty]
        public virtual byte SyncSta { get { return this.syncSta; } set { SetAndNotifyIfChanged(ref this.syncSta, value); } }
        private byte syncSta = 0;

        /// <summary>Flag per la disattivazione della sincronizzazione del documento.</summary>
        [DataProperty]
        public virtual bool SyncDis { get { return this.syncDis; } set { SetAndNotifyIfChanged(ref this.syncDis, value); } }
        private bool syncDis = false;

        /// <summary>
        /// Uuid unico per la sincronizzazione del documento
        /// </summary>
        [DataProperty]
        public virtual string SyncUid { get { return this.syncUid; } set { SetAndNotifyIfChanged(ref this.syncUid, value); } }
        private string syncUid = "";

        /// <summary>
        /// Id Agente.
        /// </summary>
        [DataProperty]
        public virtual string CodAge { get { return this.codAge; } set { SetAndNotifyIfChanged(ref this.codAge, value); } }
        private string codAge = "";

        /// <summary>
        /// Data consegna documento.
        /// </summary>
        [DataProperty]
        public virtual DateTime DataCons { get { return this.dataCons; } set { SetAndNotifyIfChanged(ref this.dataCons, value); } }
        private DateTime dataCons = SqlLiterals.SqlDateMin;

        /// <summary>
        /// UUID documento replicabile
        /// </summary>
        [DataProperty]
        public virtual string ReplUid { get { return replUid; } protected set { replUid = value; } }
        private string replUid = null;

        /// <summary>
        /// Riferimento del documento esterno. 
        /// </summary>
        [DataProperty(FromSchemaVersion = 1)]
        public virtual string RifDocEst { get { return rifDocEst; }
            set {
                // Null becomes empty, and anything longer than 50 characters is cut to its first
                // 50 before being stored, so the property never holds more than 50 characters.
                var v = value ?? "";
                if (v.Length > 50)
                    v = v.Substring(0, 50);

                SetAndNotifyIfChanged(ref this.rifDocEst, v); 
            } }
        private string rifDocEst = "";

        /// <summary>
        /// Dati di budget
        /// </summary>
        [DataProperty]
        public virtual string CodBudget { get { return this.codBudget; } set { SetAndNotifyIfChanged(ref this.codBudget, value); } }
        private string codBudget = "";
        public decimal BudgetTot { get { return this.budgetTot; } }
        /// <summary>
        /// The stored residual is corrected by the change in gifts since loading: residual 100,
        /// original TotOmag 30 and current 50 gives 80.
        /// </summary>
        public decimal BudgetResiduo { get { return this.budgetResiduo + this.OriginalValue.TotOmag - this.TotOmag; } }


        /// <summary>
        /// Flag nessuna evasione possibile. Documento in stato bozza.
        /// </summary>
        [DataProperty(FromSchemaVersion = 7)]
        public virtual bool Bozza { get { return this.bozza; } set { SetAndNotifyIfChanged(ref this.bozza, value); } }
        private bool bozza = false;

        /// <summary>
        /// Firma. Tipo : Img
        /// </summary>
        [DataProperty(FromSchemaVersion = 7)]
        public virtual byte[] Firma { get { return this.firma; } set { SetAndNotifyIfChanged(ref this.firma, value); } }
        private byte[] firma = null;
        /// <summary>
        /// Rappresenta la descrizione del tipo di spedizione.
        /// </summary>
        public string DesSped
        {
            get
            {
                // Any code outside the DesSpeds table, 3 or higher, shows as N/A; codSped is a
                // byte, so the lower bound always holds.
                if (codSped >= 0 && codSped < DesSpeds.Length)
                {
                    return DesSpeds[codSped];
                }
                else
                {
                    return "N/A";
                }
            }
        }

        /// <summary>
        /// Somma incassi in sospeso.
        /// </summary>
        public virtual decimal ImpPagSosp
        {
            get { return this.impPagSosp; }
            set { SetAndNotifyIfChanged(ref this.impPagSosp, value); }
        }

        private decimal impPagSosp = 0;

        public decimal TotImpPag { get { return ImpPag + ImpPagSosp; } }

        /// <summary>
        /// Ammontare documento evaso.
        /// </summary>
        public decimal TotEvas { get; protected set; }

        [DataProperty(FromSchemaVersion = 23)]
        public virtual int IdTurno { get { return this.idTurno; } set { SetAndNotifyIfChanged(ref this.idTurno, value); } }

        [DataProperty(FromSchemaVersion = 23)]
        public virtual int CicloXE { get { return this.cicloXE; } set { SetAndNotifyIfChanged(ref this.cicloXE, value); } }

        /// <summary>Indica se il documento è già stato evaso.</summary>
        public virtual bool IsEvas
        {
            // Evaded only when Evas is "S" in either case; an empty or any other value counts as
            // not evaded.
            get { return string.Compare(this.Evas, "S", true) == 0; }
        }

        /// <summary>
        /// Indica se il documento è già stato inviato o meno.
        /// </summary>
        public bool IsSent
        {
            // Only state 1 counts as not sent, so the default state 0 already reads as sent.
            get { return syncSta != 1; }
        }

        /// <summary>
        /// Indica se il documento è bloccato per la modifica in tab documenti.
        /// </summary>
        public virtual bool Bloccato
        {
            get
            {
                return isBlocked.Value;
            }
        }

        public string MessaggioBlocco { get; protected set; }

        public virtual IEnumerable<ValidationIssue> GetValidationIssuesCliente()
        {
            return Enumerable.Empty<ValidationIssue>();
        }

        /// <summary>
        /// Indica se l'istanza corrente è uguale all'oggetto specificato.
        /// </summary>
        /// <param name="obj">L'oggetto da confrontare con l'istanza corrente.</param>
        public override bool Equals(object obj)
        {
            // Only DocTes instances can compare equal; a plain DocTesEntity passed in yields
            // false, and equality then rests on the key alone.
            DocTes o = (obj as DocTes);
            if (o == null) return false;
            return this.key.Equals(o.Key);
        }

        /// <summary>
        /// Restituisce il codice hash per l'istanza corrente.
        /// </summary>
        public override int GetHashCode()
        {
            // Delegates to the key's cached hash, so the key must not change once the entity is in
            // a hashed collection.
            return this.key.GetHashCode();
        }

        public static readonly string[] DesSpeds = 
        {
            "Mittente",
            "Destinatario",
            "Vettore",
        };

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Keeps TotImpNetto bindings in step with the two fields it is computed from.
            if (e.PropertyName == "TotImp" || e.PropertyName == "TotOmag")
            {
                NotifyPropertyChanged(() => TotImpNetto);
            }
        }
    }
}
