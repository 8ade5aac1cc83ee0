/*
 * Defines a Xamarin.Forms list cell whose layout comes from its XAML, compiled at build time.
 */
namespace BriraRa.Forms.ViewCells {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class DocRigDetViewCell : global::Xamarin.Forms.ViewCell {
        
        public DocRigDetViewCell() {
            // Builds the cell's view from the XAML; without this call the cell shows nothing.
            this.InitializeComponent();
        }
    }
}
