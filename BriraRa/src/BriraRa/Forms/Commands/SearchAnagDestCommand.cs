/*
 * Opens a modal search page over the delivery destinations of one customer record and reports the
 * chosen one through the selection command supplied by the caller. The list loaded when the
 * command runs is kept in a captured variable that the search callback and the new-item callback
 * both read and replace. Empty text shows that cached list, "*" reloads it, and other text queries
 * the repository with search options. Users with the customer-editing privilege can add a
 * destination from the page, after which the list is reloaded and searched for the new name.
 */
using One.Core;
using One.Forms.Commands;
using One.Forms.Platform;
using One.Forms.ViewModels;
using BriraRa.Repositories;
using System;
using Xamarin.Forms;

namespace BriraRa.Forms.Commands
{
    class SearchAnagDestCommand : DelegateCommand<BriraRa.Entities.Anag>
    {

        /// <summary>
        /// Read each time the command runs and passed as the page's initially selected value, so
        /// setting it between runs changes the preselection.
        /// </summary>
        public BriraRa.Entities.AnagDest CurrentValue { get; set; }


        public SearchAnagDestCommand(INavigation navigation, One.Repositories.OneStorage storage, Command<SearchListViewModel> onSelectionCommand, BriraRa.Entities.AnagDest initialValue = null) : base()
        {
            // Enabled only when not already running, the agent's destination privilege is non-zero
            // and the customer exists; a null customer disables it.
            this.canExecuteFunc = (anag) => { return !IsRunning && Application.Current.CurrentProfile.TbAgente.PrivDest != 0 && anag?.Exists == true; };
            this.CurrentValue = initialValue;
            func = ((DelegateCommand<BriraRa.Entities.Anag> command, BriraRa.Entities.Anag anag) =>
            {
                // Captured by both callbacks below; reassigning it changes what an empty search
                // shows afterwards.
                var anags = new AnagDestRepository(Application.Current.One).GetAll(anag);
                var searchViewModel = new One.Forms.ViewModels.SearchListViewModel(
                            new Command<SearchCommandArgs>((args) =>
                            {
                                if (string.IsNullOrEmpty(args.SearchText))
                                    args.Results = anags;
                                else if (args.SearchText == "*")
                                    args.Results = anags = (new AnagDestRepository(Application.Current.One)).GetAll(anag);
                                else
                                {
                                    var o = new Searches.SearchAnagDestOptions();
                                    o.SearchText = args.SearchText;
                                    args.Results = new AnagDestRepository(Application.Current.One).GetAll(anag, o);
                                }
                            }), onSelectionCommand,
                            new Binding(nameof(BriraRa.Entities.AnagDest.RagSoc)), anags, this.CurrentValue )
                        {
                            Title = "Seleziona una destinazione",
                            DetailBinding = new Binding(nameof(BriraRa.Entities.AnagDest.IndirizzoCompleto)),
                            // Mettiamo un item fittizio che rappresenta l'assenza di destinazione
                            EmptyItem = new BriraRa.Entities.AnagDest() { RagSoc = "nessuna" }
                        };
                if (Application.Current.CurrentProfile.TbAgente.PrivGeAnagra != 0)
                    searchViewModel.NewItemCommand = new Command(sender =>
                    {
                        // After the new destination is saved, the cache is reloaded and the page
                        // searches by the new name so it appears in the results.
                        CustomerPage.CreateAnagDest(navigation, anag.Key, async (anagDest) =>
                        {
                            try
                            {
                                anags = new AnagDestRepository(Application.Current.One).GetAll(anag);
                                await searchViewModel.Search(anagDest.RagSoc);
                            }
                            catch (Exception exc)
                            {
                                Services.Messages.Error(this, new ErrorMessage(exc));
                            }
                        });
                    });
                var page = new SearchEntityPage(searchViewModel);
                page.Cancelled += (s, a) =>
                {
                };
                var pageNav = new NavigationPage(page);
                if (Application.Current.IsWindows)
                {
                    pageNav.BarTextColor = Color.White;
                    pageNav.BarBackgroundColor = Color.FromRgb(0, 120, 215);
                }
                // Not awaited, so the command's work ends as soon as the push starts.
                navigation.PushModalAsync(pageNav);
            });
        }
    }
}
