/*
 * Shows each event as a text cell with its subject, time text and colour. Tapping a row hands its
 * ScheduleEvent to subscribers.
 */
using System;
using Xamarin.Forms;

namespace BriraRa.Forms.Controls.Schedule
{
    /// <summary>
    /// List of ScheduleEvent rows (subject, times, colour); a tap on a row raises ScheduleEventTapped
    /// with its event.
    /// </summary>
    public class ScheduleEventList : ListView
    {
        public event EventHandler<ScheduleEventTappedEventArgs> ScheduleEventTapped;

        public ScheduleEventList()
        {
            ItemTemplate = new DataTemplate(() =>
            {
                var cell = new TextCell();
                cell.SetBinding(TextCell.TextProperty, nameof(ScheduleEvent.Subject));
                cell.SetBinding(TextCell.DetailProperty, nameof(ScheduleEvent.TimeText));
                cell.SetBinding(TextCell.TextColorProperty, nameof(ScheduleEvent.Color));
                return cell;
            });
            ItemTapped += (s, e) =>
            {
                // Clearing the selection keeps the tapped row from staying highlighted.
                SelectedItem = null;
                // Items that are not ScheduleEvent are tapped silently, with no event raised.
                if (e.Item is ScheduleEvent scheduleEvent)
                    ScheduleEventTapped?.Invoke(this, new ScheduleEventTappedEventArgs(scheduleEvent));
            };
        }
    }
}
