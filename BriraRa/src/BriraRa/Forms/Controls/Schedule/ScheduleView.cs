/*
 * Keeps SelectedDate and ViewMode as the state from which the visible range
 * MinVisibleDate..MaxVisibleDate is computed. Any change to either relabels the header, filters
 * ItemsSource into the list and raises ScheduleVisibleDatesChanged; the arrow buttons change
 * SelectedDate by one period. The view also tracks ItemsSource's collection changes to refilter.
 * It walks up its parents to the hosting page, watching the topmost ancestor until a page appears,
 * so it can raise the visible-dates event on the page's first Appearing.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace BriraRa.Forms.Controls.Schedule
{
    /// <summary>
    /// Agenda of ScheduleEvent items for a day, a week (Monday to Sunday) or a month around
    /// SelectedDate, listed by start time. The arrows move the visible dates; every change of them
    /// raises ScheduleVisibleDatesChanged, as does the first appearing of the page that holds the
    /// view, so that the owner loads the events of MinVisibleDate..MaxVisibleDate.
    /// </summary>
    public class ScheduleView : ContentView
    {
        /// <summary>
        /// A collection that raises CollectionChanged is followed, so adding or removing events
        /// refilters the list. Other enumerables are read only when assigned or when the dates
        /// change.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ScheduleView), null,
            propertyChanged: (bindable, oldValue, newValue) => ((ScheduleView)bindable).OnItemsSourceChanged(oldValue as IEnumerable, newValue as IEnumerable));

        /// <summary>
        /// Read-only hides the New button, so AddNewEvent cannot be raised.
        /// </summary>
        public static readonly BindableProperty ReadOnlyProperty = BindableProperty.Create(nameof(ReadOnly), typeof(bool), typeof(ScheduleView), false,
            propertyChanged: (bindable, oldValue, newValue) => ((ScheduleView)bindable).buttonNew.IsVisible = !(bool)newValue);

        public static readonly BindableProperty ViewModeProperty = BindableProperty.Create(nameof(ViewMode), typeof(ViewMode), typeof(ScheduleView), ViewMode.DayView,
            propertyChanged: (bindable, oldValue, newValue) => ((ScheduleView)bindable).OnVisibleDatesChanged());

        public static readonly BindableProperty SelectedDateProperty = BindableProperty.Create(nameof(SelectedDate), typeof(DateTime), typeof(ScheduleView), DateTime.Today,
            propertyChanged: (bindable, oldValue, newValue) => ((ScheduleView)bindable).OnVisibleDatesChanged());

        private readonly Label labelDates;
        private readonly Button buttonNew;
        private readonly ScheduleEventList listViewEvents;
        /// <summary>
        /// The parentless topmost ancestor being watched for a Parent change, or null when a page
        /// has been found.
        /// </summary>
        private Element observedAncestor;
        private Page page;
        /// <summary>
        /// Set on the first Appearing of the page and never reset, so later appearances do not
        /// reload.
        /// </summary>
        private bool appeared;

        public event EventHandler<ScheduleEventTappedEventArgs> ScheduleEventTapped;
        public event EventHandler AddNewEvent;
        public event EventHandler ScheduleVisibleDatesChanged;

        public ScheduleView()
        {
            labelDates = new Label { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Center, FontAttributes = FontAttributes.Bold };
            var buttonPrevious = new Button { Text = "<", WidthRequest = 48 };
            buttonPrevious.Clicked += (s, e) => Move(-1);
            var buttonNext = new Button { Text = ">", WidthRequest = 48 };
            buttonNext.Clicked += (s, e) => Move(1);
            buttonNew = new Button { Text = "Nuovo" };
            buttonNew.Clicked += (s, e) => AddNewEvent?.Invoke(this, EventArgs.Empty);

            listViewEvents = new ScheduleEventList { VerticalOptions = LayoutOptions.FillAndExpand };
            listViewEvents.ScheduleEventTapped += (s, e) => ScheduleEventTapped?.Invoke(this, e);

            Content = new StackLayout
            {
                Children =
                {
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { buttonPrevious, labelDates, buttonNext } },
                    buttonNew,
                    listViewEvents
                }
            };
            // The date label is filled here because the property-changed callbacks do not run for
            // the default SelectedDate and ViewMode.
            UpdateDatesText();
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public bool ReadOnly
        {
            get => (bool)GetValue(ReadOnlyProperty);
            set => SetValue(ReadOnlyProperty, value);
        }

        public ViewMode ViewMode
        {
            get => (ViewMode)GetValue(ViewModeProperty);
            set => SetValue(ViewModeProperty, value);
        }

        public DateTime SelectedDate
        {
            get => (DateTime)GetValue(SelectedDateProperty);
            set => SetValue(SelectedDateProperty, value);
        }

        public TimeSpan StartWorkDayTime { get; set; }

        public TimeSpan EndWorkDayTime { get; set; }

        public DateTime MinVisibleDate
        {
            get
            {
                var date = SelectedDate.Date;
                switch (ViewMode)
                {
                    case ViewMode.WeekView:
                        // Maps the weekday so that Monday gives 0 and Sunday gives 6. For example,
                        // a Wednesday (3) goes back (3+6)%7 = 2 days to Monday, and a Sunday (0)
                        // goes back 6 days.
                        return date.AddDays(-(((int)date.DayOfWeek + 6) % 7));
                    case ViewMode.MonthView:
                        return new DateTime(date.Year, date.Month, 1);
                    default:
                        return date;
                }
            }
        }

        public DateTime MaxVisibleDate
        {
            get
            {
                switch (ViewMode)
                {
                    case ViewMode.WeekView:
                        // Each range ends one second before the next one starts. A week ends on
                        // Sunday at 23:59:59, and a month on its last day at 23:59:59.
                        return MinVisibleDate.AddDays(7).AddSeconds(-1);
                    case ViewMode.MonthView:
                        return MinVisibleDate.AddMonths(1).AddSeconds(-1);
                    default:
                        return MinVisibleDate.AddDays(1).AddSeconds(-1);
                }
            }
        }

        /// <summary>
        /// A week step keeps the weekday. A month step uses AddMonths, which clamps the day, so the
        /// 31st moved into a 30-day month becomes the 30th.
        /// </summary>
        private void Move(int direction)
        {
            switch (ViewMode)
            {
                case ViewMode.WeekView:
                    SelectedDate = SelectedDate.AddDays(7 * direction);
                    break;
                case ViewMode.MonthView:
                    SelectedDate = SelectedDate.AddMonths(direction);
                    break;
                default:
                    SelectedDate = SelectedDate.AddDays(direction);
                    break;
            }
        }

        /// <summary>
        /// The list is refiltered from the current items first. The owner is then told to load the
        /// new range, and the events it loads come back through ItemsSource.
        /// </summary>
        private void OnVisibleDatesChanged()
        {
            UpdateDatesText();
            RefreshEvents();
            ScheduleVisibleDatesChanged?.Invoke(this, EventArgs.Empty);
        }

        private void UpdateDatesText()
        {
            switch (ViewMode)
            {
                case ViewMode.WeekView:
                    labelDates.Text = $"{MinVisibleDate:dd/MM/yyyy} - {MaxVisibleDate:dd/MM/yyyy}";
                    break;
                case ViewMode.MonthView:
                    labelDates.Text = $"{MinVisibleDate:MMMM yyyy}";
                    break;
                default:
                    labelDates.Text = $"{MinVisibleDate:dddd dd/MM/yyyy}";
                    break;
            }
        }

        /// <summary>
        /// The old collection is unsubscribed so that a replaced collection no longer refreshes
        /// this view.
        /// </summary>
        private void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (oldValue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= ItemsSource_CollectionChanged;
            if (newValue is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += ItemsSource_CollectionChanged;
            RefreshEvents();
        }

        private void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RefreshEvents();
        }

        /// <summary>
        /// Lists the events that overlap the visible dates, by start time.
        /// </summary>
        private void RefreshEvents()
        {
            var min = MinVisibleDate;
            var max = MaxVisibleDate;
            // An event is kept when it starts by max and ends no earlier than min. An event whose
            // end is not after its start counts as an instant at its start. For example, in a day
            // view, an event from 22:00 the day before to 01:00 is listed. A null ItemsSource
            // gives an empty list, and ToList takes a snapshot that only a later refresh replaces.
            listViewEvents.ItemsSource = (ItemsSource?.OfType<ScheduleEvent>() ?? Enumerable.Empty<ScheduleEvent>())
                .Where(item => item.StartTime <= max && (item.EndTime > item.StartTime ? item.EndTime : item.StartTime) >= min)
                .OrderBy(item => item.StartTime)
                .ToList();
        }

        /// <summary>
        /// Each reparenting repeats the search for the page.
        /// </summary>
        protected override void OnParentSet()
        {
            base.OnParentSet();
            FindPage();
        }

        /// <summary>
        /// Follows the parents up to the page, waiting on the topmost one until it has a parent too.
        /// </summary>
        private void FindPage()
        {
            Element element = this;
            while (element.Parent != null && !(element is Page))
                element = element.Parent;

            // The previous watch is dropped before searching again, so at most one ancestor is
            // watched.
            if (observedAncestor != null)
                observedAncestor.PropertyChanged -= Ancestor_PropertyChanged;
            observedAncestor = null;

            if (element is Page found)
            {
                // The Appearing subscription moves from the old page to the new one, and is never
                // doubled on the same page.
                if (page != found)
                {
                    if (page != null)
                        page.Appearing -= Page_Appearing;
                    page = found;
                    page.Appearing += Page_Appearing;
                }
            }
            else if (element != this)
            {
                observedAncestor = element;
                observedAncestor.PropertyChanged += Ancestor_PropertyChanged;
            }
        }

        private void Ancestor_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Parent))
                FindPage();
        }

        private void Page_Appearing(object sender, EventArgs e)
        {
            if (!appeared)
            {
                appeared = true;
                ScheduleVisibleDatesChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
