/*
 * Shows a popup where the user sets two promotion quantities, QtaPromo and QtaMagPromo, each
 * through a text entry plus add and remove buttons, and can pick a unit from an action sheet.
 * While an entry has focus, its typed text is parsed into the view model. Changes from buttons,
 * unit selection or focus loss are formatted back into the entries by UpdateEntryQtaText and
 * UpdateEntryQtaMagText. Entry handlers are attached in OnAppearing and removed in OnDisappearing.
 * Closing at the view model's request or by cancelling pops the popup, then sends "accepted" or
 * "canceled" through MessagingCenter with this page as sender.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using BriraRa.Forms.ViewModels;
using BriraRa.Core;
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PromoPage : PopupPage
    {
        /// <summary>
        /// Set by the public constructor and reassigned from BindingContext in
        /// OnBindingContextChanged; every handler reads and writes the quantities through it.
        /// </summary>
        private PromoPageViewModel viewModel = null;

        public event EventHandler UMTapped;

        /// <summary>
        /// Reached only through the public constructor's this() chain, so controls and the row
        /// template exist before any view model is attached.
        /// </summary>
        private PromoPage()
        {
            InitializeComponent();
            // The rows are built by the promotion row template.
            listViewPromos.ItemTemplate = new DataTemplate(() => new PromoRowTemplate().LoadDataTemplate());
            // On Android devices whose model string starts with "SM-", both quantity entries
            // switch to the default keyboard; a null model is treated as empty so StartsWith
            // cannot throw.
            if (Device.RuntimePlatform == Device.Android)
            {
                if ((DeviceInfo.Model ?? "").StartsWith("SM-"))
                {
                    Entry[] entries = { entryQta, entryMagQta };
                    foreach (Entry entry in entries)
                    {
                        entry.Keyboard = Keyboard.Default;
                    }
                }
            }
        }

        /// <summary>
        /// Assigning BindingContext runs OnBindingContextChanged, which adds
        /// ViewModel_PropertyChanged alongside the ViewModel_PropertyChanged1 handler subscribed
        /// here.
        /// </summary>
        public PromoPage(PromoPageViewModel viewModel)
            : this()
        {
            viewModel.PropertyChanged += ViewModel_PropertyChanged1;
            viewModel.CloseRequest += viewModel_CloseRequest;
            BindingContext = this.viewModel = viewModel;
        }

        /// <summary>
        /// When the unit changes, the text currently in entryQta is parsed again with the app's
        /// quantity decimals and stored as QtaPromo, then both entries are reformatted. A QtaPromo
        /// change rewrites the entries only while entryQta is unfocused, so text being typed is not
        /// replaced mid-edit.
        /// </summary>
        void ViewModel_PropertyChanged1(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CodUm")
            {
                decimal newQtaPromo;
                StringExtensions.SmartParseDecimal(entryQta.Text, Application.Current.QtyNumberOfDecimals, out newQtaPromo);
                viewModel.QtaPromo = newQtaPromo;
                UpdateAllQtaEntries();
            }
            else if (e.PropertyName == "QtaPromo" && !entryQta.IsFocused)
            {
                UpdateAllQtaEntries();
            }
        }

        /// <summary>
        /// Styles labelCodUm as a tappable link with a tap recognizer when the view model offers
        /// units, or as plain black text otherwise.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            viewModel = BindingContext as PromoPageViewModel;
            if (viewModel != null)
            {
                if (viewModel.HasUMs)
                {
                    labelCodUm.Style = (Style)App.Current.Resources["OneLinkLabel"];
                    labelCodUm.GestureRecognizers.Add(
                        new TapGestureRecognizer()
                        {
                            Command = new Command(() => { LabelCodUm_Tapped(); })
                        }
                    );
                }
                else
                {
                    labelCodUm.Style = null;
                    labelCodUm.TextColor = Color.Black;
                }
            }
            // Removing before adding keeps ViewModel_PropertyChanged subscribed once even if the
            // binding context is set again.
            viewModel.PropertyChanged -= ViewModel_PropertyChanged;
            viewModel.PropertyChanged += ViewModel_PropertyChanged;
            base.OnBindingContextChanged();
            // The entries are filled from the model only after the base call has applied the new
            // context.
            if (viewModel != null)
            {
                UpdateAllQtaEntries();
            }
        }

        void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "QtaPromo" && !entryQta.IsFocused)
            {
                UpdateAllQtaEntries();
            }
        }

        /// <summary>
        /// Called from OnAppearing; the Mag entry gets the same wiring as the main entry, and both
        /// share the accept and cancel handlers.
        /// </summary>
        private void AttachEvents()
        {
            entryQta.TextChanged += OnEntryQtaChanged;
            entryQta.Focused += OnEntryQtaFocused;
            entryQta.Unfocused += OnEntryQtaUnfocused;
            entryQta.Accept += OnEntryAccepted;
            entryQta.Cancel += OnEntryCanceled;

            entryMagQta.TextChanged += OnEntryQtaMagChanged;
            entryMagQta.Focused += OnEntryQtaMagFocused;
            entryMagQta.Unfocused += OnEntryQtaMagUnfocused;
            entryMagQta.Accept += OnEntryAccepted;
            entryMagQta.Cancel += OnEntryCanceled;
        }

        /// <summary>
        /// Called from OnDisappearing; removes the TextChanged, Unfocused, Accept and Cancel
        /// handlers that AttachEvents added.
        /// </summary>
        private void DetachEvents()
        {
            entryQta.TextChanged -= OnEntryQtaChanged;
            entryQta.Unfocused -= OnEntryQtaUnfocused;
            entryQta.Accept -= OnEntryAccepted;
            entryQta.Cancel -= OnEntryCanceled;

            entryMagQta.TextChanged -= OnEntryQtaMagChanged;
            entryMagQta.Unfocused -= OnEntryQtaMagUnfocused;
            entryMagQta.Accept -= OnEntryAccepted;
            entryMagQta.Cancel -= OnEntryCanceled;
        }

        /// <summary>
        /// Passes the chosen text to ChangeSelectedUM, which is the cancel label when the user
        /// cancels, then refreshes both entries and lays out the unit row again.
        /// </summary>
        private async void LabelCodUm_Tapped()
        {
            string umPromo = await DisplayActionSheet("UM", "Annulla", null, viewModel.GetAvailableUMsStringList());
            viewModel.ChangeSelectedUM(umPromo);
            UpdateAllQtaEntries();
            layoutUM.ForceLayout();
        }

        private void UpdateAllQtaEntries()
        {
            UpdateEntryQtaText();
            UpdateEntryQtaMagText();
        }

        /// <summary>
        /// Only text changes made while the entry is focused reach the model; assignments made
        /// while unfocused are ignored here. An empty field sets QtaPromo to 0 and shows a "0"
        /// placeholder. Otherwise the text is parsed with the app's quantity decimals. Only the Mag
        /// entry is reformatted, so the typed text stays as entered.
        /// </summary>
        private void OnEntryQtaChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            if (entry.IsFocused)
            {
                if (string.IsNullOrEmpty(entry.Text))
                {
                    viewModel.QtaPromo = 0.0m;
                    entryQta.Placeholder = "0";
                }
                else
                {
                    decimal newQtaPromo;
                    StringExtensions.SmartParseDecimal(entry.Text, Application.Current.QtyNumberOfDecimals, out newQtaPromo);
                    viewModel.QtaPromo = newQtaPromo;
                }
                UpdateEntryQtaMagText();
            }
        }


        /// <summary>
        /// On focus the raw value is shown without grouping, using the current culture's separator.
        /// A whole value such as 12 becomes "12", and a fractional one such as 2.5 keeps up to
        /// eleven decimals. The whole text is then selected, so typing replaces it.
        /// </summary>
        private void OnEntryQtaFocused(object sender, FocusEventArgs e)
        {
            var entry = (Entry)sender;
            if (viewModel.QtaPromo % 1.0m == 0.0m)
            {
                entry.Text = (viewModel.QtaPromo.ToString("#############0"));
            }
            else
            {
                entry.Text = (viewModel.QtaPromo.ToString("#############0.0##########"));
            }
            entry.CursorPosition = 0;
            entry.SelectionLength = (entry.Text ?? "").Length;
        }

        /// <summary>
        /// Leaving the field empty resets QtaPromo to 1, not the 0 set while typing; both entries
        /// are then reformatted with the display formats.
        /// </summary>
        private void OnEntryQtaUnfocused(object sender, FocusEventArgs e)
        {
            var entry = (Entry)sender;

            if (string.IsNullOrEmpty(entry.Text))
            {
                viewModel.QtaPromo = 1.0m;
            }
            UpdateEntryQtaText();
            UpdateEntryQtaMagText();
        }

        /// <summary>
        /// Same flow as OnEntryQtaChanged, but writes QtaMagPromo and reformats only entryQta.
        /// </summary>
        private void OnEntryQtaMagChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            if (entry.IsFocused)
            {
                if (string.IsNullOrEmpty(entry.Text))
                {
                    viewModel.QtaMagPromo = 0.0m;
                    entryMagQta.Placeholder = "0";
                }
                else
                {
                    decimal newQtaPromo;
                    StringExtensions.SmartParseDecimal(entry.Text, Application.Current.QtyNumberOfDecimals, out newQtaPromo);
                    viewModel.QtaMagPromo = newQtaPromo;
                }
                UpdateEntryQtaText();
            }
        }

        /// <summary>
        /// Same formatting and full selection as OnEntryQtaFocused, applied to QtaMagPromo.
        /// </summary>
        private void OnEntryQtaMagFocused(object sender, FocusEventArgs e)
        {
            var entry = (Entry)sender;
            if (viewModel.QtaMagPromo % 1.0m == 0.0m)
            {
                entry.Text = (viewModel.QtaMagPromo.ToString("#############0"));
            }
            else
            {
                entry.Text = (viewModel.QtaMagPromo.ToString("#############0.0##########"));
            }
            entry.CursorPosition = 0;
            entry.SelectionLength = (entry.Text ?? "").Length;
        }

        /// <summary>
        /// An empty field resets QtaMagPromo to 1; unlike OnEntryQtaUnfocused, only the Mag entry
        /// is reformatted.
        /// </summary>
        private void OnEntryQtaMagUnfocused(object sender, FocusEventArgs e)
        {
            var entry = (Entry)sender;

            if (string.IsNullOrEmpty(entry.Text))
            {
                viewModel.QtaMagPromo = 1.0m;
            }
            UpdateEntryQtaMagText();
        }

        /// <summary>
        /// A zero remainder selects the integer format: 3.000 % 1 is 0, so it uses
        /// QtyIntegerDisplayFormat, while 3.25 uses QtyDisplayFormat. Both are formatted with the
        /// current UI culture.
        /// </summary>
        private void UpdateEntryQtaText()
        {
            string strQtaPromo;

            if (viewModel.QtaPromo % 1.0m == 0.0m)
            {
                strQtaPromo = viewModel.QtaPromo.ToString(Application.Current.QtyIntegerDisplayFormat, CultureInfo.CurrentUICulture);
            }
            else
            {
                strQtaPromo = viewModel.QtaPromo.ToString(Application.Current.QtyDisplayFormat, CultureInfo.CurrentUICulture);
            }
            entryQta.Text = strQtaPromo;
        }

        /// <summary>
        /// Mirrors UpdateEntryQtaText for QtaMagPromo and entryMagQta.
        /// </summary>
        private void UpdateEntryQtaMagText()
        {
            string strQtaMagPromo;

            if (viewModel.QtaMagPromo % 1.0m == 0.0m)
            {
                strQtaMagPromo = viewModel.QtaMagPromo.ToString(Application.Current.QtyIntegerDisplayFormat, CultureInfo.CurrentUICulture);
            }
            else
            {
                strQtaMagPromo = viewModel.QtaMagPromo.ToString(Application.Current.QtyDisplayFormat, CultureInfo.CurrentUICulture);
            }
            entryMagQta.Text = strQtaMagPromo;
        }

        /// <summary>
        /// Raised by the view model; the popup is popped first, and "accepted" is sent only after
        /// PopAsync completes.
        /// </summary>
        private async void viewModel_CloseRequest(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
            MessagingCenter.Send<Page>(this, "accepted");
        }

        private async void buttonCancel_Clicked(object sender, EventArgs e)
        {
            await OnCancel();
        }

        /// <summary>
        /// Shared by the cancel button and both entries' Cancel event; pops the popup and then
        /// sends "canceled".
        /// </summary>
        private async Task OnCancel()
        {
            await PopupNavigation.Instance.PopAsync();
            MessagingCenter.Send<Page>(this, "canceled");
        }

        /// <summary>
        /// Both entries' Accept runs AddPromoCommand only when CanExecute allows it; any exception
        /// goes to the app's message service instead of escaping the event handler.
        /// </summary>
        private void OnEntryAccepted(object sender, EventArgs args)
        {
            try
            {
                ICommand command = viewModel.AddPromoCommand;
                if (command.CanExecute(null))
                {
                    command.Execute(null);
                }
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }

        private async void OnEntryCanceled(object sender, EventArgs args)
        {
            await OnCancel();
        }

        /// <summary>
        /// Handlers are attached each time the page appears and removed when it disappears.
        /// entryQta gets focus 250 ms later on the main thread, which runs OnEntryQtaFocused and
        /// selects its text.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            AttachEvents();
            Application.Current.InvokeOnMainThread(async () =>
            {
                await Task.Delay(250);
                entryQta.Focus();
            });
        }

        protected override void OnDisappearing()
        {
            DetachEvents();
            base.OnDisappearing();
        }

        /// <summary>
        /// Adds one whole unit, then refreshes both entries from the model; errors are reported
        /// instead of thrown.
        /// </summary>
        private void OnButtonAddClicked(object sender, EventArgs args)
        {
            try
            {
                viewModel.QtaPromo = viewModel.QtaPromo + 1;
                UpdateAllQtaEntries();
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }

        /// <summary>
        /// Subtracts one only while QtaPromo is above 0, so 2 becomes 1 and 0 stays 0.
        /// </summary>
        private void OnButtonRemoveClicked(object sender, EventArgs args)
        {
            try
            {
                if (viewModel.QtaPromo > 0)
                {
                    viewModel.QtaPromo = viewModel.QtaPromo - 1;
                }
                UpdateAllQtaEntries();
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }

        /// <summary>
        /// Same as the main add button, applied to QtaMagPromo.
        /// </summary>
        private void OnButtonMagAddClicked(object sender, EventArgs args)
        {
            try
            {
                viewModel.QtaMagPromo = viewModel.QtaMagPromo + 1;
                UpdateAllQtaEntries();
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }

        /// <summary>
        /// Decrements QtaMagPromo only while it is above 0, then refreshes both entries.
        /// </summary>
        private void OnButtonMagRemoveClicked(object sender, EventArgs args)
        {
            try
            {
                if (viewModel.QtaMagPromo > 0)
                {
                    viewModel.QtaMagPromo = viewModel.QtaMagPromo - 1;
                }
                UpdateAllQtaEntries();
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }
    }
}
