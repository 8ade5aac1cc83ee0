/*
 * Opens a modal page to pick a grouping of one given type, loading only the groupings in use for
 * that type once per execution and filtering them in memory. Empty text shows all loaded items;
 * other text matches the description in lowercase.
 */
using One.Core;
using One.Forms.Commands;
using BriraRa.Repositories;
using System;
using System.Linq;
using Xamarin.Forms;

namespace BriraRa.Forms.Commands
{
    class SearchTbRaggrCommand : DelegateCommand<object>
    {

        public SearchTbRaggrCommand(INavigation navigation, byte tipoRaggr, One.Repositories.OneStorage storage, Command<One.Forms.ViewModels.SearchListViewModel> onSelectionCommand, BriraRa.Entities.TbRaggr initialValue = null) : base()
        {
            func = async (One.Forms.Commands.DelegateCommand<object> command,object arg) =>
            {
                try
                {
                    var items = (new TbRaggrRepository(storage)).GetAllUsed(tipoRaggr);
                    var page = new SearchEntityPage(new One.Forms.ViewModels.SearchListViewModel(
                            new Command<One.Forms.ViewModels.SearchCommandArgs> ((args) =>
                            {
                                if (string.IsNullOrEmpty(args.SearchText))
                                    args.Results = items;
                                else args.Results = items.Where(item => item.Des.ToLowerInvariant().Contains(args.SearchText.ToLowerInvariant()) && item.Key.Tipo == tipoRaggr).ToArray();
                            }), onSelectionCommand,
                        new Binding(nameof(BriraRa.Entities.TbRaggr.Des)), items, initialValue )
                        { Title = "Seleziona un raggruppamento", DetailBinding = new Binding("Key.Cod") }
                    );

                    await navigation.PushModalAsync(new NavigationPage(page));
 
                }
                catch (Exception exc)
                {
                    One.Forms.Platform.MessageService.Service.Error(this, new ErrorMessage(exc));
                }
            };
        }
    }
}
