/*
 * Keeps a product list control and its page view model's selected item in step. Taps and
 * next/previous moves select a row, then `SelectItem` copies that choice into
 * `viewModel.SelectedItem`. When a new items source arrives, the model's selection is pushed back
 * to the list. `AddSelectedItemToCart` sends the selected row either to its promo details command
 * or to its add command. Context menu handlers copy one row or all rows to the clipboard as
 * fixed-width text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductListView : ProductViewBase
    {
        public ProductListView()
        {
            InitializeComponent();

            // Ten units of horizontal padding on the left and right, none on the top and bottom.
            Padding = new Thickness(10, 0, 10, 0);

            // Get notified when the items source changes so we can scroll to the selected item
            listViewProducts.PropertyChanged += ListViewProductsView_PropertyChanged;
        }

        /// <summary>
        /// Chains to the parameterless constructor, so the XAML is loaded and the `PropertyChanged`
        /// subscription exists before the view model fields are assigned.
        /// </summary>
        public ProductListView(ViewModels.ProductListPageViewModel viewModel) : this()
        {
            this.viewModel = viewModel;
            this.docViewModel = viewModel.DocumentViewModel;
       }

        /// <summary>
        /// Runs for every property change on the list, so it filters on the `ItemsSource` name and
        /// acts only once a model selection exists to restore.
        /// </summary>
        private void ListViewProductsView_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // When the items source is set, scroll to the selected item
            if (e.PropertyName == nameof(listViewProducts.ItemsSource)
                && listViewProducts.ItemsSource != null
                && viewModel != null
                && viewModel.SelectedItem != null)
            {
                listViewProducts.SelectedItem = viewModel.SelectedItem;
                listViewProducts.ScrollTo(listViewProducts.SelectedItem, ScrollToPosition.MakeVisible, true);
            }
        }

        void listViewProducts_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Set model's selected item
            SelectItem();
        }

        private void SelectItem()
        {
            // With no list selection the index is 0, so the first article becomes the model
            // selection. An item missing from `Articoli` gives -1 from `IndexOf`, and the range
            // check below then leaves the model untouched.
            var index = (listViewProducts.SelectedItem == null) ? 0 : viewModel.Articoli.IndexOf((ViewModels.ArticoloViewModel)listViewProducts.SelectedItem);
            if (listViewProducts.ItemsSource != null && index >= 0 && index < viewModel.Articoli.Count)
            {
                viewModel.SelectedItem = viewModel.Articoli[index];
            }
        }

        public override void SelectionMoveNext()
        {
            if (listViewProducts.ItemsSource != null && viewModel?.Articoli?.Count > 0)
            {
                // Starting at -1 means a list with nothing selected moves to index 0. With 5
                // articles and index 4 selected, the check below fails and the selection stays on
                // the last row.
                int index = -1;
                if (listViewProducts.SelectedItem != null)
                {
                    index = viewModel.Articoli.IndexOf((ViewModels.ArticoloViewModel)listViewProducts.SelectedItem);
                }
                if (index < viewModel.Articoli.Count - 1)
                {
                    index++;

                    // Set the selected item by the item itself not by the index
                    listViewProducts.SelectedItem = viewModel.Articoli[index];


                    // Set model's selected item
                    SelectItem();

                    listViewProducts.ScrollTo(listViewProducts.SelectedItem, ScrollToPosition.MakeVisible, true);
                }
            }

            // The base move runs whether or not the selection changed here.
            base.SelectionMoveNext();
        }

        public override void SelectionMovePrevious()
        {
            if (listViewProducts.ItemsSource != null && viewModel?.Articoli?.Count > 0)
            {
                // Starting at `Count` means a list with nothing selected moves to the last
                // article. At index 0 the check below fails and no move happens.
                int index = viewModel.Articoli.Count;
                if (listViewProducts.SelectedItem != null)
                {
                    index = viewModel.Articoli.IndexOf((ViewModels.ArticoloViewModel)listViewProducts.SelectedItem);
                }
                if (index > 0)
                {
                    index--;

                    // Set the selected item by the item itself not by the index
                    listViewProducts.SelectedItem = viewModel.Articoli[index];

                    // Set model's selected item
                    SelectItem();

                    listViewProducts.ScrollTo(listViewProducts.SelectedItem, ScrollToPosition.MakeVisible, true);
                }
            }

            // As with the forward move, the base is called in every case.
            base.SelectionMovePrevious();
        }
    
        public override void AddSelectedItemToCart()
        {
            try
            {
                // The base behaviour runs first, then the selected row decides between the promo
                // and the cart.
                base.AddSelectedItemToCart();

                var articoloViewModel = listViewProducts.SelectedItem as ViewModels.ArticoloViewModel;
                var articolo = articoloViewModel?.Articolo;

                // A row in promo whose promo command can run only shows the details and adds
                // nothing. Otherwise the add command runs if it can execute.
                if (articolo != null)
                {
                    // Se presente promo apre e mostra il dettaglio della promo e non aggiunge ne articolo ne riga
                    // Se non presente promo aggiunge al carrello

                    if (articoloViewModel?.ShowPromoDetailsCommand?.CanExecute(articoloViewModel) == true
                        && articolo.InPromo)
                    {
                        // Se articolo in promozione mostra valore
                        articoloViewModel?.ShowPromoDetailsCommand?.Execute(articoloViewModel);
                    }
                    else
                    {
                        // Se non c'è la promo aggiunge al carello
                        if(articoloViewModel?.PlusClickedCommand?.CanExecute(articoloViewModel) == true)
                        {
                            articoloViewModel?.PlusClickedCommand?.Execute(articoloViewModel);
                        }
                    }

                }
            }
            catch (Exception)
            {
                // Rethrowing keeps the original stack trace, so failures reach the caller
                // unchanged.
                throw;
            }
        }

        private void MenuItemClipboardCopySingle_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Each menu item's binding context is the row it was opened on. A non-matching
                // context gives null and nothing is copied.
                var viewModel = (sender as MenuItem).BindingContext as ViewModels.ArticoloViewModel;
                if (viewModel != null)
                {
                    // Copia negli appunti il codice articolo con descrizione e disponibilità
                    Plugin.Clipboard.CrossClipboard.Current.SetText(GetClipboardText(viewModel));
                }
            }
            catch (Exception ex)
            {
                // Errors are reported through the application's messages instead of escaping the
                // event handler.
                Application.Current.Messages.Error(ex, null);
            }
        }

        private void MenuItemClipboardCopyAll_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The menu passes the list itself as its command parameter. An items source that
                // isn't an `IList` of article view models yields null, and nothing is copied.
                var listView = (sender as MenuItem).CommandParameter as ListView;
                var items = listView?.ItemsSource as IList<ViewModels.ArticoloViewModel>;

                if (items != null && items.Count > 0)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (var item in items)
                    {
                        // One line per row, in the order of the items source.
                        sb.AppendLine(GetClipboardText(item));
                    }
                    // Copia negli appunti il codice articolo con descrizione e disponibilità
                    Plugin.Clipboard.CrossClipboard.Current.SetText(sb.ToString());
                }
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex, null);
            }
        }

        /// <summary>
        /// Pads the code to 20 characters, the description to 50 and the price to 30. `PadRight`
        /// never truncates, so a longer value pushes the later columns to the right. For example,
        /// the 5-character code "02519" gets 15 trailing spaces.
        /// </summary>
        private string GetClipboardText(ViewModels.ArticoloViewModel viewModel)
        {
            /*
             Esempio:
              Articolo 02519      TAPPETO SPERA STUOIA 130X190 CM  Prezzo €29.90     Disponibilità 856.00
             */
            return "Articolo " + viewModel.Articolo.Key.Cod.PadRight(20, ' ') + " " 
                + viewModel.Articolo.Des.PadRight(50, ' ') + " Prezzo " + viewModel.Prz.PadRight(30, ' ') 
                + " Disponibilità " + viewModel.DispEffettiva ;
        }

        /// <summary>
        /// An `async void` event handler that awaits the base class's handler for the availability
        /// label, passing the sender and arguments through.
        /// </summary>
        private async void ProductListViewCell_LabelDispClicked(object sender, EventArgs e)
        {
            await OnLabelDispClicked(sender,e);
        }
    }
}
