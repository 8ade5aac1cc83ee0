using BriraRa.Forms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms
{
    /// <summary>
    /// Editor of one CRM activity; saving, cancelling and deleting are the view model's commands.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CrmScheduleEventEditPage : ContentPage
    {
        internal CrmScheduleEventEditPage(CrmScheduleEventEditPageViewModel viewModel)
        {
            InitializeComponent();

            BindingContext = viewModel;

            // A read-only activity offers no save, and one not stored yet no delete.
            if (!viewModel.CanEdit)
                ToolbarItems.Remove(toolbarItemSave);
            if (!viewModel.CanDelete)
                ToolbarItems.Remove(toolbarItemDelete);
        }
    }
}
