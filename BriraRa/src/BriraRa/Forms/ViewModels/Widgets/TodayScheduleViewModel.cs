/*
 * Loads the activities for one day into Events for a schedule widget. Each Update cancels any
 * earlier run, creates a new token and runs the query on a worker thread inside a BeginOperation
 * busy scope. It publishes a new collection only if the run was not cancelled. A cancelled run
 * leaves Events unchanged, and other errors put their message in IsBusyText.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

using One.Core;
using One.ViewModels;

using BriraRa.Entities;
using BriraRa.Forms.Controls.Schedule;
using BriraRa.Repositories;

using XamarinContacts = Xamarin.Essentials.Contacts;

namespace BriraRa.Forms.ViewModels.Widgets
{
    class TodayScheduleViewModel : ViewModel
    {
        private ObservableCollection<ScheduleEvent> events;
        /// <summary>
        /// Belongs to the update currently in flight; it is replaced by every Update and set to
        /// null by CancelUpdateView.
        /// </summary>
        private CancellationTokenSource cancellationSource;

        public TodayScheduleViewModel() : base()
        {

        }


        public ObservableCollection<ScheduleEvent> Events
        {
            get => this.events;
            private set
            {
                this.SetAndNotifyIfChanged(ref events, value);
            }
        }

        internal async Task Update(DateTime date)
        {
            // Cancelling the previous source first means an older Update still awaiting its worker
            // fails the check after the await. It then returns without overwriting a newer result.
            this.CancelUpdateView();
            this.cancellationSource = new CancellationTokenSource();
            var token = this.cancellationSource.Token;

            using (BeginOperation("Aggiornamento dati in corso..."))
            {
                try
                {
                    var tmpEvents = await Task.Run(() =>
                    {
                        var events = new ObservableCollection<ScheduleEvent>();
                        // The token is checked once before querying. Passing it to Task.Run only
                        // stops the task from starting if cancellation has already been requested.
                        if (!token.IsCancellationRequested)
                        {
                            var repoAttiv = new AttivRepository(BriraRa.Application.Current.One);
                            // When the activity table does not exist, an empty collection is
                            // published.
                            if (repoAttiv.ExistsTable())
                            {
                                // For a date at 14:30, the range runs from that day's 00:00 up to
                                // one minute before the next midnight, 23:59.
                                var startDateTime = date.Date;
                                var endDateTime = date.Date.AddDays(1);
                                foreach (var attiv in repoAttiv.GetAll(startDateTime, endDateTime.AddMinutes(-1)))
                                {
                                    events.Add(new ScheduleEvent
                                    {
                                        Subject = attiv.Info,
                                        StartTime = attiv.DataPre,
                                        EndTime = attiv.DataFinePre,
                                        Color = CrmEventListPageBaseViewModel.GetAttivColor(attiv),
                                        BindingContext = attiv
                                    });
                                }
                            }
                        }
                        return events;
                    }, token);

                    // A result that arrives after cancellation lands in the
                    // OperationCanceledException handler and is dropped silently.
                    token.ThrowIfCancellationRequested();
                    this.Events = tmpEvents;
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (Exception ex)
                {
                    // Other failures are shown through IsBusyText, and Events keeps its previous
                    // value.
                    this.IsBusyText = ex.Message;
                }
            }
        }

        /// <summary>
        /// Cancels and disposes the current source, then clears the field so later calls do nothing
        /// until Update creates a new one. Public so callers can stop a pending load.
        /// </summary>
        public void CancelUpdateView()
        {
            Try.Execute(() =>
            {
                this.cancellationSource?.Cancel();
                this.cancellationSource?.Dispose();
                this.cancellationSource = null;
            });
        }
    }
}
