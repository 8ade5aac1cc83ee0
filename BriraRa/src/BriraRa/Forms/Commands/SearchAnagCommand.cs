/*
 * Loads all customers from the repository, then pushes a modal page that searches them. The page
 * filters that loaded list in memory by company name and hands the chosen item to the selection
 * command passed in. CurrentValue is read each time the command runs and sets the item shown as
 * selected. Loading or push failures are shown through the message service instead of being
 * thrown.
 */
using One.Core;
using One.Forms.Commands;
using One.Forms.Platform;
using One.Forms.ViewModels;
using One.Repositories;
using BriraRa.Repositories;
using System;
using System.Linq;
using Xamarin.Forms;

namespace BriraRa.Forms.Commands
{
    /// <summary>
    /// Opens a modal customer search over all customers loaded from the repository.
    /// </summary>
    class SearchAnagCommand : DelegateCommand<object>
    {

        public BriraRa.Entities.Anag CurrentValue { get; set; }

        public SearchAnagCommand(INavigation navigation, OneStorage storage, Command<SearchListViewModel> onSelectionCommand, BriraRa.Entities.Anag initialValue = null) : base()
        {
            // CurrentValue starts as the initial value; changing it later changes the preselected
            // item of the next search.
            this.CurrentValue = initialValue;
            func = async (One.Forms.Commands.DelegateCommand<object> command,object arg) =>
            {
                try
                {
                    // Loaded once per execution. Every search on this page filters this same
                    // result, so running the command again is what refreshes it.
                    var anags = new AnagRepository(storage).GetAll();
                    var page = new NavigationPage(new SearchEntityPage(new SearchListViewModel(
                            new Command<SearchCommandArgs>((args) =>
                            {
                                // An empty search shows all loaded customers; other text matches
                                // the company name ignoring case.
                                if (string.IsNullOrEmpty(args.SearchText))
                                    args.Results = anags;
                                else
                                    args.Results = anags.Where(item => item.RagSoc.Contains(args.SearchText, StringComparison.InvariantCultureIgnoreCase)).ToArray();
                            }), onSelectionCommand,
                            new Binding(nameof(BriraRa.Entities.Anag.RagSoc)), anags, CurrentValue )
                        { Title = "Seleziona un cliente", DetailBinding = new Binding(nameof(BriraRa.Entities.Anag.Details)) })
                    );
                    // On Windows the navigation bar gets white text on a blue background.
                    if (Application.Current.IsWindows )
                    {
                        page.BarTextColor = Color.White;
                        page.BarBackgroundColor = Color.FromRgb(0, 120, 215);
                    }

                    // The push is awaited, so a failure here reaches the catch below and is
                    // reported.
                    await navigation.PushModalAsync(page);
 
                }
                catch (Exception exc)
                {
                    // The error is shown to the user and the command completes normally.
                    One.Forms.Platform.MessageService.Service.Error(this, new ErrorMessage(exc));
                }
            };
        }
    }
}
