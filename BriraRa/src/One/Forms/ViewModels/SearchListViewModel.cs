/*
 * Searchable, selectable list view model. Search runs the caller's SearchCommand on a background
 * thread after a one-second pause. Each new search cancels the previous one, and only a search
 * that was not superseded publishes its Results. Empty search text shows the sorted initial data
 * without calling the command. Setting a non-null SelectedItem runs ItemSelectedCommand, and
 * FromList builds an instance over ListItemViewModel rows filtered by Text.
 */
using System.Collections.Generic;
using Xamarin.Essentials;

using System;
using System.Collections;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using One.ViewModels;

#pragma warning disable RCS1194
namespace One.Forms.ViewModels
{
    /// <summary>
    /// Passed to SearchCommand, which fills Results. The view model then sorts those results and
    /// counts them.
    /// </summary>
    public class SearchCommandArgs
    {
        public string SearchText { get; private set; }
        public IEnumerable Results { get; set; }

        public SearchCommandArgs(string searchText) {
            SearchText = searchText;
        }
    }

    public class SearchListViewModel : ViewModel
    {
        private IEnumerable results;
        private int resultsCount;
        private bool isEmpty = true;
        private object selectedItem;
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Sorted copy of the constructor data, reused whenever the search text is empty.
        /// </summary>
        private List<object> initialData;

        public BindingBase TextBinding { get; private set; }
        public BindingBase DetailBinding { get; set; }

        /// <summary>
        /// UpdateResults adds this item before sorting, so its final position depends on how it
        /// compares with the other items. Object initializers run after the constructor, so the
        /// initial data never includes it.
        /// </summary>
        public object EmptyItem { get; set; }
        public Command ItemSelectedCommand { get; private set; }
        public Command SearchCommand { get; private set; }
        public Command NewItemCommand { get; set; }
        public string LastSearchText { get; set; }

        /// <summary>
        /// A change to IsEmpty also notifies IsNotEmpty, because that property is computed from the
        /// same field.
        /// </summary>
        public bool IsEmpty {
            get => isEmpty;
            private set {
                if (SetAndNotifyIfChanged(ref isEmpty, value)) {
                    NotifyPropertyChanged(() => IsNotEmpty);
                }
            }
        }
        public bool IsNotEmpty => !isEmpty;

        public IEnumerable Results {
            get => results;
        }

        /// <summary>
        /// Each change also updates IsEmpty; for example, setting 0 makes IsEmpty true.
        /// </summary>
        public int ResultsCount {
            get => resultsCount;
            private set {
                if (resultsCount != value) {
                    resultsCount = value;
                    NotifyPropertyChanged("ResultsCount");
                    IsEmpty = (resultsCount == 0);
                }
            }
        }

        /// <summary>
        /// Only a changed, non-null value triggers ItemSelectedCommand, and the view model itself
        /// is passed as the parameter. Clearing the selection or setting the same item does nothing
        /// more.
        /// </summary>
        public object SelectedItem {
            get => selectedItem;
            set {
                if (SetAndNotifyIfChanged(ref selectedItem, value) && selectedItem != null) {
                    ItemSelectedCommand?.Execute(this);
                }
            }
        }

        /// <summary>
        /// Empty text returns the full items list. Otherwise it keeps the rows whose Text contains
        /// the search text, ignoring case. The initial selection is the first row whose ItemSource
        /// equals initialItem.
        /// </summary>
        internal static SearchListViewModel FromList<T>(List<ListItemViewModel<T>> items,
                                    Action<SearchListViewModel, ListItemViewModel<T>> itemSelectedAction,
                                    T initialItem = default, Binding displayBinding = null) {
            
            return new SearchListViewModel(
               new Command<SearchCommandArgs>((SearchCommandArgs args) =>
               {
                   if (string.IsNullOrEmpty(args.SearchText)) {
                       args.Results = items;
                   }
                   else {
                       args.Results = new List<ListItemViewModel<T>>(
                           from item in items
                           where item.Text.Contains(args.SearchText, StringComparison.CurrentCultureIgnoreCase)
                           select item);
                   }
               }),
               new Command<SearchListViewModel>((SearchListViewModel viewModel) =>
               {
                   // The cast assumes the selected item is one of the rows given to FromList.
                   var selectedItem = (ListItemViewModel<T>)viewModel.SelectedItem;
                   itemSelectedAction(viewModel, selectedItem);
               }),
               displayBinding ?? new Binding("Text"),
               items,
               initialSelectedItem: initialItem == null ? null : items.FirstOrDefault(item => Equals(item.ItemSource, initialItem)));
        }

        /// <summary>
        /// Items in initialData are sorted with the default comparer, so when there is more than
        /// one they must implement IComparable, as ListItemViewModel does.
        /// </summary>
        public SearchListViewModel(Command searchCommand, Command itemSelectedCommand, Binding textBinding,
                                   IEnumerable initialData = null,
                                   object initialSelectedItem = null) {

            // UpdateResults also sets ResultsCount and IsEmpty from the data it receives.
            results = this.initialData = UpdateResults(initialData);
            // The selection is written to the field directly, so ItemSelectedCommand does not run
            // for the initial item.
            selectedItem = initialSelectedItem;

            SearchCommand = searchCommand;
            ItemSelectedCommand = itemSelectedCommand;
            TextBinding = textBinding;
        }

        /// <summary>
        /// Builds a new list and counts its items. For example, with EmptyItem set and 3 values,
        /// the list holds 4 items and ResultsCount becomes 4. Null values leave only EmptyItem in
        /// the list and skip the sort.
        /// </summary>
        private List<object> UpdateResults(IEnumerable values) {
            int i = 0;
            List<object> list = new List<object>();
            if (EmptyItem != null) {
                list.Add(EmptyItem);
                i++;
            }
            if (values != null) {
                foreach (var item in values) {
                    list.Add(item);
                    i++;
                }
                // Sort uses the default comparer, which throws InvalidOperationException if the
                // items cannot be compared.
                list.Sort();
            }
            ResultsCount = i;
            return list;
        }

        public async Task Search() {
            SearchCommandArgs args = new SearchCommandArgs("");
            await Search(args);
        }

        public async Task Search(string searchText) {
            SearchCommandArgs args = new SearchCommandArgs(searchText);
            await Search(args);
        }

        /// <summary>
        /// Runs inside BeginOperation. A cancellation surfacing as OperationCanceledException, for
        /// example when Task.Run sees the token already cancelled, is swallowed.
        /// </summary>
        public async Task Search(SearchCommandArgs args) {
            using (BeginOperation()) {
                try {
                    // Cancelling the previous source makes any search still in flight drop its
                    // result at one of its token checks.
                    if (cancellationTokenSource != null) {
                        cancellationTokenSource.Cancel();
                        cancellationTokenSource.Dispose();
                        cancellationTokenSource = null;
                    }

                    cancellationTokenSource = new CancellationTokenSource();
                    var token = cancellationTokenSource.Token;

                    IEnumerable results = null;

                    // Empty text bypasses SearchCommand and resets ResultsCount to the size of the
                    // initial data.
                    if (string.IsNullOrEmpty(args.SearchText)) {
                        if (initialData == null) {
                            results = new List<object>(); // clear the results
                        }
                        else {
                            results = initialData;
                            ResultsCount = initialData.Count;
                        }
                    }
                    else {
                        // this action runs on a background thread
                        results = await Task.Run(() =>
                        {
                            // this give the time to the UI to give more feedback to the user and 
                            // run the async nature of the Task.Run.  This makes the UI feels more responsive
                            using (var e = new ManualResetEventSlim()) {
                                // The event is never set, so Wait always blocks this worker for
                                // the full second before searching.
                                e.Wait(TimeSpan.FromSeconds(1));
                            }

                            // are we still valid after the delay?
                            if (token.IsCancellationRequested)
                                return null;

                            // Call the user's custom action for preparing the data
                            SearchCommand.Execute(args);

                            // were we cancelled while performing the operation?
                            if (token.IsCancellationRequested)
                                return null;

                            // Also updates ResultsCount and IsEmpty from the filtered values.
                            return UpdateResults(args.Results);
                        }, token);
                    }

                    // was the token cancelled, ie: did the user initiate a new search?
                    if (!token.IsCancellationRequested) {
                        // Only the latest search reaches this point, and Results is announced
                        // after the field has been replaced.
                        this.results = results;
                        LastSearchText = args.SearchText;
                        NotifyPropertyChanged(() => Results);
                    }
                }
                catch (OperationCanceledException) {
                    // user cancelled search
                }
            }
        }
    }
}
