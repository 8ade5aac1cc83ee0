/*
 * Holds the group's caption in one bold label that fills the view; the bindable Text is the only
 * way in, and its change callback pushes each new value into that label.
 */
using Xamarin.Forms;

namespace BriraRa.Forms.Views
{
    /// <summary>
    /// Header of a group of a list: its text in bold on a grey band.
    /// </summary>
    public class BriraRaGroupHeaderView : ContentView
    {
        /// <summary>
        /// The callback relies on label being created in the constructor, which always runs before
        /// any value can be assigned; the label's text is written from here, never read back.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(BriraRaGroupHeaderView), null,
            propertyChanged: (bindable, oldValue, newValue) => ((BriraRaGroupHeaderView)bindable).label.Text = (string)newValue);

        private readonly Label label;

        public BriraRaGroupHeaderView()
        {
            label = new Label { FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center };
            BackgroundColor = Color.LightGray;
            Padding = new Thickness(8, 2);
            Content = label;
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
    }
}
