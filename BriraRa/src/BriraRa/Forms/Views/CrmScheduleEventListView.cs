using System;
using System.Collections;
using BriraRa.Forms.Controls.Schedule;
using Xamarin.Forms;

namespace BriraRa.Forms.Views
{
    /// <summary>
    /// Grouped list of schedule events (one group per Text, e.g. "Da Fare", "Fatti", "Chiamate");
    /// a tap on a row raises ScheduleEventTapped with its event.
    /// </summary>
    public class CrmScheduleEventListView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CrmScheduleEventListView), null,
            propertyChanged: (bindable, oldValue, newValue) => ((CrmScheduleEventListView)bindable).listViewEvents.ItemsSource = (IEnumerable)newValue);

        private readonly ScheduleEventList listViewEvents;

        public event EventHandler<ScheduleEventTappedEventArgs> ScheduleEventTapped;

        public CrmScheduleEventListView()
        {
            listViewEvents = new ScheduleEventList { IsGroupingEnabled = true, GroupDisplayBinding = new Binding("Text") };
            listViewEvents.ScheduleEventTapped += (s, e) => ScheduleEventTapped?.Invoke(this, e);
            Content = listViewEvents;
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }
    }
}
