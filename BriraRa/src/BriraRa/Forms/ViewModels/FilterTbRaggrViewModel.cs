/*
 * Loads the groupings of type 1 that are in use and wraps each in an item with one remove command
 * shared by all items. Picking goes through SearchTbRaggrCommand, whose callback receives the
 * search list view model and maps its SelectedItem back to the matching item, which SelectTbRaggr
 * then adds. Adding or removing raises FilterChanged only when the selection actually changes.
 */
using BriraRa.Entities;
using BriraRa.Forms.Commands;
using BriraRa.Repositories;
using One.Forms.ViewModels;
using One.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace BriraRa.Forms.ViewModels
{
    /// <summary>
    /// Filter item for one grouping.
    /// </summary>
    public class FilterTbRaggrItemViewModel
    {
        public FilterTbRaggrItemViewModel(TbRaggr tbRaggr, Command removeCommand)
        {
            TbRaggr = tbRaggr;
            RemoveCommand = removeCommand;
        }

        public TbRaggr TbRaggr { get; private set; }

        public Command RemoveCommand { get; private set; }
    }

    /// <summary>
    /// Grouping filter of the statistics over the groupings of type 1 in use; with none picked
    /// every grouping counts. Each change raises FilterChanged.
    /// </summary>
    public class FilterTbRaggrViewModel : ViewModel
    {
        /// <summary>
        /// The same type is used both to load the list and to run the search, so both offer the
        /// same kind of grouping.
        /// </summary>
        private const byte TipoRaggr = 1;

        public event EventHandler FilterChanged;

        public FilterTbRaggrViewModel(INavigation navigation)
        {
            var removeCommand = new Command(item =>
            {
                // Casts the command parameter to the item; Remove returns false for an item that
                // is not selected, and then no event is raised.
                if (SelectedTbRaggr.Remove((FilterTbRaggrItemViewModel)item))
                    FilterChanged?.Invoke(this, EventArgs.Empty);
            });

            TbRaggr = new TbRaggrRepository(Application.Current.One).GetAllUsed(TipoRaggr)
                .Select(item => new FilterTbRaggrItemViewModel(item, removeCommand)).ToList();

            SelectTbRaggrCommand = new SearchTbRaggrCommand(navigation, TipoRaggr, Application.Current.One, new Command<SearchListViewModel>(viewModel =>
            {
                // Matching uses Equals on the grouping, so a search result missing from the list
                // of used groupings gives null and is ignored.
                var choice = TbRaggr.FirstOrDefault(item => item.TbRaggr.Equals(viewModel.SelectedItem));
                if (choice != null)
                    SelectTbRaggr(choice);
            }));
        }

        public List<FilterTbRaggrItemViewModel> TbRaggr { get; private set; }

        public ObservableCollection<FilterTbRaggrItemViewModel> SelectedTbRaggr { get; } = new ObservableCollection<FilterTbRaggrItemViewModel>();

        public string EmptyMessage => "Tutti i raggruppamenti";

        public ICommand SelectTbRaggrCommand { get; private set; }

        /// <summary>
        /// Adds the grouping to the filter, once.
        /// </summary>
        public void SelectTbRaggr(FilterTbRaggrItemViewModel item)
        {
            // Contains stops a second add of the same item and the event that would go with it.
            if (!SelectedTbRaggr.Contains(item))
            {
                SelectedTbRaggr.Add(item);
                FilterChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
