/*
 * Code-behind for a compiled XAML content view with no added logic.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FilterTbRaggrView : ContentView
    {
        public FilterTbRaggrView()
        {
            // Builds the elements declared in the XAML markup.
            InitializeComponent();
        }
    }
}
