/*
 * Lists a customer's shipping destinations and runs the view model's search once, on first
 * appearance. Agents with a nonzero PrivGeAnagra also get a toolbar button that opens a modal
 * ShippingAddressPage for a new destination. Confirming saves it through AnagDestRepository, adds
 * it to the results and scrolls to it. Selecting a row runs OpenInfoCommand, then clears the
 * selection. Errors are shown through Application.Current.Messages rather than thrown.
 */
using System;

using One.Forms;

using BriraRa.Forms.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShippingAddressListPage : ContentPage
    {
        // DATA
        private ShippingAddressListViewModel viewModel;

        private ToolbarItem toolbarItemNewAddress;

        // FEATURES
        private static bool isPortrait(Page p)
        {
            // A square page counts as not portrait.
            return p.Width < p.Height;
        }

        // CONSTRUCTOR
        public ShippingAddressListPage(BriraRa.Entities.Anag anag)
        {
            this.InitializeComponent();
            #region screen layout
            NavigationPage.SetBackButtonTitle(this, "Destinazioni");
            #endregion screen layout

            #region events
            this.listViewShippngAddress.ItemTapped += ListViewTapped;
            #endregion events

            #region data
            // The field and BindingContext hold one instance, so results added by the toolbar
            // handler appear in the bound list.
            this.BindingContext = this.viewModel = new ViewModels.ShippingAddressListViewModel(this.Navigation, anag);

            this.OnFirstAppearing(page =>
            {
                try
                {
                    // A failing search is reported as an error message instead of escaping the
                    // callback.
                    this.viewModel?.SearchCommand?.Execute(this.viewModel.SearchOptions);
                }
                catch (Exception ex)
                {
                    Application.Current.Messages.Error(ex);
                }
            });
            #endregion data

            #region commands
            // The add button exists only for agents whose PrivGeAnagra is not 0; without it the
            // page is read-only.
            if (Application.Current.CurrentProfile.TbAgente.PrivGeAnagra != 0)
            {
                this.toolbarItemNewAddress = new ToolbarItem
                {
                    Text = "Nuova",
                    IconImageSource = (FileImageSource)"AddCustomer.png"
                };
                this.toolbarItemNewAddress.Clicked += (s, e) =>
                {
                    // The temporary key uses the current company code and this customer's Tipo and
                    // Cod, so the new destination belongs to the passed anag.
                    var newAnagDestKey = BriraRa.Entities.AnagDestKey.CreateNewTempKey(
                        Application.Current.One.CodAz,
                        anag.Key.Tipo,
                        anag.Key.Cod);

                    var anagDest = new BriraRa.Entities.AnagDest(newAnagDestKey)
                    {
                        CodAge = Application.Current.CurrentProfile.CodAge
                    };

                    var page = new ShippingAddressPage(anagDest, allowEdit: true);

                    page.Cancel += (ps, pe) =>
                    {
                        // Cancel closes the modal without saving; the new AnagDest is dropped.
                        page.Navigation.PopModalAsync();
                    };
                    page.Confirm += (ps, pe) =>
                    {
                        // Create runs first, so if it throws, the list is left unchanged and the
                        // modal stays open with the error shown.
                        try
                        {
                            (new Repositories.AnagDestRepository(Application.Current.One)).Create(anagDest);

                            var shippingViewModel = this.viewModel.AddShippingsToSearchResults(anagDest);
                            this.listViewShippngAddress.ScrollTo(shippingViewModel, ScrollToPosition.Center, animated: true);

                            page.Navigation.PopModalAsync();
                        }
                        catch (Exception ex)
                        {
                            Application.Current.Messages.Error(ex);
                        }
                    };
                    // Wrapping in a NavigationPage gives the modal page its own navigation bar.
                    this.Navigation.PushModalAsync(new NavigationPage(page));
                };
                // Index 0 puts the button ahead of any other toolbar items.
                this.ToolbarItems.Insert(0, toolbarItemNewAddress);
            }
            #endregion commands
        }

        private void ListViewTapped(object sender, ItemTappedEventArgs e)
        {
            var lv = sender as ListView;
            if (lv == null)
            {
                return;
            }
            // Clearing the selection on every tap lets the same row be picked again.
            lv.SelectedItem = null;
        }

        private void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
            {
                return;
            }
            try
            {
                // A bound item of another type throws here, and the catch below reports it.
                ViewModels.ShippingAddressViewModel selectedItem = (ViewModels.ShippingAddressViewModel)e.SelectedItem;

                // Comparing with true treats a null view model or command as "cannot execute".
                if (this.viewModel?.OpenInfoCommand?.CanExecute(selectedItem.AnagDest) == true)
                {
                    this.viewModel?.OpenInfoCommand.Execute(selectedItem.AnagDest);
                }
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
            finally
            {
                // Clearing the selection raises this handler again with a null item, which the
                // early return above ignores.
                ListView listView = (ListView)sender;
                listView.SelectedItem = null;
            }
        }
    }
}
