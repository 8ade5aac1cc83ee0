using Xamarin.Forms;

namespace BriraRa.Forms.Views
{
    /// <summary>
    /// Carousel of the statistics: each item shows its description, and swiping makes the next
    /// one current.
    /// </summary>
    public class StatisticBrowserView : CarouselView
    {
        public StatisticBrowserView()
        {
            ItemTemplate = new DataTemplate(() =>
            {
                var label = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontAttributes = FontAttributes.Bold
                };
                label.SetBinding(Label.TextProperty, ".");
                return label;
            });
        }
    }
}
