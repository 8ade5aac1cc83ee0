/*
 * Opens a modal page to search articles and report the selection through the caller's command. The
 * page starts with an empty list; an empty search returns every article, and other text matches
 * the article code or description. Cancelling the page runs an optional callback once, and errors
 * while building the page go to the message service.
 */
using One.Core;
using One.Forms.Commands;
using One.Forms.Platform;
using One.Forms.ViewModels;
using BriraRa.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using One.Repositories;

namespace BriraRa.Forms.Commands
{
    class SearchArticoliCommand : DelegateCommand<object>
    {
        private Action onCancel;

        /// <summary>
        /// Unsubscribes first so the callback runs once per page and the page stops referencing
        /// this command.
        /// </summary>
        private void SearchPage_Cancelled(object sender, EventArgs e)
        {
            var page = (SearchEntityPage)sender;
            page.Cancelled -= SearchPage_Cancelled;
            onCancel?.Invoke();
        }

        public SearchArticoliCommand(INavigation navigation, OneStorage storage, Command<SearchListViewModel> onSelectionCommand, BriraRa.Entities.Articolo initialValue = null, Action onCancel = null) : base()
        {
            func = async (One.Forms.Commands.DelegateCommand<object> command,object arg) =>
            {
                try
                {
                    var page = new SearchEntityPage(new SearchListViewModel(
                            new Command<SearchCommandArgs>((args) =>
                            {
                                if (string.IsNullOrEmpty(args.SearchText))
                                    args.Results = (new ArticoliRepository(storage)).GetAll();
                                else
                                    args.Results = new ArticoliRepository(storage).Query().Where(item => item.Key.Cod.Contains(args.SearchText)|| item.Des.Contains(args.SearchText)).ToArray();
                            }), onSelectionCommand,
                            new Binding(nameof(BriraRa.Entities.Articolo.Des)), new List<BriraRa.Entities.Articolo>(), initialValue )
                        { Title = "Seleziona un articolo", DetailBinding = new Binding(nameof(BriraRa.Entities.Articolo.CodArt)) });
                    page.Cancelled += SearchPage_Cancelled;
                    var pageContainer = new NavigationPage(page);

                    if (Application.Current.IsWindows)
                    {
                        pageContainer.BarTextColor = Color.White;
                        pageContainer.BarBackgroundColor = Color.FromRgb(0, 120, 215);
                    }

                    await navigation.PushModalAsync(pageContainer);

                }
                catch (Exception exc)
                {
                    One.Forms.Platform.MessageService.Service.Error(this, new ErrorMessage(exc));
                }
            };
            // Set after func, which is safe because func reads it only when the page is cancelled.
            this.onCancel = onCancel;
        }
    }
}
