using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Specialized;
using One.Core.Data;
using One.Common.Constants;
using One.Repositories;
using System.Linq;
using BriraRa.Repositories;
using BriraRa.Constants;
using LorleTec.Foundations;
namespace BriraRa.Entities
{
    /// <summary>
    /// Entity che rappresenta una riga di documento.
    /// </summary>
    public class DocRig : DocRigEntity, IOriginalValues<DocRig>
    {
        #region Private Fields
        /// <summary>
        /// Both OriginalValue implementations share this instance. It is created on first use as a
        /// blank row with the same document and key.
        /// </summary>
        private DocRig originalValue;
        /// <summary>
        /// Lunghezza massima del campo Des.
        /// </summary>
        public const int DesMaxLength = 255;

        /// <summary>
        /// Lunghezza massima del campo DesAna.
        /// </summary>
        public const int DesAnaMaxLength = 150;

        private Documento doc;
        private Articolo articolo;
        private TbCauMag tbCauMag;

        private ObservableCollection<DocRigDet> docRigDets;

        private decimal impLordo;
        private decimal totQtaMagRigDet;

        private HasOneRelation<Promo> promoRelation;

        /// <summary>
        /// This is the price and discounts last written by PropPrezzoSconti. A new proposal
        /// overwrites the row only when the price list differs from this snapshot or Prz is zero.
        /// </summary>
        private decimal lastListPrz, lastListSco1, lastListSco2, lastListSco3, lastListSco4, lastListSco5, lastListSco6;
        #endregion

        #region Protected Fields
        /// <summary>
        /// Elenco delle righe dettaglio eliminate.
        /// </summary>
        protected List<DocRigDet> deletedDetRows;
        #endregion
        #region Public Properties
        /// <summary>
        /// Il tipo di riassortimento per la generazione documenti.
        /// </summary>
        public TipiRiass TipoRiass { get; set; }
        #endregion
        #region Public Events
        /// <summary>
        /// Evento di notifica di un messaggio all'utente.
        /// </summary>
        public event OnUserMessage UserMessage;

        /// <summary>
        /// Evento di notifica di variazione di un campo.
        /// </summary>
        public event OnFieldChanged FieldChanged;

        /// <summary>
        /// Evento di notifica di avvenuta modifica di qualunque campo 
        /// influente nel calcolo dei prezzi.
        /// </summary>
        public event EventHandler RowValueChangedEvent;

        /// <summary>
        /// Evento di notifica di avvenuta modifica dell'importo di riga.
        /// </summary>
        public event EventHandler RowImpChangedEvent;
        #endregion

        #region Costruttori

        /// <summary>
        /// Inizializza una nuova istanza e la associa al documento specificato.
        /// </summary>
        public DocRig(Documento doc)
            : this(doc, new DocRigKey())
        {
        }

        /// <summary>
        /// This is the SubRiga the next new detail gets. It is kept above every SubRiga in
        /// DocRigDets.
        /// </summary>
        private int countSubRiga = 1;
        /// <summary>
        /// Inizializza una nuova istanza e la associa al documento specificato.
        /// </summary>
        public DocRig(Documento doc, DocRigKey key)
            : base(key)
        {
            // Article and causale start as empty entities on the row's storage. The collection is
            // created here, so DocRigDets is never null after construction.
            this.articolo = new Articolo();
            this.articolo.BindTo(this.storage);
            this.tbCauMag = new TbCauMag();
            this.tbCauMag.BindTo(this.storage);
            this.TipoRiass = TipiRiass.Default;
            this.doc = doc;
            if (this.DocRigDets == null)
            {
                this.DocRigDets = new ObservableCollection<DocRigDet>();
            }
        }

        /// <summary>
        /// Termina l'inizializzazione del contenuto dell'istanza corrente.
        /// </summary>
        public override void EndInit()
        {
            // This runs while initCounter is still 1, before base.EndInit. The next sub-row number
            // is rebuilt from the loaded details as the highest SubRiga plus one. For example,
            // details 1, 2 and 5 give 6, and no details give 1.
            if (this.initCounter == 1)
            {
                var mSubRiga = 0;
                this.countSubRiga = 0;
                if (this.docRigDets != null)
                {
                    foreach (var det in this.docRigDets)
                    {
                        if (det.Key.SubRiga > mSubRiga)
                        {
                            mSubRiga = det.Key.SubRiga;
                        }
                    }
                }
                this.countSubRiga = mSubRiga + 1;
            }

            base.EndInit();

            // Once initialization has finished, amounts and the detail total are derived from the
            // loaded values. The property setters skipped this work while Initializing was true.
            if (this.initCounter == 0)
            {
                this.CalcolaImp();
                // Aggiorno proprietà TotQtaMagRigDet  
                this.TotQtaMagRigDet = this.GetTotQtaMagRigDet();

                if (this.DocRigDets == null)
                {
                    this.DocRigDets = new ObservableCollection<DocRigDet>();
                }
            }
        }

        #endregion
        #region Metodi

        /// <summary>
        /// Predispone l'entity per subire una operazione di salvataggio su storage.
        /// </summary>
        /// <param name="storage"></param>
        public override void SaveCompleted(ILocalStorage storage)
        {
            // After a save, deleted details are already gone from storage and must not be applied
            // again.
            if (this.deletedDetRows != null)
            {
                this.deletedDetRows.Clear();
            }
            if (this.DocRigDets != null)
            {
                foreach (var det in this.DocRigDets)
                {
                    det.SaveCompleted(storage);
                }
            }
            base.SaveCompleted(storage);
        }

        /// <summary>
        /// Predispone l'entity per subire una operazione di cancellazione su storage.
        /// </summary>
        public override void DeleteCompleted(ILocalStorage storage)
        {
            if (this.deletedDetRows != null)
            {
                this.deletedDetRows.Clear();
            }
            if (this.DocRigDets != null)
            {
                foreach (var det in this.DocRigDets)
                {
                    det.DeleteCompleted(storage);
                }
            }
            base.DeleteCompleted(storage);
        }
        #endregion
        #region Proprietà

        /// <summary>
        /// Restituisce una istanza di <see cref="Articolo"/> relativamente ai valori
        /// dell'istanza corrente.
        /// </summary>
        public Articolo Articolo
        {
            get { return this.articolo; }
        }

        /// <summary>
        /// Restituisce il documento padre della riga.
        /// </summary>
        public Documento Documento
        {
            get { return this.doc; }
        }

        /// <summary>
        /// Elenco righe dettaglio
        /// </summary>
        public ObservableCollection<DocRigDet> DocRigDets
        {
            get { return this.docRigDets; }
            private set
            {
                if (this.docRigDets != value)
                {
                    if (this.docRigDets != null)
                    {
                        // The handler is moved from the old collection to the new one, so events
                        // from a replaced collection stop updating this row.
                        this.docRigDets.CollectionChanged -= new NotifyCollectionChangedEventHandler(DocRigDets_CollectionChanged);
                    }

                    // Azzero l'elenco delle righe eliminate.
                    this.deletedDetRows = new List<DocRigDet>();
                    this.docRigDets = value;
                    if (this.docRigDets != null)
                    {
                        this.docRigDets.CollectionChanged += new NotifyCollectionChangedEventHandler(DocRigDets_CollectionChanged);
                    }
                }
            }
        }

        /// <summary>
        /// Somma quantità in unità di misura magazzino valorizzate nelle righe dettaglio di questa riga.
        /// </summary>
        public decimal TotQtaMagRigDet
        {
            get { return this.totQtaMagRigDet; }
            set { this.SetAndNotifyIfChanged(ref this.totQtaMagRigDet, value); }
        }

        /// <summary>
        /// [Interface IOriginalValues<DocRig>.OriginalValue]
        /// </summary>
        public override DocRigEntity OriginalValue
        {
            get
            {
                // The first read creates the instance, and later reads return the same object.
                if (this.originalValue == null)
                {
                    this.originalValue = new DocRig(this.doc, this.key);
                }
                return this.originalValue;
            }
        }

        /// <summary>
        /// [Interface IOriginalValues<DocRig>.OriginalValue]
        /// </summary>
        DocRig IOriginalValues<DocRig>.OriginalValue
        {
            get
            {
                if (this.originalValue == null)
                {
                    this.originalValue = new DocRig(this.doc, this.key);
                }
                return this.originalValue;
            }
        }
        /// <summary>
        /// Gestisce le operazioni da eseguire al variare della collection (Add/Remove)
        /// delle righe dettaglio.
        /// </summary>
        private void DocRigDets_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (DocRigDet item in e.NewItems)
                    {
                        AttachDocRigDetEvents(item);
                    }

                    TotQtaMagRigDet = this.GetTotQtaMagRigDet();
                    break;
                // For a move, NewItems and OldItems hold the same items. Attaching and then
                // detaching leaves each item with the single handler it already had.
                case NotifyCollectionChangedAction.Move:
                    foreach (DocRigDet item in e.NewItems)
                    {
                        AttachDocRigDetEvents(item);
                    }

                    // Detach old items.
                    foreach (DocRigDet item in e.OldItems)
                    {
                        DetachDocRigDetEvents(item);
                    }

                    TotQtaMagRigDet = this.GetTotQtaMagRigDet();
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Removed details are kept until SaveCompleted or DeleteCompleted. CopyTo and
                    // GetChangedRows use them to delete the rows from the target.
                    foreach (DocRigDet item in e.OldItems)
                    {
                        DetachDocRigDetEvents(item);

                        // Memorizzo la riga eliminata nella lista righe cancellate.
                        this.deletedDetRows.Add(item);
                    }

                    TotQtaMagRigDet = this.GetTotQtaMagRigDet();
                    break;
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Reset:
                    // Attualmente non gestiti.
                    TotQtaMagRigDet = this.GetTotQtaMagRigDet();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Restiutisce l'insieme di righe dettaglio modificate.
        /// </summary>
        public virtual IEnumerable<DocRigDet> GetChangedRows(ChangeTypes changeType)
        {
            // Only Deleted is supported. All, None and any other value throw
            // NotSupportedException.
            switch (changeType)
            {
                case ChangeTypes.Deleted:
                    return this.deletedDetRows;
                case ChangeTypes.All:
                case ChangeTypes.None:
                default:
                    throw new NotSupportedException("Attualmente è supportato il solo flag ChangeTypes.Deleted");
            }
        }

        private void DetachDocRigDetEvents(DocRigDet det)
        {
            if (det == null)
            {
                return;
            }

            det.PropertyChanged -= new PropertyChangedEventHandler(Det_PropertyChanged);
        }

        private void AttachDocRigDetEvents(DocRigDet det)
        {
            if (det == null)
            {
                return;
            }

            det.PropertyChanged += new PropertyChangedEventHandler(Det_PropertyChanged);
        }

        private void Det_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only QtaMag affects TotQtaMagRigDet. Other detail changes are ignored.
            if (e.PropertyName == "QtaMag")
            {
                this.TotQtaMagRigDet = this.GetTotQtaMagRigDet();
            }
        }

        /// <summary>
        /// Somma quantità in unità di misura magazzino valorizzate nelle righe dettaglio di questa riga.
        /// </summary>
        public decimal GetTotQtaMagRigDet()
        {
            decimal ret = 0;
            if (this.docRigDets != null)
            {
                foreach (DocRigDet item in this.docRigDets)
                {
                    ret += item.QtaMag;
                }
            }

            return ret;
        }

        /// <summary>
        /// Somma quantità in unità di misura documento valorizzate nelle righe dettaglio di questa riga.
        /// </summary>
        public decimal GetTotQtaDocRigDet()
        {
            decimal ret = 0;
            if (this.docRigDets != null)
            {
                foreach (DocRigDet item in this.docRigDets)
                {
                    ret += item.Qta;
                }
            }

            return ret;
        }

        /// <summary>
        /// Causale magazzino della riga.
        /// </summary>
        public TbCauMag TbCauMag
        {
            get { return this.tbCauMag; }
        }

        /// <summary>
        /// Promozione associata alla riga.
        /// </summary>
        public Promo Promo
        {
            get
            {
                return promoRelation.Value;
            }
        }

        /// <summary>
        /// Gestisce le azioni da intraprendere al variare del codice articolo.
        /// </summary>
        public override string CodArt
        {
            get { return base.CodArt; }
            set
            {
                // String.Compare here is case-sensitive, so a change of case alone counts as a new
                // code.
                if (String.Compare(value, base.CodArt) != 0)
                {
                    // Modificare il codice articolo.
                    base.CodArt = value;

                    // Durante l'inizializzazione non esegue le operazioni.
                    if (this.Initializing)
                    {
                        if (!string.IsNullOrEmpty(this.CodArt))
                        {
                            // Carico i dati relativi all'articolo
                            this.articolo = this.doc.ArticoliRepository.Read(new ArticoloKey(this.Key.Az, this.CodArt));
                            // During initialization only the article is loaded and its code
                            // normalized. Descriptions, units and prices come from the stored row.
                            if (articolo.Exists)
                            {
                                base.CodArt = articolo.Key.Cod;
                            }
                        }
                    }
                    else
                   {
                        this.articolo = this.doc.ArticoliRepository.Read(new ArticoloKey(this.Key.Az, this.CodArt));
                        if (this.articolo.Exists)
                        {
                            // Normalizzo il codice articolo.
                            base.CodArt = this.articolo.Key.Cod;

                            //A motivo del fatto che le descrizioni possono essere 
                            //di lunghezza diversa e qui non accetta le descrizioni lunghe
                            //aggiungo il controllo per non generare eccezzioni
                            if ((this.articolo.Des ?? "").Length>DocRig.DesMaxLength)
                            {
                                this.DesArt = this.articolo.Des.Substring(0, DesMaxLength);
                            }
                            else
                            {
                                this.DesArt = this.articolo.Des;
                            }

                            if ((this.articolo.DesAna ?? "").Length > DocRig.DesAnaMaxLength)
                            {
                                this.DesAna = this.articolo.DesAna.Substring(0, DesAnaMaxLength);
                            }
                            else
                            {
                                this.DesAna = this.articolo.DesAna;
                            }


                            if (this.FieldChanged != null)
                            {
                                this.FieldChanged.Invoke("DesArt", this.DesArt);
                            }

                            // Article data is proposed unless the check returns Bloccante.
                            // Messages raised by CheckArticolo reach the user either way.
                            if (CheckArticolo() != FlagValidate.Bloccante)
                            {
                                this.PropDatiArticolo();
                            }
                        }
                        else
                        {
                            // Articolo non trovato.
                            this.DesArt = "<INESISTENTE>";
                            this.DesAna = "";

                            if (this.FieldChanged != null)
                            {
                                this.FieldChanged.Invoke("DesArt", this.DesArt);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cambiamento progressivo documento.
        /// </summary>
        /// <param name="newDocNr"></param>
        public void ChangeDocNr(int newDocNr)
        {
            // Cambio numero documento
            this.key.Nr = newDocNr;

            // Chiamo il metodo di cambio numero documento su tutte le righe dettaglio.
            foreach (DocRigDet item in this.docRigDets)
            {
                item.ChangeDocNr(newDocNr);
            }
        }

        private void PropDatiArticolo()
        {
            this.DepAli = this.articolo.DepAli;
            if (Application.Current.Options.PropUmPrinc == 0)
            {
                // CodUm is written through base to skip the CodUm setter, which would reset the
                // quantity. When PropUmPrinc is 0, the sales unit is used if it is not blank,
                // otherwise the stock unit.
                base.CodUm = articolo.CodUmVen.Trim() != "" ? articolo.CodUmVen : articolo.CodUm;
            }
            else
            {
                base.CodUm = articolo.CodUm;
            }
            this.CodUmMag = this.articolo.CodUm;

            this.PropCodIva();
            
            //Se è la prima volta che metto un articolo di questa riga metti 1
            //Se non è la prima volta mettimi la quantità ed il totale della merce che c'è
            if (this.doc.PropDefQta)
            {
                // Qta is first cleared through base and then set through the property. The setter
                // then always sees a change, so QtaMag, the customer unit and the price are
                // recomputed even when the quantity was already 1.
                decimal qta = this.Qta == 0 ? 1 : this.Qta;
                base.Qta = 0;
                this.Qta = qta;
            }
            else
            {
                this.Qta = 0;
            }

            // Se attivo il flag di proposizione magazzino per articoli a giacenza 
            // presi dalla lista piena.
            if (this.doc.TbMagsAnag != null && this.doc.TbMagsAnag.Count > 0)
            {
                bool propedMagAnag = false;
                // Returns and unsold causali skip the stock-based choice. Otherwise the first
                // warehouse in TbMagsAnag whose loaded quantity (qtaCar) covers QtaMag is chosen.
                // Because of the order of this loop, the list order decides ties.
                if (!(this.tbCauMag?.ResoInvend ?? false))
                {
                    ProgrMagRepository repository = new ProgrMagRepository((OneStorage)this.storage);
                    foreach (TbMag item in this.doc.TbMagsAnag)
                    {
                        decimal qtaCar, qtaScar, qtaGiac, valGiac;
                        if (repository.GetEsisMag(item.Key.Az, item.Key.Cod, this.CodArt, out qtaCar, out qtaScar, out qtaGiac, out valGiac) && qtaCar >= this.QtaMag)
                        {
                            this.CodMag = item.Key.Cod;
                            propedMagAnag = true;
                            break;
                        }
                        
                    }
                }

                // If no listed warehouse qualifies, the default chain in ProponiCodMag is used.
                // When TbMagsAnag is empty, CodMag is not touched here.
                if (!propedMagAnag)
                {
                    // Proponi magazzino predefinito
                    this.CodMag = this.ProponiCodMag();
                }
            }

            // Listeners are told that price-relevant fields changed, even when no warehouse was
            // proposed.
            this.OnRowValueChanged();
        }

        private void PropCodIva()
        {
            // The customer's VAT code wins unless it is blank or "0". In that case the article's
            // code is used.
            if (this.doc.Anag.CodIva.Trim() != "" && this.doc.Anag.CodIva.Trim() != "0")
            {
                this.CodIva = this.doc.Anag.CodIva;
            }
            else
            {
                this.CodIva = this.articolo.CodIva;
            }
        }

        /// <summary>
        /// Gestisce le azioni da intraprendere al variare della unità di misura 
        /// della quantità.
        /// </summary>
        public override string CodUm
        {
            get { return base.CodUm; }
            set
            {
                if (value != base.CodUm)
                {
                    // Modificare la um documento.
                    base.CodUm = value;

                    // Durante l'inizializzazione non esegue le operazioni.
                    if (!this.Initializing)
                    {
                        // Going through the Qta setter recomputes QtaMag and the price for the new
                        // unit, unless CanChangeQta refuses zero.
                        this.Qta = 0;   // Al variare della UM azzero la quantità.
                    }
                }
            }
        }

        /// <summary>
        /// Gestisce le azioni da intraprendere al variare della unità di misura 
        /// del prezzo
        /// </summary>
        public override string CodUmPrz
        {
            get { return base.CodUmPrz; }
            set
            {
                if (this.CodUmPrz != value)
                {
                    // Modificare la uminpr della riga.
                    base.CodUmPrz = value;

                    // Durante l'inizializzazione non esegue le operazioni.
                    if (!this.Initializing)
                    {
                        // A new price unit can select another price list entry, so the price is
                        // proposed again.
                        this.PropPrezzoSconti();
                    }
                }
            }
        }

        /// <summary>
        /// Gestisce le azioni da intraprendere al variare della quantità della riga.
        /// </summary>
        public override decimal Qta
        {
            get { return base.Qta; }
            set
            {
                if (value != base.Qta)
                {
                    // A refused quantity is not stored. The notification makes bound views read
                    // back the old value.
                    if (this.CanChangeQta(value))
                    {
                        // Modificare la qta documento.
                        base.Qta = value;

                        // Durante l'inizializzazione non esegue le operazioni.
                        if (!this.Initializing)
                        {
                            // QtaMag is written through base so its setter does not convert back
                            // into Qta. The value -1 is passed as the decimal count when the
                            // document options are missing.
                            base.QtaMag = ArticoloUm.ConvertToUm1(this.key.Az, this.CodArt, this.CodUmMag, this.CodUm, this.Qta, this.QtaMag, this.Documento?.Options?.DefaultQtyNrDec ?? -1);
                            this.ConvertQtaToAnag();
                            this.PropPrezzoSconti();
                        }
                    }
                    else
                    {
                        NotifyPropertyChanged(() => this.Qta);
                    }
                }
            }
        }

        internal bool CanChangeQta(decimal newQta)
        {
            if (this.Initializing || string.IsNullOrEmpty(this.PromoCod))
                return true;
            // Kit promos allow any quantity. Other promos refuse a quantity below the QtaMag of
            // their promo row. The rule is bypassed during initialization and on rows without
            // PromoCod.
            switch(this.Promo.Tipo)
            {
                case TipiPromo.Kit:
                    return true;
                default:
                    var promoRig = new PromoRigRepository((OneStorage)storage).Read(new PromoRigKey(this.Promo.Key.Az, this.Promo.Key.Cod, this.PromoRiga));
                    return newQta >= promoRig.QtaMag;
            }
        }

        /// <summary>
        /// Gestisce le azioni da intraprendere al variare della quantità 
        /// in unità di misura magazzino.
        /// </summary>
        public override decimal QtaMag
        {
            get { return base.QtaMag; }
            set
            {
                if (value != base.QtaMag)
                {
                    // Modifico qta magazzino
                    base.QtaMag = value;

                    // Durante l'inizializzazione non esegue le operazioni.
                    if (!this.Initializing)
                    {
                        // Only when CalcFormulaInv is 0 does a warehouse quantity drive the
                        // document quantity and the price. Otherwise Qta and the price stay as
                        // they were, and only the customer unit is refreshed.
                        if (Application.Current.Options.CalcFormulaInv == 0)
                        {
                            // Qta is written through base, so CanChangeQta and the Qta setter's
                            // repricing are bypassed here. The repricing is done explicitly on the
                            // next line.
                            base.Qta = ArticoloUm.ConvertToUm2(this.key.Az, this.CodArt, this.CodUm, this.CodUmMag, this.QtaMag, this.Qta, this.Documento?.Options?.DefaultQtyNrDec ?? -1);
                            this.PropPrezzoSconti();
                        }
                        this.ConvertQtaToAnag();
                    }
                }
            }
        }

        private void ConvertQtaToAnag()
        {
            // Calcolo qta in um.an (un.misura articolo anagrafica.
            string codUmAnag = "";
            decimal qtaAnag = 0;

            // When the customer has no unit type, or the conversion fails, the customer unit and
            // quantity mirror the document unit and quantity.
            if (this.doc.Anag.TipoUm != 0)
            {
                if (ArticoloUm.ConvertToUmAnag(this.Key.Az, this.CodArt, this.doc.Anag.TipoUm, this.QtaMag, this.Documento?.Options?.DefaultQtyNrDec ?? -1, out codUmAnag, out qtaAnag))
                {
                    this.CodUmAnag = codUmAnag;
                    this.QtaAnag = qtaAnag;
                }
                else
                {
                    this.CodUmAnag = this.CodUm;
                    this.QtaAnag = this.Qta;
                }
            }
            else
            {
                this.CodUmAnag = this.CodUm;
                this.QtaAnag = this.Qta;
            }
        }

        private void PropPrezzoSconti()
        {

            try
            {
                decimal przList = 0;
                decimal sco1 = 0;
                decimal sco2 = 0;
                decimal sco3 = 0;
                decimal sco4 = 0;
                decimal sco5 = 0;
                decimal sco6 = 0;
                bool isNetto = false;
                decimal prov1 = 0;   // Valore della percentuale di provvigione da contesto agente.
                decimal provVal1 = 0;   // Valore della provvigione in euro fisso da contesto agente.
                decimal totProv1 = 0;   // Provvigione calcolata.
                // Utilizzo questa unità di misura se esiste un listino sulla CodUmPrz documento.
                string um = this.CodUmPrz;
                bool appoggioValCalcoli = false; // appoggio per mantenere in memoria calcoli listini

                // Se sono su una riga promozionale non propongo i prezzi al cambiamento della quantità.
                if (!this.IsPromoRow)
                {
                    if (Application.Current.Options.GestKit == 0 || this.articolo.GesKit != 1)
                    {
                        decimal qtaMag = this.QtaMag;
                        Listino list = this.doc.ListiniRepository.Get(this.CodList, um, this.Documento.Anag, this.Articolo, this.doc.Data, qtaMag, (TipiOmag)this.TipoOmag, true);

                        // When no price list exists for the price unit, the lookup is retried in
                        // the warehouse unit. Setting CodUmPrz runs this method again through its
                        // setter, and the return stops the current run from writing a stale
                        // result. The retry ends once um equals CodUmMag (case-insensitive). It is
                        // skipped when QtaMag is zero.
                        if (qtaMag != 0 && !list.Exists && String.Compare(um, this.CodUmMag, true) != 0)
                        {   //se non ho trovato un listino per quella unità di misura riprovo con la um magazzino
                            this.CodUmPrz = this.CodUmMag;
                            return;
                        }
                        PrzList = list.Prz;
                        przList = list.Prz;  // Prendo prezzo e percentuali dalla query.
                        isNetto = list.Netto;
                        // When the causale has ValResoCli "-", the proposed price is made
                        // negative. PrzList keeps the unsigned list price.
                        if (przList != 0 && tbCauMag.ValResoCli == "-")
                        {
                            przList = -Math.Abs(przList);
                        }
                        // Discounts and commission are proposed only for Normale and Omaggio rows.
                        // Other omaggio types keep zero discounts and commission.
                        if (this.TipoOmag == (byte)TipiOmag.Normale || this.TipoOmag == (byte)TipiOmag.Omaggio)
                        {
                            sco1 = list.Sco1;
                            sco2 = list.Sco2;
                            sco3 = list.Sco3;
                            sco4 = list.Sco4;
                            sco5 = list.Sco5;
                            sco6 = list.Sco6;

                            // Provvigioni
                            Provv.GetProvv(doc.CodAge, CodArt, doc.AnaTipo, doc.AnaCod, "", "", doc.Data, out prov1, out provVal1);

                        }
                        // Price and discounts are overwritten only when Prz is zero or the price
                        // list returns values that differ from the last proposal. A price typed by
                        // hand therefore survives a quantity change that hits the same price list.
                        // On promo rows and kit articles this flag stays false, so price and
                        // discounts are kept.
                        appoggioValCalcoli = this.Prz == decimal.Zero || lastListPrz != przList || lastListSco1 != sco1 || lastListSco2 != sco2 || lastListSco3 != sco3
                            ||lastListSco4 != sco4 || lastListSco5 != sco5 || lastListSco6 != sco6;
                    }
                }

                if (appoggioValCalcoli)
                {
                    lastListPrz =przList;
                    lastListSco1 = sco1;
                    lastListSco2 = sco2;
                    lastListSco3 = sco3;
                    lastListSco4 = sco4;
                    lastListSco5 = sco5;
                    lastListSco6 = sco6;

                    base.Prz = przList;

                    base.Sco1 = sco1;
                    base.Sco2 = sco2;
                    base.Sco3 = sco3;
                    base.Sco4 = sco4;
                    base.Sco5 = sco5;
                    base.Sco6 = sco6;

                    this.FlgPrzNetto = isNetto;

                    this.PrzNettoStd = this.PrzNetto;
                }
                // These assignments run on every path. On promo rows, kit articles and omaggio
                // types other than Normale and Omaggio, the commission inputs are reset to zero.
                this.Prov1 = prov1;
                this.ProvVal1 = provVal1;
                this.TotProv1 = totProv1;
                this.OnRowValueChanged(); // Notifica variazione campi rilevanti ai fini del calcolo del prezzo.

                // Imp must be set before the commission is recalculated, because CalcolaTotProv
                // reads this.Imp. Purchase cost comes last and depends only on QtaMag.
                decimal imp = this.CalcolaImp();
                this.Imp = imp;

                this.TotProv1 = this.CalcolaTotProv();

                this.ImpAcq = this.CalcolaImpAcq();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Gestisce le azioni da intraprendere al variare della tipologia di omaggio
        /// </summary>
        public override byte TipoOmag
        {
            get { return base.TipoOmag; }
            set
            {
                if (this.TipoOmag != value)
                {
                    // Modificare il tipo omaggio.
                    base.TipoOmag = value;

                    // Durante l'inizializzazione non esegue le operazioni.
                    if (!this.Initializing)
                    {
                        // The VAT code is proposed again only when switching to Normale. Other
                        // omaggio types keep the current code.
                        if (this.TipoOmag == (byte)TipiOmag.Normale)
                        {
                            this.PropCodIva(); // solo in normale
                        }

                        this.PropPrezzoSconti();
                    }
                }
            }
        }

        /// <summary>
        /// Gestisce le azioni da intraprendere al variare della causale magazzino
        /// </summary>
        public override string CodCau
        {
            get { return base.CodCau; }
            set
            {
                if (string.Compare(value, base.CodCau, true) != 0)
                {
                    // Modificare la causale magazzino.
                    base.CodCau = value;

                    // Aggiorno l'entity
                    this.tbCauMag = this.doc.TbCauMagRepository.Read(new TbCauMagKey(this.Key.Az, this.CodCau));

                    // Durante l'inizializzazione non esegue le operazioni.
                    if (!this.Initializing)
                    {
                        // Magazzino.
                        this.CodMag = this.ProponiCodMag();

                        // Causale contropartita.
                        string causaleContr = this.doc.CodCauContrPrec;
                        // A contra causale already carried by the document wins over the default
                        // of the causale.
                        if (string.IsNullOrEmpty(causaleContr) && !string.IsNullOrEmpty(this.CodCau))
                        {
                            causaleContr = this.tbCauMag.CodCauContr;
                        }
                        this.CodCauContr = causaleContr;

                        // The price sign follows the causale: a "-" ValResoCli forces it negative,
                        // and any other causale forces it positive. Base setters are used so the
                        // Prz setter does not run again, and Imp and TotProv1 are refreshed
                        // directly. For this reason no RowImpChanged is raised here, only
                        // RowValueChanged.
                        if (this.tbCauMag.ValResoCli == "-" && this.Prz != 0)
                        {
                            base.Prz = -Math.Abs(this.Prz);
                            base.Imp = this.CalcolaImp();
                            base.TotProv1 = this.CalcolaTotProv();
                        }
                        else if (this.Prz < 0 && this.Prz != 0)
                        {
                            base.Prz = Math.Abs(this.Prz);
                            base.Imp = this.CalcolaImp();
                            base.TotProv1 = this.CalcolaTotProv();
                        }

                        // The warehouse, contra causale and possibly the price sign changed, so
                        // price-dependent listeners are notified.
                        this.OnRowValueChanged();
                    }
                }
            }
        }

        private int ProponiCodMag()
        {
            int codMag = 0;
            // Returns and unsold causali first try the agent's unsold warehouse, then the profile
            // agent's. The first non-zero value in the chain below is kept.
            if (this.tbCauMag != null && this.tbCauMag.ResoInvend)
            {
                // Reso o invenduto.
                codMag = this.doc.TbAgente.CodMagInvend;
                if (codMag == 0)
                {
                    codMag = Application.Current.CurrentProfile.TbAgente.CodMagInvend;
                }
            }
            // Fallback order: previous warehouse of the document, document profile, document type,
            // document agent, profile agent. The result is 0 if all of them are empty.
            if (codMag == 0 && this.doc.CodMagPrec != 0)
            {   // Magazzino proposto nel documento se diverso da 0.
                codMag = this.doc.CodMagPrec;
            }
            if (codMag == 0)
            {   // Magazzino proposto dal tipo documento.
                codMag = this.doc.TbDocPro.CodMag;
            }
            if (codMag == 0)
            {   // Magazzino proposto dal tipo documento.
                codMag = this.doc.TbDocTipo.CodMag;
            }
            if (codMag == 0)
            {   // Magazzino proposto dall'agente del documento.
                codMag = this.doc.TbAgente.CodMag;
            }
            if (codMag == 0)
            {   // Magazzino proposto da profilo.
                codMag = Application.Current.CurrentProfile.TbAgente.CodMag;
            }
            return codMag;
        }

        /// <summary>
        /// Gestisce le azioni da intraprendere al variare del magazzino.
        /// </summary>
        public override int CodMag
        {
            get { return base.CodMag; }
            set
            {
                base.CodMag = value;
                // Metto in cache per articolo per non refetchare.
                if (this.articolo != null)
                    this.articolo.MagazEsi = this.CodMag;
            }
        }

        /// <summary>
        /// Gestisce le azioni da intraprendere al variare della causale magazzino di contropartita.
        /// </summary>
        public override string CodCauContr
        {
            get { return base.CodCauContr; }
            set
            {
                if (string.Compare(value, base.CodCauContr, true) != 0)
                {
                    // Modificare la causale magazzino di contropartita.
                    base.CodCauContr = value;

                    // Durante l'inizializzazione non esegue le operazioni.
                    if (!this.Initializing)
                    {
                        // Magazzino di contropartita.
                        int codMagContr = this.doc.CodMagContrPrec;
                        // The document's previous contra warehouse wins. Otherwise the lookup runs
                        // in this order: document profile, document type, causale. Zero means that
                        // none was found.
                        if (codMagContr == 0 && this.CodCauContr != string.Empty)
                        {
                            // Causale contr: dal tipo documento, dalla causale magazzino.
                            codMagContr = this.doc.TbDocPro.CodMagContr;
                            if (codMagContr == 0)
                            {
                                codMagContr = this.doc.TbDocTipo.CodMagContr;
                            }
                            if (codMagContr == 0)
                            {
                                codMagContr = this.tbCauMag.CodMagContr;
                            }
                        }
                        this.CodMagContr = codMagContr;

                        this.OnRowValueChanged();
                    }
                }
            }
        }
        /// <summary>
        /// Gestisce le azioni da intraprendere al variare del magazzino per la causale di contropartita.
        /// </summary>
        public override int CodMagContr
        {
            get { return base.CodMagContr; }
            set
            {
                base.CodMagContr = value;
            }
        }

        /// <summary>
        /// Gestisce le azioni da intraprendere al variare del codice del gruppo di consegna.
        /// </summary>
        public override string CodGCons
        {
            get { return base.CodGCons; }
            set
            {
                if (base.CodGCons != value)
                {
                    base.CodGCons = value;
                }
            }
        }

        /// <summary>
        /// Gestisce le azioni da intraprendere al variare della data di consegna.
        /// </summary>
        public override DateTime DataCons
        {
            get { return base.DataCons; }
            set
            {
                if (base.DataCons != value)
                {
                    base.DataCons = value;

                    // Nuovo
                    if (!this.doc.Exists || string.IsNullOrEmpty(this.CodGCons))
                    {
                        // Se il gruppo di consegna non è avvalorato da criterio di ricerca/ordine
                        // in RigheDocRepository, imposto il gruppo di consegna dalla testata.
                        this.CodGCons = this.doc.CodGCons;
                    }
                }
            }
        }

        /// <summary>
        /// Gestisce le azioni da intraprendere al variare del prezzo.
        /// </summary>
        public override decimal Prz
        {
            get { return base.Prz; }
            set
            {
                if (value != base.Prz)
                {
                    // Modifico valore del prezzo.
                    base.Prz = value;

                    // Durante l'inizializzazione non esegue le operazioni.
                    if (!this.Initializing)
                    {
                        // The sign is forced through base so this setter does not run again. Imp
                        // must precede TotProv1, because the commission reads Imp.
                        if (this.Prz != 0 && this.tbCauMag.ValResoCli == "-")
                        {
                            base.Prz = -Math.Abs(value);
                        }

                        decimal imp = this.CalcolaImp();
                        this.Imp = imp;

                        this.TotProv1 = this.CalcolaTotProv();
                    }
                }
            }
        }

        /// <summary>
        /// Gestisce le azioni da intraprendere al variare dello sconto 1.
        /// </summary>
        public override decimal Sco1
        {
            get { return base.Sco1; }
            set
            {
                if (value != base.Sco1)
                {
                    // Modificare sconto 1
                    base.Sco1 = value;

                    // Durante l'inizializzazione non esegue le operazioni.
                    if (!this.Initializing)
                    {
                        // Every discount change recomputes the amount first and the commission
                        // after, because the commission reads the new Imp.
                        decimal imp = this.CalcolaImp();
                        this.Imp = imp;

                        this.TotProv1 = this.CalcolaTotProv();
                    }
                }
            }
        }
        /// <summary>
        /// Gestisce le azioni da intraprendere al variare dello sconto 2.
        /// </summary>
        public override decimal Sco2
        {
            get { return base.Sco2; }
            set
            {
                if (value != base.Sco2)
                {
                    // Modificare sconto 2
                    base.Sco2 = value;

                    // Durante l'inizializzazione non esegue le operazioni.
                    if (!this.Initializing)
                    {
                        decimal imp = this.CalcolaImp();
                        this.Imp = imp;

                        this.TotProv1 = this.CalcolaTotProv();
                    }
                }
            }
        }

        /// <summary>
        /// Gestisce le azioni da intraprendere al variare dello sconto 3.
        /// </summary>
        public override decimal Sco3
        {
            get { return base.Sco3; }
            set
            {
                if (value != base.Sco3)
                {
                    // Modificare sconto 3
                    base.Sco3 = value;
                    // Durante l'inizializzazione non esegue le operazioni.
                    if (!this.Initializing)
                    {
                        decimal imp = this.CalcolaImp();
                        this.Imp = imp;

                        this.TotProv1 = this.CalcolaTotProv();
                    }
                }
            }
        }

        /// <summary>
        /// Gestisce le azioni da intraprendere al variare dello sconto 4.
        /// </summary>
        public override decimal Sco4
        {
            get { return base.Sco4; }
            set
            {
                if (value != base.Sco4)
                {
                    // Modificare sconto 4
                    base.Sco4 = value;
                    // Durante l'inizializzazione non esegue le operazioni.
                    if (!this.Initializing)
                    {
                        decimal imp = this.CalcolaImp();
                        this.Imp = imp;

                        this.TotProv1 = this.CalcolaTotProv();
                    }
                }
            }
        }

        /// <summary>
        /// Gestisce le azioni da intraprendere al variare dello sconto 5.
        /// </summary>
        public override decimal Sco5
        {
            get { return base.Sco5; }
            set
            {
                if (value != base.Sco5)
                {
                    // Modificare sconto 5
                    base.Sco5 = value;
                    // Durante l'inizializzazione non esegue le operazioni.
                    if (!this.Initializing)
                    {
                        decimal imp = this.CalcolaImp();
                        this.Imp = imp;

                        this.TotProv1 = this.CalcolaTotProv();
                    }
                }
            }
        }

        /// <summary>
        /// Gestisce le azioni da intraprendere al variare dello sconto 6.
        /// </summary>
        public override decimal Sco6
        {
            get { return base.Sco6; }
            set
            {
                if (value != base.Sco6)
                {
                    //Modificare sconto 6
                    base.Sco6 = value;
                    // Durante l'inizializzazione non esegue le operazioni.
                    if (!this.Initializing)
                    {
                        decimal imp = this.CalcolaImp();
                        this.Imp = imp;

                        this.TotProv1 = this.CalcolaTotProv();
                    }
                }
            }
        }

        /// <summary>
        /// Gestisce le azioni da intraprendere al variare dell'importo di riga.
        /// </summary>
        public override decimal Imp
        {
            get { return base.Imp; }
            set
            {
                if (this.Imp != value)
                {
                    base.Imp = value;

                    // Durante l'inizializzazione non esegue le operazioni.
                    if (!this.Initializing)
                    {
                        // Listeners hear about amount changes only outside initialization. Values
                        // loaded from storage raise nothing.
                        this.OnRowImpChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Imponibile precedente alla scontistica.
        /// </summary>
        public virtual decimal ImpLordo
        {
            get { return this.impLordo; }
            set { this.SetAndNotifyIfChanged(ref this.impLordo, value); }
        }

        /// <summary>
        /// Imponibile in base al costo articolo.
        /// </summary>
        public override decimal ImpAcq
        {
            get { return base.ImpAcq; }
            set
            {
                if (value != base.ImpAcq)
                {
                    base.ImpAcq = value;

                    // Durante l'inizializzazione non esegue le operazioni.
                    if (!this.Initializing)
                    {
                        // A change in purchase cost is reported through the same event as the line
                        // amount.
                        this.OnRowImpChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Gestisce le azioni da intraprendere al variare del codice cesto
        /// </summary>
        public override int AnaCodCes
        {
            get { return base.AnaCodCes; }
            set
            {
                if (value != base.AnaCodCes)
                {
                    // Modificare il codice cesto.
                    base.AnaCodCes = value;
                }
            }
        }

        /// <summary>
        /// Gestisce le azioni da intraprendere al variare del codice gruppo
        /// </summary>
        public override int AnaCodGrp
        {
            get { return base.AnaCodGrp; }
            set
            {
                if (value != base.AnaCodGrp)
                {
                    // Modificare il codice gruppo.
                    base.AnaCodGrp = value;
                }
            }
        }

        /// <summary>
        /// Gestisce le azioni da intraprendere al variare del codice di listino 
        /// </summary>
        public override string CodList
        {
            get
            {
                // An empty row price list falls back to the document's. Setting that same value
                // stores it on the row explicitly.
                if (String.IsNullOrEmpty(base.CodList))
                {
                    // Se non esiste un listino specifico restituisco il listino 
                    // standard dell'anagrafica.
                    return this.doc.CodList;
                }

                return base.CodList;
            }
            set
            {
                if (value != base.CodList)
                {
                    base.CodList = value;
                }
            }
        }

        #region Calcolo imponibile e Totali

        /// <summary>
        /// Calcola l'importo di riga applicando prima gli sconti di riga
        /// e poi quelli di testata.
        /// </summary>
        /// <returns>Importo di riga netto.</returns>
        private decimal CalcolaImp()
        {
            decimal imp = 0;
            decimal przNetto = 0;
            decimal impLordo = 0;
            decimal qtaPrz = 0;
            // The price unit is compared case-insensitively. Any price unit other than the
            // document unit is treated as the warehouse unit. For example, with Qta 2 boxes,
            // QtaMag 24 pieces and CodUmPrz equal to CodUmMag, the price applies to 24.
            if (String.Compare(CodUmPrz, CodUm, true) == 0)
            {		// um prezzo = um documento
                qtaPrz = Qta;
            }
            else
            {	// um prezzo = um magazzino
                qtaPrz = QtaMag;
            }

            CalcolaImp(doc.ScoComm, doc.Sco1, this.Prz, this.Sco1, this.Sco2, this.Sco3, this.Sco4, this.Sco5, this.Sco6, qtaPrz, out przNetto, out impLordo, out imp);

            // Aggiorno il dettaglio delle variabili di calcolo.
            this.PrzNetto = przNetto;
            this.ImpLordo = impLordo;

            return imp;
        }
        internal static void CalcolaImp(decimal docScoComm, decimal docSco1, decimal rigPrz, decimal rigSco1, decimal rigSco2, decimal rigSco3, decimal rigSco4, decimal rigSco5, decimal rigSco6, decimal rigQtaPrz, out decimal rigPrzNetto, out decimal rigImpLordo, out decimal rigImp)
        {
            // Line discounts are chained, not summed. Example: price 10, quantity 3, Sco1 10 and
            // Sco2 5 give 30 × 0.90 × 0.95 = 25.65. This value is rounded before the header
            // discounts are applied, so ImpLordo is always a rounded amount.
            decimal appValue = rigPrz * rigQtaPrz
                        * (100 - rigSco1) / 100
                        * (100 - rigSco2) / 100
                        * (100 - rigSco3) / 100
                        * (100 - rigSco4) / 100
                        * (100 - rigSco5) / 100
                        * (100 - rigSco6) / 100;

            appValue = appValue.MoneyRound();

            rigImpLordo = appValue;

            // Only the header ScoComm and Sco1 are applied here. With ScoComm 2, the 25.65 above
            // becomes 25.137 before MoneyRound.
            appValue = appValue
                        * (100 - docScoComm) / 100
                        * (100 - docSco1) / 100;

            rigImp = appValue.MoneyRound();

            // PrzNetto is the final amount divided by the priced quantity, rounded to 6 decimals.
            // With a zero quantity the amount itself is used, which avoids a division by zero.
            if (rigQtaPrz != 0)
            {
                appValue = rigImp / rigQtaPrz;
                rigPrzNetto = appValue.MoneyRound(6);
            }
            else
            {
                // The net price takes the rounded amount as is when the quantity is zero.
                rigPrzNetto = rigImp.MoneyRound(6);
            }
        }

        private decimal CalcolaImpAcq()
        {
            // Purchase cost is QtaMag times the article's average cost. For example, 4 × 2.50 =
            // 10.00.
            decimal impAcq = this.QtaMag * this.articolo.ProgrArt.CostMed;
            return impAcq.MoneyRound();
        }

        internal static void CalcolaTotProv(decimal docScoComm, decimal docSco1, decimal docSco2, decimal rigProvVal, decimal rigProv, decimal rigQtaMag, decimal rigImp, decimal rigSco1, decimal rigSco2, decimal rigSco3, decimal rigSco4, decimal rigSco5, decimal rigSco6, out decimal rigTotProv)
        {
            // Calclolo provvigioni come per importo documento, ma su 1 unita,
            // con gli sconti di riga e testata, per averle con la migliore
            // appross. possibile.
            if (rigProvVal != 0)
            {	// Provvigioni a valore: calcolo diretto
                // A fixed commission per unit applies to QtaMag in every case. For example, 4
                // units at 0.50 give 2.00, whatever the discounts are.
                rigTotProv = rigQtaMag * rigProvVal;
                rigTotProv = rigTotProv.MoneyRound();
            }
            else
            {
                // Provvigioni a percentuale
                decimal imp = rigImp;

                // Ricalcolo gli sconti partendo dell'importo finale, al decimale appena inferiore,
                // e via via fino al primo. In questo modo, se ho sconti forti su un prezzo
                // basso (es 2 euro sconto 30-20-16-12-10-3) si perde abbastanza di arrotondamento
                // provvigioni, es 0,01 euro = +10% prov per 1
                imp = imp * 100 / AvoidDevideByZero(100 - docScoComm);
                // The percentage commission is worked on the amount before discounts. Each
                // discount that Imp holds is undone from the final Imp in reverse order; the
                // header's Sco2 is not in Imp. For example, Imp 81 with Sco1 10 and Sco2 10 goes
                // back to 90 and then to 100, and Prov1 5 then gives 5.00.
                imp = imp * 100 / AvoidDevideByZero(100 - docSco1);
                imp = imp * 100 / AvoidDevideByZero(100 - rigSco6);
                imp = imp * 100 / AvoidDevideByZero(100 - rigSco5);
                imp = imp * 100 / AvoidDevideByZero(100 - rigSco4);
                imp = imp * 100 / AvoidDevideByZero(100 - rigSco3);
                imp = imp * 100 / AvoidDevideByZero(100 - rigSco2);
                imp = imp * 100 / AvoidDevideByZero(100 - rigSco1);

                // Rounding is applied once, at the end, so the rounding of each step does not
                // build up in the commission.
                rigTotProv = imp * rigProv / 100;
                rigTotProv = rigTotProv.MoneyRound();
            }
        }

        private static decimal AvoidDevideByZero(decimal value)
        {
            // A 100% discount would divide by zero. Returning 1 makes that step multiply by 100
            // instead of throwing.
            if (value == 0)
                return 1;

            return value;
        }

        private decimal CalcolaTotProv()
        {
            decimal res;
            CalcolaTotProv(doc.ScoComm, doc.Sco1, doc.Sco2, this.ProvVal1, this.Prov1, this.QtaMag, this.Imp, Sco1, Sco2, Sco3, Sco4, Sco5, Sco6, out res);
            return res;
        }

        #endregion

        #endregion
        #region Metodi di Convalida

        /// <summary>
        /// Effettua i controlli sull'articolo
        /// </summary>
        public FlagValidate CheckArticolo()
        {
            // Both checks always run, so an article that is both ending and blocked raises two
            // messages. Either condition gives NonValido.
            FlagValidate valido = FlagValidate.Valido;

            // Controllo su articolo in esaurimento
            if (this.articolo.Esaur)
            {
                if (this.UserMessage != null)
                {
                    this.UserMessage.Invoke(String.Format("Articolo '{0}' in esaurimento", this.CodArt));
                }
                valido = FlagValidate.NonValido;  // Avvertimento, non valicare il dialogo
            }

            // Controllo di articolo bloccato
            if (this.articolo.StaRec == FlagStarec.Bloccato)
            {
                if (this.UserMessage != null)
                {
                    this.UserMessage.Invoke(String.Format("Articolo '{0}' bloccato", this.CodArt));
                }
                valido = FlagValidate.NonValido;  // Attenzione, non valicare il dialogo
            }

            return valido;
        }

        /// <summary>
        /// Copia il contenuto dell'istanza corrente nell'istanza specificata.
        /// </summary>
        /// <param name="target">Istanza di destinazione.</param>
        /// <param name="copyMode">Modalità di copia.</param>
        public override void CopyTo(Entity target, CopyMode copyMode = CopyMode.AllProperties)
        {
            base.CopyTo(target, copyMode);

            DocRig targetDocRig = target as DocRig;
            if (targetDocRig != null)
            {
                // Agisco sui dettagli
                // Elimino i dettagli cancellati
                IEnumerable<DocRigDet> deletedRows = this.GetChangedRows(ChangeTypes.Deleted);
                if (deletedRows != null)
                {
                    foreach (var item in deletedRows)
                    {
                        targetDocRig.DeleteDetRow(item);
                    }
                }
                // Copia campi provenienti da promo su promoRowCopy (avendo in precedenza cancellato qualche riga dettaglio)
                targetDocRig.lastListPrz = this.lastListPrz;
                targetDocRig.lastListSco1 = this.lastListSco1;
                targetDocRig.lastListSco2 = this.lastListSco2;
                targetDocRig.lastListSco3 = this.lastListSco3;
                targetDocRig.lastListSco4 = this.lastListSco4;
                targetDocRig.lastListSco5 = this.lastListSco5;
                targetDocRig.lastListSco6 = this.lastListSco6;

                foreach (DocRigDet rigDet in this.docRigDets)
                {
                    // Details are matched by key. A detail missing from the target is created
                    // there with the same SubRiga.
                    DocRigDet target2DocRigDet = targetDocRig.DocRigDets.FirstOrDefault(item => item.Key.Equals(rigDet.Key));
                    bool isNew = target2DocRigDet != null;
                    if (target2DocRigDet == null)
                    {
                        target2DocRigDet = targetDocRig.NewDetRow();
                        target2DocRigDet.Key.SubRiga = rigDet.Key.SubRiga;
                    }

                    rigDet.CopyTo(target2DocRigDet, copyMode);
                    if (!isNew)
                        targetDocRig.AddDetRow(target2DocRigDet);
                }
            }
        }

        /// <summary>
        /// Aggiunge una Entity di tipo DocRigDet alla collezione 
        /// </summary>
        /// <returns></returns>
        public DocRigDet NewDetRow()
        {
            // The detail is not added to DocRigDets, and countSubRiga only advances in AddDetRow.
            // Two calls without AddDetRow in between get the same SubRiga.
            DocRigDetKey det_key = new DocRigDetKey(this.key.Az, this.key.Tipo, this.key.Anno, this.key.Serie, this.key.Nr, this.key.Riga, this.countSubRiga);

            DocRigDet det;
            det_key.SubRiga = this.countSubRiga;

            det = new DocRigDet(this, det_key, false);
            // A new detail starts with the row's units, so its quantities are expressed like the
            // row's.
            det.CodUm = this.CodUm;
            det.CodUmMag = this.CodUmMag;
            det.CodUmAnag = this.CodUmAnag;

            det.BindTo(this.storage);

            return det;
        }
        /// <summary>
        /// Aggiunge una Entity di tipo DocRigDet alla collezione 
        /// </summary>
        /// <param name="det"></param>
        public void AddDetRow(DocRigDet det)
        {
            this.docRigDets.Add(det);

            // countSubRiga is kept above the highest SubRiga added. With the counter at 3, adding
            // 3 gives 4 and adding 7 gives 8. Adding 2 leaves it at 3.
            if (det.Key.SubRiga == this.countSubRiga)
            {
                this.countSubRiga += 1;
            }
            else if (det.Key.SubRiga > this.countSubRiga)
            {
                this.countSubRiga = det.Key.SubRiga + 1;
            }
        }

        public bool DeleteDetRow(DocRigDet det)
        {
            return this.docRigDets.Remove(det);
        }

        /// <summary>
        /// Raises the RowImpChanged event.
        /// </summary>
        protected virtual void OnRowImpChanged()
        {
            if (this.RowImpChangedEvent != null)
            {
                RowImpChangedEvent(this, EventArgs.Empty);
            }
        }

        protected virtual void OnRowValueChanged()
        {
            if (this.RowValueChangedEvent != null)
            {
                RowValueChangedEvent(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Lega l'entity allo storage dati specificato.
        /// </summary>
        /// <param name="storage">Storage a cui legare l'entity.</param>
        public override void BindTo(ILocalStorage storage)
        {
            base.BindTo(storage);
            // The loaded article and causale are bound to the same storage as the row, so the
            // lookups they make go to the same store.
            if (this.articolo != null)
            {
                this.articolo.BindTo(storage);
            }
            if (this.tbCauMag != null)
            {
                this.tbCauMag.BindTo(storage);
            }

            // Promo reads promoRelation, which exists only after BindTo has run. The promo is read
            // lazily from the storage passed in, and Promo.Empty is returned when PromoCod is
            // empty.
            promoRelation = new HasOneRelation<Promo>(() =>
            {
                return !string.IsNullOrEmpty(this.PromoCod) ?
                    new PromoRepository((OneStorage)storage).Read(new PromoTesKey(this.Key.Az, this.PromoCod)) :
                    Promo.Empty;
            });
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // A change of PromoCod or PromoRiga outside initialization drops the cached promo, so
            // the next read of Promo loads the new one.
            if (!this.Initializing)
            {
                // Reset relations with Promo entity.
                if ((e.PropertyName == "PromoCod" || e.PropertyName == "PromoRiga") && promoRelation != null)
                {
                    promoRelation.Reset();
                    NotifyPropertyChanged(() => Promo);
                }
            }
        }

        /// <summary>
        /// Delegato per la gestione dei messaggi all'utente.
        /// </summary>
        /// <param name="message">Messaggio per l'utente.</param>
        public delegate void OnUserMessage(string message);

        /// <summary>
        /// Delegato per la notifica di variazione nel valore di un campo.
        /// </summary>
        /// <param name="name">Nome del campo cambiato.</param>
        /// <param name="value">Nuovo valore.</param>
        public delegate void OnFieldChanged(string name, object value);

        #endregion

        #region Promo Metods
        /// <summary>
        /// Valida il prezzo calcolato rispetto ai vincoli commerciali di acquisto e margine operativo.
        /// </summary>
        /// <param name="przBase"></param>
        /// <param name="przAcq"></param>
        /// <returns></returns>
        public bool ValidateMarOp(decimal przBase, decimal przAcq, out decimal currMarOp, out bool validByMarOp, out bool validByPrzNetto)
        {
            var isValid = true;
            validByPrzNetto = true;
            validByMarOp = true;
            currMarOp = 0;

            var percMarAz = new TbAziendeRepository((OneStorage)this.storage).Read(this.key.Az)?.PercMar ?? 0;

            // Margin is (PrzNetto − przBase) / PrzNetto × 100, rounded to 2 decimals. For example,
            // PrzNetto 10 and przBase 8 give 20.00. The margin passes when it is at least the
            // company's PercMar, which is 0 when the company is not found. The net price passes
            // when it is at least przAcq.
            if (przBase != 0) //Fix divide by 0
            {
                if (this.PrzNetto != 0)
                {
                    currMarOp = Math.Round(((this.PrzNetto - przBase) / this.PrzNetto) * 100, 2);
                    validByMarOp = currMarOp >= percMarAz;
                    validByPrzNetto = this.PrzNetto >= przAcq;
                    isValid = validByMarOp && validByPrzNetto;
                }
                else
                {
                    // A zero net price fails both checks, and the margin is left at 0.
                    isValid = false;
                    validByPrzNetto = false;
                    validByMarOp = false;
                }
            }

            // With przBase 0 nothing is checked: the result is true and the margin is 0.
            return isValid;
        }

        #endregion
    }
}
