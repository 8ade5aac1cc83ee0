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

        private readonly ListView listViewEvents;

        public event EventHandler<ScheduleEventTappedEventArgs> ScheduleEventTapped;

        public CrmScheduleEventListView()
        {
            listViewEvents = new ListView
            {
                IsGroupingEnabled = true,
                GroupDisplayBinding = new Binding("Text"),
                ItemTemplate = new DataTemplate(() =>
                {
                    var cell = new TextCell();
                    cell.SetBinding(TextCell.TextProperty, nameof(ScheduleEvent.Subject));
                    cell.SetBinding(TextCell.DetailProperty, nameof(ScheduleEvent.TimeText));
                    cell.SetBinding(TextCell.TextColorProperty, nameof(ScheduleEvent.Color));
                    return cell;
                })
            };
            listViewEvents.ItemTapped += (s, e) =>
            {
                listViewEvents.SelectedItem = null;
                if (e.Item is ScheduleEvent scheduleEvent)
                    ScheduleEventTapped?.Invoke(this, new ScheduleEventTappedEventArgs(scheduleEvent));
            };
            Content = listViewEvents;
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }
    }
}
