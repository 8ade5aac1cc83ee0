// Stand-in for PanCardView's CarouselView: one card for each item of ItemsSource (the item itself when it is a
// View, else a view made from ItemTemplate with the item as its BindingContext). Children holds the cards and only
// the card at SelectedIndex is visible, so the host program shows that one; SelectedIndex and SelectedItem follow
// each other, and a swipe is a change of SelectedIndex.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace PanCardView
{
    /// <summary>
    /// Unlike PanCardView, which keeps a few card views, moves them with pan gestures and animates
    /// each swipe, this stub builds a view for every item whenever ItemsSource, its collection or
    /// ItemTemplate changes, stacks them all in the same bounds, and reacts to no gesture. A change
    /// of SelectedIndex only toggles the cards' IsVisible and resets SelectedItem.
    /// </summary>
    public class CarouselView : Layout<View>
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselView), null,
                propertyChanged: (b, o, n) => ((CarouselView)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CarouselView), null,
                propertyChanged: (b, o, n) => ((CarouselView)b).CreateCards());

        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(CarouselView), 0, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((CarouselView)b).OnSelectedIndexChanged());

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(CarouselView), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((CarouselView)b).OnSelectedItemChanged(n));

        List<object> items = new List<object>();

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            foreach (var card in Children)
            {
                LayoutChildIntoBoundingRegion(card, new Rectangle(x, y, width, height));
            }
        }

        void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (oldValue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= OnItemsChanged;
            if (newValue is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += OnItemsChanged;

            CreateCards();
        }

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CreateCards();
        }

        void CreateCards()
        {
            items = ItemsSource?.Cast<object>().ToList() ?? new List<object>();

            Children.Clear();
            foreach (var item in items)
            {
                Children.Add(CreateCard(item));
            }

            if (items.Count > 0 && (SelectedIndex < 0 || SelectedIndex >= items.Count))
                SelectedIndex = 0;
            else
                OnSelectedIndexChanged();
        }

        View CreateCard(object item)
        {
            if (item is View view)
                return view;

            var card = ItemTemplate?.CreateContent() as View ?? new Label { Text = item?.ToString() };
            card.BindingContext = item;
            return card;
        }

        void OnSelectedIndexChanged()
        {
            var index = SelectedIndex;
            for (int i = 0; i < Children.Count; i++)
            {
                Children[i].IsVisible = i == index;
            }

            SelectedItem = index >= 0 && index < items.Count ? items[index] : null;
        }

        void OnSelectedItemChanged(object item)
        {
            var index = items.IndexOf(item);
            if (index >= 0)
                SelectedIndex = index;
        }
    }
}

namespace PanCardView.Droid
{
    /// <summary>
    /// Stand-in for the Android renderer of the cards views: no renderer draws here, so there is nothing to keep.
    /// </summary>
    public static class CardsViewRenderer
    {
        public static void Preserve()
        {
        }
    }
}
