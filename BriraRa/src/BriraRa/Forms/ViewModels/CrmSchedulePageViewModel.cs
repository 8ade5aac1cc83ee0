/*
 * Turns the CRM activities and calls loaded by the base list view model into calendar events for a
 * schedule control. Read first lets the base class fill AttivsCollection and ChiamateCollection
 * for the date range and contact. It then builds a fresh collection of ScheduleEvent on a worker
 * thread and swaps it into Events in one assignment. Each event carries its source entity as
 * BindingContext, so a handler can reach the activity or call behind it. Cancellation at any
 * checkpoint ends Read quietly and leaves the previous Events in place.
 */
using System;
using System.Collections.ObjectModel;
using BriraRa.Constants;
using BriraRa.Entities;
using BriraRa.Repositories;
using BriraRa.Messaging;
using BriraRa.Forms.Commands;
using BriraRa.Forms.Controls.Schedule;
using BriraRa.Forms.Converters;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using LorleTec.Core.Data;
using One.Common.ViewModels;
using LorleTec.Core.Extensions;


namespace BriraRa.Forms.ViewModels
{
    internal class CrmSchedulePageViewModel : CrmEventListPageBaseViewModel
    {
        protected ObservableCollection<ScheduleEvent> events;

        /// <summary>
        /// The parameterless constructor passes a null navigation to the base.
        /// </summary>
        protected CrmSchedulePageViewModel() : this (null)
        {

        }

        public CrmSchedulePageViewModel(INavigation navigation) : base(navigation)
		{
            Title = "Agenda CRM";

            events = new ObservableCollection<ScheduleEvent>();
        }

        public ObservableCollection<ScheduleEvent> Events
        {
            get => events;
            // Events is replaced as a whole, so bindings get one property-change notification
            // rather than one collection event per added item.
            private set => SetAndNotifyIfChanged(ref events, value);
        }

        protected override async Task Read(DateTime fromDate, DateTime toDate, ContattoKey contattoKey, CancellationToken token)
        {
            try
            {
                await base.Read(fromDate, toDate, contattoKey, token);

                // Stops before building events if cancellation arrived during the base read.
                token.ThrowIfCancellationRequested();

                // The token passed to Task.Run also cancels the task if it has not started yet,
                // and either path ends in the OperationCanceledException catch below.
                Events = await Task.Run(() =>
                {
                    var events = new ObservableCollection<ScheduleEvent>();

                    foreach (var attiv in AttivsCollection)
                    {
                        token.ThrowIfCancellationRequested();

                        events.Add(new ScheduleEvent()
                        {
                            Subject = attiv.Info,
                            StartTime = attiv.DataPre,
                            EndTime = attiv.DataFinePre,
                            Color = GetAttivColor(attiv),
                            BindingContext = attiv
                        });
                    }

                    foreach (var chiamata in ChiamateCollection)
                    {
                        token.ThrowIfCancellationRequested();

                        var title = chiamata.ToString();
                        // Appends the commessa description in parentheses only when it is
                        // non-empty, so calls without a commessa keep their plain title.
                        if (!String.IsNullOrEmpty(chiamata.Commessa?.Des))
                        {
                            title = $"{title} ({chiamata.Commessa.Des})";
                        }

                        // A call with OreTotali under 1 gets a one-hour slot so it still shows on
                        // the calendar: OreTotali 0.5 ends at Data plus 1 hour, while 2.5 ends at
                        // Data plus 2.5 hours.
                        ScheduleEvent evt = new ScheduleEvent()
                        {
                            Subject = title,
                            StartTime = chiamata.Data,
                            EndTime = chiamata.OreTotali < 1 ? chiamata.Data.AddHours(1) : chiamata.Data.AddHours((double)chiamata.OreTotali),
                            Color = ChiamataStatusToColorConverter.GetColor(chiamata),
                            BindingContext = chiamata
                        };
                        events.Add(evt);
                    }

                    return events;
                }, token);
            }
            catch (OperationCanceledException) { }
        }
    }
}
