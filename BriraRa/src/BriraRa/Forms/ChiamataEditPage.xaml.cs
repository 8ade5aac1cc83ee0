using System;
using BriraRa.Core;
using BriraRa.Forms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChiamataEditPage : ContentPage
    {
        #region ViewModel

        private ChiamataEditPageViewModel viewModel;

        #endregion

        #region Costruttore

        /// <summary>
        /// Private so the page is always built with a view model; the public constructor chains
        /// here first.
        /// </summary>
        private ChiamataEditPage()
        {
            InitializeComponent();

            if (Device.RuntimePlatform == Device.Android)
            {
                // Samsung tablets report models starting with "SM-"; on these the hour fields get
                // the default keyboard instead of Numeric. A null model is treated as empty.
                if ((Xamarin.Essentials.DeviceInfo.Model ?? "").StartsWith("SM-")) //Tablet Samsung
                {
                    foreach (var entry in new Entry[] { entryOreTotali, entryOreNonPag })
                        entry.Keyboard = Keyboard.Default;
                }
            }
        }

        public ChiamataEditPage(ChiamataEditPageViewModel viewModel) : this()
        {
            // The handlers read viewModel directly, so it must be the same object as
            // BindingContext.
            BindingContext = this.viewModel = viewModel;

            IconImageSource = "DocumentListPage.png";
        }

        #endregion

        #region Metodi di callback

        void entryOreNonPag_TextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = ((Entry)sender);
            // Only user typing is written back; the binding is OneWay, so text set by the binding
            // (entry unfocused) is ignored and the view model is not rewritten from its own value.
            if (!entry.IsFocused)
                return;

            // Alcuni controlli utilizzano il valore di "Placeholder" per determinare il valore effettivo di "Text" nel caso in cui quest'ultimo risulti vuoto.
            // Questo comporta che il campo risulti vuoto anche con il valore di "Placeholder" (che viene registrato come da 'TextChanged').
            // Per questo caso specifico, avendo "0" come valore di default, impostiamo di nuovo anche il "Placeholder" a "0" prima di registrare il nuovo valore.
            if (string.IsNullOrEmpty(entry.Text))
            {
                entryOreNonPag.Placeholder = "0";
                viewModel.Chiamata.OreNonPag = 0;
            }
            else
            {
                decimal value;
                // The parse result is ignored: on failure value keeps whatever SmartParseDecimal
                // assigned to the out parameter, and that is stored.
                entry.Text.SmartParseDecimal(out value);
                viewModel.Chiamata.OreNonPag = value;
            }
        }

        void entryOreTotali_TextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = ((Entry)sender);
            // Same rule as the unpaid-hours field: react only to typing while focused, so OneWay
            // binding updates are not echoed back.
            if (!entry.IsFocused)
                return;

            // Alcuni controlli utilizzano il valore di "Placeholder" per determinare il valore effettivo di "Text" nel caso in cui quest'ultimo risulti vuoto.
            // Questo comporta che il campo risulti vuoto anche con il valore di "Placeholder" (che viene registrato come da 'TextChanged').
            // Per questo caso specifico, avendo "0" come valore di default, impostiamo di nuovo anche il "Placeholder" a "0" prima di registrare il nuovo valore.
            if (string.IsNullOrEmpty(entry.Text))
            {
                entryOreTotali.Placeholder = "0";
                viewModel.Chiamata.OreTotali = 0;
            }
            else
            {
                decimal value;
                entry.Text.SmartParseDecimal(out value);
                viewModel.Chiamata.OreTotali = value;
            }
        }

        public async void SignatureView_AcquireClicked(object sender, EventArgs e)
        {
            await viewModel.AcqureSignature();
        }

        #endregion

        #region Overrides ContentPage

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Leaves 20 units of margin; for example a 800-wide page gives a 780-wide signature
            // pad.
            signatureView.WidthRequest = width - 20;
        }

        #endregion
    }
}
