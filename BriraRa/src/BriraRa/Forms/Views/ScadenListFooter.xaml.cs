/*
 * Pushes the footer's allocated width into its ScadenListViewModel binding context whenever the
 * view is resized.
 */
using BriraRa.Forms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScadenListFooter : ContentView
    {
        /// <summary>
        /// Last size handled, so repeated allocations of the same size are skipped.
        /// </summary>
        double oldWidth;
        double oldHeight;
        public ScadenListFooter()
        {
            InitializeComponent();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // A height-only change also passes this check and rewrites the same width.
            if (width != oldWidth || height != oldHeight)
            {
                ScadenListViewModel viewModel = BindingContext as ScadenListViewModel;

                // If the binding context is not this view model, nothing is pushed, but the size
                // is still recorded below.
                if (viewModel != null)
                {
                    viewModel.FooterViewWidth = width;
                }

                oldWidth = width;
                oldHeight = height;
            }
        }
    }
}
