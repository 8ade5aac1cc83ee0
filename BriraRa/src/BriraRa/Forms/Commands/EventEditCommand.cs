using One.Forms.Commands;
using BriraRa.Entities;
using BriraRa.Forms.ViewModels;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BriraRa.Forms.Commands
{
    /// <summary>
    /// The activity to open, the list it was picked from (null for none) and whether it opens
    /// read-only.
    /// </summary>
    class EventEditCommandParameter
    {
        public EventEditCommandParameter(CrmEventListPageBaseViewModel parentViewModel, AttivKey attivKey, bool isReadOnly = false)
        {
            ParentViewModel = parentViewModel;
            AttivKey = attivKey;
            IsReadOnly = isReadOnly;
        }

        public CrmEventListPageBaseViewModel ParentViewModel { get; private set; }

        public AttivKey AttivKey { get; private set; }

        public bool IsReadOnly { get; private set; }
    }

    /// <summary>
    /// Opens the editor of a stored activity.
    /// </summary>
    class EventEditCommand : AsyncCommand<EventEditCommandParameter>
    {
        INavigation navigation;

        public EventEditCommand(INavigation navigation)
        {
            this.navigation = navigation;
        }

        public override Task Execute(EventEditCommandParameter parameter)
        {
            return OnMainThread(() => navigation.PushAsync(new CrmScheduleEventEditPage(
                new CrmScheduleEventEditPageViewModel(navigation, parameter.ParentViewModel, parameter.AttivKey, parameter.IsReadOnly))));
        }
    }
}
