/*
 * Shows a call as two tabs, an edit page and a product list page, both built from parts of the
 * single view model passed in, which is also the binding context. Moving to the product list tab
 * is sent back to the edit tab until a customer is set on the Chiamata. The title prefix is
 * refreshed on every tab change. Document user messages are shown as info, except one specific
 * text.
 */
using System;
using BriraRa.Forms.ViewModels;
using Xamarin.Forms;

namespace BriraRa.Forms
{
    public partial class ChiamataPage : TabbedPage
    {
        ChiamataEditPage chiamataEditPage;
        ProductListPage productListPage;

        ChiamataPageViewModel viewModel;

        public ChiamataPage(ChiamataPageViewModel viewModel)
        {
            InitializeComponent();

            // Tabs change on Android only by tapping, not by swiping.
            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.TabbedPage.SetIsSwipePagingEnabled(On<Xamarin.Forms.PlatformConfiguration.Android>(), false);
            
            this.viewModel = viewModel;

            this.BindingContext = this.viewModel;

            this.viewModel.ProductListPageViewModel.DocumentViewModel.Doc.UserMessage += Document_UserMessage;

            chiamataEditPage = new ChiamataEditPage(this.viewModel.ChiamataEditPageViewModel) { Title = "Chiamata" };
            productListPage = new ProductListPage(this.viewModel.ProductListPageViewModel)
            {
                Title = "Materiale",
            };

            InitializeToolbar();

            InitializeTabs();

            this.CurrentPageChanged += ChiamataPage_CurrentPageChanged;

            if (Device.RuntimePlatform == Device.iOS)
            {
                NavigationPage.SetHasBackButton(this, false);
            }

            SetTitle();
        }

        private void Document_UserMessage(string message)
        {
            // The comparison ignores case, so that text is suppressed in any casing.
            if (string.Compare(message, "Cliente con insoluti", true) != 0)
            {
                Application.Current.Messages.Info(message, null);
            }
        }

        private void SetTitle()
        {
            // The prefix is empty for the edit tab and "Catalogo - " for the product list.
            string Title = "";
            if (this.CurrentPage == productListPage)
                Title = "Catalogo - ";

            viewModel.RefreshTitle(Title);
        }

            private void ChiamataPage_CurrentPageChanged(object sender, EventArgs e)
        {
            if (this.CurrentPage == productListPage)
            {
                // A customer counts as missing when AnaTipo is null or empty or AnaCod is 0. A
                // null Chiamata always fails the first check.
                if (string.IsNullOrEmpty(viewModel.ChiamataEditPageViewModel.Chiamata?.AnaTipo) ||
                     viewModel.ChiamataEditPageViewModel.Chiamata?.AnaCod == 0)
                {
                    Application.Current.InvokeOnMainThread(() =>
                    {
                        // Setting CurrentPage raises this handler again, and on the edit tab that
                        // run only refreshes the title.
                        CurrentPage = chiamataEditPage;
                        Services.Messages.Info(this, new One.Core.DisplayMessage()
                        {
                            Message = "Selezionare il Cliente"
                        });
                    });
                }
            }
            SetTitle();
        }

        protected override bool OnBackButtonPressed()
        {
            viewModel.ClosePage(true);

            // Returning true consumes the back press, so ClosePage alone decides what happens.
            return true;
        }

        public void InitializeTabs()
        {
            Children.Add(chiamataEditPage);
            Children.Add(productListPage);
        }
        
        private void InitializeToolbar()
        {
            // The print item is removed only when Exists is false. A null Chiamata keeps it.
            if (viewModel.ChiamataEditPageViewModel.Chiamata?.Exists == false)
                ToolbarItems.Remove(toolbarItemPrint);
        }
    }    
}
