/*
 * Runs a popup page bound to a DocumentRowLottiPageViewModel, keeping the search bar's mode and
 * the view model's SearchMode in step. Cancel and Done both close the popup and broadcast
 * "canceled" or "accepted" through MessagingCenter; Done also raises Confirmed with the view
 * model's EditedArticoliLotti. IsBusy guards both against a second run while one is in progress.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using BriraRa.Forms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BriraRa.Forms.Views;

namespace BriraRa.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentRowLottiPage : Rg.Plugins.Popup.Pages.PopupPage, INotifyPropertyChanged
    {
        DocumentRowLottiPageViewModel viewModel;


        public DocumentRowLottiPage(DocumentRowLottiPageViewModel viewModel)
        {
            InitializeComponent();
            // The same instance serves as the XAML binding context and as the field the handlers
            // read, so bindings and code share one state.
            BindingContext = this.viewModel = viewModel;
            // The bar starts from the view model's mode, and the handler subscribed next copies
            // any later change back.
            searchBarView.SearchMode = this.viewModel.SearchMode;
            searchBarView.SearchModeChanged += SearchBarView_SearchModeChanged;
        }

        private void SearchBarView_SearchModeChanged(object sender, EventArgs e)
        {
            viewModel.SearchMode = searchBarView.SearchMode;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The search bar gets focus only on desktop.
            if (Device.Idiom == TargetIdiom.Desktop)
            {
                // Focus into SearchBarView
                searchBarView.Focus();
            }
        }

        private async Task OnCancel()
        {
            // A repeated tap while a close is running returns at once instead of popping a second
            // page.
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                // If PopAsync throws, no message is sent, the error is reported, and finally
                // clears IsBusy so the page can be closed again.
                await PopupNavigation.Instance.PopAsync();

                MessagingCenter.Send<Page>(this, "canceled");
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex, null);
            }
            finally
            {
                IsBusy = false;
            }
        }


        private async Task OnDone()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                await PopupNavigation.Instance.PopAsync();

                MessagingCenter.Send<Page>(this, "accepted");

                // Raised after the "accepted" message, with this page as sender.
                Confirmed(this, viewModel.EditedArticoliLotti);
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex, null);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public event EventHandler<List<ArticoloLottoViewModel>> Confirmed;

        /// <summary>
        /// Exceptions from OnCancel are caught inside it, so none escape this async void handler.
        /// </summary>
        private async void buttonCancel_Clicked(object sender, EventArgs e)
        {
            await OnCancel();
        }

        private async void ButtonDone_Clicked(object sender, EventArgs e)
        {
            await OnDone();
        }

        private void searchBar_SearchModeChanged(object sender, EventArgs e)
        {

            try
            {
                viewModel.SearchMode = searchBarView.SearchMode;
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex, null);
            }
        }


        private void searchBar_MoveDown(object sender, EventArgs e)
        {
        }

        private void searchBar_MoveUp(object sender, EventArgs e)
        {
        }

        private void searchBar_Add(object sender, EventArgs e)
        {
        }
    }
}
