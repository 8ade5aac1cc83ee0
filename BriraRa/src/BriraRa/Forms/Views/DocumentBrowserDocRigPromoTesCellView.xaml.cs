/*
 * Code-behind for a compiled-XAML cell view that extends the document item cell view and loads its
 * markup on construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentBrowserDocRigPromoTesCellView : DocumentBrowserDocItemCellView
    {
        #region Constructors

        public DocumentBrowserDocRigPromoTesCellView ()
        {
            // Builds the controls declared in the XAML; skipping it leaves those controls
            // uncreated.
            InitializeComponent ();
        }

        #endregion
    }
}
