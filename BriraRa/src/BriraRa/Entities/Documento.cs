/*
 * Holds a document header together with its observable list of rows and keeps the header totals in
 * step with those rows. New builds the header from options between BeginInit and EndInit; the
 * outermost EndInit sets the next row number and recomputes the totals. Row adds, removes and
 * replacements flow through Rows_CollectionChanged, and row property changes flow through
 * row_PropertyChanged. Those handlers copy edits from a promo's main row to its child rows, keep
 * the list of removed rows until a save or delete completes, and call RicalcolaTotali. Moving rows
 * first reassigns Ord and then physically reorders the collection to match.
 */
using One.Common.Constants;
using One.Core.Data;
using BriraRa.Constants;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using LorleTec.Foundations;

namespace BriraRa.Entities
{
    /// <summary>
    /// The header entity. Rows must be added through AddRow or AddNewRow, because the collection
    /// handler does not subscribe to added rows.
    /// </summary>
    public class Documento : DocTes
    {
        public DocumentoOptions Options { get; private set; }

        #region Righe
        /// <summary>
        /// Read-only wrapper over rows, exposed as Rows. It is rebuilt whenever RowCollection is
        /// replaced.
        /// </summary>
        ReadOnlyObservableCollection<DocRig> readOnlyRows;
        protected ObservableCollection<DocRig> rows;
        /// <summary>
        /// Rows removed from the collection since the last completed save or delete, returned by
        /// GetChangedRows(Deleted).
        /// </summary>
        protected List<DocRig> deletedRows;
        private decimal residuo;

        /// <summary>
        /// Maps a TipoOmag value to the VAT code that row_PropertyChanged assigns to a row. It
        /// stays null when the DocTipiOmagCodIva option is empty.
        /// </summary>
        Dictionary<byte, string> tipiOmagCodIva = null;


        private Documento() : this(new DocTesKey()) { }

        /// <summary>
        /// Riga number to use for the next NewRow. EndInit and NewRow move it forward by the
        /// DocIncrRiga option.
        /// </summary>
        private int countRow = 1;
        /// <summary>
        /// When true, the next totals pass rebuilds TotColli from the row quantities; otherwise the
        /// current TotColli is kept. Any collection change or Qta/QtaMag edit sets it.
        /// </summary>
        private bool totRowOutOfSync = true;

        private Documento(DocTesKey key)
            : base(key)
        {
            RowCollection = new ObservableCollection<DocRig>();

            // The option is a flat '=' separated list read in pairs, so "1=22=2=10" gives entries
            // 1→"22" and 2→"10". A pair whose first item does not parse as a byte is skipped.
            if (!string.IsNullOrEmpty(Application.Current.Options.DocTipiOmagCodIva))
            {
                string[] valori = Application.Current.Options.DocTipiOmagCodIva.Split('=');

                tipiOmagCodIva = new Dictionary<byte, string>();

                for (int i = 0; i < valori.Length; i += 2)
                {
                    byte tipoOmag;

                    if (byte.TryParse(valori[i], out tipoOmag))
                    {
                        tipiOmagCodIva.Add(tipoOmag, valori[i + 1].Trim());
                    }
                }
            }
        }

        /// <summary>
        /// The document is bound to the application's store and gets its replication id and
        /// optional customer inside BeginInit/EndInit, so these assignments count as initialization
        /// and the closing EndInit computes countRow and the totals.
        /// </summary>
        public static Documento New(DocumentoOptions options)
        {
            Documento documento = new Documento(options.DocKey);
            documento.Options = options;

            // Inizializza le proprietà del documento
            documento.BindTo(Application.Current.One);

            documento.BeginInit();
            documento.ReplUid = Application.Current.CurrentProfile.CodAge;

            if (options.AnagKey != null ) 
            {
                documento.AnaTipo = options.AnagKey.Tipo;
                documento.AnaCod = options.AnagKey.Cod;
            }

            documento.EndInit();

            return documento;
        }

        public ReadOnlyObservableCollection<DocRig> Rows
        {
            get { return readOnlyRows; }
        }

        /// <summary>
        /// Moves a row one place up. If the row above belongs to a promo, the target becomes the
        /// first row of that promo's run, so the row jumps over the whole group. Example: [X, P1,
        /// P2, R] with P1 and P2 sharing a PromoCod; moving R at 3 looks at P2, FindFirstPromoRow
        /// returns 1, and the result is [X, R, P1, P2]. Returns false for the first row or a row
        /// not found.
        /// </summary>
        public bool MoveRowUp(DocRig docRig)
        {
            bool moved = false;
            var index = rows.IndexOf(docRig);

            if (index > 0)
            {
                var nextIndex = index - 1;
                var nextItem = rows[nextIndex];

                if (!string.IsNullOrEmpty(nextItem.PromoCod))
                {
                    nextIndex = FindFirstPromoRow(nextItem.PromoCod, nextIndex);
                }

                if (nextIndex < rows.Count)
                {
                    // After the physical move, Ord is renumbered from the new order and the
                    // collection is sorted by Ord, so child rows are pulled back right behind
                    // their main row.
                    rows.Move(index, nextIndex);
                    UpdateDocRigOrderFromCurrent();
                    SortDocRigCollection();
                    moved = true;
                }
            }

            return moved;
        }

        /// <summary>
        /// Renumbers the key of the header and of every row to the new document number.
        /// </summary>
        public void ChangeDocNr(int newDocNr)
        {
            key.Nr = newDocNr;

            foreach (var row in rows)
            {
                row.ChangeDocNr(newDocNr);
            }
        }

        /// <summary>
        /// Moves a row one place down. If it shares a PromoCod with the next row, it first skips to
        /// just past the end of its own run. If the row at the target has a promo, the target
        /// becomes the last row of that run. Example: [A, P1, P2, B] moving A at 0: P1 has a promo,
        /// FindLastPromoRow gives 2, and the result is [P1, P2, A, B].
        /// </summary>
        public bool MoveRowDown(DocRig docRig)
        {
            bool moved = false;
            int index = rows.IndexOf(docRig);

            if (index > -1 && index < rows.Count - 1)
            {
                var nextIndex = index + 1;
                var nextItem = rows[nextIndex];

                if (!string.IsNullOrEmpty(docRig.PromoCod) && string.Compare(docRig.PromoCod, nextItem.PromoCod, true) == 0)
                {
                    nextIndex = FindLastPromoRow(docRig.PromoCod, nextIndex) + 1;
                }

                // Skipping its own promo run can push the index past the end of the list, in which
                // case the row is already at the bottom and nothing moves.
                if (nextIndex < rows.Count)
                {
                    if (!string.IsNullOrEmpty(nextItem.PromoCod))
                    {
                        nextIndex = FindLastPromoRow(nextItem.PromoCod, nextIndex);
                    }

                    if (nextIndex < rows.Count)
                    {
                        rows.Move(index, nextIndex);
                        UpdateDocRigOrderFromCurrent();
                        SortDocRigCollection();
                        moved = true;
                    }
                }
            }

            return moved;
        }

        /// <summary>
        /// Walks the rows in their current order and numbers each main row (RigaCol 0) followed at
        /// once by its child rows. Example: main A with children A1 and A2, then main B, gives Ord
        /// 1, 2, 3, 4, wherever A1 and A2 currently sit. Child rows are numbered only through their
        /// parent.
        /// </summary>
        private void UpdateDocRigOrderFromCurrent()
        {
            int ord = 1;
            foreach (DocRig docRig in rows)
            {
                if (docRig.RigaCol == 0)
                {
                    docRig.Ord = ord;
                    List<DocRig> promoRows = FindChildRows(docRig);
                    ord++;

                    if (promoRows.Count > 0)
                    {
                        foreach (var promoRow in promoRows)
                        {
                            promoRow.Ord = ord;
                            ord++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks backwards from fromIndex while the rows before it have the same PromoCod, with a
        /// case-sensitive compare, and returns the index of the first row of the run. The row at
        /// fromIndex itself is not compared. The walk stops at the start of the list, giving 0.
        /// </summary>
        private int FindFirstPromoRow(string codPromo, int fromIndex)
        {
            DocRig item = null;
            do
            {
                fromIndex--;
                if (fromIndex < 0)
                {
                    break;
                }

                item = rows[fromIndex];
            } while (string.Compare(codPromo, item.PromoCod) == 0);

            return fromIndex + 1;
        }


        /// <summary>
        /// The mirror of FindFirstPromoRow. It walks forwards while the PromoCod matches and
        /// returns the index of the last matching row, stopping at the end of the list.
        /// </summary>
        private int FindLastPromoRow(string codPromo, int fromIndex)
        {
            DocRig item = null;
            do
            {
                fromIndex++;
                if (fromIndex == rows.Count)
                {
                    break;
                }
                item = rows[fromIndex];
            } while (string.Compare(codPromo, item.PromoCod) == 0);

            return fromIndex - 1;
        }

        /// <summary>
        /// Orders a copy by Ord, breaking ties on Riga, then applies the order with one Move per
        /// misplaced row. Observers therefore get move notifications and no reset, and the handler
        /// marks the colli count as out of sync.
        /// </summary>
        private void SortDocRigCollection()
        {
            List<DocRig> list = new List<DocRig>(rows);
            list.Sort((a, b) =>
            {
                var result = a.Ord.CompareTo(b.Ord);
                if (result == 0)
                    result = a.Key.Riga.CompareTo(b.Key.Riga);

                return result;
            });

            var targetIndex = 0;
            foreach (var row in list)
            {
                var currentIndex = rows.IndexOf(row);
                if (currentIndex != targetIndex)
                {
                    rows.Move(currentIndex, targetIndex);
                }

                targetIndex++;
            }
        }

        /// <summary>
        /// Replacing the collection unsubscribes from the old rows and the old collection,
        /// subscribes to the new ones, and starts a fresh deleted-rows list, so pending deletions
        /// of the old collection are dropped.
        /// </summary>
        protected internal virtual ObservableCollection<DocRig> RowCollection
        {
            get { return rows; }
            set
            {
                if (this.rows != value)
                {
                    if (this.rows != null)
                    {
                        foreach (DocRig row in this.rows)
                        {
                            this.DetachRowEvents(row);
                        }

                        this.rows.CollectionChanged -= this.Rows_CollectionChanged;
                    }

                    this.rows = value;
                    this.readOnlyRows = new ReadOnlyObservableCollection<DocRig>(this.rows);
                    this.deletedRows = new List<DocRig>();

                    if (this.rows != null)
                    {
                        foreach (DocRig row in this.rows)
                        {
                            this.AttachRowEvents(row);
                        }

                        this.rows.CollectionChanged += this.Rows_CollectionChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Only deletions are tracked. The stored list itself is returned and is cleared by
        /// SaveCompleted and DeleteCompleted. Any other flag throws NotSupportedException.
        /// </summary>
        public virtual IEnumerable<DocRig> GetChangedRows(ChangeTypes changeType)
        {
            if (changeType == ChangeTypes.Deleted)
            {
                return this.deletedRows;
            }

            throw new NotSupportedException("Attualmente è supportato il solo flag ChangeTypes.Deleted");
        }

        /// <summary>
        /// Every change marks the colli count as out of sync. Removed rows are unsubscribed and
        /// queued for deletion. Replaced rows have their handlers swapped. Added rows are not
        /// subscribed here, because AddRow subscribes them before inserting.
        /// </summary>
        private void Rows_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.totRowOutOfSync = true;
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (DocRig oldItem in e.OldItems)
                {
                    this.DetachRowEvents(oldItem);
                    this.deletedRows.Add(oldItem);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (DocRig oldItem in e.OldItems)
                {
                    this.DetachRowEvents(oldItem);
                }

                foreach (DocRig newItem in e.NewItems)
                {
                    this.AttachRowEvents(newItem);
                }
            }

            // Changes made during initialization, such as loading rows, do not mark the document
            // dirty.
            if (!this.Initializing)
                this.IsDirty = true;
        }

        /// <summary>
        /// Deletions are persisted once the save completes, so the queue is emptied before each row
        /// and then the base object are notified.
        /// </summary>
        public override void SaveCompleted(ILocalStorage storage)
        {
            this.deletedRows.Clear();
            foreach (DocRig row in this.Rows)
            {
                row.SaveCompleted(storage);
            }

            base.SaveCompleted(storage);
        }

        public override void DeleteCompleted(ILocalStorage storage)
        {
            this.deletedRows.Clear();
            foreach (DocRig row in this.Rows)
            {
                row.DeleteCompleted(storage);
            }

            base.DeleteCompleted(storage);
        }

        /// <summary>
        /// Runs only at the outermost EndInit, when initCounter is still 1 before base.EndInit. The
        /// next row number is the highest Riga plus the increment: rows 10 and 20 with an increment
        /// of 10 give 30, and an empty document gives the increment itself. A suspended document
        /// that already exists and has a past delivery date is moved to today.
        /// </summary>
        public override void EndInit()
        {
            if (this.initCounter == 1)
            {
                int maxRowNum = 0;
                this.countRow = 0;
                
                foreach (DocRig row in this.Rows)
                {
                    if (row.Key.Riga > maxRowNum)
                        maxRowNum = row.Key.Riga;
                }

                this.countRow = maxRowNum + Application.Current.Options.DocIncrRiga;
                this.totRowOutOfSync = false;

                if ((this.Exists) && (this.IsSuspended))
                {
                    if (this.DataCons < System.DateTime.Now.Date)
                        this.DataCons = System.DateTime.Now.Date;
                }
                this.RicalcolaTotali();
            }

            base.EndInit();
        }

        /// <summary>
        /// Totals are refreshed first so that later checks and the base validation see current
        /// values. The checks run in order and stop at the first failure, which is reported through
        /// OnUserMessage.
        /// </summary>
        public override bool Validate()
        {
            this.RicalcolaTotali();

            if (!this.HasRows)
            {
                this.OnUserMessage("Inserire almeno una riga nel documento");
                return false;
            }
            // Payment is required when the customer type is not "M", CodPag is empty or "0", and
            // the agent's PrivPag is non-zero.
            if (Anag.Key.Tipo != "M" &&( (string.IsNullOrEmpty(this.CodPag) || this.CodPag == "0") && Application.Current.CurrentProfile.TbAgente.PrivPag != 0))
            {
                this.OnUserMessage("Inserire il pagamento");
                return false;
            }

            if (!base.Validate())
                return false;

            // Lot checks apply only when GestLotti is on and the type is not OV or PV. The
            // mandatory-field check runs afterwards in every case.
            if (Application.Current.Options.GestLotti != 0 && string.Compare(DocTipo, "OV", true) != 0 && string.Compare(DocTipo, "PV", true) != 0)
            {
                foreach (DocRig docRig in Rows)
                {
                    if (docRig.Articolo.GesLotti && docRig.DocRigDets.Count == 0)
                    {
                        this.OnUserMessage(string.Format("Attenzione nella riga {0} l'articolo {1}: {2} è gestito a lotti, ma non è stato inserito nessun lotto", docRig.Key.Riga, docRig.CodArt, docRig.DesArt));
                        return false;
                    }
                }
            }
            // Among the fields configured as mandatory, only "DocTes.CodDocPro" is checked, and it
            // fails when empty.
            if (Options?.UserMandatoryFields?.Count > 0)
            {
                foreach (string fld in Options?.UserMandatoryFields)
                {
                    if (fld == "DocTes.CodDocPro" && String.IsNullOrEmpty(CodDocPro))
                    {
                        this.OnUserMessage("Inserire il codice profilo documento");
                        return false;

                    }
                }
            }

            return true;
        }

        #endregion

        /// <summary>
        /// While true, the next CodDocPro change outside initialization keeps the current customer
        /// instead of taking it from the profile. The setter then clears it, so it affects one
        /// assignment only.
        /// </summary>
        bool codDocProDaCliente;

        /// <summary>
        /// Values are compared without regard to case, so a change only in case is ignored. Outside
        /// initialization a new profile may fill AnaTipo and AnaCod from its own values when those
        /// are non-empty or non-zero, and it always sets CodCauTra.
        /// </summary>
        public override string CodDocPro {
            get { return base.CodDocPro; }
            set {
                if (string.Compare(base.CodDocPro, value, true) != 0)
                {
                    base.CodDocPro = value;
                    if (!Initializing)
                    {
                        if (!codDocProDaCliente)
                        {
                            if(TbDocPro.AnaTipo != "")
                                AnaTipo = TbDocPro.AnaTipo;

                            if (TbDocPro.AnaCod != 0)
                                AnaCod = TbDocPro.AnaCod;

                        }

                        codDocProDaCliente = false;
                        CodCauTra = TbDocPro.CodCauTra;

                        this.NotifyPropertyChanged();
                    }
                }
            }
        }

        /// <summary>
        /// A change to the commercial discount ScoComm first recomputes every row amount and then
        /// the totals, so the totals use the new row Imp values. A change to ImpPag or TotDocDaPag
        /// refreshes Residuo.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (this.Initializing) return;

            if (e.PropertyName == "ScoComm")
            {
                this.RicalcoloImportiRighe();
                this.RicalcolaTotali();
            }

            if (e.PropertyName == "ImpPag" || e.PropertyName == "TotDocDaPag")
            {
                Residuo = TotDocDaPag - ImpPag;
            }
        }

        #region ObservableCollection per righe documento
        public override bool HasRows
        {
            get { return this.Rows.Count > 0; }
        }

        public override int RowCount
        {
            get { return this.Rows.Count; }
        }

        public int PrincipalRowCount
        {
            get { return this.Rows.Count(r => r.RigaCol == 0); }
        }

        /// <summary>
        /// Rows can be edited only when a customer is set and the document is either not blocked or
        /// can be unblocked by OTP.
        /// </summary>
        public bool CanModifyRows
        {
            get { return this.Anag != null && ( !Bloccato || IsSbloccoOtpEnabled ); }
        }

        public bool CanModifyIncassi
        {
            get { return !CanModifyRows && Application.Current.CurrentProfile.TbAgente.PrivGeSca == 1; }
        }

        /// <summary>
        /// True when the SbloccoCliente option contains '*' and IsBloccatoSyncSta is false.
        /// </summary>
        public bool IsSbloccoOtpEnabled
        {
            get { return Application.Current.Options.SbloccoCliente.IndexOf('*') != -1 && !IsBloccatoSyncSta; }
        }

        public decimal Residuo {
            get => residuo;
            private set => this.SetAndNotifyIfChanged(ref residuo, value);
        }

        /// <summary>
        /// Salva documento anche se non valido
        /// </summary>
        public bool SaveIfInvalid { get; set; }

        /// <summary>
        /// Fills castaliq with the taxable amount per VAT rate and returns the other sums through
        /// the out parameters. totColli is rebuilt only when totRowOutOfSync is set; otherwise the
        /// value passed in is returned unchanged. The VAT rate of each row is read from the
        /// repository by the row's CodIva.
        /// </summary>
        private void CalcolaRiepilogoDatiDaRighe(Dictionary<decimal, Totali> castaliq, out decimal omaggi, out decimal resi,
                                                 out decimal totProvAge1, out decimal totProvAge1NoPromo,
                                                 out decimal totImpAcq, out decimal totImpNoPromo,
                                                 ref int totColli)
        {
            castaliq.Clear();
            omaggi = 0;
            resi = 0;
            totProvAge1 = 0;
            totProvAge1NoPromo = 0;
            totImpAcq = 0;
            totImpNoPromo = 0;
            if (totRowOutOfSync)
                totColli = 0;

            string lastCauStoc = null;
            foreach (DocRig row in Rows)
            {
                string codCau = row.CodCau;
                byte tipoOmag = row.TipoOmag;
                decimal imp = row.Imp;
                decimal totProv1 = row.TotProv1;
                decimal impAcq = row.ImpAcq;

                string codIva = row.CodIva;

                decimal aliq = TbIvaRepository.Read(new TbIvaKey(row.Key.Az, codIva)).Aliq;
                // Rows with TipoOmag 3 are left out of the VAT summary and of the gift total, but
                // they still count for commission, purchase amount, returns and colli.
                if (tipoOmag != 3)
                {
                    // Accumula totale imponibile per ogni aliquota IVA
                    if (castaliq.ContainsKey(aliq))
                    {
                        castaliq[aliq].Imp = castaliq[aliq].Imp + imp;
                        if (String.IsNullOrEmpty(row.PromoCod))
                        {
                            castaliq[aliq].ImpNoPromo = castaliq[aliq].ImpNoPromo + imp;
                        }
                    }
                    else
                        castaliq[aliq] = new Totali(imp, string.IsNullOrEmpty(row.PromoCod) ? imp : 0);

                    // Accumula omaggi
                    if (tipoOmag != 0)
                    {
                        // A gift row counts at its taxable amount for TipoOmag 1 or 2 and with VAT
                        // added for any other non-zero type. Example: Imp 100 at rate 22 gives 100
                        // for type 1 and 122 for type 4.
                        decimal totaleSenzaIva = imp;
                        if ((tipoOmag != 1) && (tipoOmag != 2))
                            totaleSenzaIva = totaleSenzaIva + ((totaleSenzaIva * aliq) / 100);
                        omaggi = omaggi + totaleSenzaIva;
                    }
                }

                totProvAge1 = totProvAge1 + totProv1;
                totImpAcq = totImpAcq + impAcq;
                if (String.IsNullOrEmpty(row.PromoCod))
                {
                    totProvAge1NoPromo = totProvAge1NoPromo + totProv1;
                    totImpNoPromo = totImpNoPromo + impAcq;
                }

                // Totale resi
                if (codCau != null && codCau != "")
                {
                    string valResoCli = "";
                    if (lastCauStoc == null || lastCauStoc != codCau)
                    {
                        valResoCli = TbCauMagRepository.Read(new TbCauMagKey(this.key.Az, codCau)).ValResoCli;
                    }
                    if (valResoCli == "-")
                    {
                        resi = resi + System.Math.Abs(imp);
                    }
                }

                if (totRowOutOfSync)
                {
                    // Quantities are rounded with Math.Round, which by default rounds halves to
                    // even: 2.5 adds 2 and 3.5 adds 4.
                    if (Application.Current.Options.PropTotColli)
                        totColli = totColli + (int)System.Math.Round(row.Qta);
                }
            }

            totRowOutOfSync = false;
        }

        /// <summary>
        /// Recomputes the header totals from the rows and returns the VAT summary keyed by rate.
        /// VAT is worked out on each rate's total and rounded once per rate, not per row. Example:
        /// {22: 200, 10: 50} gives TotImp 250, TotIva 44 + 5 = 49 and Totale 299.
        /// </summary>
        public Dictionary<decimal, Totali> RicalcolaTotali()
        {
            decimal omaggi, resi;
            omaggi = resi = 0;
            decimal totProvAge1, totProvAge1NoPromo;
            totProvAge1 = totProvAge1NoPromo = 0;
            decimal totImpAcq, totImpNoPromo;
            totImpNoPromo = totImpAcq = 0;
            // Starts from the current TotColli, which stays unchanged unless the rows are marked
            // out of sync.
            int totColli = TotColli;

            var castaliq = new Dictionary<decimal, Totali>();  // Castelletto IVA per ogni aliquota presente
            CalcolaRiepilogoDatiDaRighe(castaliq, out omaggi, out resi, out totProvAge1, out totProvAge1NoPromo, out totImpAcq, out totImpNoPromo, ref totColli);

            // Calcolo totali
            decimal Totalerigheimponibile, Totaleiva;
            Totalerigheimponibile = Totaleiva = 0;
            foreach (var castaliqItem in castaliq)
            {
                decimal imponibileTotaleAliqItem = castaliqItem.Value.Imp;
                Totalerigheimponibile = Totalerigheimponibile + imponibileTotaleAliqItem;

                decimal impIvaTotaleAliqItem = imponibileTotaleAliqItem * castaliqItem.Key / 100;
                Totaleiva = Totaleiva + impIvaTotaleAliqItem.MoneyRound();
            }

            this.TotReso = resi;
            this.TotImp = Totalerigheimponibile;
            this.TotIva = Totaleiva;
            this.Totale = Totalerigheimponibile + Totaleiva;

            this.TotColli = totColli;
            // The gift total adds the header's own ImpOmag to the gift rows.
            this.TotOmag = omaggi + this.ImpOmag;
            this.TotProv1 = totProvAge1;
            this.TotImpNoPromo = castaliq.Sum(item => item.Value.ImpNoPromo);
            this.TotProv1NoPromo = totProvAge1NoPromo;
            if (Application.Current.Options.CheckMarOp != Constants.OptionGenericCheck.NoCheck)
                this.TotMarOp = totImpAcq + ((totImpAcq * percMar) / 100);


            // The reso and payment calculations run after the totals are set, and Residuo is
            // computed last from the values in place after CalcolaPagamenti.
            CalcolaMaxResoAmmesso();
            CalcolaPagamenti();

            Residuo = TotDocDaPag - ImpPag;

            return castaliq;
        }

        /// <summary>
        /// Recomputes net price, gross amount, taxable amount and commission of every row, using
        /// the header's ScoComm and Sco1 (and Sco2 for commission) together with the row's own
        /// price, quantity and six discounts.
        /// </summary>
        private void RicalcoloImportiRighe()
        {

            foreach (DocRig docRig in Rows)
            {
                decimal przUnit = docRig.Prz;
                decimal qtaMag = docRig.QtaMag;
                decimal sco1 = docRig.Sco1;
                decimal sco2 = docRig.Sco2;
                decimal sco3 = docRig.Sco3;
                decimal sco4 = docRig.Sco4;
                decimal sco5 = docRig.Sco5;
                decimal sco6 = docRig.Sco6;
                decimal provVal1 = docRig.ProvVal1;
                decimal prov1 = docRig.Prov1;

                var imp = 0M;
                var impLordo = 0M;
                var przNetto = 0M;

                DocRig.CalcolaImp(this.ScoComm, Sco1,
                                  przUnit, sco1, sco2, sco3, sco4, sco5, sco6, qtaMag,
                                  out przNetto, out impLordo, out imp);

                var totProv1 = 0M;

                DocRig.CalcolaTotProv(this.ScoComm, Sco1, Sco2,
                                      provVal1, prov1, qtaMag, imp,
                                      sco1, sco2, sco3, sco4, sco5, sco6,
                                      out totProv1);

                
                docRig.PrzNetto = przNetto;
                docRig.ImpLordo = impLordo;
                docRig.Imp = imp;
                docRig.TotProv1 = totProv1;
            }
        }

        /// <summary>
        /// Creates a row keyed with countRow and then moves countRow forward, without adding it to
        /// the document; the caller must pass it to AddRow. The lock serializes row-number
        /// allocation on this document.
        /// </summary>
        public DocRig NewRow()
        {
            lock (this)
            {
                var docrigKey = new DocRigKey(key.Az, key.Tipo, key.Anno, key.Serie, key.Nr, this.countRow);
                DocRig docRig = new DocRig(this, docrigKey);
                docRig.BindTo(this.storage);

                docRig.BeginInit();

                // Inizializza proprietà string non NULLABLE
                foreach (PropertyInfo fieldInfo in typeof(DocRigEntity).GetProperties())
                {
                    if (typeof(string).IsAssignableFrom(fieldInfo.PropertyType) && fieldInfo.GetValue(docRig) == null)
                    {
                        fieldInfo.SetValue(docRig, "");
                    }
                }

                docRig.Ord = docRig.Key.Riga;

                docRig.EndInit();

                // PropDatiRighe runs after EndInit, so its delivery date, cause and type
                // assignments are ordinary property changes on the row.
                this.PropDatiRighe(docRig);

                this.countRow = this.countRow + Application.Current.Options.DocIncrRiga;

                return docRig;
            }
        }

        /// <summary>
        /// The row is subscribed before it is added, because the collection handler does not
        /// subscribe added rows. Unless its stock cause is an unsold return, the row's warehouse
        /// and causes become the defaults for later rows. HasRows is announced only on the change
        /// from zero to one row.
        /// </summary>
        public bool AddRow(DocRig row)
        {
            int prevRowCount = RowCount;
            AttachRowEvents(row);
            rows.Add(row);

            if (!(row.TbCauMag?.ResoInvend ?? false ))
            {
                CodMagPrec = row.CodMag;
                CodCauPrec = row.CodCau;
                CodMagContrPrec = row.CodMagContr;
                CodCauContrPrec = row.CodCauContr;
            }

            RicalcolaTotali();

            if (prevRowCount == 0)
            {
                NotifyPropertyChanged(() => this.HasRows);
            }

            NotifyPropertyChanged(() => this.RowCount);
            return true;
        }

        /// <summary>
        /// Qta or QtaMag changes mark the colli count as out of sync even during initialization.
        /// Outside initialization, a main promo row (RigaCol 0 with a PromoCod) copies some edits
        /// to its child rows, and then the totals or the dirty flag are updated.
        /// </summary>
        private void row_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Qta" || e.PropertyName == "QtaMag")
                this.totRowOutOfSync = true;

            if (!this.Initializing)
            {
                DocRig row = (DocRig)sender;

                if (row.RigaCol == 0 && !String.IsNullOrEmpty(row.PromoCod))
                {
                    if (e.PropertyName == "Qta" || e.PropertyName == "QtaMag")
                    {
                        // Quantity children are matched to the promo line through PromoRiga. For a
                        // Kit the child quantity is the parent quantity times the line's QtaMag,
                        // so 3 × 2 gives 6. For Sconto and Listino it equals the parent quantity.
                        // Each child assignment re-enters this handler as a child row, which does
                        // not propagate any further.
                        foreach (var rowChild in FindChildRows(row))
                        {
                            var promoRig = row.Promo.PromoRigCollection.FirstOrDefault(r => r.Key.Riga == rowChild.PromoRiga);
                            if (promoRig != null)
                            {
                                switch (row.Promo.Tipo)
                                {
                                    case TipiPromo.Kit:
                                        rowChild.Qta = (row.Qta * promoRig.QtaMag);
                                        break;
                                    case TipiPromo.Sconto:
                                    case TipiPromo.Listino:
                                        rowChild.Qta = row.Qta;
                                        break;
                                }
                            }
                        }
                    } else if (e.PropertyName == "DataCons")
                    {
                        // For the other properties, children are matched to a promo line by CodArt
                        // without regard to case. The delivery date is copied for every promo
                        // type, while Note and TipoOmag are copied only for Kit and Sconto.
                        foreach (var rowChild in FindChildRows(row))
                        {
                            var promoRig = row.Promo.PromoRigCollection.FirstOrDefault(
                                r => string.Compare(r.CodArt, rowChild.CodArt, true) == 0);
                            if (promoRig != null)
                            {
                                rowChild.DataCons = row.DataCons;
                            }
                        }
                    }else if (e.PropertyName == "Note")
                    {
                        foreach (var rowChild in FindChildRows(row))
                        {
                            var promoRig = row.Promo.PromoRigCollection.FirstOrDefault(
                                r => string.Compare(r.CodArt, rowChild.CodArt, true) == 0);
                            if (promoRig != null)
                            {
                                switch (row.Promo.Tipo)
                                {
                                    case TipiPromo.Kit:
                                    case TipiPromo.Sconto:
                                        rowChild.Note = row.Note;
                                        break;
                                }
                            }
                        }
                    } else if (e.PropertyName == "TipoOmag")
                    {
                        foreach (var rowChild in FindChildRows(row))
                        {
                            var promoRig = row.Promo.PromoRigCollection.FirstOrDefault(
                                r => string.Compare(r.CodArt, rowChild.CodArt, true) == 0);
                            if (promoRig != null)
                            {
                                switch (row.Promo.Tipo)
                                {
                                    case TipiPromo.Kit:
                                    case TipiPromo.Sconto:
                                        rowChild.TipoOmag = row.TipoOmag;
                                        break;
                                }
                            }
                        }
                    }
                }

                // A TipoOmag change only sets the mapped VAT code. If that changes CodIva, the
                // resulting CodIva notification is what recomputes the totals.
                if (e.PropertyName == "TipoOmag")
                {
                    row.CodIva = PropCodIvaTipoOmag(row.TipoOmag, row.CodIva);

                } else if (this.totRowOutOfSync || e.PropertyName == "Imp" || e.PropertyName == "CodIva")
                {
                    this.RicalcolaTotali();
                }
                else if (e.PropertyName != "IsDirty")
                    this.IsDirty = true;
            }
        }

        /// <summary>
        /// Returns the VAT code configured for the gift type, or the row's current code when the
        /// map is missing or has no entry for it.
        /// </summary>
        private string PropCodIvaTipoOmag(byte tipoOmag, string defaultCodIva)
        {
            string codIva = null;
            if (tipiOmagCodIva != null)
            {
                tipiOmagCodIva.TryGetValue(tipoOmag, out codIva);
            }

            return codIva ?? defaultCodIva;
        }

        private void AttachRowEvents(DocRig row)
        {
            row.PropertyChanged += this.row_PropertyChanged;
        }

        private void DetachRowEvents(DocRig row)
        {
            row.PropertyChanged -= this.row_PropertyChanged;
        }

        public DocRig AddNewRow()
        {
            var result = NewRow();
            this.AddRow(result);
            return result;
        }

        /// <summary>
        /// The row is unsubscribed before removal. The removal itself raises the collection event,
        /// which queues the row for deletion. It returns false when the row was not in the
        /// document.
        /// </summary>
        private bool DeleteAndDetachRow(DocRig row)
        {
            DetachRowEvents(row);
            return rows.Remove(row);
        }

        public bool DeleteRow(DocRig row)
        {
            int prevRowCount = RowCount;
            bool result = DeleteAndDetachRow(row);
            if (result)
            {
                RicalcolaTotali();
                NotifyPropertyChanged(() => this.RowCount);
                if (prevRowCount > 0 && this.RowCount == 0)
                {
                    NotifyPropertyChanged(() => this.HasRows);
                }
            }
            return result;
        }

        /// <summary>
        /// The parameter and the counter shadow the fields of the same names: the loop walks the
        /// given list while removals go to the document's collection. Totals and notifications run
        /// once, and only when at least one row was removed.
        /// </summary>
        public int DeleteRows(List<DocRig> rows)
        {
            int prevRowCount = RowCount;
            int deletedRows = 0;
            foreach (var row in rows)
            {
                if (DeleteAndDetachRow(row))
                    ++deletedRows;
            }

            if (deletedRows > 0)
            {
                RicalcolaTotali();
                NotifyPropertyChanged(() => this.RowCount);
                if (prevRowCount > 0 && this.RowCount == 0)
                {
                    NotifyPropertyChanged(() => this.HasRows);
                }
            }

            return deletedRows;
        }


        /// <summary>
        /// Linear search by Riga; returns null when no row has that number.
        /// </summary>
        public DocRig FindRow(int riga)
        {
            foreach (DocRig row in Rows)
            {
                if (row.Key.Riga == riga)
                    return row;
            }
            return null;
        }

        /// <summary>
        /// Child rows are those whose RigaCol equals the parent's Riga. A row that is itself a
        /// child gets an empty list.
        /// </summary>
        public List<DocRig> FindChildRows(DocRig docRig)
        {
            var result = new List<DocRig>();
            if (docRig.RigaCol == 0)
            {
                foreach (var row in RowCollection)
                {
                    if (row.RigaCol == docRig.Key.Riga)
                        result.Add(row);
                }
            }

            return result;
        }

        #endregion

        #region Proprietà righe doc

        /// <summary>
        /// Gives a new row the header's delivery date and type and a default cause. The cause of
        /// the previous row is used only when the document already exists; otherwise the profile's
        /// cause is used, falling back to the document type's cause, and "" when none is set.
        /// </summary>
        private void PropDatiRighe(DocRig docRig)
        {
            if (docRig == null)
                return;

            docRig.DataCons = DataCons;

            string temp = CodCauPrec;
            if (string.IsNullOrEmpty(temp) || !Exists)
            {
                temp = TbDocPro.CodCau;
                if (string.IsNullOrEmpty(temp))
                    temp = tbDocTipo.CodCau;
            }


            docRig.CodCau = temp ?? "";
            docRig.DocTipo = DocTipo;
            docRig.Ord = docRig.Key.Riga;
        }
        #endregion

        /// <summary>
        /// Each row's date is set as well; on main promo rows the row handler also copies it to
        /// their children.
        /// </summary>
        public void ChangeDataCons(DateTime date)
        {
            this.DataCons = date;
            foreach (DocRig row in Rows)
            {
                row.DataCons = date;
            }
        }

        #region Sospesi
        /// <summary>
        /// A document counts as suspended while it is a draft (Bozza). SuspendDoc and
        /// ConfirmSuspendedDoc raise IsSuspended only when the flag actually changes.
        /// </summary>
        public bool IsSuspended { get { return Bozza; } }

        public void SuspendDoc()
        {
            bool oldValue = Bozza;
            this.Bozza = true;
            if(oldValue != Bozza)
                this.NotifyPropertyChanged(() => this.IsSuspended);
        }

        public void ConfirmSuspendedDoc()
        {
            bool oldValue = Bozza;
            Bozza = false;
            if (oldValue != Bozza)
                this.NotifyPropertyChanged(() => this.IsSuspended);
        }
        #endregion


        #region Righe Omaggi
        /// <summary>
        /// Creates and adds a gift row for the given article, unit and quantity, with the gift type
        /// read from the options. Any failure is rethrown wrapped, with the cause kept as the inner
        /// exception.
        /// </summary>
        private void CreaRigaOmaggio(string codArt, string codUm, decimal qtaOmag)
        {
            try
            {
                var docRig = NewRow();

                docRig.CodArt = codArt;
                docRig.CodUm = codUm;

                docRig.Qta = qtaOmag;
                docRig.TipoOmag = Application.Current.Options.ReadTipoOmagSdoppiaRiga();

                this.AddRow(docRig);
            }
            catch (Exception ex)
            {
                throw new Exception("Errore nella creazione della riga omaggio", ex);
            }
        }
        #endregion

        /// <summary>
        /// True when the warehouse code is among the customer's warehouses of the same company.
        /// </summary>
        public bool GetIsCodMagAnag(int codMag)
        {
            return this.TbMagsAnag.Any(item => item.Key.Az == this.Key.Az && item.Key.Cod == codMag);
        }

        /// <summary>
        /// True only for an "OV" document whose customer has warehouses and whose rows mix codes
        /// inside and outside those warehouses.
        /// </summary>
        public bool ShouldCreateMultipleDocs()
        {
            return string.Compare(this.DocTipo, "OV", true) == 0
                    && this.TbMagsAnag != null
                    && this.TbMagsAnag.Count > 0
                    && this.Rows.Any(row => GetIsCodMagAnag(row.CodMag))
                    && this.Rows.Any(row => !GetIsCodMagAnag(row.CodMag));
        }
    }

    /// <summary>
    /// Running sums for one VAT rate: the taxable amount of all counted rows and the part coming
    /// from rows without a promo.
    /// </summary>
    public class Totali
    {
        public Totali(decimal imp, decimal impNoPromo)
        {
            Imp = imp;
            ImpNoPromo = impNoPromo;
        }

        public decimal Imp { get; set; }
        public decimal ImpNoPromo { get; set; }
    }

}
