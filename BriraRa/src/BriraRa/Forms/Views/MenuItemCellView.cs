/*
 * Builds a menu row whose icon, title and subtitle bind by name to whatever object is its binding
 * context. The whole row's opacity follows that object's Enabled value through a private
 * converter. No state is kept beyond these bindings.
 */
using Xamarin.Forms;

namespace BriraRa.Forms.Views
{
    /// <summary>
    /// A row of the main menu: the entry's icon, title and subtitle, faded while the entry is not
    /// enabled.
    /// </summary>
    public class MenuItemCellView : ContentView
    {
        public MenuItemCellView()
        {
            var icon = new Image { WidthRequest = 40, HeightRequest = 40, VerticalOptions = LayoutOptions.Center };
            icon.SetBinding(Image.SourceProperty, "IconSource");

            var title = new Label { FontAttributes = FontAttributes.Bold, LineBreakMode = LineBreakMode.TailTruncation };
            title.SetBinding(Label.TextProperty, "Title");

            var subTitle = new Label { FontSize = 12, TextColor = Color.Gray, LineBreakMode = LineBreakMode.TailTruncation };
            subTitle.SetBinding(Label.TextProperty, "SubTitle");

            Padding = new Thickness(8, 4);
            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 8,
                Children =
                {
                    icon,
                    new StackLayout { Spacing = 0, VerticalOptions = LayoutOptions.Center, Children = { title, subTitle } },
                },
            };
            // The opacity is set on the row itself, so the icon and both labels fade together.
            SetBinding(OpacityProperty, new Binding("Enabled", converter: new EnabledToOpacityConverter()));
        }

        private class EnabledToOpacityConverter : IValueConverter
        {
            /// <summary>
            /// Only an actual false gives 0.4; true, null or a non-bool value gives 1.0, so an item
            /// without an Enabled value shows fully opaque.
            /// </summary>
            public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) => value is bool enabled && !enabled ? 0.4 : 1.0;

            /// <summary>
            /// Opacity is only ever pushed from the item to the view, so converting back is not
            /// supported and throws.
            /// </summary>
            public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new System.NotSupportedException();
        }
    }
}
