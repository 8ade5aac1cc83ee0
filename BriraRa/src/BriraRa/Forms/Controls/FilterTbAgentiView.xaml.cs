/*
 * Defines a Xamarin.Forms content view whose layout comes from its build-compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FilterTbAgentiView : ContentView
    {
        public FilterTbAgentiView()
        {
            // Builds the XAML-defined children; without this call the view stays empty.
            this.InitializeComponent();
        }
    }
}
