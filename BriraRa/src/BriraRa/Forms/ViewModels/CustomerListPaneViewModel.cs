/*
 * Backs a customer list pane that searches customers and contacts, groups them by the upper-cased
 * first letter of their description, and mirrors each result as a map pin. A search runs through
 * SearchCommand, which option changes and filter confirmation also trigger. ReadAll builds groups
 * and pins on a worker thread, and SetResults swaps them into Results and MapPins on the main
 * thread. selectedGroup and selectedItem are kept in step so MoveNext and MovePrevious can cross
 * group boundaries. Due totals are summed from Results only while the due info is visible.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmHelpers;
using One;
using One.Common.ViewModels;
using One.Forms.Commands;
using One.Forms.Controls;
using BriraRa.Constants;
using BriraRa.Core;
using BriraRa.Entities;
using BriraRa.Forms.Commands;
using BriraRa.Repositories;
using BriraRa.Searches;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using ViewModelBase = One.ViewModels.ViewModel;

namespace BriraRa.Forms.ViewModels
{
    class CustomerListPaneViewModel : ViewModelBase
    {
        private readonly INavigation navigation;

        private bool isMapVisible;
        private bool isListVisible;
        private bool isEmpty;
        private bool isScadInfoVisible;
        private Location myPosition;
        private int resultCount;
        private decimal totScad;
        private decimal totIns;

        /// <summary>
        /// Group that contains selectedItem. SelectedItem, MoveNext, MovePrevious and SetResults
        /// keep it aligned so that stepping can continue into the neighbouring group.
        /// </summary>
        private GroupedItemsViewModel<CustomerListItemViewModel> selectedGroup;
        private CustomerListItemViewModel selectedItem;

        private CancellationTokenSource currentSearchCancellationTokenSource;
        /// <summary>
        /// Source for the search in progress. Each ReadAll cancels and replaces it, so only the
        /// most recent search publishes results.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Pins mirror the items in Results. SetResults replaces both together, and the
        /// Add...ToSearchResults methods append to both together.
        /// </summary>
        public ObservableRangeCollection<OneMapPin<CustomerListItemViewModel>> MapPins { get; } = new();

        public ObservableRangeCollection<GroupedItemsViewModel<CustomerListItemViewModel>> Results { get; } = new();

        public SearchAnagOptions SearchOptions { get; } = new();

        public CustomerListPaneViewModel(INavigation navigation)
        {
            this.navigation = navigation;

            // Both document commands stay null unless one of these permissions holds.
            // CreateAnagViewModel then passes null to the items, and NewDocument checks for null
            // before executing.
            if (Application.Current.CanEmitDocuments || Application.Current.CanEditAttiv)
            {
                NewDefaultDocumentCommand = new ViewModelCommandProxy(this, new CreateAndEditDocumentCommand(navigation, false));
                NewDocumentCommand = new ViewModelCommandProxy(this, new CreateAndEditDocumentCommand(navigation, true));
            }

            // Failures from ReadAll are marshalled to the main thread before being shown, because
            // this handler runs asynchronously.
            SearchCommand = new DelegateCommand<object>(async (command, arg) =>
            {
                try
                {
                    await ReadAll();
                }
                catch (Exception ex)
                {
                    Application.Current.InvokeOnMainThread(delegate ()
                    {
                        Application.Current.Messages.Error(ex);
                    });
                }
            });

            OpenCustomerInfoCommand = new ViewModelCommandProxy(this, new DelegateCommand<Anag>(async (command, anag) =>
            {
                try
                {
                    await this.navigation.PushAsync(new CustomerDetailsPage(anag));
                }
                catch (Exception ex)
                {
                    Device.BeginInvokeOnMainThread(delegate ()
                    {
                        Application.Current.Messages.Error(ex);
                    });
                }
            }, "Visualizzazione cliente in corso..."));

            OpenContactInfoCommand = new ViewModelCommandProxy(this, new DelegateCommand<Contatto>(async (command, contatto) =>
            {
                try
                {
                    var viewModel = new ContactPageViewModel(navigation, contatto)
                    {
                        IsFullyEditable = false,
                        IsEditable = false
                    };

                    await this.navigation.PushAsync(new ContactPage(viewModel));
                }
                catch (Exception ex)
                {
                    Device.BeginInvokeOnMainThread(delegate ()
                    {
                        Application.Current.Messages.Error(ex);
                    });
                }
            }, "Visualizzazione contatto in corso..."));

            // Opens the filter popup on the options instance passed as argument.
            OpenSearchFiltersPageCommand = new ViewModelCommandProxy(this, new DelegateCommand<SearchAnagOptions>(async (command, options) =>
            {
                try
                {
                    var popup = new EditSearchAnagFilterPage(options);
                    // Unsubscribing stops each edit made in the popup from starting its own
                    // search. EditSearchAnagFilterPage_Confirm resubscribes and runs one search
                    // after the user confirms.
                    SearchOptions.PropertyChanged -= SearchOptions_PropertyChanged;
                    popup.Confirm += EditSearchAnagFilterPage_Confirm;
                    await this.navigation.PushPopupAsync(popup);
                }
                catch (Exception ex)
                {
                    Application.Current.InvokeOnMainThread(delegate ()
                    {
                        Application.Current.Messages.Error(ex);
                    });
                }
            }, "Visualizzazione opzioni di ricerca in corso..."));

            // The title reflects whether leads are included. EditSearchAnagFilterPage_Confirm
            // repeats this check after the filters change.
            if (SearchOptions.IncludiLeads)
            {
                Title = "Clienti & Leads";
            }
            else
            {
                Title = "Clienti";
            }

            SearchOptions.PropertyChanged += SearchOptions_PropertyChanged;

            // Restores the persisted choice. The setter writes back to UserPreferences only when
            // the value actually changes.
            IsScadInfoVisible = Application.Current.UserPreferences.IsCustListInfoVisible;
        }

        /// <summary>
        /// Runs one search. The loading state is bracketed by BeginOperation and EndOperation, the
        /// customer list is read and grouped off the UI thread, and the outcome is published
        /// through SetResults unless a newer call cancelled this one.
        /// </summary>
        private async Task ReadAll()
        {
            BeginOperation();

            try
            {
                // Cancelling the previous source makes any search still in its worker return null,
                // so it never overwrites the newer results.
                if (cancellationTokenSource != null)
                {
                    cancellationTokenSource.Cancel();
                    cancellationTokenSource.Dispose();
                    cancellationTokenSource = null;
                }

                cancellationTokenSource = new();
                var cancellationToken = cancellationTokenSource.Token;

                var results = await Task.Run(() =>
                {
                    // The half-second pause acts as a debounce. If another ReadAll starts during
                    // it, this run sees its token cancelled and stops before touching the
                    // repositories.
                    using (var delayEvent = new ManualResetEventSlim(false))
                    {
                        _ = delayEvent.Wait(TimeSpan.FromSeconds(0.5));
                    }

                    if (cancellationToken.IsCancellationRequested)
                    {
                        return null;
                    }

                    // When filtering by distance, a location refresh is requested with
                    // updateOnlyOnSuccess set, so a failed lookup keeps the last known MyPosition.
                    if (SearchOptions != null && SearchOptions.FilterByDistanza)
                    {
                        UpdateLocationInfo(cancellationToken, true);
                    }

                    if (cancellationToken.IsCancellationRequested)
                    {
                        return null;
                    }

                    var customers = GetCustomers(SearchOptions, MyPosition);

                    if (cancellationToken.IsCancellationRequested)
                    {
                        return null;
                    }

                    var pins = new ObservableCollection<OneMapPin<CustomerListItemViewModel>>();

                    var groups = new Dictionary<string, GroupedItemsViewModel<CustomerListItemViewModel>>();

                    // Items are visited in SortKey order, so each group holds its items in that
                    // order and alternate row colours follow it.
                    foreach (CustomerListItemViewModel item in customers.OrderBy(x => x.SortKey))
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return null;
                        }

                        // The group key is the first character of Des, upper-cased. For example,
                        // "rossi" and "Rossi" both fall under "R", and an empty or null Des goes
                        // to the "" group.
                        var key = string.IsNullOrEmpty(item.Des) ? "" : item.Des[..1].ToUpperInvariant();

                        if (!groups.TryGetValue(key, out GroupedItemsViewModel<CustomerListItemViewModel> anagGroup))
                        {
                            anagGroup = new(key);
                            groups.Add(key, anagGroup);
                        }

                        AddItemToSearchResults(item, anagGroup, pins);
                    }

                    // Groups are ordered by key, so the "" group, if present, comes first.
                    var readResults = new ReadResults
                    {
                        Pins = pins,
                        Customers = groups.Values.OrderBy(x => x.Key).ToList()
                    };

                    if (cancellationToken.IsCancellationRequested)
                    {
                        return null;
                    }

                    return readResults;
                }, cancellationToken);

                // A null result means the run was cancelled at one of the checkpoints, so the
                // current results are left untouched.
                if (results != null)
                {
                    SetResults(results.Customers, results.Pins);
                }
            }
            catch (AggregateException)
            {
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // Ends the operation even after cancellation or an error, which keeps it paired
                // with BeginOperation.
                EndOperation();
            }
        }

        /// <summary>
        /// Sums TotScad and TotIns over every item in every group. While the due info is hidden,
        /// both totals are set to zero rather than kept.
        /// </summary>
        private void UpdateTotScads()
        {
            decimal totalScad = default, totalIns = default;

            if (isScadInfoVisible)
            {
                foreach (var group in Results)
                {
                    foreach (var item in group)
                    {
                        totalScad += item.TotScad;
                        totalIns += item.TotIns;
                    }
                }
            }

            TotScad = totalScad;
            TotIns = totalIns;
        }

        /// <summary>
        /// Runs after the filter popup is confirmed. It updates the title, restores the
        /// subscription dropped when the popup opened, and starts one search with the edited
        /// options.
        /// </summary>
        private void EditSearchAnagFilterPage_Confirm(object sender, EventArgs e)
        {
            try
            {
                if (SearchOptions.IncludiLeads)
                {
                    Title = "Clienti & Leads";
                }
                else
                {
                    Title = "Clienti";
                }

                SearchOptions.PropertyChanged += SearchOptions_PropertyChanged;

                if (SearchCommand.CanExecute(SearchOptions))
                {
                    SearchCommand.Execute(SearchOptions);
                }
            }
            catch (Exception ex)
            {
                Application.Current.InvokeOnMainThread(delegate ()
                {
                    Application.Current.Messages.Error(ex);
                });
            }
        }

        /// <summary>
        /// Raised when a map marker is clicked, with a null sender and the item behind the pin as
        /// argument.
        /// </summary>
        public EventHandler<CustomerListItemViewModel> PinSelected { get; set; }

        /// <summary>
        /// Setting a different position also notifies IsLocationAvailable, so bindings that depend
        /// on having a location refresh together with it.
        /// </summary>
        public Location MyPosition
        {
            get => myPosition;
            set
            {
                if (SetAndNotifyIfChanged(ref myPosition, value))
                {
                    myPosition = value;

                    NotifyPropertyChanged(() => IsLocationAvailable);
                }
            }
        }

        public bool IsLocationAvailable => myPosition != null;

        /// <summary>
        /// IsEmpty is recalculated on every set, even when the count is unchanged. A count of 0
        /// makes IsEmpty true and IsNotEmpty false.
        /// </summary>
        public int ResultsCount
        {
            get => resultCount;
            set
            {
                _ = SetAndNotifyIfChanged(ref resultCount, value);
                IsEmpty = resultCount == 0;
            }
        }

        public decimal TotScad
        {
            get => totScad;
            set
            {
                _ = SetAndNotifyIfChanged(ref totScad, value);
            }
        }

        public decimal TotIns
        {
            get => totIns;
            set
            {
                _ = SetAndNotifyIfChanged(ref totIns, value);
            }
        }

        /// <summary>
        /// Derived value with no backing field. For example, TotScad 120.50 and TotIns 30 give
        /// 150.50. OnPropertyChanged raises its notification whenever either total changes.
        /// </summary>
        public decimal TotEsp => totScad + totIns;

        public bool IsMapVisible
        {
            get => isMapVisible;
            set => _ = SetAndNotifyIfChanged(ref isMapVisible, value);
        }

        public bool IsListVisible
        {
            get => isListVisible;
            set => _ = SetAndNotifyIfChanged(ref isListVisible, value);
        }

        /// <summary>
        /// Changing this value persists it to UserPreferences. OnPropertyChanged then pushes it to
        /// every item and recalculates the totals or resets the due filter.
        /// </summary>
        public bool IsScadInfoVisible
        {
            get => isScadInfoVisible;
            set
            {
                if (SetAndNotifyIfChanged(ref isScadInfoVisible, value))
                {
                    Application.Current.UserPreferences.IsCustListInfoVisible = isScadInfoVisible;
                }
            }
        }

        /// <summary>
        /// Raising IsNotEmpty only on a real change keeps the two properties consistent for
        /// bindings.
        /// </summary>
        public bool IsEmpty
        {
            get => isEmpty;
            set
            {
                if (SetAndNotifyIfChanged(ref isEmpty, value))
                {
                    NotifyPropertyChanged(() => IsNotEmpty);
                }
            }
        }

        public bool IsNotEmpty => !IsEmpty;

        public ICommand NewDefaultDocumentCommand { get; private set; }

        public ICommand NewDocumentCommand { get; private set; }

        public ICommand SearchCommand { get; private set; }

        public ICommand OpenCustomerInfoCommand { get; private set; }
        public ICommand GoToMyPositionCommand { get; private set; }
        public ICommand OpenContactInfoCommand { get; private set; }
        public ICommand OpenSearchFiltersPageCommand { get; private set; }

        /// <summary>
        /// Builds list items from the repositories. With no options, it reads every customer plus
        /// every Leads and Mobile contact. With options, it reads filtered customers and adds
        /// filtered contacts only under the FiltroScad.Tutti due filter.
        /// </summary>
        private List<CustomerListItemViewModel> GetCustomers(SearchAnagOptions searchOptions = default, Location myPosition = default)
        {
            var customers = new List<CustomerListItemViewModel>();

            if (searchOptions == default) //leggi tutti
            {
                //Clienti
                var anagRepo = new AnagRepository(Application.Current.One);
                anagRepo.GetAll().ForEach(anag =>
                {
                    customers.Add(CreateAnagViewModel(anag));
                });

                //Leads
                var contattiRepo = new ContattiRepository(Application.Current.One);
                contattiRepo.GetAll(TipiContatto.Leads, false).ForEach(contatto =>
                {
                    customers.Add(CreateContattoViewModel(contatto));
                });

                //Clienti da implementare
                contattiRepo.GetAll(TipiContatto.Mobile, false).ForEach(contatto =>
                {
                    customers.Add(CreateContattoViewModel(contatto));
                });
            }
            else
            {
                //Clienti
                var anagRepo = new AnagRepository(Application.Current.One);
                anagRepo.GetAll(searchOptions, myPosition).ForEach(anag =>
                {
                    customers.Add(CreateAnagViewModel(anag));
                });

                //Leads
                if (searchOptions.FiltroScad == FiltroScad.Tutti)
                {
                    var contattiRepo = new ContattiRepository(Application.Current.One);
                    contattiRepo.GetAll(searchOptions, false, myPosition).ForEach(contatto =>
                    {
                        customers.Add(CreateContattoViewModel(contatto));
                    });
                }
            }

            return customers;
        }

        private async Task<Location> GetMyPosition(CancellationToken cancellationToken)
        {
            // Asks for a low-accuracy fix with a five-second timeout. The result may be null,
            // which UpdateLocationInfo treats as "no new location".
            return await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Low) { Timeout = new TimeSpan(0, 0, 5) }, cancellationToken);
        }

        private CustomerListItemViewModel CreateContattoViewModel(Contatto contatto)
        {
            // Contact items get the generic document command for both command slots.
            return new CustomerListContattoViewModel(contatto, NewDocumentCommand, NewDocumentCommand);
        }

        private CustomerListItemViewModel CreateAnagViewModel(Anag anag)
        {
            // Customers with a non-empty CodDocTipo get NewDefaultDocumentCommand as their second
            // command, and others fall back to NewDocumentCommand. Each new item starts with the
            // pane's current due-info visibility.
            return new CustomerListAnagViewModel(anag, NewDocumentCommand, string.IsNullOrEmpty(anag.CodDocTipo) ? NewDocumentCommand : NewDefaultDocumentCommand)
            {
                IsScadInfoVisible = isScadInfoVisible
            };
        }

        /// <summary>
        /// The setter clears IsSelected on the previous item and locates the group that holds the
        /// new item. An item found in no group is rejected by resetting the selection to null.
        /// </summary>
        public CustomerListItemViewModel SelectedItem
        {
            get => selectedItem;
            set
            {
                if (selectedItem != null)
                {
                    selectedItem.IsSelected = false;
                }
                if (SetAndNotifyIfChanged(ref selectedItem, value))
                {
                    if (selectedItem == null)
                    {
                        selectedGroup = null;
                    }
                    else
                    {
                        // The cached group is reused when it still contains the item, which avoids
                        // scanning every group in Results.
                        var currentIndex = selectedGroup?.IndexOf(selectedItem);
                        if (currentIndex == null || currentIndex < 0)
                        {
                            selectedGroup = null;
                            foreach (var g in Results)
                            {
                                var ind = g.IndexOf(selectedItem);
                                if (ind > -1)
                                {
                                    selectedGroup = g;
                                    break;
                                }
                            }
                            // The recursive call clears selectedItem and selectedGroup. After it
                            // returns, the check below sees null and marks nothing as selected.
                            if (selectedGroup == null)
                            {
                                SelectedItem = null;
                            }
                        }
                    }
                    if (selectedItem != null)
                    {
                        selectedItem.IsSelected = true;
                    }
                }
            }
        }

        private void SearchOptions_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (SearchCommand.CanExecute(SearchOptions))
            {
                SearchCommand.Execute(SearchOptions);
            }
        }

        /// <summary>
        /// Steps to the next item, moving to the first item of the following group at a group's
        /// end. For example, with index 2 selected in a group of 3, nextIndex becomes 3, so the
        /// next group is chosen at index 0. At the very last item, nextIndex equals Count and
        /// nothing changes.
        /// </summary>
        internal void MoveNext()
        {
            if (selectedItem != null)
            {
                var nextIndex = selectedGroup.IndexOf(selectedItem) + 1;
                if (nextIndex >= selectedGroup.Count)
                {
                    var nextGroupIndex = Results.IndexOf(selectedGroup) + 1;
                    if (nextGroupIndex < Results.Count)
                    {
                        selectedGroup = Results[nextGroupIndex];
                        nextIndex = 0;
                    }
                }
                // The null-conditional comparison is false when selectedGroup is null, so no
                // selection is attempted then.
                if (nextIndex < selectedGroup?.Count)
                {
                    SelectedItem = selectedGroup[nextIndex];
                }
            }
            else
            {
                // With nothing selected, selection starts at the first item of the cached group,
                // or of the first group.
                if (selectedGroup == null && Results.Count > 0)
                {
                    selectedGroup = Results[0];
                }
                SelectedItem = selectedGroup != null ? selectedGroup[0] : null;
            }
        }

        /// <summary>
        /// Mirror of MoveNext. It steps back within the group or to the last item of the previous
        /// group, and stays put at the first item of the first group because nextIndex remains -1.
        /// </summary>
        internal void MovePrevious()
        {
            if (selectedItem != null)
            {
                var nextIndex = selectedGroup.IndexOf(selectedItem) - 1;
                if (nextIndex < 0)
                {
                    var nextGroupIndex = Results.IndexOf(selectedGroup) - 1;
                    if (nextGroupIndex > -1)
                    {
                        selectedGroup = Results[nextGroupIndex];
                        nextIndex = selectedGroup.Count - 1;
                    }
                }
                if (nextIndex > -1)
                {
                    SelectedItem = selectedGroup[nextIndex];
                }
            }
            else
            {
                if (selectedGroup == null && Results.Count > 0)
                {
                    // With nothing selected, selection starts from the end, at the last item of
                    // the last group.
                    selectedGroup = Results[^1];
                }
                SelectedItem = selectedGroup != null ? selectedGroup[^1] : null;
            }
        }

        /// <summary>
        /// Starts a document only for a selected customer item. Contacts and an empty selection are
        /// ignored, as is a null command when the user lacks permission.
        /// </summary>
        internal void NewDocument()
        {
            if (selectedItem is CustomerListAnagViewModel anagViewModel && (NewDocumentCommand?.CanExecute(anagViewModel.Anag) ?? false))
            {
                NewDocumentCommand.Execute(anagViewModel.Anag);
            }
        }

        /// <summary>
        /// Inserts one contact item into the live results without a new search. Its group key comes
        /// from Contatto.Des, a new group is appended at the end of the list rather than in key
        /// order, and the item gets no document commands.
        /// </summary>
        internal CustomerListItemViewModel AddContattoToSearchResults(Contatto contatto)
        {
            var item = new CustomerListContattoViewModel(contatto);

            var pins = MapPins ?? new ObservableCollection<OneMapPin<CustomerListItemViewModel>>();

            GroupedItemsViewModel<CustomerListItemViewModel> anagGroup = null;
            // Groups are collected into a copy, and Results is replaced from that copy once the
            // new item has been added.
            var groups = new ObservableRangeCollection<GroupedItemsViewModel<CustomerListItemViewModel>>(Results);

            var key = string.IsNullOrEmpty(item.Contatto.Des) ? "" : item.Contatto.Des[..1].ToUpperInvariant();

            foreach (var anagGr in Results)
            {
                if (anagGr.Key == key)
                {
                    anagGroup = anagGr;
                    break;
                }
            }

            if (anagGroup == default)
            {
                anagGroup = new GroupedItemsViewModel<CustomerListItemViewModel>(key);
                groups.Add(anagGroup);
            }

            AddItemToSearchResults(item, anagGroup, pins);

            // Replacing the whole range makes Results announce the change, including any group
            // appended to the copy.
            Results.ReplaceRange(groups);

            return item;
        }

        /// <summary>
        /// Same flow as AddContattoToSearchResults, except the group key is taken from Anag.RagSoc
        /// and the document commands are chosen the same way as in CreateAnagViewModel.
        /// </summary>
        public CustomerListItemViewModel AddCustomerToSearchResults(Anag anag)
        {
            var item = new CustomerListAnagViewModel(anag, NewDocumentCommand, string.IsNullOrEmpty(anag.CodDocTipo) ? NewDocumentCommand : NewDefaultDocumentCommand);

            var pins = MapPins ?? new ObservableCollection<OneMapPin<CustomerListItemViewModel>>();

            GroupedItemsViewModel<CustomerListItemViewModel> anagGroup = null;
            var groups = new ObservableRangeCollection<GroupedItemsViewModel<CustomerListItemViewModel>>(Results);

            var key = string.IsNullOrEmpty(item.Anag.RagSoc) ? "" : item.Anag.RagSoc[..1].ToUpperInvariant();

            foreach (var anagGr in Results)
            {
                if (anagGr.Key == key)
                {
                    anagGroup = anagGr;
                    break;
                }
            }

            if (anagGroup == default)
            {
                anagGroup = new GroupedItemsViewModel<CustomerListItemViewModel>(key);
                groups.Add(anagGroup);
            }

            AddItemToSearchResults(item, anagGroup, pins);

            Results.ReplaceRange(groups);

            return item;
        }

        /// <summary>
        /// Creates the map pin for an item and appends the item to its group. ReadAll uses it with
        /// fresh collections, and the Add...ToSearchResults methods use it with the live MapPins.
        /// </summary>
        private void AddItemToSearchResults(CustomerListItemViewModel item, GroupedItemsViewModel<CustomerListItemViewModel> anagGroup, ObservableCollection<OneMapPin<CustomerListItemViewModel>> pins)
        {
            var pin = new OneMapPin<CustomerListItemViewModel>
            {
                Type = PinType.Place,
                Label = item.Des,
                Address = item.IndirizzoCompleto,
                Position = new Position(item.Lat, item.Long),
                DataSource = item
            };

            // Clicking a marker reports the item through PinSelected.
            pin.MarkerClicked += (s, e) =>
            {
                PinSelected?.Invoke(null, item);
            };

            // Clicking the info window opens the customer page for customer items and the contact
            // page for contact items, each only when its command exists and can execute.
            pin.InfoWindowClicked += (s, e) =>
            {
                if (item is CustomerListAnagViewModel anagItem && OpenCustomerInfoCommand != default && OpenCustomerInfoCommand.CanExecute(anagItem.Anag))
                {
                    OpenCustomerInfoCommand.Execute(anagItem.Anag);
                }
                else if (item is CustomerListContattoViewModel contattoItem && OpenContactInfoCommand != default && OpenContactInfoCommand.CanExecute(contattoItem.Contatto))
                {
                    OpenContactInfoCommand.Execute(contattoItem.Contatto);
                }
            };

            pins.Add(pin);

            // Stripes rows by the group size before the add. The first item (count 0) gets
            // Color.Default, the second (count 1) gets WhiteSmoke, and the pattern repeats from
            // there.
            item.BackgroundColor = anagGroup.Count % 2 == 0 ? Color.Default : Color.WhiteSmoke;
            anagGroup.Add(item);
        }

        /// <summary>
        /// Publishes a finished search. Groups and pins are replaced, the count and totals updated,
        /// and the first item of the first group selected.
        /// </summary>
        private void SetResults(IEnumerable<GroupedItemsViewModel<CustomerListItemViewModel>> items, ObservableCollection<OneMapPin<CustomerListItemViewModel>> pins)
        {
            // The item count is totalled before switching to the main thread. Each group's Count
            // is summed, so groups of 3 and 5 give a ResultsCount of 8.
            var count = 0;

            items.ForEach(delegate (GroupedItemsViewModel<CustomerListItemViewModel> group)
            {
                count += group.Count;
            });

            App.Current.InvokeOnMainThread(delegate ()
            {
                Results.ReplaceRange(items);
                MapPins.ReplaceRange(pins);

                ResultsCount = count;
                UpdateTotScads();

                // Setting selectedGroup before SelectedItem lets the setter find the item in the
                // cached group without scanning every group.
                if (items.FirstOrDefault() != default)
                {
                    selectedGroup = items.First();
                    SelectedItem = selectedGroup[0];
                }
            });
        }

        /// <summary>
        /// Cancels the source in currentSearchCancellationTokenSource and clears the field, so a
        /// second call does nothing.
        /// </summary>
        public void CancelSearch()
        {
            try
            {
                if (currentSearchCancellationTokenSource != null)
                {
                    currentSearchCancellationTokenSource.Cancel();

                    currentSearchCancellationTokenSource = null;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Reacts to this view model's own property changes to keep items, totals and search
        /// options consistent with them.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.PropertyName == nameof(IsScadInfoVisible))
            {
                foreach (var g in Results)
                {
                    foreach (var item in g)
                    {
                        // Each item's due-info flag follows the pane's flag, so every row shows or
                        // hides the same details.
                        item.IsScadInfoVisible = isScadInfoVisible;
                    }
                }

                if (IsScadInfoVisible)
                {
                    UpdateTotScads();
                }
                else
                {
                    // Hiding the due info resets the due filter to Tutti.
                    // SearchOptions_PropertyChanged, while subscribed, answers option changes with
                    // a new search.
                    SearchOptions.FiltroScad = FiltroScad.Tutti;
                }
            }
            else if (e.PropertyName == nameof(IsMapVisible))
            {
                // Every toggle of the map resets the search radius to 250. Showing the map also
                // refreshes the current location.
                SearchOptions.DistanzaKm = 250;

                if (isMapVisible)
                {
                    UpdateLocationInfo();
                }
            }
            else if (e.PropertyName == nameof(TotScad) || e.PropertyName == nameof(TotIns))
            {
                NotifyPropertyChanged(() => TotEsp);
            }
            else if (e.PropertyName == nameof(ResultsCount))
            {
                // ResultsCount changes recalculate the totals. SetResults also calls
                // UpdateTotScads directly after setting the count.
                UpdateTotScads();
            }
        }

        /// <summary>
        /// Fetches the current location and stores it in MyPosition. With updateOnlyOnSuccess, a
        /// null result or an exception leaves the previous position in place. Without it, both
        /// cases clear MyPosition so IsLocationAvailable becomes false.
        /// </summary>
        private async void UpdateLocationInfo(CancellationToken? token = null, bool updateOnlyOnSuccess = false)
        {
            try
            {
                // With no token supplied, a default token is used, which never signals
                // cancellation.
                token ??= new CancellationToken();
                var newLoc = await GetMyPosition(token.GetValueOrDefault());

                // Update on call success (it can update only on success if the call is initiated by the distance search, in order not to reset to previous location)
                if (!updateOnlyOnSuccess || newLoc != default)
                {
                    MyPosition = newLoc;
                }
            }
            catch
            {
                if (!updateOnlyOnSuccess)
                {
                    MyPosition = default;
                }
            }
        }

        /// <summary>
        /// Carries the pins and ordered groups built on the worker thread back to ReadAll, so
        /// SetResults can publish them together.
        /// </summary>
        class ReadResults
        {
            public ObservableCollection<OneMapPin<CustomerListItemViewModel>> Pins;
            public List<GroupedItemsViewModel<CustomerListItemViewModel>> Customers;
        }
    }
}
