/*
 * Tabbed page that loads its compiled XAML layout; the internal constructor also binds a supplied
 * view model.
 */
using BriraRa.Forms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatsAndReportsPage : TabbedPage
    {
        private StatsAndReportsPageViewModel viewModel;

        public StatsAndReportsPage()
        {
            InitializeComponent();
        }

        internal StatsAndReportsPage(StatsAndReportsPageViewModel viewModel)
            : this()
        {
            // Runs after this() has called InitializeComponent, so the XAML elements exist before
            // the binding context is set; the field keeps the same view model.
            BindingContext = this.viewModel = viewModel;
        }
    }
}
