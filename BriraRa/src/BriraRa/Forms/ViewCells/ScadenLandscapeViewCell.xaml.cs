using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms.ViewCells
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ScadenLandscapeViewCell : ViewCell
	{
		/// <summary>
		/// The same row as ScadenPortraitViewCell laid out on one line; all content comes from
		/// bindings.
		/// </summary>
		public ScadenLandscapeViewCell()
		{
			InitializeComponent();
		}
	}
}
