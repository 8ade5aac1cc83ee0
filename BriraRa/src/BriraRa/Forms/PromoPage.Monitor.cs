/*
 * Shows a popup that loads a promotion through the shared PromozioneMonitorVM singleton and
 * displays its lines. The parameterless constructor binds the page to that view model before the
 * XAML is built. The int constructor stores the promotion code on the view model's totals, calls
 * List() under a loading indicator and then copies the promotion description into textPromo. Each
 * row is drawn by a code-built four-column cell, and the close button pops the popup.
 */
using Acr.UserDialogs;
using One.Forms;
using One.Forms.Converters;
using One.ViewModels;
using BriraRa.Forms.Converters;
using BriraRa.Foundation;
using BriraRa.Foundation.SharedResources;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PromoPage : PopupPage
    {
		public PromoPage()
        {
            BindingContext = PromozioneMonitorVM.I;
            InitializeComponent();
        }

        /// <summary>
        /// Chaining to this() runs first, so BindingContext and textPromo already exist before the
        /// promotion is loaded and its description is written.
        /// </summary>
        public PromoPage (int codPromoWsMobile) : this()
        {
            // The code is stored on the shared totals before List() is called, so the singleton
            // holds the requested promotion when it loads.
            PromozioneMonitorVM.I.Totali.CodPromoWsMobile = codPromoWsMobile;
            UserDialogs.Instance.ShowLoading(Strings.STR_MSG_LOADING);
            try
            {
                PromozioneMonitorVM.I.List();
                textPromo.Text = PromozioneMonitorVM.I.Totali.Descrizione;
            }
            catch (Exception ex)
            {
                // On failure the error is reported through Services and shown to the user, and
                // textPromo keeps its previous text; finally hides the loading indicator whether
                // List() succeeds or throws.
                Services.SegnalaErrore(ex);
                UserDialogs.Instance.ShowError(ex.Message);
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Each read of this property builds a new DataTemplate, whose cells come from
        /// CreaCellaPromoRiga.
        /// </summary>
        private static DataTemplate PromoRigaTemplate => new DataTemplate(CreaCellaPromoRiga);

        private static object CreaCellaPromoRiga()
        {
            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Star weights 0.5, 0.15, 0.15 and 0.20 add up to 1.0, so on a 400-unit row the
            // columns get 200, 60, 60 and 80 units.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.20, GridUnitType.Star) });

            var stackArticolo = new StackLayout { Orientation = StackOrientation.Vertical };
            var lblDes = new Label();
            // Binding paths are relative to each list item, so every item must expose a PromoRig
            // property.
            lblDes.SetBinding(Label.TextProperty, "PromoRig.Articolo.Des");
            stackArticolo.Children.Add(lblDes);
            var lblCodArt = new Label();
            lblCodArt.SetBinding(Label.TextProperty, "PromoRig.CodArt");
            stackArticolo.Children.Add(lblCodArt);
            grid.Children.Add(stackArticolo, 0, 0);

            var lblQtaMag = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.End
            };
            lblQtaMag.SetBinding(Label.TextProperty, "PromoRig.QtaMag", converter: new QtyToFormattedStringConverter());
            grid.Children.Add(lblQtaMag, 1, 0);

            var lblInfoPrezzo = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.End
            };
            lblInfoPrezzo.SetBinding(Label.TextProperty, "PromoRig.InfoPrezzo");
            grid.Children.Add(lblInfoPrezzo, 2, 0);

            var lblTotImp = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.End,
                FontAttributes = FontAttributes.Bold
            };
            lblTotImp.SetBinding(Label.TextProperty, "PromoRig.TotImp", converter: new MoneyToStringConverter());
            grid.Children.Add(lblTotImp, 3, 0);

            return new ViewCell { View = grid };
        }

        private async void btnClose_Clicked(object sender, EventArgs e)
        {
            // Removes the topmost popup with animation, which is this page while it is in front.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopPopupAsync(true);
        }

    }
}
