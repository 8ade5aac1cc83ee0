/*
 * Lists the shipping addresses (AnagDest) of one Anag, grouped under the upper-cased first letter
 * of RagSoc and bound through Results. Each property change on SearchOptions runs SearchCommand.
 * SearchCommand queries the repository with those options, builds the groups, then replaces
 * Results and ResultsCount on the main thread. AddShippingsToSearchResults inserts a single new
 * address into the existing groups without querying again. OpenInfoCommand pushes a
 * ShippingAddressPage for a chosen address.
 */
using MvvmHelpers;
using BriraRa.Entities;
using BriraRa.Repositories;
using BriraRa.Searches;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using One.Common.ViewModels;
using One.ViewModels;
using One.Forms.Commands;
using BriraRa.Core;
using Xamarin.Forms;

namespace BriraRa.Forms.ViewModels;

internal class ShippingAddressListViewModel : ViewModel
{
    private INavigation navigation;
    private Anag anag;
    private bool isListVisible;
    private bool isEmpty;
    private int resultCount;

    public ShippingAddressListViewModel(INavigation navigation, Anag anag)
    {
        Title = "Destinazioni";
        this.navigation = navigation;
        this.anag = anag;
        // The delegate blocks on a TaskCompletionSource completed by the main-thread callback, so
        // a search is not finished until Results has been replaced; cancellation is checked before
        // grouping and again on the main thread.
        SearchCommand = new ViewModelCommandProxy(this, new SingleExecutionAsyncDelegateCommand<object>((command, arg, cancellationTokenSource) =>
        {
            try
            {
                var tsc = new TaskCompletionSource<bool>();
                List<ShippingAddressViewModel> items = GetShippingAddresses(SearchOptions);
                cancellationTokenSource.Token.ThrowIfCancellationRequested();
                var groups = new Dictionary<string, GroupedItemsViewModel<ShippingAddressViewModel>>();
                cancellationTokenSource.Token.ThrowIfCancellationRequested();
                foreach (var item in items.OrderBy(x => x.AnagDest.RagSoc))
                {
                    // The key is the first character of RagSoc upper-cased invariantly, e.g.
                    // "rossi" goes under "R"; empty or null names share the "" group. Items are
                    // sorted by RagSoc first, so each group fills in name order.
                    var key = string.IsNullOrEmpty(item.AnagDest.RagSoc) ? "" : item.AnagDest.RagSoc.Substring(0, 1).ToUpperInvariant();
                    if (!groups.TryGetValue(key, out var anagGroup))
                    {
                        anagGroup = new GroupedItemsViewModel<ShippingAddressViewModel>(key);
                        groups.Add(key, anagGroup);
                    }
                    AddShippingsToSearchResults(item, anagGroup);
                }
                Application.Current.InvokeOnMainThread(() =>
                {
                    try
                    {
                        cancellationTokenSource.Token.ThrowIfCancellationRequested();
                        // Groups are ordered by key, so the "" group comes before "A".
                        SetResults(groups.Values.OrderBy(x => x.Key));
                        tsc.SetResult(true);
                    }
                    catch (Exception ex)
                    {
                        tsc.SetException(ex);
                    }                    
                });
                // An exception set in the callback surfaces here wrapped in AggregateException,
                // which is swallowed below along with cancellation; other errors are shown to the
                // user.
                tsc.Task.Wait();
            }
            catch (AggregateException)
            {
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                Application.Current.InvokeOnMainThread(() =>
                {
                    Application.Current.Messages.Error(ex);
                });
            }
        }));
        // Navigates to the detail page for the tapped address; failures are reported on the main
        // thread instead of propagating.
        OpenInfoCommand = new ViewModelCommandProxy(this, new DelegateCommand<AnagDest>(async (command, anagDest) => 
        {
            try
            {
                await this.navigation.PushAsync(new ShippingAddressPage(anagDest, false));
            }
            catch (Exception ex)
            {
                Application.Current.InvokeOnMainThread(() =>
                {
                    Application.Current.Messages.Error(ex);
                });
            }
        }, "Visualizzazione destinazione in corso..."));
        // Subscribed last, after SearchCommand exists, so an option change can always run it.
        SearchOptions.PropertyChanged += SearchOptions_PropertyChanged;
    }

    public ObservableRangeCollection<GroupedItemsViewModel<ShippingAddressViewModel>> Results { get; } = new ObservableRangeCollection<GroupedItemsViewModel<ShippingAddressViewModel>>();
    public SearchAnagDestOptions SearchOptions { get; } = new SearchAnagDestOptions();
    /// <summary>
    /// Setting the count also derives IsEmpty, which raises IsNotEmpty only when the flag actually
    /// flips.
    /// </summary>
    public int ResultsCount { 
        get => resultCount; 
        private set {
            SetAndNotifyIfChanged(ref resultCount, value);
            IsEmpty = resultCount == 0;
        } 
    }
    public bool IsListVisible { get => isListVisible; set => SetAndNotifyIfChanged(ref isListVisible, value); }
    public bool IsEmpty {
        get => isEmpty; set { 
            if (SetAndNotifyIfChanged(ref isEmpty, value)) {
                NotifyPropertyChanged(() => IsNotEmpty);
            }
        }
    }
    public bool IsNotEmpty => !IsEmpty;

    #region SearchCommand property
    public ICommand SearchCommand { get; private set; }
    #endregion

    public ICommand OpenInfoCommand { get; private set; }

    /// <summary>
    /// With null options, every destination of the Anag is loaded; otherwise the options filter the
    /// query. SearchCommand always passes the non-null SearchOptions. A new repository is created
    /// on each call.
    /// </summary>
    private List<ShippingAddressViewModel> GetShippingAddresses(SearchAnagDestOptions searchOptions = null)
    {
        var items = new List<ShippingAddressViewModel>();
        if (searchOptions == null)
        {
            new AnagDestRepository(Application.Current.One).GetAll(anag).ForEach(anagDest =>
            {
                items.Add(new ShippingAddressViewModel(navigation, anagDest));
            });
        }
        else
        {
            new AnagDestRepository(Application.Current.One).GetAll(anag, searchOptions).ForEach(anagDest =>
            {
                items.Add(new ShippingAddressViewModel(navigation, anagDest));
            });
        }
        return items;
    }

    private void SearchOptions_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Every option change starts a search, skipped only when CanExecute returns false.
        if (SearchCommand.CanExecute(SearchOptions))
        {
            SearchCommand.Execute(SearchOptions);
        }
    }

    /// <summary>
    /// Finds the group matching the address's first letter, or creates one, appends the item,
    /// replaces Results and increments ResultsCount by one. A newly created group is appended at
    /// the end rather than in key order.
    /// </summary>
    public ShippingAddressViewModel AddShippingsToSearchResults(AnagDest anagDest)
    {
        var item = new ShippingAddressViewModel(navigation, anagDest);
        GroupedItemsViewModel<ShippingAddressViewModel> anagGroup = null;
        // A copy is taken so that a new group can be appended and the whole list swapped in one
        // ReplaceRange.
        ObservableRangeCollection<GroupedItemsViewModel<ShippingAddressViewModel>> results = new ObservableRangeCollection<GroupedItemsViewModel<ShippingAddressViewModel>>(Results);
        foreach (var group in Results)
        {
            var key = string.IsNullOrEmpty(item.AnagDest.RagSoc) ? "" : item.AnagDest.RagSoc.Substring(0, 1).ToUpperInvariant();
            if (group.Key == key)
            {
                anagGroup = group;
                break;
            }
        }
        if (anagGroup == null)
        {
            anagGroup = new GroupedItemsViewModel<ShippingAddressViewModel>(string.IsNullOrEmpty(item.AnagDest.RagSoc) ? "" : item.AnagDest.RagSoc.Substring(0, 1).ToUpperInvariant());
            results.Add(anagGroup);
        }
        AddShippingsToSearchResults(item, anagGroup);
        Results.ReplaceRange(results);
        ResultsCount++;
        return item;
    }
    private void AddShippingsToSearchResults(ShippingAddressViewModel item, GroupedItemsViewModel<ShippingAddressViewModel> anagGroup)
    {
        anagGroup.Add(item);
    }

    /// <summary>
    /// Totals the items across groups, e.g. groups of 3 and 2 give 5, so ResultsCount matches the
    /// new Results.
    /// </summary>
    private void SetResults(IOrderedEnumerable<GroupedItemsViewModel<ShippingAddressViewModel>> items)
    {
        var count = 0;
        items.ForEach(group => { count += group.Count; });
        Results.ReplaceRange(items);
        ResultsCount = count;
    }
}
