/*
 * Opens the page of a stored service call on the main thread. The parameter carries the call's key
 * and the list view model it came from, and both are handed to the page's view model. Each
 * parameter constructor fills one of the two parent slots and leaves the other null, and both
 * parents are passed through as they are.
 */
using One.Forms.Commands;
using BriraRa.Entities;
using BriraRa.Forms.ViewModels;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BriraRa.Forms.Commands
{
    /// <summary>
    /// The service call to open and the list it was picked from, refreshed after its save.
    /// </summary>
    class ChiamataEditCommandParameter
    {
        public ChiamataEditCommandParameter(ChiamataBrowserPageViewModel parentViewModel, ChiamataKey chiamataKey)
        {
            ParentChiamataBrowserPageViewModel = parentViewModel;
            ChiamataKey = chiamataKey;
        }

        public ChiamataEditCommandParameter(CrmEventListPageBaseViewModel parentViewModel, ChiamataKey chiamataKey)
        {
            ParentCrmEventListPageBaseViewModel = parentViewModel;
            ChiamataKey = chiamataKey;
        }

        public ChiamataBrowserPageViewModel ParentChiamataBrowserPageViewModel { get; private set; }

        public CrmEventListPageBaseViewModel ParentCrmEventListPageBaseViewModel { get; private set; }

        public ChiamataKey ChiamataKey { get; private set; }
    }

    /// <summary>
    /// Opens the page of a stored service call.
    /// </summary>
    class ChiamataEditCommand : AsyncCommand<ChiamataEditCommandParameter>
    {
        INavigation navigation;

        public ChiamataEditCommand(INavigation navigation)
        {
            this.navigation = navigation;
        }

        public override Task Execute(ChiamataEditCommandParameter parameter)
        {
            // The two nulls sit in the slots where ChiamataNewCommand passes a customer key and a
            // date; this command fills the call key instead.
            return OnMainThread(() => navigation.PushAsync(new ChiamataPage(new ChiamataPageViewModel(navigation, parameter.ChiamataKey, null, null,
                parameter.ParentCrmEventListPageBaseViewModel, parameter.ParentChiamataBrowserPageViewModel))));
        }
    }
}
