/*
 * Backs a pane that lists suspended documents across all dates, grouped by document type, with
 * commands to search, edit and delete. SearchCommand queries DocTesRepository inside a
 * single-execution async command and groups the results off the UI thread. It then hands the
 * finished collection to the main thread and waits until it is assigned. Saving through the edit
 * command or deleting a document reruns the search, so the pane refreshes after changes. Results
 * drives IsEmpty, which in turn raises IsNotEmpty for bindings.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BriraRa.Entities;
using BriraRa.Forms.Commands;
using BriraRa.Messaging;
using BriraRa.Repositories;
using BriraRa.Searches;
using LorleTec.Core.Data;
using LorleTec.Core.Extensions;
using Xamarin.Forms;
using MvvmHelpers;
using One.Common.ViewModels;
using One.Forms.Platform;
using One.Forms.Commands;
using One.ViewModels;
using System.Windows.Input;

namespace BriraRa.Forms.ViewModels
{
    internal class CustomerListDocumentsPaneViewModel : ViewModel
	{
        private INavigation navigation;
        /// <summary>
        /// Holds the running search's cancellation source from the start of the search until the
        /// finally block clears it.
        /// </summary>
        private CancellationTokenSource currentSearchCancellationTokenSource;
        private ObservableRangeCollection<GroupedItemsViewModel<DocTes>> results;
        private bool isEmpty;

        public CustomerListDocumentsPaneViewModel(INavigation navigation)
        {
            this.navigation = navigation;

            this.results = new ObservableRangeCollection<GroupedItemsViewModel<DocTes>>();

            // EditDocumentCommand stays null when the application cannot emit documents.
            if (Application.Current.CanEmitDocuments)
            {
                var editCommand = new EditDocumentCommand(navigation);
                editCommand.DocumentSaved += EditCommand_DocumentSaved;

                this.EditDocumentCommand = EditDocumentCommand = new ViewModelCommandProxy(this, editCommand);
            }

            // SingleExecutionAsyncDelegateCommand supplies the cancellation source for each run,
            // and the BeginOperation scope spans the whole search until the using block exits.
            this.SearchCommand = new ViewModelCommandProxy(this, new SingleExecutionAsyncDelegateCommand<object>((command, arg, cancellationTokenSource) =>
            {
                using (this.BeginOperation(null))
                {
                    this.currentSearchCancellationTokenSource = cancellationTokenSource;

                    try
                    {
                        // tsc lets this worker block until the main-thread assignment has actually
                        // finished or failed.
                        var tsc = new TaskCompletionSource<bool>();

                        var cancellationToken = cancellationTokenSource.Token;
                        cancellationToken.ThrowIfCancellationRequested();

                        var options = new SearchDocumentOptions();
                        // Using the SQL minimum and maximum dates keeps the date range from
                        // excluding any suspended document.
                        options.DaData = LorleTec.Core.Data.SqlLiterals.SqlDateMin;
                        options.AData = LorleTec.Core.Data.SqlLiterals.SqlDateMax;
                        options.Sospesi = true;

                        var searchResults = new DocTesRepository(Application.Current.One).GetAll(options);

                        cancellationToken.ThrowIfCancellationRequested();

                        var results = new ObservableRangeCollection<GroupedItemsViewModel<DocTes>>();

                        foreach (var result in searchResults)
                        {
                            // Groups are keyed on the upper-cased Tipo, so types that differ only
                            // in case share a group. Groups appear in the order their first
                            // document arrives and take their title from that document's
                            // TbDocTipo.Des.
                            var groupKey = result.Key.Tipo.ToUpper();

                            var group = results.FirstOrDefault(item => item.Key == groupKey);
                            if (group == null)
                            {
                                group = new GroupedItemsViewModel<DocTes>(groupKey);
                                group.Text = result.TbDocTipo.Des;

                                results.Add(group);
                            }

                            group.Add(result);
                        }

                        Application.Current.InvokeOnMainThread(() =>
                        {
                            try
                            {
                                // The token is rechecked on the main thread, so a search cancelled
                                // while waiting does not overwrite newer results.
                                cancellationToken.ThrowIfCancellationRequested();

                                this.Results = results;

                                tsc.SetResult(true);
                            }
                            catch (Exception ex)
                            {
                                tsc.SetException(ex);
                            }
                        });

                        // Wait blocks until the main-thread callback runs. A failure or
                        // cancellation set on tsc comes back wrapped in AggregateException and is
                        // absorbed by the first catch.
                        tsc.Task.Wait();
                    }
                    catch (AggregateException) { }
                    catch (OperationCanceledException) { }
                    catch (Exception ex)
                    {
                        // Other errors are reported through the message service on the main
                        // thread.
                        Application.Current.InvokeOnMainThread(() =>
                        {
                            Application.Current.Messages.Error(ex);
                        });
                    }
                    finally
                    {
                        this.currentSearchCancellationTokenSource = null;
                    }
                }
            }, null, null));

            // After the confirmation query, the document is deleted by key and a
            // DocumentDeletedMessage is broadcast through MessagingCenter for other listeners. The
            // search then reruns so the document drops out of the pane.
            this.DeleteDocumentCommand = new ViewModelCommandProxy(this, new DelegateCommand<DocTesKey>(async (command, docTesKey) =>
            {
                try
                {
                    var ans = await Application.Current.Messages.Query("Sei sicuro di voler eliminare questo documento?", "No", "Elimina");
                    if (!ans)
                    {
                        DocumentiRepository docRepo = new(Application.Current.One);
                        docRepo.Delete(docTesKey);

                        MessagingCenter.Send<Application>(Application.Current, new DocumentDeletedMessage());
                        this.SearchCommand?.Execute(null);
                    }
                }
                catch (Exception ex)
                {
                    MessageService.Service.Error(this, ex);
                }
            }));
        }

        void EditCommand_DocumentSaved(object sender, System.EventArgs e)
        {
            SearchCommand?.Execute(null);
        }

        public ObservableRangeCollection<GroupedItemsViewModel<DocTes>> Results
        {
            get => this.results;
            set
            {
                if (this.SetAndNotifyIfChanged(ref this.results, value))
                {
                    // IsEmpty follows only a newly assigned Results instance, so items added later
                    // to the same collection do not update it.
                    this.IsEmpty = results.Count == 0;
                }
            }
        }

        public bool IsEmpty
        {
            get => this.isEmpty;
            set
            {
                if (this.SetAndNotifyIfChanged(ref this.isEmpty, value))
                {
                    NotifyPropertyChanged(() => this.IsNotEmpty);
                }
            }
        }

        public bool IsNotEmpty
        {
            get => !IsEmpty;
        }

        public ICommand SearchCommand { get; private set; }

        public ICommand EditDocumentCommand { get; private set; }

        public ICommand DeleteDocumentCommand { get; private set; }
    }
}
