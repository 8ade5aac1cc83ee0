/*
 * Shows a popup whose Cancel and OK labels close it, returning null or the bound view model as its
 * result.
 */
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace One.Forms {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupInputPage : Popup {
        PopupInputPageViewModel viewModel;

        public PopupInputPage(PopupInputPageViewModel viewModel) {
            InitializeComponent();

            // A password prompt can't be closed by tapping outside; a null view model counts as
            // not a password.
            IsLightDismissEnabled = !(viewModel?.IsPassword ?? false);
            BindingContext = this.viewModel = viewModel;

            LabelCancel.GestureRecognizers.Add(new TapGestureRecognizer {
                Command = new Command(() => OnCancel()),
            });

            LabelOk.GestureRecognizers.Add(new TapGestureRecognizer {
                Command = new Command(() => OnAccept()),
            });
        }

        public void FocusEntryValue() {
            EntryValue.Focus();
        }
       
        void OnAccept() {
          // Returns the view model itself, so the caller reads the entered value from it.
          Dismiss(viewModel);
        }

        void OnCancel() {
          Dismiss(null);
        }
    }
}
