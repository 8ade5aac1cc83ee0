// Stand-in for Xamarin.Plugin.Calendar's Calendar: a plain view that holds the selected date, the range of days
// that can be picked and the culture; nothing is drawn. TapDay is a tap on a day (the host program or a test calls
// it): a day in the range becomes SelectedDate and DayTappedCommand runs with it.
using System;
using System.Globalization;
using System.Windows.Input;
using Xamarin.Forms;

namespace Xamarin.Plugin.Calendar.Controls
{
    public class Calendar : ContentView
    {
        public static readonly BindableProperty SelectedDateProperty =
            BindableProperty.Create(nameof(SelectedDate), typeof(DateTime?), typeof(Calendar), null, BindingMode.TwoWay);

        public static readonly BindableProperty MinimumDateProperty =
            BindableProperty.Create(nameof(MinimumDate), typeof(DateTime), typeof(Calendar), DateTime.MinValue);

        public static readonly BindableProperty MaximumDateProperty =
            BindableProperty.Create(nameof(MaximumDate), typeof(DateTime), typeof(Calendar), DateTime.MaxValue);

        public static readonly BindableProperty CultureProperty =
            BindableProperty.Create(nameof(Culture), typeof(CultureInfo), typeof(Calendar), null, defaultValueCreator: b => CultureInfo.CurrentCulture);

        public static readonly BindableProperty DayTappedCommandProperty =
            BindableProperty.Create(nameof(DayTappedCommand), typeof(ICommand), typeof(Calendar), null);

        public DateTime? SelectedDate
        {
            get => (DateTime?)GetValue(SelectedDateProperty);
            set => SetValue(SelectedDateProperty, value);
        }

        public DateTime MinimumDate
        {
            get => (DateTime)GetValue(MinimumDateProperty);
            set => SetValue(MinimumDateProperty, value);
        }

        public DateTime MaximumDate
        {
            get => (DateTime)GetValue(MaximumDateProperty);
            set => SetValue(MaximumDateProperty, value);
        }

        public CultureInfo Culture
        {
            get => (CultureInfo)GetValue(CultureProperty);
            set => SetValue(CultureProperty, value);
        }

        public ICommand DayTappedCommand
        {
            get => (ICommand)GetValue(DayTappedCommandProperty);
            set => SetValue(DayTappedCommandProperty, value);
        }

        /// <summary>
        /// A tap on a day; days outside MinimumDate..MaximumDate can't be picked and change nothing.
        /// </summary>
        public void TapDay(DateTime day)
        {
            day = day.Date;
            if (day < MinimumDate.Date || day > MaximumDate.Date)
                return;

            SelectedDate = day;

            var command = DayTappedCommand;
            if (command?.CanExecute(day) == true)
                command.Execute(day);
        }
    }
}
