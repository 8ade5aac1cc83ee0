/*
 * A list view cell whose layout comes from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms.ViewCells
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ScadenPortraitViewCell : ViewCell
	{
		public ScadenPortraitViewCell ()
		{
			// Builds the views declared in the XAML; must run before they're accessed.
			InitializeComponent ();
		}
	}
}
