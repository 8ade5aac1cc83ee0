/*
 * Shows a Xamarin.Forms page bound to a ChiamataBrowserPageViewModel, where tapping a row sets
 * that view model's selected item. Pages are built only through the static factory, which sets
 * title and icon; the constructor first loads the XAML, then may drop two toolbar buttons, then
 * binds.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BriraRa.Forms.Views;
using BriraRa.Forms.ViewModels;

namespace BriraRa.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChiamataBrowserPage : ContentPage
    {
        private ChiamataBrowserPageViewModel viewModel;

        public static Page CreateSelectChiamataPage(INavigation navigation, ChiamataBrowserPageViewModel viewModel, string title)
        {
            var page = new ChiamataBrowserPage(viewModel);
            page.Title = title;
            page.IconImageSource = "ChiamataBrowserPage.png";
            return page;
        }

        private ChiamataBrowserPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chaining to this() runs InitializeComponent first, so the toolbar items exist before
        /// they are removed.
        /// </summary>
        private ChiamataBrowserPage(ChiamataBrowserPageViewModel viewModel) : this()
        {
            if (!viewModel.ShowToolbarButtons)
            {
                ToolbarItems.Remove(toolbarCreateNew);
                ToolbarItems.Remove(toolBarPrint);
            }
            // The field keeps the view model for SelectedItem_Tapped.
            BindingContext = this.viewModel = viewModel;
        }

        private void SelectedItem_Tapped(object sender, EventArgs e)
        {
            var item = (TapGestureRecognizer)((Grid)sender).GestureRecognizers[0];
            if(item != null)
            {
                // The row's CommandParameter carries its item; anything that is not a
                // ChiamataViewModel leaves the selection unchanged.
                ChiamataViewModel chiamata = item.CommandParameter as BriraRa.Forms.ViewModels.ChiamataViewModel;
                if (chiamata != null)
                {
                    viewModel.SelectedItem = chiamata;
                }
            }
        }

    }
}
