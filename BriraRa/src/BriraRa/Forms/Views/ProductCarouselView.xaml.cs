/*
 * Keeps a carousel of product articles and the list view model's selection in step. The
 * constructor subscribes to the carousel's property changes, so that when the carousel gets its
 * items it jumps to the index the view model remembers. The left and right buttons move the
 * carousel by one position, stopping at either end, and then copy the article at that position
 * into the view model's SelectedItem. Taps on a cell's availability label are passed to the shared
 * base handler.
 */
using BriraRa.Forms.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class ProductCarouselView : ProductViewBase
    {
        public ProductCarouselView()
        {
            InitializeComponent();

            // Subscribed here rather than later so that the first ItemsSource assignment is
            // already observed.
            carouselView.PropertyChanged += CarouselView_PropertyChanged;
        }

        public ProductCarouselView(ProductListPageViewModel viewModel)
            : this()
        {
            // The same instance serves as binding context and as the model the handlers below read
            // from.
            BindingContext = this.viewModel = viewModel;

            docViewModel = viewModel.DocumentViewModel;
        }

        private void CarouselView_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Selecting before items exist would have nothing to point at; a remembered index of
            // -1 means no selection, so the carousel is left alone.
            if (e.PropertyName == "ItemsSource" && carouselView.ItemsSource != null && viewModel.SelectedItemIndex > -1)
            {
                carouselView.SelectedIndex = viewModel.SelectedItemIndex;
            }
        }

        void UpdateViewModelSelectedItem()
        {
            // Guards the Articoli lookup: with 3 articles only indexes 0 to 2 pass.
            if (carouselView.ItemsSource != null && carouselView.SelectedIndex > -1 && carouselView.SelectedIndex < viewModel.Articoli.Count)
            {
                viewModel.SelectedItem = viewModel.Articoli[carouselView.SelectedIndex];
            }
        }

        void buttonLeft_Clicked(object sender, EventArgs e)
        {
            try
            {
                // At index 0 the click does nothing.
                if (carouselView.SelectedIndex > 0)
                {
                    carouselView.SelectedIndex--;

                    UpdateViewModelSelectedItem();
                }
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }

        void buttonRight_Clicked(object sender, EventArgs e)
        {
            try
            {
                // With 5 articles the last index is 4, and 4 < 4 fails, so the click does nothing.
                if (carouselView.SelectedIndex < viewModel.Articoli.Count - 1)
                {
                    carouselView.SelectedIndex++;

                    UpdateViewModelSelectedItem();
                }
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }

        private async void ProductCarouselViewCell_LabelDispClicked(object sender, EventArgs e)
        {
            await base.OnLabelDispClicked(sender, e);
        }
    }
}
