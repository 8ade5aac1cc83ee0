/*
 * A date picker and a time picker, side by side, edit one bindable DateTime, and the time picker
 * is hidden in DateOnly mode. Changes flow both ways: setting DateTime copies its date and time
 * into the pickers, and a user edit on either picker rebuilds DateTime from them. The updating
 * flag stops the first direction from setting off the second.
 */
using System;
using Xamarin.Forms;

namespace BriraRa.Forms.Controls
{
    public enum DateTimePickerMode
    {
        DateAndTime,
        DateOnly
    }

    /// <summary>
    /// A date picker and, unless Mode is DateOnly, a time picker editing one DateTime: picking a
    /// date keeps the time, picking a time keeps the date.
    /// </summary>
    public class DateTimePickerView : ContentView
    {
        /// <summary>
        /// TwoWay, so picker edits written into DateTime reach the bound source. The default,
        /// System.DateTime.Today, is read once when the static field is initialised, so it is that
        /// day at midnight.
        /// </summary>
        public static readonly BindableProperty DateTimeProperty = BindableProperty.Create(nameof(DateTime), typeof(DateTime), typeof(DateTimePickerView), System.DateTime.Today,
            BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => ((DateTimePickerView)bindable).OnDateTimeChanged());

        /// <summary>
        /// Only toggles the time picker's visibility. OnPickersChanged reads Mode itself to decide
        /// whether the time picker's value counts.
        /// </summary>
        public static readonly BindableProperty ModeProperty = BindableProperty.Create(nameof(Mode), typeof(DateTimePickerMode), typeof(DateTimePickerView), DateTimePickerMode.DateAndTime,
            propertyChanged: (bindable, oldValue, newValue) => ((DateTimePickerView)bindable).timePicker.IsVisible = (DateTimePickerMode)newValue != DateTimePickerMode.DateOnly);

        /// <summary>
        /// The property-changed callback does not run for the default Color.Default, so the pickers
        /// keep their own colour until TextColor is set.
        /// </summary>
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(DateTimePickerView), Color.Default,
            propertyChanged: (bindable, oldValue, newValue) => ((DateTimePickerView)bindable).OnTextColorChanged());

        private readonly DatePicker datePicker;
        private readonly TimePicker timePicker;
        /// <summary>
        /// True only while OnDateTimeChanged writes into the pickers. During that time, picker
        /// events do not write DateTime back.
        /// </summary>
        private bool updating;

        public DateTimePickerView()
        {
            datePicker = new DatePicker { Format = "dd/MM/yyyy", VerticalOptions = LayoutOptions.Center };
            timePicker = new TimePicker { Format = "HH:mm", VerticalOptions = LayoutOptions.Center };
            datePicker.DateSelected += (s, e) => OnPickersChanged();
            // PropertyChanged fires for every property of the picker, so only changes to Time
            // count as an edit.
            timePicker.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == TimePicker.TimeProperty.PropertyName)
                    OnPickersChanged();
            };
            Content = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { datePicker, timePicker } };
            // Property-changed callbacks do not run for the default value, so this call makes the
            // pickers start out showing it.
            OnDateTimeChanged();
        }

        public DateTime DateTime
        {
            get => (DateTime)GetValue(DateTimeProperty);
            set => SetValue(DateTimeProperty, value);
        }

        public DateTimePickerMode Mode
        {
            get => (DateTimePickerMode)GetValue(ModeProperty);
            set => SetValue(ModeProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        /// <summary>
        /// Without the flag, setting the date picker would fire DateSelected while the time picker
        /// still held the old time. DateTime would then briefly be the new date with the old time,
        /// before the time picker caught up.
        /// </summary>
        private void OnDateTimeChanged()
        {
            updating = true;
            datePicker.Date = DateTime.Date;
            timePicker.Time = DateTime.TimeOfDay;
            updating = false;
        }

        /// <summary>
        /// In DateOnly mode the time comes from the current DateTime, not the hidden picker. For
        /// example, a value at 14:30 with another day picked becomes that day at 14:30.
        /// </summary>
        private void OnPickersChanged()
        {
            if (!updating)
                DateTime = Mode == DateTimePickerMode.DateOnly ? datePicker.Date.Add(DateTime.TimeOfDay) : datePicker.Date.Add(timePicker.Time);
        }

        private void OnTextColorChanged()
        {
            datePicker.TextColor = TextColor;
            timePicker.TextColor = TextColor;
        }
    }
}
