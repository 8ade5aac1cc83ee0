/*
 * Builds the list of agents a statistics filter can pick: the agent of the current profile plus
 * those returned for it through the relation repository, each wrapped in an item that carries one
 * shared remove command. The pick goes through an action sheet listing only the agents not yet
 * selected, and SelectTbAgente adds it. Adding and removing raise FilterChanged only when the
 * selection really changes.
 */
using BriraRa.Entities;
using BriraRa.Forms.Controls;
using BriraRa.Repositories;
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
    /// Agent filter of the statistics: the agent of the profile and the agents under it can be
    /// picked; with none picked every agent counts. Each change raises FilterChanged.
    /// </summary>
    public class FilterTbAgentiViewModel : ViewModel
    {
        public event EventHandler FilterChanged;

        public FilterTbAgentiViewModel(INavigation navigation)
        {
            // The command parameter is the item to drop; Remove returns false when it was not
            // selected, and then no event is raised.
            var removeCommand = new Command(item =>
            {
                if (SelectedTbAgenti.Remove((FilterTbAgentiItemViewModel)item))
                    FilterChanged?.Invoke(this, EventArgs.Empty);
            });

            var tbAgente = Application.Current.CurrentProfile.TbAgente;
            var agenti = new List<TbAgente>();
            // A profile without an agent leaves the list empty, so the action sheet offers no
            // agents.
            if (tbAgente != null)
            {
                agenti.Add(tbAgente);
                agenti.AddRange(new TbAgentiRepository(Application.Current.One).GetAllFigli(
                    new TbAgentiRelRepository(Application.Current.One).GetAll(tbAgente.Key)));
            }
            // Distinct and Sort use the equality and ordering of the item type, so which
            // duplicates are dropped and the final order depend on it.
            TbAgenti = agenti.Select(item => new FilterTbAgentiItemViewModel(item, removeCommand)).Distinct().ToList();
            TbAgenti.Sort();

            SelectTbAgentiCommand = new Command(async () =>
            {
                try
                {
                    var choices = TbAgenti.Where(item => !SelectedTbAgenti.Contains(item)).ToList();
                    var selected = await App.CurrentPage.DisplayActionSheet("Filtra per agente", "Annulla", null, choices.Select(item => item.TbAgente.Des).ToArray());
                    // On cancel the sheet returns "Annulla", no description matches and nothing is
                    // added; when two agents share a description, the first match wins.
                    var choice = choices.FirstOrDefault(item => item.TbAgente.Des == selected);
                    if (choice != null)
                        SelectTbAgente(choice);
                }
                catch (Exception ex)
                {
                    Application.Current.Messages.Error(ex);
                }
            });
        }

        public List<FilterTbAgentiItemViewModel> TbAgenti { get; private set; }

        public ObservableCollection<FilterTbAgentiItemViewModel> SelectedTbAgenti { get; } = new ObservableCollection<FilterTbAgentiItemViewModel>();

        public string EmptyMessage => "Tutti gli agenti";

        public ICommand SelectTbAgentiCommand { get; private set; }

        /// <summary>
        /// Adds the agent to the filter, once.
        /// </summary>
        public void SelectTbAgente(FilterTbAgentiItemViewModel item)
        {
            if (!SelectedTbAgenti.Contains(item))
            {
                SelectedTbAgenti.Add(item);
                FilterChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
