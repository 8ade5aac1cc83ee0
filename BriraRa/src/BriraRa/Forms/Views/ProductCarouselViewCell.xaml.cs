/*
 * Raises PreferredClicked and LabelDispClicked when imagePreferred or labelDisp is tapped, sets
 * image sources by platform, and plays the add animation from a tap handler. Both events send the
 * cell as sender with empty arguments, so listeners must read any details from the cell itself.
 */
using BriraRa.Forms.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductCarouselViewCell : ContentView
    {
        public event EventHandler LabelDispClicked;
        public event EventHandler PreferredClicked;

        public ProductCarouselViewCell()
        {
            InitializeComponent();

            // Gestures are attached after InitializeComponent because the named elements are only
            // assigned once it has run.
            var singlePreferreTap = new TapGestureRecognizer();
            singlePreferreTap.Tapped += (s, e) =>
            {
                PreferredClicked?.Invoke(this, EventArgs.Empty);
            };
            imagePreferred.GestureRecognizers.Add(singlePreferreTap);

            var singleDispTap = new TapGestureRecognizer();
            singleDispTap.Tapped += (s, e) =>
            {
                LabelDispClicked?.Invoke(this, EventArgs.Empty);
            };
            labelDisp.GestureRecognizers.Add(singleDispTap);

            // UWP gets paths under the Assets\Images folder, while other platforms get the bare
            // file name.
            if (Device.RuntimePlatform == Device.UWP)
            {
                imageAdd.Source= "Assets\\Images\\Plus.png";
                imageGesLotti.Source = "Assets\\Images\\BadgeLotti.png";
                imageGesMatr.Source = "Assets\\Images\\BadgeMatr.png";
                imagePromo.Source = "Assets\\Images\\Promo.png";
            }
            else
            {
                imageAdd.Source = "Plus.png";
                imageGesLotti.Source = "BadgeLotti.png";
                imageGesMatr.Source = "BadgeMatr.png";
                imagePromo.Source = "Promo.png";
            }

        }

        /// <summary>
        /// Animates only when imageAdd is visible and the binding context is an ArticoloViewModel
        /// with a non-null HeaderDoubleClickedCommand. In any other case the tap does nothing.
        /// </summary>
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (imageAdd.IsVisible == true)
            {
                if ((this.BindingContext as ArticoloViewModel)?.HeaderDoubleClickedCommand != null)
                    await ProductViewBase.AnimateProductAdd(labelPlusOne, imageAdd);
            }
        }
    }
}
