/*
 * A Xamarin.Forms product cell that raises LabelDispClicked and PreferredClicked when labelDisp or
 * imagePreferred is tapped. It paints its container with the bound ArticoloViewModel's
 * BackgroundColor while that item is selected, and with the WindowBackground resource otherwise.
 * It follows the view model that is its binding context through PropertyChanged and drops the
 * previous one on each context change, so only the current model drives the color.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductCollViewCell : ContentView
    {
        private Color notSelectColor;

        /// <summary>
        /// The model whose PropertyChanged this cell is subscribed to; kept so the handler can be
        /// detached when the cell is rebound to another item.
        /// </summary>
        private ViewModels.ArticoloViewModel boundModel;

        public event EventHandler LabelDispClicked;

        public event EventHandler PreferredClicked;

        public ProductCollViewCell()
        {
            this.InitializeComponent();

            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => { this.PreferredClicked?.Invoke(this, EventArgs.Empty); };
            this.imagePreferred.GestureRecognizers.Add(tap);

            tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => { this.LabelDispClicked?.Invoke(this, EventArgs.Empty); };
            this.labelDisp.GestureRecognizers.Add(tap);

            // Read once here, so later changes to the WindowBackground resource do not reach
            // existing cells.
            notSelectColor = (Color)Application.Current.Resources["WindowBackground"];

            // On UWP the icons load from the Assets\Images folder; other platforms get bare file
            // names.
            if (Device.RuntimePlatform == "UWP")
            {
                this.imageAdd.Source = "Assets\\Images\\Plus.png";
                this.imageGesLotti.Source = "Assets\\Images\\BadgeLotti.png";
                this.imageGesMatr.Source = "Assets\\Images\\BadgeMatr.png";
                this.imagePromo.Source = "Assets\\Images\\Promo.png";
            }
            else
            {
                this.imageAdd.Source = "Plus.png";
                this.imageGesLotti.Source = "BadgeLotti.png";
                this.imageGesMatr.Source = "BadgeMatr.png";
                this.imagePromo.Source = "Promo.png";
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            ViewModels.ArticoloViewModel model = this.BindingContext as ViewModels.ArticoloViewModel;
            this.container.BackgroundColor = (model != null && model.IsSelected == true) ? model.BackgroundColor : notSelectColor;

            // Detach from the old model first, otherwise its IsSelected changes would keep
            // repainting a cell that now shows another item.
            if (boundModel != null)
            {
                boundModel.PropertyChanged -= Model_PropertyChanged;
            }
            boundModel = model;

            if (model != null)
            {
                model.PropertyChanged += Model_PropertyChanged;
            }
        }

        void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                ViewModels.ArticoloViewModel model = sender as ViewModels.ArticoloViewModel;
                // Passing through Color.Default makes the next assignment a real value change, so
                // the container is repainted even when the target color equals the current one.
                this.container.BackgroundColor = Color.Default;
                this.container.BackgroundColor = (model != null && model.IsSelected == true) ? model.BackgroundColor : notSelectColor;
            }
        }

        async void tapGestureRecognizerHeader_Tapped(System.Object sender, System.EventArgs e)
        {
            // Only animates; HeaderDoubleClickedCommand is checked for presence but not executed
            // here.
            if (this.imageAdd.IsVisible == true)
            {
                var model = (ViewModels.ArticoloViewModel)this.BindingContext;
                if (model?.HeaderDoubleClickedCommand != null)
                {
                    await ProductViewBase.AnimateProductAdd(this.labelPlusOne, this.imageAdd);
                }
            }
        }

        void tapGestureRecognizerSelectItem_Tapped(System.Object sender, System.EventArgs e)
        {
            var model = this.BindingContext as ViewModels.ArticoloViewModel;
            if (model != null)
            {
                // Only ever sets true; the repaint comes through Model_PropertyChanged once the
                // model raises IsSelected.
                model.IsSelected = true;
            }
        }
    }
}
