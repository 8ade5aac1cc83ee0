/*
 * Shows one shopping-cart line in a list and turns taps on its images into MinusClicked, MoveUp,
 * MoveDown and LottiClicked events for the owning page. The constructor loads the XAML, wires the
 * reorder arrows and picks image paths per platform. Each binding-context change reads the
 * DocRigViewModel to set the lot flag and place the quantity layout in the grid.
 */
using System;
using FFImageLoading.Forms;
using BriraRa.Forms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductShoppingCartViewCell : ViewCell
    {
        public ProductShoppingCartViewCell()
        {
            InitializeComponent();
            // One recognizer serves both arrows; the handler tells them apart by sender, which is
            // the tapped image.
            TapGestureRecognizer tapGestureRecognizerReorder = new TapGestureRecognizer();
            tapGestureRecognizerReorder.NumberOfTapsRequired = 1;
            tapGestureRecognizerReorder.Tapped += tapGestureRecognizerReorder_Tapped;

            imageMoveDown.GestureRecognizers.Add(tapGestureRecognizerReorder);
            imageMoveUp.GestureRecognizers.Add(tapGestureRecognizerReorder);

            // UWP resolves images from the asset folder path, while other platforms take bare file
            // names.
            if (Device.RuntimePlatform == "UWP")
            {
                imageMinus.Source = "Assets\\Images\\Minus.png";
                imageMoveUp.Source = "Assets\\Images\\MoveUp.png";
                imageMoveDown.Source = "Assets\\Images\\MoveDown.png";
            }
            else
            {
                imageMinus.Source = "Minus.png";
                imageMoveUp.Source = "MoveUp.png";
                imageMoveDown.Source = "MoveDown.png";
            }
        }

        public event EventHandler MinusClicked;
        public event EventHandler MoveUp;
        public event EventHandler MoveDown;
        public event EventHandler LottiClicked;

        private void tapGestureRecognizerDelete_Tapped(object sender, EventArgs e)
        {
            // The cell's View, not the cell, is passed as sender; MoveUp and MoveDown do the same.
            MinusClicked?.Invoke(View, EventArgs.Empty);
        }

        private void tapGestureRecognizerReorder_Tapped(object sender, EventArgs e)
        {
            if (sender == imageMoveDown)
            {
                MoveDown?.Invoke(View, EventArgs.Empty);
            }
            else if (sender == imageMoveUp)
            {
                MoveUp?.Invoke(View, EventArgs.Empty);
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // By default layoutQtaMag starts at row 0 and spans both rows. It moves to row 1 alone
            // only when the line's unit differs from the warehouse unit, ignoring case: "pz"
            // against "PZ" keeps the default, while "pz" against "kg" moves it.
            int rowSpan = 2;
            int row = 0;

            // A null context clears the image and the lot flag, so no values from an earlier
            // binding remain.
            if (BindingContext == null)
            {
                imageArticolo.Source = null;
                gesLotti = false;
            }
            else
            {
                var viewModel = BindingContext as DocRigViewModel;
                if (viewModel != null)
                {
                    gesLotti = viewModel.GesLotti;
                    if (string.Compare(viewModel.DocRig.CodUm, viewModel.DocRig.CodUmMag, true) != 0)
                    {
                        row = 1;
                        rowSpan = 1;
                    }
                }
            }

            Grid.SetRowSpan(layoutQtaMag, rowSpan);
            Grid.SetRow(layoutQtaMag, row);
        }

        private bool gesLotti = false;

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (gesLotti)
            {
                // Unlike the other events, this one sends the cell itself as sender.
                LottiClicked?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
