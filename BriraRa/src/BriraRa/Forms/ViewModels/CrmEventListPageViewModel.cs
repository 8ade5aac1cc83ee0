/*
 * Extends the base load by turning the activities and calls it reads into grouped schedule events
 * on a worker thread, then publishing them through Events. Activities split into to-do and done
 * groups by state, and calls form a third group. Only groups that have items are added, in the
 * order to-do, done, calls.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using One.Common.ViewModels;
using BriraRa.Entities;
using BriraRa.Forms.Commands;
using BriraRa.Forms.Controls.Schedule;
using BriraRa.Forms.Converters;
using One.Forms.Commands;
using Xamarin.Forms;

namespace BriraRa.Forms.ViewModels
{
	public class CrmEventListPageViewModel : CrmEventListPageBaseViewModel
	{
		protected ObservableCollection<GroupedItemsViewModel<ScheduleEvent>> events;

		public CrmEventListPageViewModel(INavigation navigation) : base(navigation)
		{

		}

		public CrmEventListPageViewModel(INavigation navigation, ContattoKey contattoKey)
			: this(navigation)
		{
			EventNewCommand = new EventNewCommand(this.navigation, contattoKey);
		}

        protected override async Task Read(DateTime fromDate, DateTime toDate, ContattoKey contattoKey, CancellationToken token)
        {
			// Cancellation from the base read or from the grouping is swallowed here, so a
			// superseded load leaves Events as it was.
			try
			{
				// read attivs and chiamate
				await base.Read(fromDate, toDate, contattoKey, token);

				token.ThrowIfCancellationRequested();

				Events = await Task.Run(() =>
				{
					var scheduleEvents = new ObservableCollection<GroupedItemsViewModel<ScheduleEvent>>();
					var done = new GroupedItemsViewModel<ScheduleEvent>("done") { Text = "Fatti" };
					var toDo = new GroupedItemsViewModel<ScheduleEvent>("todo") { Text = "Da Fare" };
					var calls = new GroupedItemsViewModel<ScheduleEvent>("calls") { Text = "Chiamate" };

					foreach (var item in AttivsCollection)
					{
						token.ThrowIfCancellationRequested();

						var scheduleEvent = new ScheduleEvent
						{
							Subject = item.Des,
							StartTime = item.DataPre,
							EndTime = item.DataFinePre,
							Color = GetAttivColor(item),
							BindingContext = item
						};

						// Stato 0 means to do; every other state, not just 1, lands in the done
						// group.
						if (item.Stato == 0)
						{
							toDo.Add(scheduleEvent);
						}
						else
						{
							done.Add(scheduleEvent);
						}
					}

					foreach (var item in ChiamateCollection)
					{
						token.ThrowIfCancellationRequested();

						var des = item.ToString();
						// A non-empty Commessa description is appended in parentheses after the
						// call text.
						if (!String.IsNullOrEmpty(item.Commessa?.Des))
						{
							des += " (" + item.Commessa.Des + ")";
						}

						// Calls last OreTotali hours with a one-hour minimum: 0.5 hours gives a
						// one-hour event, and 2.5 gives two and a half hours.
						var scheduleEvent = new ScheduleEvent
						{
							Subject = des,
							StartTime = item.Data,
							EndTime = item.OreTotali < 1 ? item.Data.AddHours(1) : item.Data.AddHours((double)item.OreTotali),
							Color = ChiamataStatusToColorConverter.GetColor(item),
							BindingContext = item
						};

						calls.Add(scheduleEvent);
					}


					// Empty groups are left out of the result, so a range with no items yields an
					// empty collection rather than null.
					if (toDo.Count > 0)
					{
						scheduleEvents.Add(toDo);
					}

					if (done.Count > 0)
					{
						scheduleEvents.Add(done);
					}

					if (calls.Count > 0)
					{
						scheduleEvents.Add(calls);
					}

                    return scheduleEvents;
				}, token);
			}
			catch (OperationCanceledException)
			{
			}
		}

		public ObservableCollection<GroupedItemsViewModel<ScheduleEvent>> Events
		{
			get => events;
			private set => SetAndNotifyIfChanged(ref events, value);
		}
	}
}
