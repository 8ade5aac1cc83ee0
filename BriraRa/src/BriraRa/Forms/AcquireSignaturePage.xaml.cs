/*
 * Xamarin.Forms page whose internal constructors build the compiled XAML layout through the
 * private constructor, then bind it to one of two signature view models.
 */
using BriraRa.Forms.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AcquireSignaturePage : ContentPage
    {
        private AcquireSignaturePage()
        {
            InitializeComponent();

        }

        internal AcquireSignaturePage(AcquireSignaturePageViewModel viewModel) : this()
        {
            BindingContext = viewModel;
        }

        /// <summary>
        /// The same layout serves this second view model type, so its bindings resolve against
        /// whichever object is passed.
        /// </summary>
        internal AcquireSignaturePage(AcquireSignatureChiamPageViewModel viewModel) : this()
        {
            BindingContext = viewModel;
        }
    }
}
