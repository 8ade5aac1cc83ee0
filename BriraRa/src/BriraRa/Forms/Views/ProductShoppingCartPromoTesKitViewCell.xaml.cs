using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms.Views
{
    /// <summary>
    /// The header row of a kit promotion in the cart: the kit as a whole is deleted and moved here,
    /// its component rows follow it.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductShoppingCartPromoTesKitViewCell : ContentView
    {
        public event EventHandler MinusClicked;
        public event EventHandler MoveUp;
        public event EventHandler MoveDown;

        public ProductShoppingCartPromoTesKitViewCell()
        {
            InitializeComponent();
            var tapGestureRecognizerReorder = new TapGestureRecognizer();
            tapGestureRecognizerReorder.Tapped += tapGestureRecognizerReorder_Tapped;
            imageMoveDown.GestureRecognizers.Add(tapGestureRecognizerReorder);
            imageMoveUp.GestureRecognizers.Add(tapGestureRecognizerReorder);
        }

        private void tapGestureRecognizerDelete_Tapped(object sender, EventArgs e)
        {
            MinusClicked?.Invoke(this, EventArgs.Empty);
        }

        private void tapGestureRecognizerReorder_Tapped(object sender, EventArgs e)
        {
            if (sender == imageMoveDown)
                MoveDown?.Invoke(this, EventArgs.Empty);
            else if (sender == imageMoveUp)
                MoveUp?.Invoke(this, EventArgs.Empty);
        }
    }
}
