/*
 * Shows a document's rows in a list, picking a cell layout for each row, and opens a popup page
 * when a row is tapped. A nested template selector gives promo-header items a cell of height 1 and
 * all other items a standard row cell. The view keeps its binding context cast to
 * DocumentPreviewViewModel. A tap builds the popup page from the tapped row's data and key and
 * pushes it, and any exception is passed to the application's message service.
 */
using BriraRa.Entities;
using BriraRa.Forms.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentPreviewView : ContentView
    {
        class ListViewRowsDataTemplateSelector : DataTemplateSelector
        {
            readonly DataTemplate docRigDataTemplate;
            readonly DataTemplate docRigPromoDataTemplate;
            public ListViewRowsDataTemplateSelector()
            {
                this.docRigDataTemplate = new DataTemplate(() =>
                {
                    return new ViewCell { View = new DocumentBrowserDocRigCellView() };
                });
                this.docRigPromoDataTemplate = new DataTemplate(() =>
                {
                    var viewCell = new ViewCell { View = new DocumentBrowserDocRigPromoTesCellView() };
                    // A height of 1 keeps the promo header row almost collapsed in the list.
                    viewCell.Height = 1;
                    return viewCell;
                });
            }

            protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
            {
                // Items that are not DocumentBrowserDocItemViewModel, including null, fall through
                // to the standard row template.
                var docItem = item as DocumentBrowserDocItemViewModel;
                if (docItem != null && docItem.IsPromoHeader)
                {
                    return this.docRigPromoDataTemplate;
                }
                return this.docRigDataTemplate;
            }
        }

        /// <summary>
        /// Reassigned on every binding context change and null when the context is not a
        /// DocumentPreviewViewModel.
        /// </summary>
        DocumentPreviewViewModel viewModel;
        public DocumentPreviewView()
        {
            InitializeComponent();
            this.listViewRows.ItemTemplate = new ListViewRowsDataTemplateSelector();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            viewModel = this.BindingContext as DocumentPreviewViewModel;
        }

        private async void listViewRows_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Taps on items of any other type are ignored.
            var rowItem = e.Item as DocumentBrowserDocRigItemViewModel;
            if (rowItem == null)
                return;

            try
            {
                // The title joins article code and description, so "A100" and "Bolt" give "A100:
                // Bolt". The key copies the six fields of the row's key into a new DocStorKey.
                var page = new DocStorPopupPage(new DocStorPageViewModel(rowItem.DocRig)
                {
                    Title = string.Format("{0}: {1}", rowItem.DocRig.CodArt, rowItem.DocRig.DesArt)
                },
                new DocStorKey(
                    rowItem.DocRig.Key.Az,
                    rowItem.DocRig.Key.Tipo,
                    rowItem.DocRig.Key.Anno,
                    rowItem.DocRig.Key.Serie,
                    rowItem.DocRig.Key.Nr,
                    rowItem.DocRig.Key.Riga));
                await Navigation.PushPopupAsync(page);
            }
            catch (Exception ex)
            {
                // Exceptions from building or pushing the page are reported here rather than
                // escaping this async void handler, where nothing could observe them.
                Application.Current.Messages.Error(ex);
            }
        }
    }
}
