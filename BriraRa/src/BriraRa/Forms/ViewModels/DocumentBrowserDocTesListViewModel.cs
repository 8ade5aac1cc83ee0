/*
 * Loads the document headers that match the browser filter on a worker thread and turns each into
 * a row view model with striped background and a delete command. ReadCore runs the header query,
 * then a repository aggregate (fulfilled sum when IsDocEvadibile, paid sum otherwise) that becomes
 * TotCol1, and only then calls CreateCollection. CreateCollection sums TotImp and the third column
 * over the rows and derives TotCol2 from that sum and TotCol1, so TotCol1 must be assigned first.
 * A cancellation seen at either check returns null instead of a collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using BriraRa.Entities;
using BriraRa.Forms.Commands;
using BriraRa.Repositories;
using BriraRa.Searches;
using Xamarin.Forms;
using One.Forms.Commands;

namespace BriraRa.Forms.ViewModels
{
    /// <summary>
    /// Lists document headers and derives the outstanding total from the total and the fulfilled or
    /// paid sum.
    /// </summary>
    public class DocumentBrowserDocTesListViewModel : DocumentBrowserDocumentListViewModel
    {
        decimal totImp;
        decimal totCol1;
        decimal totCol2;
        decimal totCol3;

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
            get { return totCol1; }
            protected set
            {
                SetAndNotifyIfChanged(ref totCol1, value);
            }
        }

        public override decimal TotCol2
        {
            get { return totCol2; }
            protected set
            {
                SetAndNotifyIfChanged(ref totCol2, value);
            }
        }

        public override decimal TotCol3
        {
            get { return totCol3; }
            protected set
            {
                SetAndNotifyIfChanged(ref totCol3, value);
            }
        }

        public DocumentBrowserDocTesListViewModel(INavigation navigation, DocumentBrowserViewModel documentBrowserViewModel)
            : base(navigation, documentBrowserViewModel)
        {
        }

        protected async override Task<ObservableCollection<DocumentBrowserDocItemViewModel>> ReadCore(DocumentBrowserFilterViewModel filterViewModel, CancellationToken cancellationToken)
        {
            // If the token is already cancelled before the work starts, the task ends as cancelled
            // and the await throws instead of returning null.
            return await Task.Run(() =>
            {

                var docTesRepository = new DocTesRepository(Application.Current.One);
                // Both queries run to completion even if cancellation is requested meanwhile; the
                // token is only checked after them.
                var docTesList = docTesRepository.GetAll(filterViewModel);

                decimal totCol1;
                if (filterViewModel.IsDocEvadibile)
                {
                    // TotCol1 comes from a repository aggregate over the whole filter, not from
                    // the rows, and is set only after the cancellation check.
                    totCol1 = new DocTesRepository(Application.Current.One).GetTotEvas(filterViewModel);
                }
                else
                {
                    totCol1 = new DocTesRepository(Application.Current.One).GetTotPag(filterViewModel);
                }

                if (cancellationToken.IsCancellationRequested)
                    return null;

                // Assigned on the worker thread, before the rows exist, so CreateCollection can
                // subtract it.
                TotCol1 = totCol1;
                return CreateCollection(docTesList, cancellationToken);
            }, cancellationToken);
        }
        
        ObservableCollection<DocumentBrowserDocItemViewModel> CreateCollection(IEnumerable<DocTes> docTesList, CancellationToken cancel)
        {
            var collection = new ObservableCollection<DocumentBrowserDocItemViewModel>();

            var documentEditCommand = new EditDocumentCommand(navigation);

            // date accumulates the third-column sum from 0, not a date value.
            decimal date;
            date = 0;

            decimal totImp = 0;
            // contDoc counts every row, so backgrounds alternate strictly: rows 0, 2, 4 use the
            // default colour and rows 1, 3 use WhiteSmoke.
            int contDoc = 0;
            foreach (var documentoTes in docTesList)
            {

                // The customer is shown per row only when the filter has no customer selected
                // (AnagKey.Cod is 0).
                var viewModel = new DocumentBrowserDocItemViewModel(documentoTes, filterViewModel.VisPrzList, filterViewModel.IsDocEvadibile, this.documentBrowserViewModel.IsHeaderLayout)
                {
                    IsAnagVisible = filterViewModel.AnagKey.Cod == 0
                };
                // After a delete, other screens are notified and the list is re-read; failures are
                // reported, not thrown.
                viewModel.DeleteDocumentCommand = new DelegateCommand<DocTesKey>(async (command, docTesKey) =>
                {
                    try
                    {
                        var documentiRepository = new DocumentiRepository(Application.Current.One);

                        documentiRepository.Delete(docTesKey);

                        MessagingCenter.Send(Application.Current, new Messaging.DocumentDeletedMessage());

                        // Re-reads the whole list, so the deleted row and all totals are rebuilt
                        // rather than patched.
                        await Read();
                    }
                    catch (Exception ex)
                    {
                        Application.Current.Messages.Error(ex);
                    }
                });

                viewModel.BackgroundColor = contDoc % 2 == 1 ? Color.WhiteSmoke : Color.Default;

                collection.Add(viewModel);

                // Sums what each row shows as its third column, or the raw document total for
                // non-fulfillable documents.
                if (filterViewModel.IsDocEvadibile)
                    date += viewModel.TotCol3;
                else
                    date += documentoTes.Totale;

                totImp += viewModel.TotImp;

                contDoc++;
            }

            // A cancelled pass discards its sums and leaves TotImp, TotCol2 and TotCol3 as they
            // were, although TotCol1 has already been updated by ReadCore.
            if (cancel.IsCancellationRequested)
                return null;

            TotImp = totImp;
            // Example: sum 1000 and fulfilled 700 give 300 outstanding; TotCol1 must already be
            // set by ReadCore.
            TotCol2 = date - TotCol1;
            // TotCol2 turns negative whenever the aggregate in TotCol1 exceeds this row sum, for
            // example 500 minus 600 gives -100.
            TotCol3 = date;

            return collection;
        }
    }
}
