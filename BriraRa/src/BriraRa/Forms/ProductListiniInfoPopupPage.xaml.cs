using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProductListiniInfoPopupPage 
	{
	}
}
