/*
 * Drives a list of an account's deadlines (Scaden rows) and suspended delivery notes (DocTes rows)
 * and lets an agent stage, remove, spread and save collected payments (ScadenPag) for them. The
 * constructor copies totals from a shared ScadenSummaryViewModel, builds grouped ScadenViewModel
 * rows and wires the commands. Payments live in two lists until saved: editedScadenPags holds new
 * rows made by Incassa, and scadenPagsToDelete holds stored rows queued for removal, which the row
 * view models also receive. Toggling ListIsInEditMode resets totals and toolbar text, Refresh then
 * adjusts each row's edit state, and ChiusoToolbarCommand writes the staged changes, reloads the
 * rows involved and leaves edit mode.
 */
using MvvmHelpers;
using One;
using One.Common.ViewModels;
using One.Core;
using One.Core.Data;
using One.Forms.Commands;
using One.Forms.Net;
using One.ViewModels;
using BriraRa.Constants;
using BriraRa.Entities;
using BriraRa.Forms.Commands;
using BriraRa.Forms.Entities;
using BriraRa.Forms.Views;
using BriraRa.Repositories;
using BriraRa.Services;
using BriraRa.ViewModels;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Attachment = One.Forms.Net.Email.Attachment;

namespace BriraRa.Forms.ViewModels
{
    /// <summary>
    /// View model for the deadline list page; its commands and its Incassa, GetPendingPags and
    /// GetToDeletePags methods are used by the rows and popups it hands itself to.
    /// </summary>
    public class ScadenListViewModel : ViewModel
    {
        #region Property

        /// <summary>
        /// Stays true until the list first leaves edit mode; Refresh uses it to choose between the
        /// stored paid amount and the last edited amount.
        /// </summary>
        private bool firstEditing = true;

        private bool isEmpty;

        /// <summary>
        /// Starts true so the list is treated as having data until SetDefaultValues and the
        /// constructor compute the real value.
        /// </summary>
        private bool isDeadlineNotEmpty = true;
        private bool isDdtSospNotEmpty = true;
        
        private Xamarin.Forms.INavigation navigation;

        private string noDeadlinesFoundMessage;

        private bool isListVisible;

        /// <summary>
        /// Background of the residual total; TotRes sets a highlight color while the residual is
        /// positive and Color.Default otherwise.
        /// </summary>
        private Color resColorField = Color.Default;

        private Color pagColorField = Color.Default;

        /// <summary>
        /// Nullable so that the first assignment of either true or false counts as a change and
        /// runs the setter's reset logic.
        /// </summary>
        private bool? listIsInEditMode;

        private string chiusoToolbarText = "Chiudi";
        private string chiusoToolbarIcon = "CancelBack.png";
        private string registraToolbarText = "Registra Incasso";
        private string registraToolbarIcon = "Pay.png";


        private string labelPag = "Pagato";
        private string labelRes = "Residuo";
        private string labelTot = "Tot. scad.";

        private decimal totRes;
        private decimal totScad;
        private decimal totPag;
        private decimal fido;
        private bool isFooterVisible = true;
        /// <summary>
        /// A value of -1 means the footer width has not been reported yet; UpdateLabels then picks
        /// the long labels.
        /// </summary>
        private double footerViewWidth = -1;
        private ScadenSummaryViewModel scadenSummary;
        private Anag anag;
        private Documento documento;

        /// <summary>
        /// Stored payments queued for deletion on save; the same collection instance is passed to
        /// every row view model, so rows see additions made here.
        /// </summary>
        private ObservableCollection<ScadenPag> scadenPagsToDelete = new ObservableCollection<ScadenPag>();

        /// <summary>
        /// New payments staged during the current edit session; written to the database only when
        /// ChiusoToolbarCommand saves.
        /// </summary>
        private List<ScadenPag> editedScadenPags = new List<ScadenPag>();

        /// <summary>
        /// Groups shown in the list, filled once by CreateGroups and walked by index in Refresh and
        /// RipartisciIncassoCommand.
        /// </summary>
        public ObservableRangeCollection<ScadenGroup> DeadlineGroups { get; } = new ObservableRangeCollection<ScadenGroup>();

        /// <summary>
        /// Raised before saving payments when a receipt can be printed; the handler receives the
        /// choices and must complete the option's SelectedAction, which the save awaits.
        /// </summary>
        public event EventHandler<DisplayOption> Saving;

        public string LabelTot
        {
            get => labelTot;
            set { SetAndNotifyIfChanged(ref labelTot, value); }
        }

        /// <summary>
        /// The view sets this from its layout so the footer labels can switch between short and
        /// long forms.
        /// </summary>
        public double FooterViewWidth
        {
            get => footerViewWidth;
            set
            {
                if (SetAndNotifyIfChanged(ref footerViewWidth, value))
                    UpdateLabels();
            }
        }

        public string LabelPag
        {
            get => labelPag;
            set { SetAndNotifyIfChanged(ref labelPag, value); }
        }

        public string LabelRes
        {
            get => labelRes;
            set { SetAndNotifyIfChanged(ref labelRes, value); }
        }

        public string RegistraToolbarText
        {
            get => registraToolbarText;
            set
            {
                if (registraToolbarText != value)
                {
                    registraToolbarText = value;
                    NotifyPropertyChanged(() => RegistraToolbarText);
                }
            }
        }

        public string RegistraToolbarIcon
        {
            get => registraToolbarIcon;
            set
            {
                if (registraToolbarIcon != value)
                {
                    registraToolbarIcon = value;
                    NotifyPropertyChanged(() => RegistraToolbarIcon);
                }
            }
        }

        public string ChiusoToolbarText
        {
            get => chiusoToolbarText;
            set
            {
                if (chiusoToolbarText != value)
                {
                    chiusoToolbarText = value;
                    NotifyPropertyChanged(() => ChiusoToolbarText);
                }
            }
        }

        public string ChiusoToolbarIcon
        {
            get => chiusoToolbarIcon;
            set
            {
                if (chiusoToolbarIcon != value)
                {
                    chiusoToolbarIcon = value;
                    NotifyPropertyChanged(() => ChiusoToolbarIcon);
                }
            }
        }

        public Color PagColorField
        {
            get => pagColorField;
            set
            {
                if (pagColorField != value)
                {
                    pagColorField = value;
                    NotifyPropertyChanged(() => PagColorField);
                }
            }
        }

        public Color ResColorField
        {
            get => resColorField;
            set
            {
                if (resColorField != value)
                {
                    resColorField = value;
                    NotifyPropertyChanged(() => ResColorField);
                }
            }
        }

        public bool IsListVisible
        {
            get => isListVisible;
            set
            {
                if (isListVisible != value)
                {
                    isListVisible = value;
                    NotifyPropertyChanged(() => IsListVisible);
                }
            }
        }

        public bool IsFooterVisible
        {
            get => isFooterVisible;
            set { SetAndNotifyIfChanged(ref isFooterVisible, value); }
        }

        /// <summary>
        /// Reading a null state gives false; the setter clears both staging lists and reloads the
        /// summary totals on every real change.
        /// </summary>
        public bool ListIsInEditMode
        {
            get => listIsInEditMode ?? false;

            set
            {
                if (listIsInEditMode != value)
                {
                    // The field is stored first, so the nested assignment through the property
                    // sees no change and returns without repeating the work.
                    ListIsInEditMode = (bool)(listIsInEditMode = value);
                    EditedScadenPags.Clear();
                    scadenPagsToDelete.Clear();
                    SetDefaultValues();

                    if (listIsInEditMode == true)
                    {
                        // In edit mode the amount to pay starts as the summary's open residual, so
                        // payments staged afterwards reduce TotRes from there.
                        TotScad = TotRes = scadenSummary.TotRes;
                        TotPag = 0;
                        RegistraToolbarText = "Annulla";
                        RegistraToolbarIcon = "CancelBack.png";
                        ChiusoToolbarText = "Salva";
                        ChiusoToolbarIcon = "Save.png";
                        UpdateLabels();
                    }
                    else
                    {
                        // Cleared on the first exit from edit mode, whether by saving or by
                        // cancelling.
                        if (firstEditing == true)
                            firstEditing = false;
                        RegistraToolbarText = "Incassa";
                        RegistraToolbarIcon = "Pay.png";
                        ChiusoToolbarText = "Chiudi";
                        ChiusoToolbarIcon = "CancelBack.png";
                        UpdateLabels();
                    }

                    NotifyPropertyChanged(() => ListIsInEditMode);
                }
            }
        }

        /// <summary>
        /// Chooses footer captions from the edit state and the width: up to 500 units gives short
        /// ones, wider or not yet measured gives long ones. For example, width 400 in edit mode
        /// gives "Da pag.", "In pag." and "Res."; width -1 outside edit mode gives "Tot. scad.",
        /// "Pagato" and "Residuo".
        /// </summary>
        private void UpdateLabels()
        {
            if (listIsInEditMode == true)
            {
                if (footerViewWidth > 0 && footerViewWidth <= 500)
                {
                    LabelTot = "Da pag.";
                    LabelPag = "In pag.";
                    LabelRes = "Res.";
                }
                else
                {
                    LabelTot = "Da pagare";
                    LabelPag = "In pag.";
                    LabelRes = "Residuo";
                }
            }
            else
            {
                if (footerViewWidth > 0 && footerViewWidth <= 500)
                {
                    LabelTot = "Tot.";
                    LabelPag = "Pag.";
                    LabelRes = "Res.";
                }
                else
                {
                    LabelTot = "Tot. scad.";
                    LabelPag = "Pagato";
                    LabelRes = "Residuo";
                }
            }
        }

        public decimal TotPag
        {
            get => totPag;
            set
            {
                // Any positive staged or paid total switches the field to a highlight color; zero
                // or negative restores the default.
                if (SetAndNotifyIfChanged(ref totPag, value))
                    PagColorField = value > 0 ? Color.FromRgb(144, 238, 144) : Color.Default;
            }
        }

        public decimal TotScad
        {
            get => totScad;
            set { SetAndNotifyIfChanged(ref totScad, value); }
        }

        public decimal TotRes
        {
            get => totRes;
            set
            {
                if (SetAndNotifyIfChanged(ref totRes, value))
                    ResColorField = value > 0 ? Color.FromRgb(173, 216, 230) : Color.Default;
            }
        }

        /// <summary>
        /// Credit limit loaded by SetDefaultValues; zero when no account is set.
        /// </summary>
        public decimal Fido => fido;

        public List<ScadenPag> EditedScadenPags
        {
            get => editedScadenPags;
            set
            {
                if (editedScadenPags != value)
                {
                    editedScadenPags = value;
                    NotifyPropertyChanged(() => EditedScadenPags);
                }
            }
        }

        public List<ScadenPag> ScadenPagsToDelete
        {
            // Returns a new list built from the queued rows, so changes to the returned list do
            // not touch the queue.
            get => this.scadenPagsToDelete?.ToList();
        }

        public bool IsEmpty
        {
            get { return isEmpty; }
            private set
            {
                // IsNotEmpty is derived, so its change is raised here together with IsEmpty.
                if (SetAndNotifyIfChanged(ref isEmpty, value))
                    NotifyPropertyChanged(() => IsNotEmpty);
            }
        }

        public bool IsNotEmpty => !IsEmpty;

        public bool IsDeadlineNotEmpty
        {
            get { return isDeadlineNotEmpty; }
            private set { SetAndNotifyIfChanged(ref isDeadlineNotEmpty, value); }
        }

        public bool IsDdtSospNotEmpty
        {
            get { return isDdtSospNotEmpty; }
            set { SetAndNotifyIfChanged(ref isDdtSospNotEmpty, value); }
        }

        public string NoDeadlinesFoundMessage
        {
            get => noDeadlinesFoundMessage;
            set
            {
                if (noDeadlinesFoundMessage != value)
                {
                    noDeadlinesFoundMessage = value;
                    NotifyPropertyChanged(() => NoDeadlinesFoundMessage);
                }
            }
        }

        protected ICommand IncassoCommand { get; private set; }

        protected ICommand RemoveIncassoCommand { get; private set; }

        public ICommand RipartisciActivatedCommand { get; private set; }

        public ICommand RipartisciIncassoCommand { get; private set; }

        public ICommand RegistraToolbarCommand { get; private set; }

        public ICommand ChiusoToolbarCommand { get; private set; }

        public ICommand PrintCommand { get; internal set; }

        #endregion

        public ScadenListViewModel(INavigation navigation, ScadenType filter, ScadenSummaryViewModel scadenSummary, Anag anag, Documento documento)
        {
            this.scadenSummary = scadenSummary;
            this.documento = documento;
            this.navigation = navigation;
            this.anag = anag;

            SetDefaultValues();

            #region Commands

            // Opens the payment popup for one row; the popup gets this view model so it can call
            // back into Incassa and the pending-payment queries.
            IncassoCommand = new ViewModelCommandProxy(this, new DelegateCommand<ScadenViewModel>(async (command, svm) =>
            {
                try
                {
                    PagRowPopupController popup = new PagRowPopupController(this, svm);
                    await navigation.PushPopupAsync(popup);
                }
                catch (Exception ex)
                {
                    Application.Current.Messages.Error(ex);
                }
            }));

            // Clears the payments of one row: staged ones are dropped and stored ones inserted
            // after the last sync are queued for deletion, then the footer totals are recomputed.
            // The work runs on the main thread because it changes bound properties and an
            // observable collection.
            RemoveIncassoCommand = new ViewModelCommandProxy(this, new DelegateCommand<ScadenViewModel>((command, svm) =>
            {
                App.Current.InvokeOnMainThread(() =>
                {
                    try
                    {
                        DateTime syncLastDate = Application.Current.DevicePreferences.SyncLastDate;

                        decimal totPagDaRimuovere = 0;
                        List<ScadenPag> scadenPags = null;

                        if (svm.Scaden != null)
                        {
                            // A payment belongs to the deadline when company, number, year and
                            // instalment match and the series matches ignoring case.
                            Func<ScadenPag, Boolean> match = pendingPag => pendingPag.Key.Az == svm.Scaden.Key.Az && pendingPag.ScaNum == svm.Scaden.Key.Num &&
                                     pendingPag.ScaAnno == svm.Scaden.Key.Anno && pendingPag.ScaRata == svm.Scaden.Key.Rata && String.Compare(pendingPag.ScaSerie, svm.Scaden.Key.Serie, true) == 0;

                            // per evitare di rimuovere dei pagamenti che fanno parte di una transazione concorrente o sincronizzati
                            editedScadenPags.RemoveAll(pendingPag => match(pendingPag));

                            // Only payments inserted after the last sync date are queued; older
                            // ones came from a sync and stay.
                            scadenPags = svm.Scaden.ScadenPags.Where(x => match(x) && x.DataIns > syncLastDate).ToList();
                            totPagDaRimuovere = scadenPags.Sum(x => x.ImpPag);
                        }
                        else if (svm.Doc != null)
                        {
                            // For a suspended note, only payments with deadline number 0 that
                            // point at this document count as its own.
                            Func<ScadenPag, Boolean> match = pendingPag => pendingPag.Key.Az == svm.Doc.Key.Az && pendingPag.DocRifTipo == svm.Doc.Key.Tipo && pendingPag.DocRifAnno == svm.Doc.Key.Anno &&
                                pendingPag.DocRifNr == svm.Doc.Key.Nr && String.Compare(pendingPag.DocRifSerie, svm.Doc.Key.Serie, true) == 0 && pendingPag.ScaNum == 0;

                            editedScadenPags.RemoveAll(pendingPag => match(pendingPag));

                            scadenPags = svm.Doc.ScadenPags.Where(x => match(x) && x.DataIns > syncLastDate).ToList();
                        }

                        if (scadenPags != null)
                            foreach (ScadenPag scadenPag in scadenPags)
                                scadenPagsToDelete.Add(scadenPag);

                        // The row's edited amount goes back to zero whether or not anything was
                        // found to remove.
                        svm.EditedImpPag = 0;

                        // Staged payments left after the removal minus the stored amount being
                        // removed; for example 50 staged and 30 removed gives 20, so TotPag is 20
                        // and TotRes is TotScad minus 20. With nothing staged the difference is
                        // -30: TotPag is held at 0 while TotRes takes TotScad plus 30.
                        decimal totpag = editedScadenPags.Sum(p => p.ImpPag) - totPagDaRimuovere;
                        TotPag = totpag < 0 ? 0 : totpag;
                        TotRes = TotScad - totpag;
                    }
                    catch (Exception ex)
                    {
                        Application.Current.Messages.Error(ex);
                    }
                });
            }));

            // Opens the popup where the user types a single amount to spread across the rows.
            RipartisciActivatedCommand = new ViewModelCommandProxy(this, new DelegateCommand<object>(async (command, args) =>
            {
                try
                {
                    PopupInputMessage popup = new PopupInputMessage(this);
                    await navigation.PushPopupAsync(popup);
                }
                catch (Exception ex)
                {
                    Application.Current.Messages.Error(ex);
                }
            }));

            // Spreads one collected amount over the rows in list order, filling each open row
            // before moving on, until the amount is used up. For example, 100 over a row of 60
            // with nothing edited or pending gives 60 to it; a next row of 50 with 10 already
            // pending gives min(40, 40) = 40, and the loops stop at zero.
            RipartisciIncassoCommand = new ViewModelCommandProxy(this, new DelegateCommand<decimal>((command, pagDaRipatire) =>
            {
                try
                {
                    Int32 groupsCount = DeadlineGroups.Count;
                    for (Int32 i = 0; i < groupsCount; i++)
                    {
                        Int32 itemsCount = DeadlineGroups[i].Count;
                        for (Int32 j = 0; j < itemsCount; j++)
                        {
                            // non si può pagare un accredito
                            if (DeadlineGroups[i][j].Imp.GetValueOrDefault() <= 0)
                                continue;

                            // Amounts already staged for this row, taken as absolute values, are
                            // subtracted from what is still open.
                            decimal totPag = GetPendingPags(DeadlineGroups[i][j]).Sum(p => Math.Abs(p.ImpPag));
                            // Open part of the row: its amount less the paid amount recorded when
                            // edit mode was entered or the last save.
                            decimal deltaPag = Math.Abs(DeadlineGroups[i][j].Imp.GetValueOrDefault()) - Math.Abs(DeadlineGroups[i][j].LastEditedImpPag);
                            if (deltaPag >= 0)
                            {
                                // If pending payments already exceed the open part, the row gets
                                // nothing more.
                                decimal pagCurrent = Math.Max(0, Math.Min(pagDaRipatire, deltaPag - totPag));
                                if (pagCurrent != 0)
                                {
                                    // Rows reaching this point have a positive amount, so the sign
                                    // is +1 and the staged payment is positive.
                                    decimal pagCurrentWithSign = Math.Sign(DeadlineGroups[i][j].Imp.GetValueOrDefault()) * pagCurrent;

                                    // Incassa stages the payment and updates the footer totals;
                                    // the row's edited amount is raised by the same value.
                                    Incassa(DeadlineGroups[i][j], pagCurrentWithSign);
                                    pagDaRipatire -= pagCurrent;
                                    DeadlineGroups[i][j].EditedImpPag += pagCurrentWithSign;

                                    if (pagDaRipatire <= 0)
                                        break;
                                }
                            }
                        }
                        if (pagDaRipatire <= 0)
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Application.Current.Messages.Error(ex);
                }
            }));

            // Toggles between viewing and collecting. Leaving edit mode asks for confirmation when
            // there are staged or queued changes; entering it needs a nonzero PrivGeSca privilege
            // on the agent profile. The mode is changed before Refresh so the setter's reset runs
            // first and Refresh sees the new firstEditing value.
            RegistraToolbarCommand = new ViewModelCommandProxy(this, new DelegateCommand<object>((commands, args) =>
            {
                if (ListIsInEditMode == true)
                {
                    if ((editedScadenPags?.Count > 0 || scadenPagsToDelete?.Count > 0) == true)
                        Application.Current.Messages.Query("Annullare la registrazione degli incassi", "Si", "No", () => { ListIsInEditMode = false; Refresh(RefreshListType.OnCancelEditing); });
                    else
                    {
                        ListIsInEditMode = false;
                        Refresh(RefreshListType.OnCancelEditing);
                    }
                }
                else
                {
                    if (ListIsInEditMode == false && Application.Current.CurrentProfile.TbAgente.PrivGeSca != 0)
                    {
                        ListIsInEditMode = true;
                        Refresh(RefreshListType.BeforeEditing);
                    }
                }
            }));

            // Saves in edit mode, otherwise re-reads the summary and closes the modal page. Saving
            // deletes the queued payments in a transaction, lets the user choose save, save and
            // print, or save and email, writes the staged payments, reloads every affected row
            // from the database, re-reads the summary and leaves edit mode.
            ChiusoToolbarCommand = new DelegateCommand<object>((commands, args) =>
            {
                App.Current.InvokeOnMainThread(async () =>
                {
                    try
                    {
                        if (ListIsInEditMode == true)
                        {
                            // Keys of deadlines touched by a queued deletion or a staged payment,
                            // collected before the lists are changed so those rows can be reloaded
                            // afterwards; Union and Distinct keep each key once.
                            List<ScadenKey> scadenToRefreshKeylist =
                                scadenPagsToDelete.Where(x => x.ScaNum != 0).Select(x => new ScadenKey(x.Key.Az, x.AnaTipo, x.AnaCod, x.ScaAnno, x.ScaSerie, x.ScaNum, x.ScaRata))
                                .Union(editedScadenPags.Where(x => x.ScaNum != 0).Select(x => new ScadenKey(x.Key.Az, x.AnaTipo, x.AnaCod, x.ScaAnno, x.ScaSerie, x.ScaNum, x.ScaRata)))
                                .Distinct().ToList();
                            // Same for suspended notes: payments with deadline number 0 and a
                            // document number other than 0.
                            List<DocTesKey> docToRefreshKeylist =
                                scadenPagsToDelete.Where(x => x.ScaNum == 0 && x.DocRifNr != 0).Select(x => new DocTesKey(x.Key.Az, x.DocRifTipo, x.DocRifAnno, x.DocRifSerie, x.DocRifNr))
                                .Union(editedScadenPags.Where(x => x.ScaNum == 0 && x.DocRifNr != 0).Select(x => new DocTesKey(x.Key.Az, x.DocRifTipo, x.DocRifAnno, x.DocRifSerie, x.DocRifNr)))
                                .Distinct().ToList();

                            // Elimina i pagamenti dal db
                            ScadenPagRepository scadenPagRepository = new ScadenPagRepository(Application.Current.One);
                            DateTime syncLastDate = Application.Current.DevicePreferences.SyncLastDate;

                            var scadenAllPagRows =
                                    (from groups in DeadlineGroups
                                     from scadens in groups
                                     from scadenPag in scadens.Scaden?.ScadenPags ?? Enumerable.Empty<ScadenPag>()
                                     select scadenPag).ToList();

                            // All deletions commit together when Complete is reached; an exception
                            // before that leaves none of them applied.
                            using (var scope = new TransactionScope())
                            {
                                foreach (ScadenPag scadenPag in scadenPagsToDelete)
                                    // Almeno fra tutte le scadenze del DB, questo pagamento va cancellato
                                    if (scadenPag.DataIns > syncLastDate)
                                    {
                                        scadenPagRepository.Delete(scadenPag);
                                        scadenAllPagRows.Remove(scadenAllPagRows.FirstOrDefault(x => x.Key == scadenPag.Key));
                                    }

                                scope.Complete();
                            }

                            // The choice and the receipt steps run only when there are new
                            // payments; a session with deletions only skips straight to the
                            // reload.
                            if (editedScadenPags.Count > 0)
                            {
                                var commandTitles = new string[] { "Salva", "Salva e stampa la ricevuta", "Salva ed invia la ricevuta con email" };

                                ScadenRepository scadenRepository = new ScadenRepository(Application.Current.One);
                                List<ScadenKey> paydScaden = (from editedScadenPag in editedScadenPags
                                                              where editedScadenPag.ScaNum != 0
                                                              select new ScadenKey(editedScadenPag.Key.Az, editedScadenPag.AnaTipo, editedScadenPag.AnaCod, editedScadenPag.ScaAnno, editedScadenPag.ScaSerie, editedScadenPag.ScaNum, editedScadenPag.ScaRata)).ToList();
                                List<DocTesKey> docsKey = (from editedScadenPag in editedScadenPags
                                                           where editedScadenPag.ScaNum == 0 && editedScadenPag.DocRifNr != 0
                                                           select new DocTesKey(editedScadenPag.Key.Az, editedScadenPag.DocRifTipo, editedScadenPag.DocRifAnno, editedScadenPag.DocRifSerie, editedScadenPag.DocRifNr)).ToList();

                                // Find only paid scadens and docs
                                List<Scaden> scadens = DeadlineGroups?.SelectMany(x => x).Select(x => x.Scaden).Where(x => x != null && paydScaden.Contains(x.Key))?.ToList();
                                List<DocTes> docs = DeadlineGroups?.SelectMany(x => x).Select(x => x.Doc).Where(x => x != null && docsKey.Contains(x.Key))?.ToList();

                                // Receipt data is built from the staged payments before they are
                                // written, and both report commands reuse the same data set.
                                var ds = scadenRepository.GetReceiptData(editedScadenPags, scadens, docs, anag);
                                var printCmd = new PrintReportCommand("ric_", (reportFilename) => DependencyService.Get<IPrintService>().CreateDataStorage(ds, "Scaden"));
                                var exportCmd = new ExportReportCommand("ric_", reportFilename => DependencyService.Get<IPrintService>().CreateDataStorage(ds, "Scaden"));
                                bool canPrint = printCmd.CanExecute(null);

                                DisplayOption option = new DisplayOption(commandTitles);
                                // Defaults to plain save, which is what happens when printing is
                                // not available or nothing handles Saving.
                                var response = commandTitles[0];

                                if (canPrint && Saving != null)
                                {
                                    Saving.Invoke(this, option);

                                    response = await option.SelectedAction;
                                }

                                // Crea o modifica i pagamenti
                                if (response == commandTitles[0] || response == commandTitles[1] || response == commandTitles[2])
                                {
                                    scadenPagRepository.CreateOrUpdate(editedScadenPags);

                                    if (response == commandTitles[1])
                                    {
                                        await printCmd.Execute(null);
                                    }
                                    else if (response == commandTitles[2])
                                    {
                                        var exportArgs = new ExportReportArgs();
                                        await exportCmd.Execute(exportArgs);
                                        // The email is sent only if the export produced a file
                                        // that exists.
                                        if (!String.IsNullOrEmpty(exportArgs.ExportedFilename) && System.IO.File.Exists(exportArgs.ExportedFilename))
                                            await SendReceiptEmail(editedScadenPags, exportArgs.ExportedFilename);
                                    }
                                }
                            }

                            // Refresh scadens list
                            IEnumerable<ScadenViewModel> refreshList =
                                (from groups in DeadlineGroups
                                 from scadens in groups
                                 where scadens.Scaden != null && scadenToRefreshKeylist.Contains(scadens.Scaden.Key)
                                 || scadens.Doc != null && docToRefreshKeylist.Contains(scadens.Doc.Key)
                                 select scadens).ToList();

                            ScadenRepository refreshScadenRepository = new ScadenRepository(Application.Current.One);
                            DocTesRepository docTesRepository = new DocTesRepository(Application.Current.One);

                            foreach (ScadenViewModel scadenVM in refreshList)
                            {
                                if (scadenVM.Scaden != null)
                                    scadenVM.Scaden = refreshScadenRepository.Read(scadenVM.Scaden.Key);
                                else if (scadenVM.Doc != null)
                                {
                                    // The amount to pay is worked out as the summary does for the
                                    // notes it lists.
                                    var doc = docTesRepository.Read(scadenVM.Doc.Key);
                                    doc.TotDocDaPag = doc.Totale - doc.TotOmag;
                                    scadenVM.Doc = doc;
                                }
                            }

                            // The summary is re-read before leaving edit mode because the setter
                            // copies its totals back into this view model.
                            await scadenSummary.Read();
                            ListIsInEditMode = false;
                            Refresh(RefreshListType.AfterEditing);
                        }
                        else
                        {
                            await scadenSummary.Read();
                            await navigation.PopModalAsync();
                        }
                    }
                    catch (Exception ex)
                    {
                        Application.Current.Messages.Error(ex);
                    }
                });


            });

            // Prints the deadline report for the same filter as the list; the list filter is
            // mapped to the report's payment-state filter, with anything not matched giving Tutti,
            // and the summary's agent filter decides whether the report is by agent or by account.
            PrintCommand = new ViewModelCommandProxy(this, new PrintReportCommand("sca_",
                (reportFilename) =>
                {
                    FiltraStatoPagamento reportScadenType = filter == ScadenType.SoloIns ? FiltraStatoPagamento.Insoluti : filter == ScadenType.SoloRDScad ? FiltraStatoPagamento.RDScadute : filter == ScadenType.SoloDaRiscuotere ? FiltraStatoPagamento.DaRiscuotere : FiltraStatoPagamento.Tutti;

                    ScadenRepository repository = new ScadenRepository(Application.Current.One);
                    DataSet ds = repository.GetReportData(filter, scadenSummary.IsAgenteFiltered ? FiltroScadenze.Agente : FiltroScadenze.Anagrafica, anag, reportScadenType);

                    return DependencyService.Get<IPrintService>().CreateDataStorage(ds, "Scaden");
                }));

            #endregion

            Title = $"Scadenze - {anag.RagSoc}";
            CreateGroups(scadenSummary.Scadens, scadenSummary.DdtSosps, filter);

            // Counts built groups, which include the suspended note group, so this replaces the
            // value SetDefaultValues took from the deadline count alone.
            IsDeadlineNotEmpty = DeadlineGroups?.Count > 0;
            IsDdtSospNotEmpty = scadenSummary.DdtSosps?.Count > 0;
            IsEmpty = isDeadlineNotEmpty == false && isDdtSospNotEmpty == false;
        }

        /// <summary>
        /// Emails the exported receipt to the account's address with the configured copy address.
        /// Subject and body are the option templates with tags replaced from the payments, and the
        /// attachment is named after the first payment's date. The exported file is deleted
        /// afterwards, whether sending succeeded or not, and every error is shown to the user
        /// instead of being thrown.
        /// </summary>
        private async Task SendReceiptEmail(List<ScadenPag> scadenPags, string attachmentFile)
        {
            try
            {
                // An empty payment list is reported as a warning and nothing is sent.
                if (scadenPags.Count == 0)
                    throw new WarningException("Nessun pagamento da inviare");

                List<Attachment> attachments = new List<Attachment>();
                try
                {
                    if (Email.AreAttachmentsSupported)
                    {
                        string subject = "";
                        string messageBody = "";

                        subject = StandardStringTagsProvider.ReplaceEmailTags(App.Current.Options.IncEmailSubject, scadenPags.ToArray());
                        messageBody = StandardStringTagsProvider.ReplaceEmailTags(App.Current.Options.IncEmailBody, scadenPags.ToArray());

                        String attachmentName = $"Ricevuta del {scadenPags.First().DataPag:dd-MM-yy}.pdf";

                        attachments.Add(Attachment.From(attachmentFile, "application/pdf", attachmentName));

                        await Email.SendMessage(anag.Email, App.Current.Options.EmailCc, null, subject, messageBody, attachments.ToArray());
                    }
                    else
                        throw new WarningException("Nessun servizio email configurato");
                }
                finally
                {
                    // Only files actually attached are removed; if attachments are not supported
                    // the exported file is not in the list.
                    foreach (Attachment attachment in attachments)
                    {
                        if (System.IO.File.Exists(attachment.Path))
                            System.IO.File.Delete(attachment.Path);
                    }
                }
            }
            catch (Exception ex)
            {
                // One specific platform error with this message is shown as a plain warning that
                // the email could not be sent; all other errors are shown as they are.
                if (ex.HResult == -2146233088 && ex.Message.Contains("the native 'init' method returned nil"))
                    Application.Current.Messages.Error(new WarningException("Non è stato possibile inviare l'email"));
                else
                    Application.Current.Messages.Error(ex);
            }
        }

        /// <summary>
        /// Filters the deadlines by type, sorts them by due date and puts each into a group by
        /// name, then adds a group for suspended notes when the filter includes them. For example,
        /// SoloDaRiscuotere keeps R.D. rows past their due date and other rows marked insolvent,
        /// and also adds the note group. Groups are added to DeadlineGroups ordered by their Ord
        /// value.
        /// </summary>
        private void CreateGroups(IEnumerable<Scaden> scadens, IEnumerable<DocTes> ddtSosps, ScadenType filterType = ScadenType.Tutte)
        {
            Dictionary<String, ScadenGroup> scadenGroups = new Dictionary<String, ScadenGroup>();

            // SoloDdtSosp shows no deadlines at all, only suspended notes.
            if (filterType != ScadenType.SoloDdtSosp)
            {
                foreach (Scaden scaden in scadens.Where(
                        (s) => (filterType == ScadenType.SoloIns && s.Ins == true) ||
                        (filterType == ScadenType.SoloRDScad && s.Tipo == (short)TipoScaden.RD && s.DataScad < DateTime.Now.Date) ||
                        (filterType == ScadenType.SoloDaRiscuotere && ((s.Tipo == (short)TipoScaden.RD && s.DataScad < DateTime.Now.Date) || (s.Tipo != (short)TipoScaden.RD && s.Ins == true))) ||
                        (filterType == ScadenType.SoloScad && ((s.Tipo != (short)TipoScaden.RD && s.Ins == false) || (s.Tipo == (short)TipoScaden.RD && s.DataScad >= DateTime.Now.Date))) ||
                        filterType == ScadenType.Tutte).OrderBy(x => x.DataScad))
                {
                    ScadenGroup g;
                    String groupName;
                    // The first match wins: an authorization goes to Autorizzazioni even when
                    // insolvent, and an insolvent R.D. goes to Insoluti rather than R.D. Scadute.
                    if (scaden.IsAutorizzazione)
                        groupName = "Autorizzazioni";
                    else if (scaden.Ins == true)
                        groupName = "Insoluti";
                    else if (scaden.Tipo == (short)TipoScaden.RD && scaden.DataScad < DateTime.Now.Date)
                        groupName = "R.D. Scadute";
                    else
                        groupName = "Scadenze";

                    if (!scadenGroups.TryGetValue(groupName, out g))
                    {
                        g = new ScadenGroup(groupName);
                        scadenGroups.Add(groupName, g);
                    }
                    // Rows get the shared deletion queue and the edit state at the time they are
                    // built.
                    ScadenViewModel scadenVM = new ScadenViewModel(scaden, IncassoCommand, RemoveIncassoCommand, scadenPagsToDelete, ListIsInEditMode);
                    g.Add(scadenVM);
                }
            }

            if (filterType == ScadenType.Tutte || filterType == ScadenType.SoloDaRiscuotere || filterType == ScadenType.SoloDdtSosp)
            {
                ScadenGroup g;
                String groupName = "Ddt sospesi da incassare";
                g = new ScadenGroup(groupName);

                foreach (DocTes ddtSosp in ddtSosps)
                {
                    ScadenViewModel scadenVM = new ScadenViewModel(ddtSosp, IncassoCommand, RemoveIncassoCommand, scadenPagsToDelete, ListIsInEditMode);
                    g.Add(scadenVM);
                }
                // The note group is added only when it has at least one row.
                if (g.Count > 0)
                    scadenGroups.Add(groupName, g);
            }

            DeadlineGroups.AddRange(scadenGroups.Values.OrderBy(x => x.Ord));
        }

        /// <summary>
        /// Returns the staged payments that belong to one row, matching deadlines by the full
        /// deadline key including account type and code, and notes by document key with deadline
        /// number 0. A row with neither a deadline nor a document gives an empty list, never null.
        /// </summary>
        public List<ScadenPag> GetPendingPags(ScadenViewModel viewModel)
        {
            var list = (List<ScadenPag>)null;
            if (viewModel.Scaden != null)
            {
                var scaden = viewModel.Scaden;
                list = editedScadenPags.Where(pag =>
                    pag.Key.Az == scaden.Key.Az &&
                    pag.ScaAnno == scaden.Key.Anno &&
                    pag.ScaSerie == scaden.Key.Serie &&
                    pag.ScaNum == scaden.Key.Num &&
                    pag.ScaRata == scaden.Key.Rata &&
                    pag.AnaTipo == scaden.Key.AnaTipo &&
                    pag.AnaCod == scaden.Key.AnaCod
                ).ToList();

            }
            else if (viewModel.Doc != null)
            {
                var doc = viewModel.Doc;
                list = editedScadenPags.Where(pag =>
                    pag.Key.Az == doc.Key.Az &&
                    pag.DocRifTipo == doc.Key.Tipo &&
                    pag.DocRifAnno == doc.Key.Anno &&
                    pag.DocRifSerie == doc.Key.Serie &&
                    pag.DocRifNr == doc.Key.Nr &&
                    pag.ScaNum == 0
                ).ToList();
            }

            return list ?? new List<ScadenPag>();
        }

        /// <summary>
        /// Same matching over the deletion queue; for notes the deadline number is not checked.
        /// </summary>
        public List<ScadenPag> GetToDeletePags(ScadenViewModel viewModel)
        {
            var list = (List<ScadenPag>)null;
            if (viewModel.Scaden != null)
            {
                var scaden = viewModel.Scaden;
                list = scadenPagsToDelete.Where(pag =>
                    pag.Key.Az == scaden.Key.Az &&
                    pag.ScaAnno == scaden.Key.Anno &&
                    pag.ScaSerie == scaden.Key.Serie &&
                    pag.ScaNum == scaden.Key.Num &&
                    pag.ScaRata == scaden.Key.Rata &&
                    pag.AnaTipo == scaden.Key.AnaTipo &&
                    pag.AnaCod == scaden.Key.AnaCod
                ).ToList();

            }
            else if (viewModel.Doc != null)
            {
                var doc = viewModel.Doc;
                list = scadenPagsToDelete.Where(pag =>
                    pag.Key.Az == doc.Key.Az &&
                    pag.DocRifTipo == doc.Key.Tipo &&
                    pag.DocRifAnno == doc.Key.Anno &&
                    pag.DocRifSerie == doc.Key.Serie &&
                    pag.DocRifNr == doc.Key.Nr
                ).ToList();
            }

            return list ?? new List<ScadenPag>();
        }

        /// <summary>
        /// Stages one payment for a row and updates the footer totals; nothing is written to the
        /// database here. The row's number and line are left at 0 and its year is the current year.
        /// For example, with TotScad 500 and staged payments of 60 and 40, TotPag becomes 100 and
        /// TotRes 400.
        /// </summary>
        public void Incassa(ScadenViewModel viewModel, decimal impPag)
        {
            ScadenPag row = new ScadenPag(new ScadenPagKey());
            row.BindTo(App.Current.One);
            row.Key.Az = viewModel.Az;
            row.Key.Anno = (Int16)DateTime.Now.Year;
            row.Key.CodAge = Application.Current.CurrentProfile.CodAge;
            row.Key.Nr = 0;
            row.Key.Riga = 0;
            row.ImpPag = impPag;
            row.DataPag = DateTime.Now;

            if (viewModel.Scaden != null)
            {
                row.ScaAnno = viewModel.Scaden.Key.Anno;
                row.ScaSerie = viewModel.Scaden.Key.Serie;
                row.ScaNum = viewModel.Scaden.Key.Num;
                row.ScaRata = viewModel.Scaden.Key.Rata;
                row.AnaTipo = viewModel.Scaden.Key.AnaTipo;
                row.AnaCod = viewModel.Scaden.Key.AnaCod;

                // When the list was opened from a document, a deadline payment also records that
                // document and its destination.
                if (documento != null)
                {
                    row.CodDest = documento.CodDest;
                    row.DocRifTipo = documento.Key.Tipo;
                    row.DocRifAnno = documento.Key.Anno;
                    row.DocRifSerie = documento.Key.Serie;
                    row.DocRifNr = documento.Key.Nr;
                }
            }
            else
            {
                row.DocRifTipo = viewModel.Doc.Key.Tipo;
                row.DocRifAnno = viewModel.Doc.Key.Anno;
                row.DocRifSerie = viewModel.Doc.Key.Serie;
                row.DocRifNr = viewModel.Doc.Key.Nr;
                row.AnaTipo = viewModel.Doc.AnaTipo;
                row.AnaCod = viewModel.Doc.AnaCod;
            }

            row.Segno = "D";
            row.PagDaCont = "S";
            // Marks the payment as settling the row when it reaches the row amount; for example
            // amount 100, already paid 40 and payment 60 gives 100 >= 100, so "S", while a payment
            // of 50 gives "C".
            row.Saldo = row.ImpPag + viewModel.TotImpPag >= viewModel.Imp ? "S" : "C";

            /* We used IdUltTurno from the agent because the PAGSCA.IdTurno field
             * should contain the IdTurno generated by the agent's payment and not the server's one
             */
            row.IdTurno = Application.Current.CurrentProfile.TbAgente.IdUltTurno;

            EditedScadenPags.Add(row);

            TotPag = EditedScadenPags.Sum(item => item.ImpPag);
            TotRes = TotScad - TotPag;
        }

        /// <summary>
        /// Reloads flags and totals from the summary and reads the account's credit limit; called
        /// by the constructor and on every change of edit mode, before the mode-specific overrides.
        /// </summary>
        private void SetDefaultValues()
        {
            IsDeadlineNotEmpty = scadenSummary.Scadens?.Count > 0;
            IsDdtSospNotEmpty = scadenSummary.DdtSosps?.Count > 0;
            IsEmpty = isDeadlineNotEmpty == false && isDdtSospNotEmpty == false;
            TotRes = scadenSummary.TotRes;
            TotScad = scadenSummary.TotEspos;
            TotPag = scadenSummary.TotPag;

            if (anag != null)
                fido = (new ProgrAnagRepository(Application.Current.One)).GetFidoConcesso(anag.Key.Az, anag.Key.Tipo, anag.Key.Cod, String.Empty);
            else
                fido = 0;
        }

        /// <summary>
        /// Updates each row's edit flags for a change of mode: BeforeEditing sets the starting
        /// amounts and what can be edited or deleted, AfterEditing keeps the saved amounts and
        /// locks the rows, OnCancelEditing restores the amounts from before the session.
        /// </summary>
        private void Refresh(RefreshListType type)
        {
            var groupsCount = DeadlineGroups.Count;
            switch (type)
            {
                case RefreshListType.AfterEditing:
                    {
                        for (Int32 i = 0; i < groupsCount; i++)
                        {
                            Int32 itemsCount = DeadlineGroups[i].Count;
                            for (Int32 j = 0; j < itemsCount; j++)
                            {
                                // The amount edited in this session becomes the baseline for the
                                // next session's open part.
                                DeadlineGroups[i][j].LastEditedImpPag = DeadlineGroups[i][j].EditedImpPag;
                                DeadlineGroups[i][j].InEditMode = false;
                                DeadlineGroups[i][j].IsDeleteEnable = false;
                            }
                        }

                        break;
                    }
                case RefreshListType.BeforeEditing:
                    {
                        DateTime syncLastDate = Application.Current.DevicePreferences.SyncLastDate;

                        for (Int32 i = 0; i < groupsCount; i++)
                        {
                            Int32 itemsCount = DeadlineGroups[i].Count;
                            for (Int32 j = 0; j < itemsCount; j++)
                            {
                                decimal thisImpPag = DeadlineGroups[i][j].ImpPag ?? 0;
                                decimal thisImp = DeadlineGroups[i][j].Imp ?? 0;

                                Boolean hasPagLocali = false;
                                if (DeadlineGroups[i][j].Scaden != null)
                                {
                                    // e' tutto pagato nei db sync di cui non conosco gli ID
                                    hasPagLocali = DeadlineGroups[i][j].Scaden.ScadenPags.Any(x => x.DataIns > syncLastDate);
                                }
                                else if (DeadlineGroups[i][j].Doc != null)
                                {
                                    // e' tutto pagato nei db sync di cui non conosco gli ID
                                    hasPagLocali = DeadlineGroups[i][j].Doc.ScadenPags.Any(x => x.DataIns > syncLastDate);
                                }

                                // On the first session the baseline is the stored paid amount;
                                // later it is the last edited amount.
                                DeadlineGroups[i][j].LastEditedImpPag = firstEditing ? thisImpPag : DeadlineGroups[i][j].EditedImpPag;
                                // A row can be edited only while its baseline paid amount differs
                                // from its amount, so fully paid rows are locked.
                                DeadlineGroups[i][j].InEditMode = thisImp != DeadlineGroups[i][j].LastEditedImpPag;
                                // Deletion is offered when something is already paid or the row
                                // has payments inserted after the last sync.
                                DeadlineGroups[i][j].IsDeleteEnable = (DeadlineGroups[i][j].LastEditedImpPag != 0m) || hasPagLocali;
                            }
                        }

                        break;
                    }
                case RefreshListType.OnCancelEditing:
                    {
                        for (Int32 i = 0; i < groupsCount; i++)
                        {
                            Int32 itemsCount = DeadlineGroups[i].Count;
                            for (Int32 j = 0; j < itemsCount; j++)
                            {
                                decimal thisImpPag = DeadlineGroups[i][j].ImpPag ?? 0;
                                // The mode setter runs before this and clears firstEditing, so
                                // this takes LastEditedImpPag, which BeforeEditing seeded from the
                                // stored amount on the first session.
                                DeadlineGroups[i][j].EditedImpPag = firstEditing ? thisImpPag : DeadlineGroups[i][j].LastEditedImpPag;
                                DeadlineGroups[i][j].InEditMode = false;

                                DeadlineGroups[i][j].IsDeleteEnable = false;
                            }
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Which stage of an edit session Refresh is preparing the rows for.
        /// </summary>
        private enum RefreshListType
        {
            BeforeEditing = 0, AfterEditing = 1, OnCancelEditing = 2
        }
    }
}
