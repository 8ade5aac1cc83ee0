/*
 * Builds a wide product cell: it loads its XAML controls, runs the base class setup, sets the
 * badge and button image paths for the current platform, and passes its named controls to the base
 * class through overridden properties.
 */
using System;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductListWideViewCell : ProductListViewCellBase
    {
        public ProductListWideViewCell()
        {
            this.InitializeComponent();
            // Called after InitializeComponent, so the controls named in the XAML already exist
            // when it runs.
            this.Inizialize();

            // On UWP the images are given as paths under Assets\Images; other platforms get only
            // the file name.
            if (Device.RuntimePlatform == "UWP")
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

        /// <summary>
        /// The base class raises PreferredClicked for this tap; the cell itself selects its product.
        /// </summary>
        void OnPreferredBadgeClicked(object sender, EventArgs e)
        {
            tapGestureRecognizerSelectItem_Tapped(sender, e);
        }

        /// <summary>
        /// These overrides hand this layout's XAML-named controls to the base class under fixed
        /// property names.
        /// </summary>
        protected override Label LabelPlusOne => labelPlusOne;

        protected override CachedImage ImageAdd => imageAdd;

        protected override CachedImage ImagePreferred => imagePreferred;

        protected override Label LabelDisp => labelDisp;

        protected override CachedImage ImageProduct => imageProduct;
    }
}
