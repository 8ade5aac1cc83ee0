// Stand-in for Syncfusion's SfSchedule: a plain view that holds its appointments (DataSource) and works out the
// days that its view shows around the date it was moved to (a day, the week from the culture's first day, Monday
// to Friday of that week, or the month); nothing is drawn. TapCell is a tap on a time (the host program or a test
// calls it): CellTapped gets that time and the appointments that run through it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfSchedule.XForms
{
    public class SfSchedule : View
    {
        public static readonly BindableProperty DataSourceProperty =
            BindableProperty.Create(nameof(DataSource), typeof(IEnumerable), typeof(SfSchedule), null);

        public static readonly BindableProperty ScheduleViewProperty =
            BindableProperty.Create(nameof(ScheduleView), typeof(ScheduleView), typeof(SfSchedule), ScheduleView.WeekView,
                propertyChanged: (b, o, n) => ((SfSchedule)b).UpdateVisibleDates());

        DateTime shownDate = DateTime.Today;

        public SfSchedule()
        {
            UpdateVisibleDates();
        }

        public event EventHandler<VisibleDatesChangedEventArgs> VisibleDatesChangedEvent;

        public event EventHandler<CellTappedEventArgs> CellTapped;

        /// <summary>
        /// The appointments: ScheduleAppointment items.
        /// </summary>
        public IEnumerable DataSource
        {
            get => (IEnumerable)GetValue(DataSourceProperty);
            set => SetValue(DataSourceProperty, value);
        }

        public ScheduleView ScheduleView
        {
            get => (ScheduleView)GetValue(ScheduleViewProperty);
            set => SetValue(ScheduleViewProperty, value);
        }

        public IReadOnlyList<DateTime> VisibleDates { get; private set; }

        public void MoveToDate(DateTime date)
        {
            shownDate = date.Date;
            UpdateVisibleDates();
        }

        public void TapCell(DateTime dateTime)
        {
            var appointments = (DataSource?.OfType<ScheduleAppointment>() ?? Enumerable.Empty<ScheduleAppointment>())
                .Where(a => a.StartTime <= dateTime && dateTime < a.EndTime)
                .ToList();
            CellTapped?.Invoke(this, new CellTappedEventArgs(dateTime, appointments));
        }

        void UpdateVisibleDates()
        {
            DateTime first;
            int count;
            switch (ScheduleView)
            {
                case ScheduleView.DayView:
                    first = shownDate;
                    count = 1;
                    break;
                case ScheduleView.MonthView:
                    first = new DateTime(shownDate.Year, shownDate.Month, 1);
                    count = DateTime.DaysInMonth(shownDate.Year, shownDate.Month);
                    break;
                case ScheduleView.WorkWeekView:
                    first = shownDate.AddDays(-(((int)shownDate.DayOfWeek + 6) % 7));
                    count = 5;
                    break;
                default:
                    var firstDay = CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
                    first = shownDate.AddDays(-(((int)shownDate.DayOfWeek - (int)firstDay + 7) % 7));
                    count = 7;
                    break;
            }

            var dates = Enumerable.Range(0, count).Select(i => first.AddDays(i)).ToList();
            if (VisibleDates != null && VisibleDates.SequenceEqual(dates))
                return;

            VisibleDates = dates;
            OnPropertyChanged(nameof(VisibleDates));
            VisibleDatesChangedEvent?.Invoke(this, new VisibleDatesChangedEventArgs(dates));
        }
    }

    public enum ScheduleView
    {
        DayView,
        WeekView,
        WorkWeekView,
        MonthView
    }

    public class ScheduleAppointment
    {
        public string Subject { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public Color Color { get; set; }
    }

    public class ScheduleAppointmentCollection : ObservableCollection<ScheduleAppointment>
    {
    }

    public class VisibleDatesChangedEventArgs : EventArgs
    {
        public VisibleDatesChangedEventArgs(IReadOnlyList<DateTime> visibleDates)
        {
            VisibleDates = visibleDates;
        }

        public IReadOnlyList<DateTime> VisibleDates { get; }
    }

    public class CellTappedEventArgs : EventArgs
    {
        public CellTappedEventArgs(DateTime dateTime, IReadOnlyList<ScheduleAppointment> appointments)
        {
            DateTime = dateTime;
            Appointments = appointments;
        }

        public DateTime DateTime { get; }

        public IReadOnlyList<ScheduleAppointment> Appointments { get; }
    }
}
