/*
 * Loads document lines on a background task, turns each line into a row view model, and stores
 * four list totals that override the base list's. The lines come either from one document given by
 * FilterDocTes or from the browser's filter. ReadCore pauses briefly, queries, and then builds the
 * collection, checking the cancellation token between these steps and returning null once it is
 * cancelled. A change of FilterDocTes starts a new read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using BriraRa.Entities;
using BriraRa.Forms.Commands;
using BriraRa.Repositories;
using BriraRa.Searches;
using One.Core;
using Xamarin.Forms;

namespace BriraRa.Forms.ViewModels
{
    public class DocumentBrowserDocRigListViewModel : DocumentBrowserDocumentListViewModel
    {
        decimal totImp;
        decimal totEvas;
        decimal totNonEvas;
        decimal totale;
        DocTes filterDocTes;

        public override decimal TotImp
        {
            get { return totImp; }
            protected set
            {
                SetAndNotifyIfChanged(ref totImp, value);
            }
        }

        public override decimal TotCol1
        {
            get { return totEvas; }
            protected set
            {
                SetAndNotifyIfChanged(ref totEvas, value);
            }
        }

        public override decimal TotCol2
        {
            get { return totNonEvas; }
            protected set
            {
                SetAndNotifyIfChanged(ref totNonEvas, value);
            }
        }

        public override decimal TotCol3
        {
            get { return totale; }
            protected set
            {
                SetAndNotifyIfChanged(ref totale, value);
            }
        }

        public DocTes FilterDocTes
        {
            get { return filterDocTes; }
            protected set { SetAndNotifyIfChanged(ref filterDocTes, value); }
        }

        public DocumentBrowserDocRigListViewModel(INavigation navigation, DocumentBrowserViewModel documentBrowserViewModel)
            : base(navigation, documentBrowserViewModel)
        {
        }

        protected DocumentBrowserDocRigListViewModel(INavigation navigation, DocumentBrowserViewModel documentBrowserViewModel, DocTes filterDocTes)
            : this(navigation, documentBrowserViewModel)
        {
            // The field is assigned directly, so constructing with a document raises no
            // FilterDocTes notification and starts no read.
            this.filterDocTes = filterDocTes;
        }

        protected async override Task<ObservableCollection<DocumentBrowserDocItemViewModel>> ReadCore(DocumentBrowserFilterViewModel filterViewModel, CancellationToken cancellationToken)
        {
            return await Task.Run(() =>
            {
                ObservableCollection<DocumentBrowserDocItemViewModel> collection = null;

                // The event is never set, so Wait just pauses for 0.2 s. A read cancelled during
                // this pause never queries the repository.
                using (var disposeToken = new ManualResetEventSlim())
                    disposeToken.Wait(TimeSpan.FromSeconds(0.2));

                if (!cancellationToken.IsCancellationRequested)
                {
                    IEnumerable<DocRigEntity> docTesList;

                    // With a filter document, only that document's lines are read by its key.
                    // Otherwise the browser's filter selects the lines.
                    if (filterDocTes != null)
                    {
                        var docRigRepository = new DocRigEntityRepository(Application.Current.One);

                        docTesList = docRigRepository.GetAll(filterDocTes.Key);
                    }
                    else
                    {
                        var docRigRepository = new DocRigEntityRepository(Application.Current.One);

                        docTesList = docRigRepository.GetAll(filterViewModel);
                    }

                    if (!cancellationToken.IsCancellationRequested)
                        collection = CreateCollection(docTesList, cancellationToken);
                }

                return collection;
            }, cancellationToken);
        }

        ObservableCollection<DocumentBrowserDocItemViewModel> CreateCollection(IEnumerable<DocRigEntity> docRigList, CancellationToken cancel)
        {
            var collection = new ObservableCollection<DocumentBrowserDocItemViewModel>();

            decimal totaleEvas = 0;
            decimal totSenzaEvas = 0;
            decimal totImp = 0;
            decimal totPag = 0;
            int index = 0;

            foreach (var docRig in docRigList)
            {
                // Rows take their flags from the filterViewModel member and the browser's layout.
                // The document caption shows only when several documents are listed. The customer
                // shows only when the filter has no customer code (Cod 0) and the list does not
                // belong to a single document.
                var viewModel = new DocumentBrowserDocRigItemViewModel(filterDocTes, docRig, filterViewModel.VisPrzList, filterViewModel.IsDocEvadibile, this.documentBrowserViewModel.IsHeaderLayout)
                {
                    IsInfoDocumentoVisible = filterDocTes == null,
                    IsAnagVisible = filterViewModel.AnagKey.Cod == 0 && filterDocTes == null,
                    BackgroundColor = index % 2 == 1 ? Color.WhiteSmoke : Color.Default,
                    IsPromo = docRig.IsPromo
                };

                collection.Add(viewModel);

                // The totals add up each line's own amounts, as its cells show them.
                totImp += viewModel.Imp;
                totPag += viewModel.ImpEvas;
                totSenzaEvas += viewModel.ImpNonEvas;
                totaleEvas += viewModel.Imp;

                // Promo header rows do not advance the stripe index, so a header shares its colour
                // with the row after it. For example, rows A, header H and B get Default,
                // WhiteSmoke and WhiteSmoke.
                if (!docRig.IsPromoHeader)
                    index++;
            }

            // The loop itself never checks the token, so the whole list is built first. A
            // cancelled read then returns null and leaves the previous totals untouched.
            if (cancel.IsCancellationRequested)
                return null;

            // The totals are published only after the full pass. The setters notify only for
            // values that changed.
            TotImp = totImp;
            TotCol1 = totPag;
            TotCol2 = totSenzaEvas;
            TotCol3 = totaleEvas;

            return collection;
        }

        protected override async void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // Read is awaited inside try, because an exception escaping an async void method
            // cannot reach any caller. Failures are reported as error messages instead.
            try
            {
                base.OnPropertyChanged(e);

                if (e.PropertyName == "FilterDocTes")
                {
                    await Read();
                }
            }
            catch (Exception ex)
            {
                Services.Messages.Error(this, new ErrorMessage(ex));
            }
        }
    }
}
