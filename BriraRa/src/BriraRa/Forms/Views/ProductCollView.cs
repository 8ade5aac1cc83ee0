/*
 * Shows the catalogue as a two-column vertical CollectionView over Articoli. The view model and
 * its document view model are stored in the base-class fields so the inherited availability
 * handler can use them.
 */
using BriraRa.Forms.ViewModels;
using Xamarin.Forms;

namespace BriraRa.Forms.Views
{
    /// <summary>
    /// Catalogue layout of cards, two to a row, one ProductCollViewCell per product.
    /// </summary>
    public class ProductCollView : ProductViewBase
    {
        public ProductCollView(ProductListPageViewModel viewModel)
        {
            this.viewModel = viewModel;
            docViewModel = viewModel.DocumentViewModel;

            var collectionView = new CollectionView
            {
                ItemsLayout = new GridItemsLayout(2, ItemsLayoutOrientation.Vertical),
                ItemTemplate = new DataTemplate(() =>
                {
                    var cell = new ProductCollViewCell();
                    // Each cell hands its availability tap to the base handler, which reads the
                    // product from the sender's binding context.
                    cell.LabelDispClicked += async (s, e) => await OnLabelDispClicked(s, e);
                    return cell;
                })
            };
            // The path resolves against the BindingContext this view receives, which the
            // constructor does not set.
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, nameof(ProductListPageViewModel.Articoli));
            Content = collectionView;
        }
    }
}
