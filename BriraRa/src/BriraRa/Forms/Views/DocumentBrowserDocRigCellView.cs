/*
 * A document browser cell view that loads its XAML layout, then points its two images at file
 * paths that depend on the platform.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms.Views
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class DocumentBrowserDocRigCellView : DocumentBrowserDocItemCellView
  {
    public DocumentBrowserDocRigCellView()
    {
      InitializeComponent();
      // UWP gets paths under Assets\Images; other platforms get the bare file names.
      if (Device.RuntimePlatform == Device.UWP)
      {
        imagePromo.Source = "Assets\\Images\\Promo.png";
        imageOmag.Source = "Assets\\Images\\Omag.png";
      }
      else
      {
        imagePromo.Source = "Promo.png";
        imageOmag.Source = "Omag.png";
      }
    }
  }
}
