/*
 * Abstract base for a document list that loads, groups and publishes documents for the browser.
 * Read cancels any earlier load and waits briefly. It then asks the subclass's ReadCore for items
 * matching the filter shared with the owning browser, groups them by document header on a
 * background thread, and publishes items and groups together. GetReportData uses the same
 * cancellation source, so starting one cancels a pending run of the other. IsEmpty is recomputed
 * whenever Items or GroupedItems is replaced, and IsNotEmpty and IsDocumentPreviewVisible depend
 * on it. Subclasses supply ReadCore and the four totals, which ClearResults (called from the
 * constructor) resets to zero.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using One.Common.ViewModels;
using One.ViewModels;
using BriraRa.Entities;
using BriraRa.Repositories;
using LorleTec.Core.Utils;
using Xamarin.Forms;

namespace BriraRa.Forms.ViewModels

{
    public abstract class DocumentBrowserDocumentListViewModel : ViewModel
    {
        private ObservableCollection<DocumentBrowserDocItemViewModel> items;
        private List<DocumentGroupedItemsViewModel<DocTes, DocumentBrowserDocItemViewModel>> groupedItems;
        /// <summary>
        /// Shared by Read and GetReportData and replaced on every call, so only the most recent
        /// call holds a live token.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        private Boolean isEmpty = false;
        private DocumentBrowserDocItemViewModel selectedItem;

        protected DocumentBrowserViewModel documentBrowserViewModel;

        protected INavigation navigation;
        protected DocumentBrowserFilterViewModel filterViewModel;

        public DocumentBrowserDocumentListViewModel(INavigation navigation, DocumentBrowserViewModel documentBrowserViewModel)
        {
            this.navigation = navigation;
            this.documentBrowserViewModel = documentBrowserViewModel;
            // The filter is read once here, from the browser that created this list.
            this.filterViewModel = documentBrowserViewModel.DocumentBrowserFilterViewModel;
            ClearResults();
        }

        public ObservableCollection<DocumentBrowserDocItemViewModel> Items
        {
            get { return this.items; }
            protected set
            {
                SetAndNotifyIfChanged(ref this.items, value);
                // IsEmpty follows whichever collection was assigned last; Read assigns Items and
                // then GroupedItems, so the group count has the final say.
                IsEmpty = (Items.Count == 0);
            }
        }

        public List<DocumentGroupedItemsViewModel<DocTes, DocumentBrowserDocItemViewModel>> GroupedItems
        {
            get { return this.groupedItems; }
            protected set
            {
                SetAndNotifyIfChanged(ref this.groupedItems, value);
                IsEmpty = (GroupedItems.Count == 0);
            }
        }

        public async Task Read()
        {
            using (BeginOperation())
            {
                try
                {
                    // Cancelling the previous source makes an earlier Read or GetReportData still
                    // in flight see cancellation at its next check, so its stale result is not
                    // published over this one.
                    if (cancellationTokenSource != null)
                    {
                        cancellationTokenSource.Cancel();
                        cancellationTokenSource.Dispose();
                        cancellationTokenSource = null;
                    }
                    cancellationTokenSource = new CancellationTokenSource();
                    CancellationToken cancellationToken = cancellationTokenSource.Token;

                    // The 100 ms wait debounces bursts of calls: if three Reads start within 50
                    // ms, the first two find their tokens cancelled here and only the last reaches
                    // ReadCore.
                    await Task.Delay(100);
                    if (cancellationToken.IsCancellationRequested)
                        return;

                    ObservableCollection<DocumentBrowserDocItemViewModel> items = await ReadCore(filterViewModel, cancellationToken);

                    // Checked again because ReadCore may finish normally even after a newer call
                    // cancelled this token.
                    if (cancellationToken.IsCancellationRequested)
                        return;

                    List<DocumentGroupedItemsViewModel<DocTes, DocumentBrowserDocItemViewModel>> groups = await CreateGroups(items, cancellationToken);

                    // The selection is cleared before the lists are swapped, so it never points at
                    // an item from the old results.
                    this.SelectedItem = null;
                    this.Items = items;
                    this.GroupedItems = groups;
                }
                catch (AggregateException)
                {
                    return;
                }
                catch (OperationCanceledException)
                {
                    return;
                }
            }
        }

        protected abstract Task<ObservableCollection<DocumentBrowserDocItemViewModel>> ReadCore(DocumentBrowserFilterViewModel filterViewModel, CancellationToken cancellationToken);

        /// <summary>
        /// Builds one group per distinct DocTes, using DocTes as the dictionary key, so grouping
        /// follows DocTes equality; each item is appended to its group in input order.
        /// </summary>
        private async Task<List<DocumentGroupedItemsViewModel<DocTes, DocumentBrowserDocItemViewModel>>> CreateGroups(ObservableCollection<DocumentBrowserDocItemViewModel> items, CancellationToken cancellationToken)
        {
            Dictionary<DocTes, DocumentGroupedItemsViewModel<DocTes, DocumentBrowserDocItemViewModel>> groups = new Dictionary<BriraRa.Entities.DocTes, DocumentGroupedItemsViewModel<DocTes, DocumentBrowserDocItemViewModel>>();

            await Task.Run(() =>
            {
                foreach (DocumentBrowserDocItemViewModel vm in items)
                {
                    DocTes groupByDocTes = vm.DocTes;

                    DocumentGroupedItemsViewModel<DocTes, DocumentBrowserDocItemViewModel> group;
                    if (!groups.TryGetValue(groupByDocTes, out group))
                    {
                        // The header text comes from the first item met for that DocTes plus the
                        // header date as two-digit day, month and year; RowSpan 2 is set on every
                        // group.
                        group = new DocumentGroupedItemsViewModel<DocTes, DocumentBrowserDocItemViewModel>(groupByDocTes)
                        {
                            Text = String.Format("{0} del {1:dd/MM/yy}", vm.InfoDocumento, vm.DocTes.Data),
                            RowSpan = 2,
                        };
                        groups.Add(groupByDocTes, group);
                    }

                    group.Add(vm);
                    // Checked after each item, so cancellation throws OperationCanceledException
                    // out of Task.Run, which Read catches.
                    cancellationToken.ThrowIfCancellationRequested();
                }
            });

            return groups.Values.ToList();
        }

        /// <summary>
        /// Returns null when cancelled; because it replaces the shared source, calling it also
        /// cancels a Read still in progress.
        /// </summary>
        public async Task<DataSet> GetReportData()
        {
            using (BeginOperation())
            {
                try
                {
                    if (cancellationTokenSource != null)
                    {
                        cancellationTokenSource.Cancel();
                        cancellationTokenSource.Dispose();
                        cancellationTokenSource = null;
                    }
                    cancellationTokenSource = new CancellationTokenSource();
                    CancellationToken cancellationToken = cancellationTokenSource.Token;

                    return await GetReportDataCore(filterViewModel, cancellationToken);
                }
                catch (AggregateException)
                {
                    return null;
                }
                catch (OperationCanceledException)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// By default the report data is queried on a background thread from the row repository,
        /// using the current filter; subclasses may override this.
        /// </summary>
        protected virtual Task<DataSet> GetReportDataCore(DocumentBrowserFilterViewModel filterViewModel, CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                return new DocRigEntityRepository(Application.Current.One).GetReportData(filterViewModel);
            });
        }

        /// <summary>
        /// Both collections are replaced with empty instances rather than set to null, because the
        /// setters read Count on the new value.
        /// </summary>
        public void ClearResults()
        {
            this.Items = new ObservableCollection<DocumentBrowserDocItemViewModel>();
            this.GroupedItems = new List<DocumentGroupedItemsViewModel<DocTes, DocumentBrowserDocItemViewModel>>();
            this.TotImp = 0;
            this.TotCol1 = 0;
            this.TotCol2 = 0;
            this.TotCol3 = 0;

            // Set explicitly so the result is true no matter which of the setters above ran last.
            this.IsEmpty = true;
        }

        public abstract Decimal TotImp { get; protected set; }
        public abstract Decimal TotCol1 { get; protected set; }
        public abstract Decimal TotCol2 { get; protected set; }
        public abstract Decimal TotCol3 { get; protected set; }

        public Boolean IsEmpty
        {
            get { return this.isEmpty; }
            private set
            {
                // Dependent properties are notified only when the value actually changes.
                if (SetAndNotifyIfChanged(ref this.isEmpty, value))
                {
                    NotifyPropertyChanged(() => IsNotEmpty);
                    NotifyPropertyChanged(() => IsDocumentPreviewVisible);
                }
            }
        }

        public Boolean IsNotEmpty
        {
            get { return !this.IsEmpty; }
        }

        public DocumentBrowserDocItemViewModel SelectedItem
        {
            get { return this.selectedItem; }
            set
            {
                if (SetAndNotifyIfChanged(ref this.selectedItem, value))
                {
                    NotifyPropertyChanged(() => IsDocumentPreviewVisible);
                }
            }
        }

        /// <summary>
        /// The preview is visible only when an item is selected and the list has results.
        /// </summary>
        public Boolean IsDocumentPreviewVisible
        {
            get { return (this.SelectedItem != null) && this.IsNotEmpty; }
        }

        /// <summary>
        /// Linear search by key. The first match becomes the selection; if nothing matches, the
        /// current selection is left unchanged.
        /// </summary>
        internal void SelectItem(DocTesKey key)
        {
            foreach (DocumentBrowserDocItemViewModel vm in Items)
            {
                if (vm.DocTes.Key.Equals(key))
                {
                    this.SelectedItem = vm;
                    return;
                }
            }
        }
    }
}
