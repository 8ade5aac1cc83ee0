/*
 * Shared behaviour for product list cells, whose concrete classes supply their controls through
 * the abstract properties. Inizialize attaches taps that raise LabelDispClicked and
 * PreferredClicked with the cell as sender. On each binding context change the product image is
 * reloaded through one converter shared by all cells. The add handlers play the add animation only
 * while the add image is visible, and the select tap marks the bound article as selected.
 */
using BriraRa.Forms.Converters;
using BriraRa.Forms.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms.Views
{
    public abstract class ProductListViewCellBase : ContentView
    {
        /// <summary>
        /// Static, so every cell uses this one converter instance.
        /// </summary>
        static ProductImagePathToImageSourceConverter catalogImagePathToImageSourceConverter
            = new ProductImagePathToImageSourceConverter();

        public event EventHandler LabelDispClicked;

        public event EventHandler PreferredClicked;

        protected abstract Label LabelPlusOne { get; }

        protected abstract FFImageLoading.Forms.CachedImage ImageAdd { get; }

        protected abstract FFImageLoading.Forms.CachedImage ImagePreferred { get; }

        protected abstract Label LabelDisp { get; }

        protected abstract FFImageLoading.Forms.CachedImage ImageProduct { get; }

        /// <summary>
        /// Subclasses call this after their controls exist. With no subscribers a tap does nothing,
        /// because of the null-conditional invoke.
        /// </summary>
        protected virtual void Inizialize()
        {
            TapGestureRecognizer ImagePreferred_Clicked = new TapGestureRecognizer();
            ImagePreferred_Clicked.Tapped += (s, e) => { this.PreferredClicked?.Invoke(this, EventArgs.Empty); };
            ImagePreferred.GestureRecognizers.Add(ImagePreferred_Clicked);

            TapGestureRecognizer labelDisp_Tapped = new TapGestureRecognizer();
            labelDisp_Tapped.Tapped += (s, e) => { this.LabelDispClicked?.Invoke(this, EventArgs.Empty); };
            LabelDisp.GestureRecognizers.Add(labelDisp_Tapped);
        }

        protected override void OnBindingContextChanged()
        {
            ArticoloViewModel viewModel = BindingContext as ArticoloViewModel;

            //
            // Image.
            //
            if (string.IsNullOrEmpty(viewModel?.NomeImmagine) == true)
            {
                ImageProduct.Source =
                    (ImageSource)catalogImagePathToImageSourceConverter.Convert("", typeof(string), null, null);
            }
            else
            {
                ImageProduct.Source =
                    (ImageSource)catalogImagePathToImageSourceConverter.Convert(viewModel.NomeImmagine, typeof(string), null, null);
            }

            base.OnBindingContextChanged();
        }

        /// <summary>
        /// Async void, so exceptions cannot reach the caller; they are caught and reported here
        /// instead.
        /// </summary>
        protected virtual async void tapGestureRecognizerHeader_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (ImageAdd.IsVisible == true)
                {
                    // A direct cast, so a context of another type throws, and the catch below
                    // reports it.
                    var viewModel = (ArticoloViewModel)BindingContext;

                    // The animation runs only when the article has a header command.
                    if (viewModel?.HeaderDoubleClickedCommand != null)
                    {   
                        await ProductViewBase.AnimateProductAdd(LabelPlusOne, ImageAdd);
                    }
                }
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }

        protected virtual async void buttonImageAdd_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (ImageAdd.IsVisible == true)
                {
                    await ProductViewBase.AnimateProductAdd(LabelPlusOne, ImageAdd);
                }
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }

        /// <summary>
        /// A null context is ignored; otherwise the bound article is marked selected.
        /// </summary>
        protected virtual void tapGestureRecognizerSelectItem_Tapped(object sender, EventArgs e)
        {
            var viewModel = (ArticoloViewModel)BindingContext;

            if (viewModel != null)
            {
                viewModel.IsSelected = true;
            }
        }
    }
}
