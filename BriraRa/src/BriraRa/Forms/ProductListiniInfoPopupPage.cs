/*
 * Shows a product's price lists in a popup and, when opened from a document row editor, copies the
 * chosen list's price into that row. The constructors keep the row editor view model and defer
 * building ProductListiniViewModel, which becomes the binding context, to the OnFirstAppearing
 * callback. iOS taps and other platforms' selections both go through SetPrice, which writes the
 * price, raises change notices and closes the popup.
 */
using System;
using System.Collections.Generic;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup;
using Xamarin.Forms;
using BriraRa.Entities;
using BriraRa.Forms.ViewModels;
using One.Forms;
using System.ComponentModel;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;

namespace BriraRa.Forms
{
    public partial class ProductListiniInfoPopupPage : PopupPage, INotifyPropertyChanged
    {
        private ProductListiniViewModel viewModel;
        private DocumentRowEditPageViewModel documentRowEditPageViewModel;
        IEnumerable<string> codListsFromAnag;

        public ProductListiniInfoPopupPage()
        {
            InitializeComponent();

            // Only one of the two events is wired per platform, so each pick reaches SetPrice
            // through a single handler.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    this.listiniListView.ItemTapped += ListiniListView_ItemTapped;
                    break;
                default:
                    this.listiniListView.ItemSelected += ListiniListView_ItemSelected;
                    break;
            }
        }


        private async void ListiniListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            await SetPrice(e.Item);
        }

        private async void ListiniListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            await SetPrice(e.SelectedItem);
        }

        private async Task SetPrice(object item)
        {
            // Setting SelectedItem to null below raises ItemSelected again with a null item;
            // returning here ends that second call.
            if (item == null)
                return;

            try
            {
                // The ArticoloViewModel constructor passes null here, so in that case the popup
                // stays open and only the selection is reset.
                if (documentRowEditPageViewModel != null)
                {
                    if (item is ListinoViewModel listinoViewModel)
                    {
                        documentRowEditPageViewModel.DocRig.Prz = listinoViewModel.Listino.Prz;
                        documentRowEditPageViewModel.DocRig.NotifyPropertyChanged("Prz");
                        // Imp is notified with Prz so that bindings on Imp also refresh after the
                        // price changes.
                        documentRowEditPageViewModel.DocRig.NotifyPropertyChanged("Imp");
                    }
                    await PopupNavigation.Instance.PopAsync(true);
                }

                // Clearing the selection lets the same row be picked again.
                this.listiniListView.SelectedItem = null;
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }

        public ProductListiniInfoPopupPage(ArticoloViewModel articoloViewModel, IEnumerable<string> codListsFromAnag)
            : this(null, articoloViewModel.Articolo, articoloViewModel.Anag)
        {
            this.codListsFromAnag = codListsFromAnag;
        }
        public ProductListiniInfoPopupPage(DocumentRowEditPageViewModel documentRowEditPageViewModel, Articolo articolo, Anag anag) : this()
        {
            this.documentRowEditPageViewModel = documentRowEditPageViewModel;
            this.OnFirstAppearing(sender =>
            {
                try
                {
                    // codListsFromAnag is read when the callback runs, not when it is created, so
                    // it sees the value the other constructor assigns after this one returns.
                    this.BindingContext = viewModel = new ProductListiniViewModel(articolo, anag, codListsFromAnag);
                }
                catch (Exception ex)
                {
                    Application.Current.Messages.Error(ex);
                }
            });
        }
        async void ButtonClose_Clicked(object sender, EventArgs e)
        {
            try
            {
                await PopupNavigation.Instance.PopAsync(true);
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }
    }
}
