/*
 * Reads one article by key and passes that same instance to the detail and statistics view models.
 * The title joins its description and code, so Des "Bolt" and Cod "A12" give "Bolt (A12)".
 */
using Xamarin.Forms;
using BriraRa.Repositories;
using BriraRa.Entities;
using BriraRa.Core.Binding;

namespace BriraRa.Forms.ViewModels
{
	internal class ProductPageViewModel : ViewModelBase
	{
		public ProductPageViewModel(INavigation navigation, ArticoloKey articoloKey)
		{
			var articolo = new ArticoliRepository(App.Current.One).Read(articoloKey);

			this.Title = string.Format("{0} ({1})", articolo.Des, articolo.Key.Cod);

			this.ProductDetailViewModel = new ProductDetailViewModel(navigation, articolo);
			this.StatisticPageViewModel = new StatisticPageViewModel(navigation, articolo);
		}

		public string Title { get; private set; }
		public ProductDetailViewModel ProductDetailViewModel { get; private set; }
		public StatisticPageViewModel StatisticPageViewModel { get; private set; }
	}	
}
