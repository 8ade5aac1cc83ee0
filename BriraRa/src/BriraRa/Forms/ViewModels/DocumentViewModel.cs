using One.Core.Data;
using One.Forms.Commands;
using One.Forms.Net;
using One.Forms.ViewModels;
using One.ViewModels;
using BriraRa.Constants;
using BriraRa.Entities;
using BriraRa.Forms.Views;
using BriraRa.Messaging;
using BriraRa.Repositories;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace BriraRa.Forms.ViewModels
{
    /// <summary>
    /// View model of one sales document: it owns the Documento, keeps one DocRigViewModel per row in
    /// the order of Doc.Rows, and saves, suspends, prints or mails the document through the save
    /// options popup. The tabs of DocumentPage (header, catalogue and cart, totals, footer and
    /// payments) all bind to the same instance.
    /// </summary>
    public class DocumentViewModel : ViewModel
    {
        private INavigation navigation;
        private bool isDocReintegro;
        private bool isPrzAcqVisible;
        private bool reorderRowsMode;
        private Page currentPage;

        public event EventHandler<string> RowCreated;
        public event EventHandler<string> RowUpdated;
        public event EventHandler<List<string>> RowsDeleted;
        public event EventHandler DocumentSaved;

        public DocumentViewModel(INavigation navigation, Documento doc) : this(navigation, doc, null)
        {
        }

        /// <summary>
        /// A service call's materials document: ChiamataPageViewModel saves it together with the
        /// call, and a closed call makes it read-only.
        /// </summary>
        public DocumentViewModel(INavigation navigation, Documento doc, Chiamata chiamata)
        {
            this.navigation = navigation;
            this.Doc = doc;
            this.Chiamata = chiamata;

            // A document already sent (SyncSta 2) is shown but no longer edited.
            IsDocumentModifiable = !ChiamataReadOnly && (!doc.Exists || new DocumentiRepository(Application.Current.One).IsModificable(doc.Key));

            DocRigViewModelCollection = new ObservableCollection<DocRigViewModel>();
            foreach (var row in doc.Rows)
                DocRigViewModelCollection.Add(CreateDocRigViewModel(row));
            ((INotifyCollectionChanged)doc.Rows).CollectionChanged += Rows_CollectionChanged;
            doc.PropertyChanged += Doc_PropertyChanged;

            Title = $"{doc.TbDocTipo?.Des} - {doc.Anag?.RagSoc} - {NrDoc}";

            SaveCommand = new Command(async () => await ShowSaveOptions());
            CloseCommand = new Command(async () => await ClosePage(true));

            ChangeCodPagCommand = CreateSearchCommand("Seleziona un pagamento", () => HasPrivPag, () => Doc.TbPaga,
                text => new TbPagaRepository(Application.Current.One).GetAll(Doc.Anag, text), (TbPaga item) => Doc.CodPag = item.Key.Cod);
            ChangeCodCauTraCommand = CreateSearchCommand("Seleziona una causale di trasporto", () => HasPrivCauTra, () => Doc.TbCauTra,
                text => new TbCauTraRepository(Application.Current.One).Query().Where(item => item.Des.Contains(text)).ToArray(), (TbCauTra item) => Doc.CodCauTra = item.Key.Cod);
            ChangeCodVettCommand = CreateSearchCommand("Seleziona un vettore", () => HasPrivVett, () => Doc.TbVett,
                text => new TbVettRepository(Application.Current.One).Query().Where(item => item.Des.Contains(text)).ToArray(), (TbVett item) => Doc.CodVett = item.Key.Cod);
            ChangeCodPortoCommand = CreateSearchCommand("Seleziona un porto", () => HasPrivPorto, () => Doc.TbPorto,
                text => new TbPortoRepository(Application.Current.One).Query().Where(item => item.Des.Contains(text)).ToArray(), (TbPorto item) => Doc.CodPorto = item.Key.Cod);
        }

        #region Properties

        public Documento Doc { get; private set; }

        public Chiamata Chiamata { get; private set; }

        /// <summary>
        /// The materials of a closed service call can no longer be changed.
        /// </summary>
        public bool ChiamataReadOnly => Chiamata != null && Chiamata.Stato == (int)StatiChiamata.Chiusa;

        public bool IsDocumentModifiable { get; private set; }

        /// <summary>
        /// Van-sales reintegration ("Carico merce"): new rows propose the quantity sold today.
        /// </summary>
        public bool IsDocReintegro
        {
            get => isDocReintegro;
            set => SetAndNotifyIfChanged(ref isDocReintegro, value);
        }

        public bool IsDocScaricoResi { get; set; }

        /// <summary>
        /// Set while the row editor is open, so that only one editor is opened per document.
        /// </summary>
        public bool IsDocumentRowOpened { get; set; }

        public ObservableCollection<DocRigViewModel> DocRigViewModelCollection { get; private set; }

        public bool IsEmpty => !Doc.HasRows;

        public bool IsNotEmpty => Doc.HasRows;

        /// <summary>
        /// The tab shown by DocumentPage; the catalogue loads its articles when it becomes current.
        /// </summary>
        public Page CurrentPage
        {
            get => currentPage;
            set => SetAndNotifyIfChanged(ref currentPage, value);
        }

        public bool IsPrzAcqVisible
        {
            get => isPrzAcqVisible;
            set => SetAndNotifyIfChanged(ref isPrzAcqVisible, value);
        }

        public bool IsSwitchPrzAcqVisible => string.Compare(Application.Current.Options.CodLisPrzAcq, "#Nascondi", true) != 0;

        public bool ReorderRowsMode
        {
            get => reorderRowsMode;
            set
            {
                if (SetAndNotifyIfChanged(ref reorderRowsMode, value))
                {
                    foreach (var row in DocRigViewModelCollection)
                        row.ReorderRowsMode = reorderRowsMode;
                }
            }
        }

        /// <summary>
        /// What the cart badge shows follows the user's choice, which a double tap on the
        /// catalogue toolbar cycles.
        /// </summary>
        public string CartIconBadge
        {
            get
            {
                switch ((TipiProductCatalogBadgeInfo)Application.Current.UserPreferences.ProductCatalogBadgeInfo)
                {
                    case TipiProductCatalogBadgeInfo.TotaleQta:
                        return Doc.Rows.Sum(row => row.QtaMag).ToString("#,##0.###");
                    case TipiProductCatalogBadgeInfo.TotaleDocumento:
                        return Doc.TotDocDaPag.ToString("#,##0.00");
                    default:
                        return Doc.PrincipalRowCount.ToString();
                }
            }
        }

        public Color CartIconBadgeBgColor
        {
            get
            {
                switch ((TipiProductCatalogBadgeInfo)Application.Current.UserPreferences.ProductCatalogBadgeInfo)
                {
                    case TipiProductCatalogBadgeInfo.TotaleQta:
                        return Color.DarkOrange;
                    case TipiProductCatalogBadgeInfo.TotaleDocumento:
                        return Color.SteelBlue;
                    default:
                        return Color.ForestGreen;
                }
            }
        }

        public bool IsCartTotImpVisible
        {
            get => Application.Current.UserPreferences.IsCartTotImpVisible;
            set { Application.Current.UserPreferences.IsCartTotImpVisible = value; NotifyPropertyChanged(); }
        }

        public bool IsCartTotIvaVisible
        {
            get => Application.Current.UserPreferences.IsCartTotIvaVisible;
            set { Application.Current.UserPreferences.IsCartTotIvaVisible = value; NotifyPropertyChanged(); }
        }

        public bool IsCartTotDocVisible
        {
            get => Application.Current.UserPreferences.IsCartTotDocVisible;
            set { Application.Current.UserPreferences.IsCartTotDocVisible = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// For example number 42 of series "A" gives "42-A"; an empty series gives "42".
        /// </summary>
        public string NrDoc => $"{Doc.Key.Nr}{(string.IsNullOrEmpty(Doc.Key.Serie) ? "" : "-" + Doc.Key.Serie)}";

        /// <summary>
        /// A pinned header makes every document open on the header tab instead of the catalogue.
        /// </summary>
        public bool PinHeader
        {
            get => string.Compare(Application.Current.UserPreferences.DocumentDefaultPage, "header", true) == 0;
            set
            {
                Application.Current.UserPreferences.DocumentDefaultPage = value ? "header" : "body";
                NotifyPropertyChanged();
                NotifyPropertyChanged(() => PinHeaderImage);
            }
        }

        public string PinHeaderImage => PinHeader ? "StarFavourite.png" : "Star.png";

        public string AnagFullAdress => Doc.Anag?.IndirizzoCompleto;

        public string DestFullAddress => Doc.AnagDest?.IndirizzoCompleto;

        public string InfoFido => $"€ {Doc.FidoCon:#,##0.00} / € {Doc.FidoResiduo:#,##0.00}";

        public bool HasPrivPag => IsDocumentModifiable && Application.Current.CurrentProfile.TbAgente.PrivPag != 0;
        public bool HasPrivSco => IsDocumentModifiable && Application.Current.CurrentProfile.TbAgente.PrivSco != 0;
        public bool HasPrivCauTra => IsDocumentModifiable && Application.Current.CurrentProfile.TbAgente.PrivCauTra != 0;
        public bool HasPrivSped => IsDocumentModifiable && Application.Current.CurrentProfile.TbAgente.PrivSped != 0;
        public bool HasPrivVett => IsDocumentModifiable && Application.Current.CurrentProfile.TbAgente.PrivVett != 0;
        public bool HasPrivPorto => IsDocumentModifiable && Application.Current.CurrentProfile.TbAgente.PrivPorto != 0;

        /// <summary>
        /// The note is printed when the header's note type is not 0.
        /// </summary>
        public bool StampaNota
        {
            get => Doc.TipoNote != 0;
            set { Doc.TipoNote = (byte)(value ? 1 : 0); NotifyPropertyChanged(); }
        }

        public ICommand SaveCommand { get; private set; }
        public ICommand CloseCommand { get; private set; }
        public ICommand ChangeCodPagCommand { get; private set; }
        public ICommand ChangeCodCauTraCommand { get; private set; }
        public ICommand ChangeCodVettCommand { get; private set; }
        public ICommand ChangeCodPortoCommand { get; private set; }

        /// <summary>
        /// Set by DocumentFooterPage, which shows the list of carriers itself.
        /// </summary>
        public ICommand ChangeCodSpedCommand { get; set; }

        #endregion

        #region Rows

        public void AddRow(DocRig row)
        {
            Doc.AddRow(row);
            RowCreated?.Invoke(this, row.CodArt);
        }

        /// <summary>
        /// Copies the edited copy of a row back onto the row of the document at that position, so
        /// the row keeps its identity, its view model and its saved state.
        /// </summary>
        public void UpdateRow(DocRig docRig, int rowIndex)
        {
            var row = Doc.Rows[rowIndex];
            docRig.CopyTo(row);
            Doc.RicalcolaTotali();
            RowUpdated?.Invoke(this, row.CodArt);
            NotifyPropertyChanged(() => CartIconBadge);
        }

        /// <summary>
        /// A main row goes together with its promotion rows.
        /// </summary>
        public void DeleteRow(DocRigViewModel docRigViewModel)
        {
            var rows = new List<DocRig> { docRigViewModel.DocRig };
            rows.AddRange(Doc.FindChildRows(docRigViewModel.DocRig));
            Doc.DeleteRows(rows);
            RowsDeleted?.Invoke(this, rows.Select(row => row.CodArt).Distinct().ToList());
        }

        public void MoveUp(DocRigViewModel docRigViewModel)
        {
            Doc.MoveRowUp(docRigViewModel.DocRig);
        }

        public void MoveDown(DocRigViewModel docRigViewModel)
        {
            Doc.MoveRowDown(docRigViewModel.DocRig);
        }

        public DocRig FindParentRow(DocRig docRig)
        {
            return docRig.RigaCol > 0 ? Doc.FindRow(docRig.RigaCol) : null;
        }

        /// <summary>
        /// The checks below with the quantity the document would hold: its rows of the article plus
        /// the new quantity.
        /// </summary>
        public bool CanAddItem(ArticoloViewModel articolo, decimal qta, out List<string> messages)
        {
            var qtaDoc = Doc.Rows.Where(row => row.CodArt == articolo.Articolo.CodArt).Sum(row => row.Qta) + qta;
            return CanAddItem(articolo.Articolo, articolo.Articolo.CodArt, qtaDoc, out messages);
        }

        /// <summary>
        /// The article checks, then the stock check of the quantity given for the code. The
        /// messages are warnings when the result is true and the reason when it is false.
        /// </summary>
        public bool CanAddItem(Articolo articolo, string codArt, decimal qta, out List<string> messages)
        {
            if (!CheckAddItem(articolo, out messages))
                return false;

            bool valid = ValidateQta(Doc, codArt, qta, out string message);
            if (!string.IsNullOrEmpty(message))
                messages.Add(message);
            return valid;
        }

        /// <summary>
        /// A blocked article is refused; an article running out is only reported.
        /// </summary>
        public bool CheckAddItem(Articolo articolo, out List<string> messages)
        {
            messages = new List<string>();
            if (articolo.StaRec == FlagStarec.Bloccato)
            {
                messages.Add($"Articolo '{articolo.CodArt}' bloccato");
                return false;
            }
            if (articolo.Esaur)
                messages.Add($"Articolo '{articolo.CodArt}' in esaurimento");
            return true;
        }

        /// <summary>
        /// Checks a quantity of an article against the stock (existence, then availability) for
        /// the document types the options name. A "Blocca" check refuses the quantity, an "Avverti"
        /// check passes it with the message as a warning.
        /// </summary>
        public static bool ValidateQta(Documento doc, string codArt, decimal qta, out string message)
        {
            message = "";
            var options = Application.Current.Options;
            var repository = new ProgrMagRepository(Application.Current.One);

            if (options.CheckEsis != OptionGenericCheck.Nessuno && options.IsDocToCheckEsis(doc.DocTipo))
            {
                var esis = repository.GetEsistenza(doc.Key.Az, doc.DocTipo, codArt);
                if (qta > esis)
                {
                    message = $"Quantità {qta:#,##0.###} superiore all'esistenza {esis:#,##0.###} dell'articolo {codArt}";
                    if (options.CheckEsis == OptionGenericCheck.Blocca)
                        return false;
                }
            }

            if (options.CheckDisp != OptionGenericCheck.Nessuno && options.IsDocToCheckDisp(doc.DocTipo))
            {
                var disp = repository.GetDispEffettiva(doc.Key.Az, doc.DocTipo, codArt);
                if (qta > disp)
                {
                    message = $"Quantità {qta:#,##0.###} superiore alla disponibilità {disp:#,##0.###} dell'articolo {codArt}";
                    if (options.CheckDisp == OptionGenericCheck.Blocca)
                        return false;
                }
            }

            return true;
        }

        private DocRigViewModel CreateDocRigViewModel(DocRig row)
        {
            return new DocRigViewModel(navigation, row, this) { ReorderRowsMode = reorderRowsMode };
        }

        /// <summary>
        /// Keeps DocRigViewModelCollection in the order of Doc.Rows.
        /// </summary>
        private void Rows_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    for (int i = 0; i < e.NewItems.Count; i++)
                        DocRigViewModelCollection.Insert(e.NewStartingIndex + i, CreateDocRigViewModel((DocRig)e.NewItems[i]));
                    break;
                case NotifyCollectionChangedAction.Remove:
                    for (int i = 0; i < e.OldItems.Count; i++)
                    {
                        DocRigViewModelCollection[e.OldStartingIndex].OnDeleted();
                        DocRigViewModelCollection.RemoveAt(e.OldStartingIndex);
                    }
                    break;
                case NotifyCollectionChangedAction.Move:
                    DocRigViewModelCollection.Move(e.OldStartingIndex, e.NewStartingIndex);
                    break;
                default:
                    foreach (var item in DocRigViewModelCollection)
                        item.OnDeleted();
                    DocRigViewModelCollection.Clear();
                    foreach (var row in Doc.Rows)
                        DocRigViewModelCollection.Add(CreateDocRigViewModel(row));
                    break;
            }
        }

        private void Doc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(Documento.HasRows):
                    NotifyPropertyChanged(() => IsEmpty);
                    NotifyPropertyChanged(() => IsNotEmpty);
                    break;
                case nameof(Documento.RowCount):
                case nameof(Documento.TotDocDaPag):
                    NotifyPropertyChanged(() => CartIconBadge);
                    break;
                case nameof(Documento.AnaCod):
                case nameof(Documento.Anag):
                    NotifyPropertyChanged(() => AnagFullAdress);
                    NotifyPropertyChanged(() => InfoFido);
                    break;
                case nameof(Documento.CodDest):
                case nameof(Documento.AnagDest):
                    NotifyPropertyChanged(() => DestFullAddress);
                    break;
                case nameof(Documento.FidoResiduo):
                case nameof(Documento.FidoCon):
                    NotifyPropertyChanged(() => InfoFido);
                    break;
            }
        }

        #endregion

        #region Save

        /// <summary>
        /// Offers save, save and stay, print, e-mail and suspend; a document that can't be modified
        /// is only printed or mailed.
        /// </summary>
        private async Task ShowSaveOptions()
        {
            try
            {
                var modifiable = IsDocumentModifiable;
                var options = new SaveOptionsViewModel(Doc.TbDocTipo, Doc.Exists, Doc.IsSuspended,
                    modifiable ? new Command(async () => await SaveFromOptions(false, true)) : null,
                    new Command(async () => await SaveFromOptions(false, modifiable, print: true)),
                    Email.AreAttachmentsSupported ? new Command(async () => await SaveFromOptions(false, modifiable, email: true)) : null,
                    modifiable ? new Command(async () => await SaveFromOptions(true, true)) : null,
                    modifiable ? new Command(async () => await SaveFromOptions(false, false)) : null);
                await PopupNavigation.Instance.PushAsync(new SaveOptionsPopup(options));
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }

        private async Task SaveFromOptions(bool suspend, bool exit, bool print = false, bool email = false)
        {
            try
            {
                await PopupNavigation.Instance.PopAsync();

                if (IsDocumentModifiable && !Save(suspend))
                    return;
                var job = print ? await DocumentUtils.PrintDocument(navigation, Doc) : null;
                // The Zebra driver's preview is a modal page above the document: the document closes after it.
                if (exit && job != null && Application.Current.Options.PrintBackend == PrintBackend.ZebraBluetooth)
                {
                    job.PreviewClosed += (s, e) => Device.BeginInvokeOnMainThread(async () => await ClosePage(false));
                    return;
                }
                if (email)
                    await DocumentUtils.SendDocumentEmail(navigation, Doc);
                if (exit)
                    await ClosePage(false);
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }

        /// <summary>
        /// Writes the document: suspending keeps it as a draft even when it is not yet valid;
        /// saving a suspended document confirms it. A document that fails validation is not
        /// written and the document has already told the user why.
        /// </summary>
        public bool Save(bool suspend)
        {
            try
            {
                if (suspend)
                    Doc.SuspendDoc();
                else
                    Doc.ConfirmSuspendedDoc();
                Doc.SaveIfInvalid = suspend;

                var repository = new DocumentiRepository(Application.Current.One);
                if (Doc.Exists)
                {
                    repository.Update(Doc);
                    MessagingCenter.Send<Application>(Application.Current, new DocumentUpdatedMessage());
                }
                else
                {
                    repository.Create(Doc);
                    MessagingCenter.Send<Application>(Application.Current, new DocumentCreatedMessage());
                }

                NotifyPropertyChanged(() => NrDoc);
                DocumentSaved?.Invoke(this, EventArgs.Empty);
                return true;
            }
            catch (ValidateEntityException)
            {
                return false;
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// With confirm set, unsaved changes are dropped only after the user agrees.
        /// </summary>
        public async Task ClosePage(bool confirm)
        {
            try
            {
                if (confirm && IsDocumentModifiable && Doc.IsDirty &&
                    !await Application.Current.Messages.Query("Chiudere perdendo le modifiche effettuate?", "Chiudi senza salvare", "Non chiudere"))
                    return;
                await navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }

        #endregion

        /// <summary>
        /// A look-up of one header code in SearchEntityPage: an empty search lists everything.
        /// </summary>
        private ICommand CreateSearchCommand<T>(string title, Func<bool> canExecute, Func<T> current, Func<string, System.Collections.IEnumerable> search, Action<T> select)
        {
            return new ViewModelCommandProxy(this, new DelegateCommand<object>(async (command, arg) =>
            {
                var viewModel = new SearchListViewModel(
                    new Command<SearchCommandArgs>(args => args.Results = search(args.SearchText ?? "")),
                    new Command<SearchListViewModel>(searchList => select((T)searchList.SelectedItem)),
                    new Binding("Des"), search(""), current())
                {
                    Title = title,
                };
                await this.navigation.PushModalAsync(new NavigationPage(new SearchEntityPage(viewModel)));
            }, null, args => canExecute()));
        }
    }
}
