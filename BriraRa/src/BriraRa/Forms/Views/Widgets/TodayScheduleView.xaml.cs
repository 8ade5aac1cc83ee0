/*
 * Shows a day schedule inside a widget container and keeps it filled from a view model. Setup must
 * run first: it stores the container, applies the user's work-day hours and subscribes to
 * container, scheduler and messaging-center notifications, and Cleanup removes the container and
 * messaging subscriptions. Every refresh goes through UpdateData, which reloads the view model for
 * the scheduler's MinVisibleDate and reports errors instead of throwing.
 */
using BriraRa.Forms.Commands;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using LorleTec.Foundations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms.Views.Widgets
{
    using BriraRa.Forms.ViewModels;
	using BriraRa.Forms.ViewModels.Widgets;
	using One.UI;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TodayScheduleView : ContentView, IWidget
    {
        private TodayScheduleViewModel viewModel;

        private IWidgetContainer container;

        /// <summary>
        /// Gates refreshes on appearing; it starts true and is set true again whenever a sync
        /// starts.
        /// </summary>
        private bool shouldUpdateView = true;

        public TodayScheduleView()
		{
			InitializeComponent();

			// The same instance is both the binding source and the object UpdateData reloads.
			this.BindingContext = this.viewModel = new TodayScheduleViewModel();
		}


        async void Scheduler_ScheduleEventTapped(object sender, Controls.Schedule.ScheduleEventTappedEventArgs e)
        {
            try
            {
                // Only taps on events bound to an existing Attiv open the editor; any other tap
                // does nothing.
                var attiv = e.ScheduleEvent.BindingContext as BriraRa.Entities.Attiv;
                if (attiv?.Exists == true)
                {
                    var eventEditCommandParameter = new EventEditCommandParameter(null, attiv.Key, true);
                    var eventEditCommand = new EventEditCommand(Navigation);
                    if (eventEditCommand.CanExecute(eventEditCommandParameter))
                    {
                        await eventEditCommand.Execute(eventEditCommandParameter);
                    }
                }
            }
            catch (Exception exception)
            {
                // Nothing awaits this async void handler, so failures are reported here rather
                // than rethrown.
                Application.Current.Messages.Error(exception);
            }
        }

        async void Scheduler_ScheduleVisibleDatesChanged(object sender, EventArgs e)
        {
            if (this.container != null && this.container.IsVisible)
            {
                await this.UpdateData();
            }
        }

        private async void Scheduler_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Same checks as Container_Message, but reacting to an "Appearing" property change
            // from the sender.
            if (e.PropertyName == "Appearing" && this.container != null && this.container.IsVisible)
            {
                if (this.shouldUpdateView)
                {
                    await this.UpdateData();
                }
            }
        }

        public void Setup(IWidgetContainer container)
        {
            this.container = container;
            this.container.ContainerMessage += this.Container_Message;

            this.scheduler.StartWorkDayTime = Application.Current.UserPreferences.ScheduleWorkDayStartTime.ToTime();
            this.scheduler.EndWorkDayTime = Application.Current.UserPreferences.ScheduleWorkDayEndTime.ToTime();

            this.scheduler.ScheduleVisibleDatesChanged += this.Scheduler_ScheduleVisibleDatesChanged;
            this.scheduler.ScheduleEventTapped += this.Scheduler_ScheduleEventTapped;

            // A sync start only sets the flag again; the refresh itself waits for the next
            // appearing notification.
            MessagingCenter.Subscribe<Application>(this, (string)new BriraRa.Messaging.SyncStartMessage(), sender =>
            {
                this.shouldUpdateView = true;
            });

            // Attiv data changes refresh at once, without the visibility or flag checks the other
            // triggers use.
            MessagingCenter.Subscribe<object>(this, (string)BriraRa.Messaging.DataChangedMessage.AttivDataChangedMessage, async sender =>
            {
                await this.UpdateData();
            });
        }

        public void Cleanup(IWidgetContainer container)
        {
            // Unsubscribes through the passed container, not the stored field.
            container.ContainerMessage -= this.Container_Message;

            MessagingCenter.Unsubscribe<Application>(this, (string)new BriraRa.Messaging.SyncStartMessage());
            MessagingCenter.Unsubscribe<object>(this, (string)BriraRa.Messaging.DataChangedMessage.AttivDataChangedMessage);
        }

		private async Task UpdateData()
		{
			try
			{
				await this.viewModel.Update(this.scheduler.MinVisibleDate);
			}
			catch (Exception exception)
			{
				Application.Current.Messages.Error(exception);
			}
		}

		public async void Container_Message(object sender, ContainerMessageEventArgs e)
        {
            // Refreshes only when the message is "Appearing", Setup has stored a container, that
            // container is visible and the flag is set.
            if (e.Message == "Appearing" && this.container != null && this.container.IsVisible)
            {
                if (this.shouldUpdateView)
                {
                    await UpdateData();
                }
            }
        }
    }
}
