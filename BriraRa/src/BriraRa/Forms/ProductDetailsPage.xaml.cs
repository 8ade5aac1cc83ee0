/*
 * Shows one product's details, and rebuilds the page's state each time the binding context
 * changes. OnBindingContextChanged copies the descriptions of TbListini into listini, shows the
 * selected entry's description, loads the product image from the profile's catalog path, and
 * enables the image tap only when the product has FilesRig entries. OnChangeListino offers listini
 * in an action sheet and writes the chosen index back to the view model. The image tap and the
 * button both push a MediaBrowserPage for the same Articolo.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using System.IO;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BriraRa.Forms.ViewModels;


namespace BriraRa.Forms
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProductDetailsPage : ContentPage
	{
        /// <summary>
        /// Null when the binding context is not a ProductDetailViewModel.
        /// </summary>
        ProductDetailViewModel productDetails;
        /// <summary>
        /// Holds one description per TbListini entry, in the same order, so a position in listini
        /// is also a position in TbListini.
        /// </summary>
        string[] listini;
        int nrOfListini;
        TapGestureRecognizer imageProductTap;

        public ProductDetailsPage ()
		{
			InitializeComponent ();

            listimCell.Tapped += OnChangeListino;

            // A single recognizer instance is kept so it can be added and removed by reference.
            imageProductTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            imageProductTap.Tapped += async (s, e) =>
            {
                // The async lambda has no caller to catch its exceptions, so they are passed to
                // Messages.Error here.
                try
                {
                    await ShowMediaBrowser();
                }
                catch(Exception ex)
                {
                    Application.Current.Messages.Error(ex, null);
                }
            };
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            productDetails = BindingContext as ProductDetailViewModel;

            if(productDetails != null)
            {
                // build image url
                string imageFile = Path.Combine(Application.Current.CurrentProfile.CatalogPath, productDetails.Articolo.NomeImmagine);

                nrOfListini = productDetails.TbListini.Count();

                listini = new string[nrOfListini];

                for(int i = 0; i < nrOfListini; i++)
                    listini[i] = productDetails.TbListini[i].Des;

                // An out-of-range index, such as -1 or 3 with three entries, leaves the label text
                // unchanged.
                if(productDetails.SelectedTbListinoIndex > -1 && productDetails.SelectedTbListinoIndex < productDetails.TbListini.Length)
                    lblListino.Text = productDetails.TbListini[productDetails.SelectedTbListinoIndex].Des;

                imageProduct.Source = imageFile;

                if(productDetails.Articolo.FilesRig != null && productDetails.Articolo.FilesRig.Count > 0)
                {
                    // Repeated context changes would otherwise attach the same recognizer more
                    // than once.
                    if(!imageProduct.GestureRecognizers.Contains(imageProductTap))
                        imageProduct.GestureRecognizers.Add(imageProductTap);
                    layoutImages.IsVisible = true;
                }
                else
                {
                    imageProduct.GestureRecognizers.Remove(imageProductTap);
                    layoutImages.IsVisible = false;
                }
            }
            else
            {
                nrOfListini = 0;
                // An empty array makes the action sheet list no entries.
                listini = new string[nrOfListini];

                imageProduct.Source = null;
                layoutImages.IsVisible = false;
                imageProduct.GestureRecognizers.Remove(imageProductTap);
            }

        }

        async Task ShowMediaBrowser()
        {
            MediaBrowserPage browser = new MediaBrowserPage(productDetails.Articolo);

            await Navigation.PushAsync(browser);
        }

        async void OnChangeListino(object sender, EventArgs e)
        {
            string result = await DisplayActionSheet("Cambia il listino", "Annulla", null, listini);

            // Matching is by description text, so when two entries share a description the first
            // one wins.
            for(int i = 0; i < nrOfListini; i++)
            {
                if(result == productDetails.TbListini[i].Des)
                {
                    productDetails.SelectedTbListinoIndex = i;
                    lblListino.Text = productDetails.TbListini[i].Des;
                    break;
                }
            }
        }

        async void buttonShowMediaBrowser_Clicked(object sender, EventArgs e)
        {
            await ShowMediaBrowser();
        }
    }
}
