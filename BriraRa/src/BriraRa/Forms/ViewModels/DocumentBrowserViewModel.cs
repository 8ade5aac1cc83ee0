/*
 * Coordinates the document browser. It owns the filter, picks a list view model according to the
 * current layout (rows or headers), and rebuilds and reloads that list when the layout changes. It
 * mirrors the list's busy state and forwards the list's selection to the preview view model. It
 * also updates the title, the document-type list and column visibility when filter properties
 * change. The layouts are read from and written back to the user preferences. The constructor
 * wires things in order: filter, print command, optional customer restriction, filter
 * subscription, document types, layouts, preview, and finally the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

using BriraRa.Entities;
using BriraRa.Repositories;
using BriraRa.Forms.Commands;
using One.ViewModels;
using LorleTec.Core.Utils;
using Xamarin.Forms;
using One.Core;
using One.Forms.Commands;
using BriraRa.Forms.ViewModels;
using LorleTec.Reports;

namespace BriraRa.Forms.ViewModels
{
    public class DocumentBrowserViewModel : ViewModel
    {
        #region Properties

        private DocumentBrowserLayout currentLayout;
        private DocumentBrowserPreviewLayout currentPreviewLayout;
        private DocumentBrowserDocumentListViewModel documentList;

        private INavigation navigation;

        private DocumentPreviewViewModel documentPreviewViewModel;
        private bool isDocumentPreviewVisible = true;

        public DocumentBrowserFilterViewModel DocumentBrowserFilterViewModel { get; private set; }

        /// <summary>
        /// Totals column: shown in header layout, or whenever the filter marks documents as
        /// IsDocEvadibile. For example, rows layout with IsDocEvadibile gives totals visible and
        /// the amount column hidden.
        /// </summary>
        public Boolean IsTotColVisible
        {
            get { return this.IsHeaderLayout || this.DocumentBrowserFilterViewModel.IsDocEvadibile; }
        }

        public Boolean IsImpColVisible
        {
            get { return this.IsHeaderLayout && !this.DocumentBrowserFilterViewModel.IsDocEvadibile; }
        }

        public Boolean IsHeaderLayout
        {
            get { return this.CurrentLayout == DocumentBrowserLayout.DocumentHeaders; }
        }

        public Boolean IsDocumentPreviewVisible
        {
            get { return this.isDocumentPreviewVisible; }
            set
            {
                // A new preview view model is created only when the flag changes to true;
                // switching it off keeps the existing one.
                if (SetAndNotifyIfChanged(ref this.isDocumentPreviewVisible, value) && this.isDocumentPreviewVisible)
                {
                    CreateDocumentPreviewViewModel();
                }
            }
        }

        public DocumentPreviewViewModel DocumentPreviewViewModel
        {
            get { return this.documentPreviewViewModel; }
            private set { SetAndNotifyIfChanged(ref this.documentPreviewViewModel, value); }
        }

        /// <summary>
        /// Document types found for the filter's date range and customer; refreshed whenever either
        /// date changes.
        /// </summary>
        public List<TbDocTipo> TbDocTipiUsed { get; private set; }

        public DocumentBrowserDocumentListViewModel DocumentList
        {
            get { return this.documentList; }
            private set
            {
                // Before switching lists, the handler is detached from the old one. If the old
                // list is still busy, the EndOperation here balances the BeginOperation this view
                // model started when it saw the list become busy, so the browser does not stay
                // busy after the swap.
                if (this.documentList != null)
                {
                    this.documentList.PropertyChanged -= DocumentList_PropertyChanged;
                    if (this.documentList.IsBusy)
                        EndOperation();
                }

                if (SetAndNotifyIfChanged(ref this.documentList, value) && this.documentList != null)
                {
                    this.documentList.PropertyChanged += DocumentList_PropertyChanged;
                }
            }
        }

        private void DocumentList_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsBusy")
            {
                // A change of IsBusy on the list starts or ends an operation here, keeping the
                // browser's busy state in step with the list.
                if (this.documentList?.IsBusy ?? false)
                    BeginOperation();
                else
                    EndOperation();
            }
            else if ((e.PropertyName == "SelectedItem") && this.isDocumentPreviewVisible)
            {
                // Pushed only while the preview is enabled; a null selection is passed on as well.
                this.documentPreviewViewModel.DocTesViewModel = this.DocumentList.SelectedItem;
            }
        }

        #endregion

        #region Constructors

        public DocumentBrowserViewModel(INavigation navigation) : this(navigation, null)
        {
        }

        public DocumentBrowserViewModel(INavigation navigation, Anag filterAnag)
        {
            this.navigation = navigation;
            this.DocumentBrowserFilterViewModel = new DocumentBrowserFilterViewModel(navigation);
            // The print callback fetches report data from the current list and gives the DataSet
            // to the platform print service under the name DocRig. A null DataSet from a cancelled
            // load is passed on unchanged.
            this.PrintCommand = new ViewModelCommandProxy(this, new PrintReportCommand("docs_", reportFilename =>
            {
                var ds = this.DocumentList.GetReportData().Result;
                return DependencyService.Get<BriraRa.Services.IPrintService>().CreateDataStorage(ds, "DocRig");
            }));

            // When opened for a specific customer, the customer filter is locked to that customer
            // and the title shows its name.
            if (filterAnag != null)
            {
                this.DocumentBrowserFilterViewModel.CanChangeAnagKey = false;
                this.Title = String.Format("Documenti - {0}", filterAnag.RagSoc);
                this.DocumentBrowserFilterViewModel.AnagKey = filterAnag.Key;
            }

            // Subscribed before UpdateTbDocTipiUsed, so filter changes made while choosing the
            // document type are handled below.
            this.DocumentBrowserFilterViewModel.PropertyChanged += this.SearchFilters_PropertyChanged;
            UpdateTbDocTipiUsed();

            // Casting an int to an enum does not reject out-of-range values; the fallbacks apply
            // only when reading the preference throws.
            try
            {
                this.currentLayout = (DocumentBrowserLayout)Application.Current.UserPreferences.DocumentBrowserLastLayout;
            }
            catch (Exception)
            {
                this.currentLayout = DocumentBrowserLayout.DocumentHeaders;
            }

            try
            {
                this.currentPreviewLayout = (DocumentBrowserPreviewLayout)Application.Current.UserPreferences.DocumentBrowserLastPreviewLayout;
            }
            catch (Exception)
            {
                this.currentPreviewLayout = DocumentBrowserPreviewLayout.Rows;
            }

            // The preview is created before any list exists, so it starts with a null item through
            // the null-conditional access in CreateDocumentPreviewViewModel.
            if (this.isDocumentPreviewVisible)
                CreateDocumentPreviewViewModel();
            // The list is built here but not read; Read is called only when the layout changes.
            UpdateDocumentList();
        }

        public DocumentBrowserLayout CurrentLayout
        {
            get { return this.currentLayout; }
            set
            {
                // The preference is saved only on a real change, and OnPropertyChanged then
                // replaces and reloads the list.
                if (SetAndNotifyIfChanged(ref this.currentLayout, value))
                {
                    Application.Current.UserPreferences.DocumentBrowserLastLayout = (int)this.currentLayout;
                }
            }
        }

        public DocumentBrowserPreviewLayout CurrentPreviewLayout
        {
            get { return this.currentPreviewLayout; }
            set
            {
                if (SetAndNotifyIfChanged(ref this.currentPreviewLayout, value))
                {
                    Application.Current.UserPreferences.DocumentBrowserLastPreviewLayout = (int)this.currentPreviewLayout;
                }
            }
        }

        #endregion

        private void SearchFilters_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Date changes refresh the document types. Sospesi or Evasi changes retitle. A Tipo
            // change retitles only when CanChangeAnagDestKey is true, and it always refreshes
            // column visibility.
            if ((e.PropertyName == "DaData") || (e.PropertyName == "AData"))
            {
                UpdateTbDocTipiUsed();
            }
            else if (e.PropertyName == "Sospesi")
            {
                UpdateTitle();
            }
            else if (e.PropertyName == "Evasi")
            {
                UpdateTitle();
            }
            else if (e.PropertyName == "Tipo")
            {
                if (this.DocumentBrowserFilterViewModel.CanChangeAnagDestKey)
                {
                    UpdateTitle();
                }
                NotifyPropertyChanged(() => IsImpColVisible);
                NotifyPropertyChanged(() => IsTotColVisible);
            }
        }

        private void UpdateTitle()
        {
            string title = null;
            // Codes are compared case-insensitively. Sospesi wins over Evasi, and otherwise the
            // title is Backorder. For example, a matching Tipo with Sospesi false and Evasi true
            // gives "Storico - " plus the type description. With no list, an empty Tipo or no
            // match, the title becomes "Documenti", replacing any customer title set in the
            // constructor.
            if ((this.TbDocTipiUsed != null) && !String.IsNullOrEmpty(this.DocumentBrowserFilterViewModel.Tipo))
            {
                foreach (TbDocTipo tbDocTipo in TbDocTipiUsed)
                {
                    if (String.Compare(tbDocTipo.Key.Cod, this.DocumentBrowserFilterViewModel.Tipo, true) == 0)
                    {
                        if (this.DocumentBrowserFilterViewModel.Sospesi)
                        {
                            title = String.Format("Sospesi - {0}", tbDocTipo.Des);
                            break;
                        }
                        else if (this.DocumentBrowserFilterViewModel.Evasi == true)
                        {
                            title = String.Format("Storico - {0}", tbDocTipo.Des);
                            break;
                        }
                        else
                        {
                            title = String.Format("Backorder - {0}", tbDocTipo.Des);
                            break;
                        }
                    }
                }
            }
            this.Title = title ?? "Documenti";
        }

        private void UpdateTbDocTipiUsed()
        {
            this.TbDocTipiUsed = new DocTesRepository(Application.Current.One).GetDistinctTbDocTipi(this.DocumentBrowserFilterViewModel.DaData, this.DocumentBrowserFilterViewModel.AData, this.DocumentBrowserFilterViewModel.AnagKey);

            // When exactly one type occurs in the range, it is preselected in the filter by
            // matching the entry Value to its code; with zero or several types the selection is
            // left alone.
            if (this.TbDocTipiUsed.Count == 1)
            {
                foreach (var item in this.DocumentBrowserFilterViewModel.DocumentTypes)
                {
                    if (object.Equals(item.Value, this.TbDocTipiUsed[0].Key.Cod))
                    {
                        this.DocumentBrowserFilterViewModel.SelectedDocumentType = item;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// This is async void, so callers cannot observe failures; exceptions, including those from
        /// Read, are caught and shown as an error message.
        /// </summary>
        protected override async void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            try
            {
                base.OnPropertyChanged(e);

                if (e.PropertyName == "CurrentLayout")
                {
                    // The new list is read right away. Column visibility is re-announced
                    // afterwards because IsHeaderLayout has changed.
                    UpdateDocumentList();
                    await this.DocumentList.Read();
                    NotifyPropertyChanged(() => IsImpColVisible);
                    NotifyPropertyChanged(() => IsTotColVisible);
                }
            }
            catch (Exception ex)
            {
                Services.Messages.Error(this, new ErrorMessage(ex));
            }
        }

        public void UpdateDocumentList()
        {
            // DocumentRows gets the row list; every other layout gets the header list.
            if (this.CurrentLayout == DocumentBrowserLayout.DocumentRows)
                this.DocumentList = new DocumentBrowserDocRigListViewModel(this.navigation, this);
            else
                this.DocumentList = new DocumentBrowserDocTesListViewModel(this.navigation, this);
        }

        /// <summary>
        /// Each call creates a new preview seeded with the current selection, which may be null,
        /// and hides its header section.
        /// </summary>
        private void CreateDocumentPreviewViewModel()
        {
            var item = this.DocumentList?.SelectedItem;
            this.DocumentPreviewViewModel = new DocumentPreviewViewModel(this.navigation, this, item)
            {
                IsDocTesVisible = false
            };
        }

        public ICommand PrintCommand { get; private set; }
    }
}
