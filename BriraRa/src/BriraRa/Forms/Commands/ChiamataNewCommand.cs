/*
 * Opens the page of a new service call on the main thread, using state fixed at construction; the
 * execute parameter is ignored. One constructor sets a customer key and a browser list, the other
 * a date and an agenda list, so one value of each pair stays null.
 */
using One.Forms.Commands;
using BriraRa.Entities;
using BriraRa.Forms.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BriraRa.Forms.Commands
{
    /// <summary>
    /// Opens the page of a new service call: for a customer from a call list, or proposed at a
    /// date of the agenda.
    /// </summary>
    class ChiamataNewCommand : AsyncCommand<object>
    {
        INavigation navigation;
        ChiamataBrowserPageViewModel parentChiamataBrowserPageViewModel;
        CrmEventListPageBaseViewModel parentCrmEventListPageBaseViewModel;
        AnagKey anagKey;
        DateTime? data;

        public ChiamataNewCommand(INavigation navigation, ChiamataBrowserPageViewModel parentViewModel, AnagKey anagKey)
        {
            this.navigation = navigation;
            this.parentChiamataBrowserPageViewModel = parentViewModel;
            this.anagKey = anagKey;
        }

        public ChiamataNewCommand(INavigation navigation, CrmEventListPageBaseViewModel parentViewModel, DateTime data)
        {
            this.navigation = navigation;
            this.parentCrmEventListPageBaseViewModel = parentViewModel;
            this.data = data;
        }

        public override Task Execute(object parameter)
        {
            // Every run builds a fresh view model with no call key, so repeated runs each start a
            // new call from the same customer or date.
            return OnMainThread(() => navigation.PushAsync(new ChiamataPage(
                new ChiamataPageViewModel(navigation, null, anagKey, data, parentCrmEventListPageBaseViewModel, parentChiamataBrowserPageViewModel))));
        }
    }
}
