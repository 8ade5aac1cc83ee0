/*
 * Shows a Xamarin.Forms summary page for an Anag: on first appearing it builds a
 * ScadenSummaryViewModel, awaits Read, then binds it, reporting failures through
 * Application.Current.Messages.Error.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BriraRa.ViewModels;
using BriraRa.Entities;
using BriraRa.Forms.ViewModels;

namespace BriraRa.Forms {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScadenSummaryPage : ContentPage {
        private Anag anag;
        private DocumentViewModel docViewModel;
        private ScadenSummaryViewModel viewModel;

        /// <summary>
        /// Both public constructors chain here, so InitializeComponent always runs first.
        /// </summary>
        private ScadenSummaryPage() {
            this.InitializeComponent();
        }

        public ScadenSummaryPage(Anag anag): this() {
            this.anag = anag;
            this.Appearing += ScadenSummaryPage_Appearing;
        }

        /// <summary>
        /// Keeps the DocumentViewModel, but loading uses only its Doc.Anag.
        /// </summary>
        public ScadenSummaryPage(DocumentViewModel docViewModel): this(docViewModel.Doc.Anag) {
            this.docViewModel = docViewModel;
        }

        private async void ScadenSummaryPage_Appearing(object sender, System.EventArgs e) {
            // Unsubscribing first means the read runs once, even if the page reappears.
            this.Appearing -= ScadenSummaryPage_Appearing;
            try {
                this.viewModel = new ScadenSummaryViewModel(this.anag);
                await this.viewModel.Read();
                // Bound only after Read completes, so bindings never see an unloaded view model.
                this.BindingContext = this.viewModel;
            }
            catch (Exception ex) {
                Application.Current.Messages.Error(ex);
            }
        }
    }
}
