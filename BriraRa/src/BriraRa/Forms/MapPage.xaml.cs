using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms
{
    /// <summary>
    /// Page to show a map.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapPage : ContentPage
    {
        /// <summary>
        /// Construct a new instance of the page.
        /// </summary>
        public MapPage()
        {
            // Builds the XAML layout; MapControl stays null until this runs, so keep it first.
            InitializeComponent();
        }
    }
}
