/*
 * A cell view that extends DocumentBrowserDocItemCellView and takes its layout from XAML compiled
 * at build time.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DocumentBrowserDocTesCellView : DocumentBrowserDocItemCellView
	{
		public DocumentBrowserDocTesCellView()
		{
			// Builds the controls declared in XAML, so they exist before anything uses them.
			InitializeComponent();
		}

		void buttonEditDocument_Clicked(object sender, EventArgs e)
		{
			
		}
	}
}
