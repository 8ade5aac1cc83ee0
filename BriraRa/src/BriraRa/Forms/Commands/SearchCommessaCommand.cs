/*
 * Opens a modal page to pick a job, loading the jobs once per execution with the current time and
 * filtering them in memory as the user types. Empty text shows the full loaded list; other text
 * keeps jobs whose description contains it, ignoring case. The selection goes out through the
 * caller's command, and errors are reported through the message service.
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
    class SearchCommessaCommand : DelegateCommand<object>
    {
        public BriraRa.Entities.Anag Anag { get; set; }

        public SearchCommessaCommand(INavigation navigation, OneStorage storage, Command<SearchListViewModel> onSelectionCommand, BriraRa.Entities.Commessa initialValue = null) : base()
        {
            func = async (One.Forms.Commands.DelegateCommand<object> command,object arg) =>
            {
                try
                {
                    // Materialized to an array so each keystroke filters this snapshot instead of
                    // querying storage again.
                    var initialItems = (new CommesseRepository(storage).GetAll(DateTime.Now, null)).ToArray();
                    var page = new NavigationPage(new SearchEntityPage(new SearchListViewModel(
                            new Command<SearchCommandArgs>((args) =>
                            {
                                if (string.IsNullOrEmpty(args.SearchText))
                                    args.Results = initialItems;
                                else
                                    args.Results = initialItems.Where(item => item.Des.Contains(args.SearchText, StringComparison.InvariantCultureIgnoreCase)).ToArray();
                            }), onSelectionCommand,
                            new Binding(nameof(BriraRa.Entities.Commessa.Des)), initialItems, initialValue )
                        { Title = "Seleziona una commessa", DetailBinding = new Binding(nameof(BriraRa.Entities.Commessa.Details)) })
                    );
                    // On Windows the navigation bar gets white text on a fixed blue background.
                    if (Application.Current.IsWindows )
                    {
                        page.BarTextColor = Color.White;
                        page.BarBackgroundColor = Color.FromRgb(0, 120, 215);
                    }

                    await navigation.PushModalAsync(page);

                }
                catch (Exception exc)
                {
                    One.Forms.Platform.MessageService.Service.Error(this, new ErrorMessage(exc));
                }
            };
        }
    }
}
