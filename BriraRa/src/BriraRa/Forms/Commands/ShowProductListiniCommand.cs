/*
 * Shows a popup with the price lists of an article, passing along the list codes taken from the
 * customer record.
 */
using One.Core;
using One.Forms.Commands;
using BriraRa.Constants;
using BriraRa.Forms.ViewModels;
using System;
using System.Collections.Generic;
using LorleTec = LorleTec.Reports;
using Xamarin.Forms;

namespace BriraRa.Forms.Commands
{
    class ShowProductListiniCommand : DelegateCommand<ArticoloViewModel>
    {
        INavigation navigation;
        IEnumerable<string> codListsFromAnag;

        public ShowProductListiniCommand(INavigation navigation, IEnumerable<string> codListsFromAnag) : base()
        {
            this.navigation = navigation;
            // The delegate base invokes this method as the command's action.
            func = Execute;
            this.codListsFromAnag = codListsFromAnag;
        }

        /// <summary>
        /// Async void means no caller can observe errors, so they are caught here and handed to the
        /// base error handling.
        /// </summary>
        async void Execute(DelegateCommand<ArticoloViewModel> command, ArticoloViewModel parameter)
        {
            try
            {
                ProductListiniInfoPopupPage page;
                page = new ProductListiniInfoPopupPage(parameter, codListsFromAnag);
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(page);
            }
            catch (Exception e)
            {
                base.OnExecuteException(e);
            }
        }       
    }
}
