using System;
using Xamarin.Forms;

namespace BriraRa.Forms.Controls.Schedule
{
    /// <summary>
    /// One entry of the schedule: its text, time span and colour, with the record it stands for in
    /// BindingContext.
    /// </summary>
    public class ScheduleEvent
    {
        public string Subject { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public Color Color { get; set; }

        public object BindingContext { get; set; }

        /// <summary>
        /// The times shown in a list row, e.g. "09:00 - 10:30", with the day in front when it
        /// differs from the end day.
        /// </summary>
        public string TimeText
        {
            get
            {
                return StartTime.Date == EndTime.Date
                    ? $"{StartTime:ddd dd/MM HH:mm} - {EndTime:HH:mm}"
                    : $"{StartTime:ddd dd/MM HH:mm} - {EndTime:ddd dd/MM HH:mm}";
            }
        }
    }

    public class ScheduleEventTappedEventArgs : EventArgs
    {
        public ScheduleEventTappedEventArgs(ScheduleEvent scheduleEvent)
        {
            ScheduleEvent = scheduleEvent;
        }

        public ScheduleEvent ScheduleEvent { get; private set; }
    }

    public enum ViewMode
    {
        DayView,
        WeekView,
        MonthView
    }
}
