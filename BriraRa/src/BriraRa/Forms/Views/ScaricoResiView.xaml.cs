/*
 * Code-behind for a Xamarin.Forms content view whose XAML layout is compiled at build time.
 */
using One.Forms.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScaricoResiView : ContentView
    {
        public ScaricoResiView()
        {
            // Builds the controls declared in the paired XAML; without this call the view stays
            // empty.
            InitializeComponent();
        }
    }
}
