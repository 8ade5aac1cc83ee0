/*
 * Displays a product's documents through a view model that serves as the page's binding context.
 * Tapping a document row whose QtaEvas is positive copies that row's six key fields into a
 * DocStorKey. It then opens a DocStorPopupPage for the row as an animated popup.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using BriraRa.Entities;

using BriraRa.Forms.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;

namespace BriraRa.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductDocBrowserView : ProductViewBase
    {
        private DocumentBrowserViewModel documentBrowserModel;

        /// <summary>
        /// Only loads the XAML. The public constructor chains here so the controls exist before the
        /// binding context is assigned.
        /// </summary>
        private ProductDocBrowserView()
        {
            this.InitializeComponent();
        }

        public ProductDocBrowserView(DocumentBrowserViewModel documentBrowserModel) : this()
        {
            BindingContext = this.documentBrowserModel = documentBrowserModel;
        }

        private void listViewDocuments_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                var docRigItem = e.Item as DocumentBrowserDocRigItemViewModel;

                // Taps on other item types, and rows with QtaEvas zero or negative, open nothing.
                if (docRigItem != null && docRigItem.DocRig.QtaEvas > 0)
                {
                    DocStorKey key = new DocStorKey(
                        docRigItem.DocRig.Key.Az,
                        docRigItem.DocRig.Key.Tipo,
                        docRigItem.DocRig.Key.Anno,
                        docRigItem.DocRig.Key.Serie,
                        docRigItem.DocRig.Key.Nr,
                        docRigItem.DocRig.Key.Riga);

                    PopupPage docStorPopup = new DocStorPopupPage(new DocStorPageViewModel(docRigItem.DocRig), key);

                    Navigation.PushPopupAsync(docStorPopup, true);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

    }
}
