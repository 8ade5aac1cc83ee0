/*
 * Shows a product document panel whose two filter buttons switch a child view model between two
 * listings via its ShowVen flag. When the binding context changes, the view takes that context as
 * a ProductListPageViewModel, detaches from the previous child view model and subscribes to the
 * new one's PropertyChanged. A ShowVen change then restyles the buttons and awaits the view
 * model's Read. Two events, Hide and BackOrderClicked, hand button presses to whatever hosts the
 * view.
 */
namespace BriraRa.Forms.Views
{
    using System;
    using Xamarin.Forms.Xaml;
    using Xamarin.Forms.Internals;
    using Xamarin.Forms;
    using Application = BriraRa.Application;
    using System.ComponentModel;
    using BriraRa.Forms.ViewModels;
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductDocStorView : Xamarin.Forms.ContentView
    {
        /// <summary>
        /// The child view model currently subscribed to, kept so its handler can be removed when
        /// the context changes; without that, a stale model would keep restyling buttons and
        /// triggering reads.
        /// </summary>
        private BriraRa.Forms.ViewModels.ProductDocStorViewModel viewModel;

        public event EventHandler Hide;

        public event EventHandler BackOrderClicked;

        public ProductDocStorView()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            try
            {
                if (this.viewModel != null)
                {
                    this.viewModel.PropertyChanged -= productDocStorViewModel_PropertyChanged;
                }

                // A direct cast, so any other context type throws and is reported by the catch
                // below; a null context leaves viewModel null.
                var vmp = (ProductListPageViewModel)BindingContext;
                this.viewModel = vmp?.ProductDocStorViewModel;

                if (this.viewModel != null)
                {
                    this.viewModel.PropertyChanged += productDocStorViewModel_PropertyChanged;
                }

                // Runs even with no view model, so both buttons end up disabled in that case.
                UpdateFilterButtons();
            }
            catch (Exception e)
            {
                Application.Current.Messages.Error(e);
            }
        }

        /// <summary>
        /// Exceptions from an async void handler cannot reach any caller, so Read failures are
        /// caught and reported here.
        /// </summary>
        private async void productDocStorViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(viewModel.ShowVen))
                {
                    // Buttons are restyled before awaiting Read so the new selection shows while
                    // data loads.
                    this.UpdateFilterButtons();

                    await viewModel.Read();
                }
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }

        /// <summary>
        /// The selected button gets the primary color, selection text color and bold; the other
        /// reverts to defaults. For example, ShowVen true highlights buttonFilterVen and resets
        /// buttonFilterAcq.
        /// </summary>
        void UpdateFilterButtons()
        {
            if (this.viewModel == null)
            {
                this.buttonFilterAcq.BackgroundColor = Color.Default;
                this.buttonFilterAcq.TextColor = Color.Default;
                this.buttonFilterAcq.FontAttributes = FontAttributes.None;
                this.buttonFilterAcq.IsEnabled = false;

                this.buttonFilterVen.BackgroundColor = Color.Default;
                this.buttonFilterVen.TextColor = Color.Default;
                this.buttonFilterVen.FontAttributes = FontAttributes.None;
                this.buttonFilterVen.IsEnabled = false;
            }
            else if (this.viewModel.ShowVen)
            {
                this.buttonFilterAcq.BackgroundColor = Color.Default;
                this.buttonFilterAcq.TextColor = Color.Default;
                this.buttonFilterAcq.FontAttributes = FontAttributes.None;
                this.buttonFilterAcq.IsEnabled = true;

                this.buttonFilterVen.BackgroundColor = (Color)App.Current.Resources["ButtonPrimaryColor"];
                this.buttonFilterVen.TextColor = (Color)App.Current.Resources["SelectionTextColor"];
                this.buttonFilterVen.FontAttributes = FontAttributes.Bold;
                this.buttonFilterVen.IsEnabled = true;
            }
            else
            {
                this.buttonFilterAcq.BackgroundColor = (Color)App.Current.Resources["ButtonPrimaryColor"];
                this.buttonFilterAcq.TextColor = (Color)App.Current.Resources["SelectionTextColor"];
                this.buttonFilterAcq.FontAttributes = FontAttributes.Bold;
                this.buttonFilterAcq.IsEnabled = true;

                this.buttonFilterVen.BackgroundColor = Color.Default;
                this.buttonFilterVen.TextColor = Color.Default;
                this.buttonFilterVen.FontAttributes = FontAttributes.None;
                this.buttonFilterVen.IsEnabled = true;
            }
        }

        /// <summary>
        /// Both filter buttons share this handler and are told apart by sender; the restyle and
        /// reload happen only through the PropertyChanged handler.
        /// </summary>
        private void buttonFilterTipoMov_Clicked(object sender, EventArgs e)
        {
            if (sender == this.buttonFilterAcq)
            {
                this.viewModel.ShowVen = false;
            }
            else if (sender == this.buttonFilterVen)
            {
                this.viewModel.ShowVen = true;
            }
        }

        private void buttonBackOrder_Clicked(object sender, EventArgs e)
        {
            // Forwards the original click arguments, with this view as sender.
            this.BackOrderClicked?.Invoke(this, e);
        }

        
        private void buttonHidePane_Clicked(object sender, EventArgs e)
        {
            // Only signals the host; the view does not hide itself.
            this.Hide?.Invoke(this, EventArgs.Empty);
        }
    }
}
