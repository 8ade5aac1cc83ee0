/*
 * Content view whose layout comes from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms.Views.Tips
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainTipView : ContentView
    {
        public MainTipView() {
            // Builds the XAML-declared children before anything uses them.
            InitializeComponent();
        }
    }
}
