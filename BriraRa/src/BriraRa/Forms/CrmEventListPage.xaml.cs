/*
 * Code-behind for a page whose schedule event list opens an event for editing when tapped. The
 * public constructor stores the view model both as the binding context and in a field, and the tap
 * handler reads that field to reach the edit command.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using BriraRa.Forms.Commands;
using BriraRa.Forms.ViewModels;
using BriraRa.Forms.Controls.Schedule;

namespace BriraRa.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CrmEventListPage : ContentPage
    {
        private CrmEventListPageViewModel viewModel;

        private CrmEventListPage()
        {
            InitializeComponent();

        }

        public CrmEventListPage(CrmEventListPageViewModel viewModel)
           : this()
        {
            BindingContext = (this.viewModel = viewModel);
        }

        private void CrmScheduleEventListView_ScheduleEventTapped(object sender, ScheduleEventTappedEventArgs e)
        {
            try
            {
                var attiv = e.ScheduleEvent.BindingContext as BriraRa.Entities.Attiv;
                var parameter = new EventEditCommandParameter(viewModel, attiv.Key);
                // The command runs only when CanExecute accepts this event's key.
                if (viewModel.EventEditCommand.CanExecute(parameter))
                {
                    viewModel.EventEditCommand.Execute(parameter);
                }
            }
            catch (System.Exception ex)
            {
                // Any exception from the tap is reported through the application's messages
                // instead of escaping the event handler.
                Application.Current.Messages.Error(ex);
            }
        }

    }
}
