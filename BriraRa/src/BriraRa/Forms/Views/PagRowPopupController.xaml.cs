/*
 * Shows a popup page whose bindings resolve against a view model the constructor builds from a
 * list view model and one row's view model.
 */
using BriraRa.Forms.ViewModels;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PagRowPopupController : PopupPage
    {
        public PagRowPopupController(ScadenListViewModel scadenListViewModel, ScadenViewModel scadenViewModel)
        {
            InitializeComponent();
            // Only the row view model is checked for null, and the list view model is passed on as
            // given.
            if (scadenViewModel == null)
            {
                throw new ArgumentNullException("scaden");
            }

            PagRowPopupControllerViewModel pr = new PagRowPopupControllerViewModel(scadenListViewModel, scadenViewModel);
            BindingContext = pr;
        }
    }
}
