/*
 * Shows a calendar popup and turns a tapped day into an awaitable date. PickDate builds the page,
 * subscribes to DateSelected, pushes the popup and then awaits a TaskCompletionSource that the
 * handler completes. A tap raises DateSelected with the initial date as the old value and the
 * calendar's selection as the new one, then pops the popup.
 */
using System;
using System.Globalization;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BriraRa.Forms.Views
{    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupCalendarPage : PopupPage
    {
        /// <summary>
        /// Passed as OldDate in the event, and used as NewDate when the calendar has no selection.
        /// </summary>
        DateTime initialDate;
        
        public event EventHandler<DateChangedEventArgs> DateSelected;
        
        private PopupCalendarPage()
        {
            InitializeComponent();

            calendar.MinimumDate = new DateTime(1900, 1, 1);
            calendar.MaximumDate = new DateTime(2099, 12, 31);
            calendar.Culture = CultureInfo.CurrentUICulture;
            calendar.DayTappedCommand = new Command(async () =>
            {
                // The event is raised before PopAsync, so the PickDate handler completes its task
                // before the popup closes.
                DateSelected?.Invoke(this, new DateChangedEventArgs(initialDate, calendar.SelectedDate ?? initialDate));
                await PopupNavigation.Instance.PopAsync();
            });
        }

        public PopupCalendarPage(DateTime initialDate) : this()
        {
            this.initialDate = initialDate;

            // For example, default(DateTime) has year 1, so today's date is preselected instead.
            if (initialDate.Year < 2000)
            {
                calendar.SelectedDate = DateTime.Now;
            }
            else
            {
                calendar.SelectedDate = initialDate;
            }       
        }

        public static async Task<DateTime> PickDate(DateTime initialDate)
        {
            // Uses 2000-01-01 as the lower bound, the same year threshold the constructor applies
            // to preselection.
            return await PickDate(initialDate, new DateTime(2000, 1, 1));
        }

        public static async Task<DateTime> PickDate(DateTime initialDate, DateTime minSelectableDate)
        {
            var PopupCalendarPage = new PopupCalendarPage(initialDate);
            var tcs = new TaskCompletionSource<DateTime>();
            try
            {
                PopupCalendarPage.DateSelected += (s, e) =>
                {
                    try
                    {
                        // Dates before minSelectableDate show the message and complete the task
                        // with the old date, since the popup closes either way.
                        if (e.NewDate < minSelectableDate)
                        {
                            Application.Current.Messages.Info("La data selezionata non è valida");
                            tcs.SetResult(e.OldDate);
                            return;
                        }

                        tcs.SetResult(e.NewDate);
                    }
                    catch (Exception ex)
                    {
                        // Errors raised while handling the tap go to the caller awaiting PickDate.
                        tcs.SetException(ex);
                    }
                };
                await PopupNavigation.Instance.PushAsync(PopupCalendarPage);
                // This task is completed only by the DateSelected handler above.
                return await tcs.Task;
            }
            catch (Exception)
            {
                throw;
            }
        }
  }
}
