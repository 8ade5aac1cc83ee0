/*
 * Shows a scheduler control and keeps the view model's data matched to the date range the
 * scheduler currently displays. Loads are triggered when the visible range changes, when a
 * data-changed message arrives while the page is visible, and when the page appears again after
 * being hidden. User preferences set the view mode and work-day hours at construction, and are
 * applied again whenever the settings popup closes. Tapping an event runs an edit command chosen
 * by the event's entity type, and adding an event offers only the kinds the user may edit. Errors
 * are passed to Application.Current.Messages.Error instead of being rethrown.
 */
using BriraRa.Forms.Commands;
using BriraRa.Forms.Controls.Schedule;
using BriraRa.Forms.ViewModels;
using System;
using System.Collections.Generic;
using LorleTec.Foundations;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CrmSchedulePage : ContentPage
    {
        /// <summary>
        /// Set only by the internal constructor; the event handlers use it without a null check,
        /// while OnBackButtonPressed guards it with ?.
        /// </summary>
        private CrmSchedulePageViewModel viewModel;

        private CrmSchedulePage()
        {
            InitializeComponent();

            // Runs before any binding context exists, so every instance starts with the stored
            // view mode and work hours.
            UpdateSchedulerViewPreferences();
        }


        internal CrmSchedulePage(CrmSchedulePageViewModel viewModel) : this()
        {
            this.BindingContext = this.viewModel = viewModel;

            // Each change of the visible range reloads data for the new bounds through
            // Scheduler_ScheduleVisibleDatesChanged.
            scheduler.ScheduleVisibleDatesChanged += Scheduler_ScheduleVisibleDatesChanged;
        }

        /// <summary>
        /// Stays false through the first OnAppearing, so the first show does not trigger an extra
        /// reload; it is true on every later appearance.
        /// </summary>
        private bool hasAppeared;

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The subscription exists only while the page is visible; OnDisappearing removes it,
            // so a message sent while the page is hidden is missed.
            MessagingCenter.Subscribe<object>(this, (string)BriraRa.Messaging.DataChangedMessage.AttivDataChangedMessage, OnDataChanged);
            // Changes made while the page was hidden are picked up when it shows again.
            if (hasAppeared)
                OnDataChanged(this);
            hasAppeared = true;
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<object>(this, (string)BriraRa.Messaging.DataChangedMessage.AttivDataChangedMessage);
            base.OnDisappearing();
        }

        // The DataChanged message refreshes the dates the scheduler shows now, not the ones
        // from when the page was built. Async handler errors are caught here because nothing
        // awaits this handler.
        private async void OnDataChanged(object sender)
        {
            try
            {
                await viewModel.UpdateView(scheduler.MinVisibleDate, scheduler.MaxVisibleDate);
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }

        /// <summary>
        /// Same load as OnDataChanged, but driven by the scheduler's own range change.
        /// </summary>
        private async void Scheduler_ScheduleVisibleDatesChanged(object sender, EventArgs e)
        {
            try
            {
                await viewModel.UpdateView(scheduler.MinVisibleDate, scheduler.MaxVisibleDate);
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }

        private void ToolbarItemDayView_Clicked(object sender, EventArgs e)
        {
            scheduler.ViewMode = ViewMode.DayView;
        }

        private void ToolbarItemWeekView_Clicked(object sender, EventArgs e)
        {
            scheduler.ViewMode = ViewMode.WeekView;
        }

        private void ToolbarItemMonthView_Clicked(object sender, EventArgs e)
        {
            scheduler.ViewMode = ViewMode.MonthView;
        }

        private void Scheduler_ScheduleEventTapped(object sender, ScheduleEventTappedEventArgs e)
        {
            try
            {
                // The tapped event's BindingContext selects the command: Attiv goes to
                // EventEditCommand with false as its third argument, Chiamata goes to
                // ChiamataEditCommand, and any other type is ignored.
                if (e.ScheduleEvent.BindingContext is BriraRa.Entities.Attiv)
                {
                    var entityTapped = e.ScheduleEvent.BindingContext as BriraRa.Entities.Attiv;
                    EventEditCommandParameter parmsEvento = new EventEditCommandParameter(viewModel, entityTapped.Key, false);

                    var edit = viewModel.EventEditCommand;
                    // When CanExecute returns false, the tap does nothing and no message is shown.
                    if (edit.CanExecute(parmsEvento))
                    {
                        viewModel.EventEditCommand.Execute(parmsEvento);
                    }
                }
                else if (e.ScheduleEvent.BindingContext is BriraRa.Entities.Chiamata)
                {
                    var entityTapped = e.ScheduleEvent.BindingContext as BriraRa.Entities.Chiamata;
                    ChiamataEditCommandParameter parmsChiamata = new ChiamataEditCommandParameter(viewModel, entityTapped.Key);
                    var edit = viewModel.ChiamataEditCommand;
                    if (edit.CanExecute(parmsChiamata))
                    {
                        viewModel.ChiamataEditCommand.Execute(parmsChiamata);
                    }
                }
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }



        private void Scheduler_AddNewEvent(object sender, EventArgs e)
        {
            // The whole body, including the action sheet, is posted through InvokeOnMainThread,
            // and its exceptions are caught inside the lambda.
            Application.Current.InvokeOnMainThread(async () =>
            {
                try
                {
                    List<string> avilableChooses = new List<string>();

                    if (Application.Current.CanEditChiam)
                        avilableChooses.Add("Chiamata");

                    if (Application.Current.CanEditAttiv)
                        avilableChooses.Add("Attività");

                    // If the user may edit neither kind, no action sheet appears.
                    if (avilableChooses.Count > 0)
                    {
                        var today = DateTime.Now;
                        // Uses the day selected in the scheduler, the current hour and zero
                        // minutes; for example, if it is 14:37 now, the proposal is the selected
                        // day at 14:00.
                        DateTime proposedDateTime = new DateTime(scheduler.SelectedDate.Year, scheduler.SelectedDate.Month, scheduler.SelectedDate.Day, today.Hour, 0, 0);

                        // The result is compared with the same strings added above; cancelling
                        // returns a value that matches neither branch, so nothing is created.
                        string resp = await DisplayActionSheet("Nuovo", "Annulla", null, avilableChooses.ToArray());
                        if (resp == "Attività")
                        {
                            // A new command is built for each request from Navigation, the view
                            // model and the proposed time; awaiting Execute sends its exceptions
                            // to the catch below.
                            EventNewCommand newEventCommand = new EventNewCommand(Navigation, viewModel, proposedDateTime);
                            if (newEventCommand.CanExecute(null))
                            {
                                await newEventCommand.Execute(null);
                            }
                        }
                        else if (resp == "Chiamata")
                        {
                            ChiamataNewCommand newChiamataCommand = new ChiamataNewCommand(Navigation, viewModel, proposedDateTime);
                            if (newChiamataCommand.CanExecute(null))
                            {
                                await newChiamataCommand.Execute(null);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Application.Current.Messages.Error(ex);
                }
            });
        }


        private async void ToolbarItemSettingsView_Clicked(object sender, EventArgs e)
        {
            try
            {
                CrmScheduleSettingsPageViewModel viewModelSettings = new CrmScheduleSettingsPageViewModel();
                CrmScheduleSettingsPage page = new CrmScheduleSettingsPage(viewModelSettings);
                // When the popup closes, this handler applies the preferences again, so changed
                // settings take effect at once.
                page.Disappearing += CrmScheduleSettingsPage_Disappearing;
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(page, true);
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }

        private void CrmScheduleSettingsPage_Disappearing(object sender, EventArgs e)
        {
            UpdateSchedulerViewPreferences();
        }

        private void UpdateSchedulerViewPreferences()
        {
            try
            {
                // Any view mode chosen with the toolbar buttons is replaced whenever preferences
                // are applied: WeekView if ScheduleShowWorkWeek is set, otherwise DayView.
                scheduler.ViewMode = Application.Current.UserPreferences.ScheduleShowWorkWeek ? ViewMode.WeekView : ViewMode.DayView;
                scheduler.StartWorkDayTime = Application.Current.UserPreferences.ScheduleWorkDayStartTime.ToTime();
                scheduler.EndWorkDayTime = Application.Current.UserPreferences.ScheduleWorkDayEndTime.ToTime();
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Cancels any view update still running before the default back navigation continues.
            viewModel?.CancelUpdateView();
            return base.OnBackButtonPressed();
        }
    }
}
