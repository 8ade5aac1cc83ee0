/*
 * Builds a XAML-compiled view and, once its markup is loaded, points the image control at a PNG
 * whose path depends on the runtime platform.
 */
using Xamarin.Forms;


namespace BriraRa.Forms.Views
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductShoppingCartPromoRigKitViewCell : global::Xamarin.Forms.ContentView {
        
        public ProductShoppingCartPromoRigKitViewCell() {
            InitializeComponent();
            // UWP takes the file from Assets\Images, and the return skips the bare file name used
            // on other platforms.
            if (Device.RuntimePlatform == Device.UWP) {
                imageOmag.Source = "Assets\\Images\\Omag.png";
                return;
            }
            imageOmag.Source = "Omag.png";
        }
    }
}
