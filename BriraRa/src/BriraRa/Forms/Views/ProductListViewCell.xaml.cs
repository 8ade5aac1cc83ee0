/*
 * Builds a product list cell from its XAML and lets the base class attach its tap handlers. It
 * then sets the four badge and button images, choosing paths by platform. The property overrides
 * hand the base class the named XAML controls, so its shared image, gesture and animation logic
 * runs without knowing this layout.
 */
using BriraRa.Forms.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductListViewCell : ProductListViewCellBase
    {
        public ProductListViewCell()
        {
            InitializeComponent();

            // Must follow InitializeComponent: the base method reads the overridden properties,
            // and these return controls that the XAML creates.
            Inizialize();

            // On UWP the images are loaded from the Assets\Images folder path, while other
            // platforms take the bare file name.
            if (Device.RuntimePlatform == Device.UWP)
            {
                imageAdd.Source = "Assets\\Images\\Plus.png";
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

        protected override Label LabelPlusOne
        {
            get
            {
                return labelPlusOne;
            }
        }

        protected override FFImageLoading.Forms.CachedImage ImageAdd
        {
            get
            {
                return imageAdd;
            }
        }

        protected override FFImageLoading.Forms.CachedImage ImagePreferred
        {
            get
            {
                return imagePreferred;
            }
        }

        protected override Label LabelDisp
        {
            get
            {
                return labelDisp;
            }
        }

        protected override FFImageLoading.Forms.CachedImage ImageProduct
        {
            get
            {
                return imageProduct;
            }
        }
    }
}
