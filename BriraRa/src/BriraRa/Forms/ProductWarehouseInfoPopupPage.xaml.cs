/*
 * Shows a product's warehouse availability by binding the popup to a view model built from the
 * article and an optional party type and code, and closes itself through the popup navigation
 * stack from the close button or, on iOS, a tap on its content.
 */
using One.Core;
using BriraRa.Forms.ViewModels;
using System;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using BriraRa.Entities;
using Rg.Plugins.Popup.Services;

namespace BriraRa.Forms
{
    public partial class ProductWarehouseInfoPopupPage : PopupPage
    {
        public ProductWarehouseInfoPopupPage()
        {
            InitializeComponent();

            // Only on iOS does a tap anywhere on the content close the popup.
            if (Device.RuntimePlatform == "iOS")
            {
                Content.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(async () => await PopupNavigation.Instance.PopAsync())
                });
            }
            
        }

        /// <summary>
        /// Chains with a null party type and a code of 0.
        /// </summary>
        public ProductWarehouseInfoPopupPage(Articolo articolo)
        : this(articolo, null, 0)
        {
        }

        public ProductWarehouseInfoPopupPage(Articolo articolo, string anaTipo, int anaCod)
        : this()
        {
            BindingContext = new ProductWarehouseDisponibilitaViewModel(articolo, anaTipo, anaCod);
        }

        async void ButtonClose_Clicked(object sender, EventArgs e)
        {
            try
            {
                await PopupNavigation.Instance.PopAsync();
            }
            catch (Exception e2)
            {
                // Failures while closing are reported through the app's message handler instead of
                // escaping the async void handler.
                Application.Current.Messages.Error(e2);
            }
        }
    }
}
