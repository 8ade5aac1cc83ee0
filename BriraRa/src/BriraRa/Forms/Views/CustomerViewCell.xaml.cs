/*
 * Picks platform-specific image paths at construction, shows the draft image only when bound to a
 * customer list item view model with IsMobile set, and raises CustomerSelected when tapped.
 */
using BriraRa.Forms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomerViewCell : ContentView
    {
        public event System.EventHandler<SelectedItemChangedEventArgs> CustomerSelected;

        public CustomerViewCell()
        {
            InitializeComponent();

            // On UWP the images are loaded from the Assets\Images folder, while other platforms
            // use bare file names.
            if (Xamarin.Forms.Device.RuntimePlatform == "UWP")
            {
                this.imageDraft.Source = "Assets\\Images\\Draft.png";
                this.imageSuspend.Source = "Assets\\Images\\ToolbarDocumentSuspend.png";
            }
            else {
                this.imageDraft.Source = "Draft.png";
                this.imageSuspend.Source = "ToolbarDocumentSuspend.png";
            }

        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if(BindingContext is CustomerListItemViewModel vm)
            {
                if (vm.IsMobile)
                    this.imageDraft.IsVisible = true;
                else
                    this.imageDraft.IsVisible = false;
            }
            else
            {
                // A null or other binding context hides the draft image instead of keeping its
                // earlier state.
                this.imageDraft.IsVisible = false;
            }
        }

        private void tapGestureRecognizerSelectItem_Tapped(object sender, System.EventArgs e)
        {
            // The view itself, not its view model, is passed as the selected item.
            SelectedItemChangedEventArgs args = new SelectedItemChangedEventArgs(this);
            this.CustomerSelected?.Invoke(this, args);
        }
    }
}
