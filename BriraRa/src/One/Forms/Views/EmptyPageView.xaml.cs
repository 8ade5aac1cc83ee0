/*
 * Shows an empty-state view made of a label and an image, each driven by a bindable string
 * property. When a property changes, OnPropertyChanged copies the new value into the XAML elements
 * labelText and image.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace One.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmptyPageView : ContentView
    {
        public EmptyPageView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Defaults to an empty string and binds TwoWay by default.
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(EmptyPageView), "", BindingMode.TwoWay);

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static readonly BindableProperty ImageSourceProperty =
            BindableProperty.Create(nameof(ImageSource), typeof(string), typeof(EmptyPageView), "", BindingMode.TwoWay);

        public string ImageSource
        {
            get { return (string)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                case nameof(Text):
                    // Mirroring the value here means the label needs no binding expression of its
                    // own in XAML.
                    labelText.Text = Text;
                    break;

                case nameof(ImageSource):
                    // The string is turned into an ImageSource through Xamarin.Forms' implicit
                    // string conversion.
                    image.Source = ImageSource;
                    break;
            }
        }
    }
}
