using BriraRa.Forms.ViewModels;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BriraRa.Forms.Views
{
    /// <summary>
    /// Base of the catalogue layouts (list, cards, carousel, cart, document browser): the page
    /// moves the selection and adds the selected product through it, and every layout opens the
    /// stock per warehouse from a product's availability.
    /// </summary>
    public class ProductViewBase : ContentView
    {
        protected ProductListPageViewModel viewModel;
        protected DocumentViewModel docViewModel;

        public virtual void SelectionMoveNext()
        {
        }

        public virtual void SelectionMovePrevious()
        {
        }

        public virtual void AddSelectedItemToCart()
        {
        }

        /// <summary>
        /// Shows the "+1" label fading out while the add image pulses.
        /// </summary>
        public static async Task AnimateProductAdd(View labelPlusOne, View imageAdd)
        {
            labelPlusOne.Opacity = 1;
            labelPlusOne.IsVisible = true;
            await Task.WhenAll(labelPlusOne.FadeTo(0, 500), imageAdd.ScaleTo(1.3, 250));
            await imageAdd.ScaleTo(1, 250);
            labelPlusOne.IsVisible = false;
            labelPlusOne.Opacity = 1;
        }

        /// <summary>
        /// Opens the stock per warehouse of the tapped cell's product, for the customer of the
        /// document when the catalogue belongs to one.
        /// </summary>
        protected async Task OnLabelDispClicked(object sender, EventArgs e)
        {
            try
            {
                var articolo = ((sender as BindableObject)?.BindingContext as ArticoloViewModel)?.Articolo;
                if (articolo != null)
                    await PopupNavigation.Instance.PushAsync(new ProductWarehouseInfoPopupPage(articolo,
                        docViewModel?.Doc?.AnaTipo, (docViewModel?.Doc?.AnaCod).GetValueOrDefault()));
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }
    }
}
