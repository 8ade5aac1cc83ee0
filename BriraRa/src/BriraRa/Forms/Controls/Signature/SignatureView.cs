/*
 * Shows the stored signature in an image above a button, framed with a light border. Both tapping
 * the image and pressing the button raise AcquireClicked.
 */
using System;
using Xamarin.Forms;

namespace BriraRa.Forms.Controls.Signature
{
    /// <summary>
    /// Shows a stored signature and offers to acquire a new one; the page that holds it opens the
    /// acquisition page on AcquireClicked.
    /// </summary>
    public class SignatureView : ContentView
    {
        /// <summary>
        /// The source is passed straight to the inner image, and null clears it.
        /// </summary>
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(SignatureView), null,
            propertyChanged: (bindable, oldValue, newValue) => ((SignatureView)bindable).image.Source = (ImageSource)newValue);

        public event EventHandler AcquireClicked;

        private readonly Image image;

        public SignatureView()
        {
            // AspectFit shows the whole signature whatever the frame's proportions.
            image = new Image { Aspect = Aspect.AspectFit, BackgroundColor = Color.White, VerticalOptions = LayoutOptions.FillAndExpand };
            var button = new Button { Text = "Acquisisci firma", VerticalOptions = LayoutOptions.End };
            button.Clicked += (s, e) => AcquireClicked?.Invoke(this, EventArgs.Empty);

            // The image is tappable too, so the signature itself opens acquisition like the
            // button.
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => AcquireClicked?.Invoke(this, EventArgs.Empty);
            image.GestureRecognizers.Add(tap);

            Content = new Frame
            {
                Padding = 2,
                HasShadow = false,
                BorderColor = Color.LightGray,
                Content = new StackLayout { Spacing = 2, Children = { image, button } }
            };
        }

        public ImageSource ImageSource
        {
            get => (ImageSource)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }
    }
}
