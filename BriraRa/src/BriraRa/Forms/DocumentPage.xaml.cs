using System;
using BriraRa.Forms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms
{
    /// <summary>
    /// A sales document: header, catalogue and cart, totals, footer with the signature and, where
    /// payments may be taken, the payments tab. Saving goes through the save options of the
    /// view model.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentPage : TabbedPage
    {
        DocumentViewModel viewModel;
        DocumentHeaderPage headerPage;
        ProductListPage productListPage;

        public event EventHandler DocumentSaved;

        /// <summary>
        /// The documents of a customer, a period or a drill-down, as a page or a tab.
        /// </summary>
        public static Page CreateSelectDocumentPage(INavigation navigation, DocumentBrowserViewModel viewModel, string title)
        {
            return new DocumentBrowserPage(viewModel)
            {
                Title = title,
                IconImageSource = "DocumentBrowserPage.png",
            };
        }

        public DocumentPage(DocumentViewModel viewModel)
        {
            InitializeComponent();

            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.TabbedPage.SetIsSwipePagingEnabled(On<Xamarin.Forms.PlatformConfiguration.Android>(), false);

            BindingContext = this.viewModel = viewModel;
            // Subscribed before the tabs exist so no document message is missed.
            viewModel.Doc.UserMessage += Document_UserMessage;
            viewModel.DocumentSaved += (s, e) => DocumentSaved?.Invoke(this, EventArgs.Empty);

            headerPage = new DocumentHeaderPage(viewModel);
            productListPage = new ProductListPage(new ProductListPageViewModel(Navigation, viewModel));
            Children.Add(headerPage);
            Children.Add(productListPage);
            Children.Add(new DocumentTotalsPage(viewModel));
            Children.Add(new DocumentFooterPage(viewModel));
            if (Application.Current.CanEmitPayments)
                Children.Add(new DocumentFooterPaymentsPage(viewModel));

            // A pinned header opens every document on the header; otherwise it opens on the
            // catalogue, which shows the cart of a stored document.
            CurrentPage = viewModel.PinHeader ? (Page)headerPage : productListPage;
            viewModel.CurrentPage = CurrentPage;
            CurrentPageChanged += (s, e) => viewModel.CurrentPage = CurrentPage;

            if (Device.RuntimePlatform == Device.iOS)
            {
                NavigationPage.SetHasBackButton(this, false);
            }
        }

        private void Document_UserMessage(string message)
        {
            Application.Current.Messages.Info(message, null);
        }

        protected override bool OnBackButtonPressed()
        {
            // The view model asks before dropping unsaved changes.
            viewModel.CloseCommand.Execute(null);
            return true;
        }
    }
}
