/*
 * Runs a customer list page whose Content switches between a customer list pane and a documents
 * pane, following the view model's SelectedPane property. When the pane changes,
 * ViewModel_PropertyChanged swaps the Content view, updates the toolbar items to match and runs
 * that pane's search. A separate handler on the list pane's view model swaps toolbar items when
 * the map is shown or hidden. The "Nuovo" toolbar item opens a modal page for a new customer or
 * lead, saves the record through a repository on Confirm, and adds it to the current search
 * results.
 */
using One.Forms;
using BriraRa.Constants;
using BriraRa.Entities;
using BriraRa.Forms.ViewModels;
using BriraRa.Forms.Views;
using BriraRa.Repositories;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomerListPage : ContentPage
    {
        #region Private Fields

        /// <summary>
        /// Set in the constructor before any command or handler that reads it, and also used as the
        /// page's BindingContext, so child panes bind to its sub view models by property name.
        /// </summary>
        private CustomerListPageViewModel viewModel;

        /// <summary>
        /// Created in the constructor but added to the toolbar only while the map is visible.
        /// </summary>
        private ToolbarItem toolbarItemChangeMapType;
        /// <summary>
        /// Stays null unless the user may create customers or contacts, so every add of this item
        /// is guarded by that same check.
        /// </summary>
        private ToolbarItem toolbarNewCustomerOrContact;
        private ToolbarItem toolbarItemShowHideMap;

        #endregion Private Fields

        #region Public Constructors

        public CustomerListPage()
        {
            InitializeComponent();

            // Sets the back button title that pages pushed on top of this one show.
            NavigationPage.SetBackButtonTitle(this, "Clienti");

            if (App.Current.IsWindows)
                Padding = new Thickness(0, 2, 0, 2);
            else
                Padding = new Thickness(0, 0, 0, 2);

            this.toolbarItemShowHideMap = new ToolbarItem()
            {
                IconImageSource = "ToolbarMap",
                Text = "Mappa"
            };

            // The view model must exist before the handlers below are attached and before
            // SetCustomerListPaneVisible binds to its sub view models.
            this.BindingContext = this.viewModel = new CustomerListPageViewModel(this.Navigation);
            this.viewModel.PropertyChanged += ViewModel_PropertyChanged;

            this.toolbarItemShowHideMap.IconImageSource = "Globe.png";
            this.toolbarItemShowHideMap.Command = new Command(async () =>
            {
                try
                {
                    // Is null while the documents pane is shown, because Content then holds a
                    // different view type.
                    var content = this.Content as CustomerListPaneView;

                    await content?.ToggleMap();
                }
                catch (Exception ex)
                {
                    App.Current.Messages.Error(ex);
                }
            });

            this.toolbarItemChangeMapType = new ToolbarItem
            {
                Text = "Cambia tipo di mappa",
            };
            this.toolbarItemChangeMapType.IconImageSource = "Globe.png";
            this.toolbarItemChangeMapType.Command = new Command(async () =>
            {
                try
                {
                    var customers = Content as CustomerListPaneView;

                    // Does nothing while the documents pane is shown or a search is running.
                    if (customers == null || this.viewModel.IsBusy)
                        return;

                    // Dismissing the sheet returns a value that matches no case, so the map type
                    // stays as it was.
                    var r = await DisplayActionSheet("Cambia tipo di mappa", null, null, "Stradale", "Satellite", "Ibrida");

                    switch (r)
                    {
                        case "Stradale":
                            customers.MapType = MapType.Road;
                            break;

                        case "Satellite":
                            customers.MapType = MapType.Satellite;
                            break;

                        case "Ibrida":
                            customers.MapType = MapType.Hybrid;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    App.Current.Messages.Error(ex);
                }
            });

            // Without document rights the pane toggle is removed, so the documents pane can't be
            // reached from the toolbar.
            if (!App.Current.CanEmitDocuments)
                this.ToolbarItems.Remove(toolbarItemToogleDocSuspended);

            if (App.Current.CanCreateCustomers || App.Current.CanCreateContacts)
            {
                this.toolbarNewCustomerOrContact = new ToolbarItem
                {
                    Text = "Nuovo",
                    IconImageSource = "AddCustomer.png",
                };
                this.toolbarNewCustomerOrContact.Clicked += async (s, e) =>
                {
                    try
                    {
                        string tipo;
                        // With both rights the user picks the type; with only one right that type
                        // is chosen without asking.
                        if (App.Current.CanCreateCustomers && App.Current.CanCreateContacts)
                        {
                            var r = await this.DisplayActionSheet("Nuovo", "Annulla", null, "Cliente", "Lead");
                            // Lowercasing maps "Cliente" to "cliente" and "Lead" to "lead";
                            // choosing "Annulla" gives "annulla", which opens no page.
                            tipo = r?.ToLower();
                        }
                        else if (App.Current.CanCreateCustomers)
                        {
                            tipo = "cliente";
                        }
                        else if (App.Current.CanCreateContacts)
                        {
                            tipo = "lead";
                        }
                        else
                        {
                            tipo = "";
                        }

                        // Any non-empty choice, "annulla" included, cancels the running customer
                        // search before a page opens.
                        if (!string.IsNullOrEmpty(tipo))
                        {
                            this.viewModel.CustomerListPaneViewModel.CancelSearch();
                        }

                        if (tipo == "cliente")
                        {
                            // The new customer gets a temporary key for the current company, plus
                            // the default payment, price list and channel codes from the options
                            // and the agent code from the current profile.
                            var anag = new Anag(AnagKey.CreateNewTempKey(App.Current.One.CodAz))
                            {
                                CodPag = App.Current.Options.CodPagDefault,
                                CodList = App.Current.Options.CodLisDefault,
                                CodAge = App.Current.CurrentProfile.CodAge,
                                CodCanComm = App.Current.Options.CodCanCommDefault,
                            };

                            var anagViewModel = new CustomerPageViewModel(this.Navigation, anag);

                            var page = new CustomerPage(anagViewModel, allowEdit: true);
                            page.Cancel += async (ps, pe) =>
                            {
                                try
                                {
                                    await page.Navigation.PopModalAsync();
                                }
                                catch (Exception ex)
                                {
                                    App.Current.Messages.Error(ex);
                                }
                            };
                            page.Confirm += async (ps, pe) =>
                            {
                                try
                                {
                                    var content = this.Content as CustomerListPaneView;

                                    // The record is created before the modal closes, so a failed
                                    // create leaves the page open and shows the error.
                                    new AnagRepository(App.Current.One).Create(page.ViewModel.Anag);
                                    // The added result becomes the selected item and is then
                                    // scrolled into view, if the list pane is still the Content.
                                    var newItem = this.viewModel.CustomerListPaneViewModel.SelectedItem = this.viewModel.CustomerListPaneViewModel.AddCustomerToSearchResults(page.ViewModel.Anag);
                                    content?.ScrollTo(newItem);

                                    await page.Navigation.PopModalAsync();
                                }
                                catch (Exception ex)
                                {
                                    App.Current.Messages.Error(ex);
                                }
                            };

                            var navigationPage = new NavigationPage(page);

                            // On Windows the modal navigation bar gets a fixed height and colours;
                            // other platforms keep their default look.
                            if (App.Current.IsWindows)
                            {
                                navigationPage.HeightRequest = 22;
                                navigationPage.BarTextColor = Color.White;
                                navigationPage.BarBackgroundColor = Color.FromRgb(0, 120, 215);
                            }

                            await this.Navigation.PushModalAsync(navigationPage);
                        }
                        else if (tipo == "lead")
                        {
                            var contactKey = ContattoKey.CreateNewTempKey(App.Current.One.CodAz);
                            var contatto = new Contatto(contactKey)
                            {
                                Tipo = TipiContatto.Mobile.GetDbCod(),
                                CodAge = App.Current.CurrentProfile.CodAge
                            };

                            var contactViewModel = new ContactPageViewModel(this.Navigation, contatto)
                            {
                                IsEditable = true,
                                IsFullyEditable = !contatto.Exists
                            };

                            var page = new ContactInfoPage(contactViewModel);

                            page.Cancel += async (ps, pe) =>
                            {
                                try
                                {
                                    await page.Navigation.PopModalAsync();
                                }
                                catch (Exception ex)
                                {
                                    App.Current.Messages.Error(ex);
                                }
                            };
                            page.Confirm += async (ps, pe) =>
                            {
                                try
                                {
                                    new ContattiRepository(App.Current.One).Create(contatto);

                                    // The new lead is added to the results only when the current
                                    // search includes leads; otherwise it is saved but not listed.
                                    if (this.viewModel.CustomerListPaneViewModel.SearchOptions.IncludiLeads)
                                    {
                                        var newItem = this.viewModel.CustomerListPaneViewModel.SelectedItem = this.viewModel.CustomerListPaneViewModel.AddContattoToSearchResults(contatto);
                                        (Content as CustomerListPaneView)?.ScrollTo(newItem);
                                    }

                                    await page.Navigation.PopModalAsync();
                                }
                                catch (Exception ex)
                                {
                                    App.Current.Messages.Error(ex);
                                }
                            };

                            var navigationPage = new NavigationPage(page);

                            if (App.Current.IsWindows)
                            {
                                navigationPage.HeightRequest = 22;
                                navigationPage.BarTextColor = Color.White;
                                navigationPage.BarBackgroundColor = Color.FromRgb(0, 120, 215);
                            }

                            await this.Navigation.PushModalAsync(navigationPage);
                        }
                    }
                    catch (Exception ex)
                    {
                        App.Current.Messages.Error(ex);
                    }
                };
            }

            // Loads data only on the first appearance, for whichever pane is selected at that
            // time; later appearances don't search again.
            this.OnFirstAppearing(async (page) =>
            {
                try
                {
                    switch (this.viewModel.SelectedPane)
                    {
                        case CustomerListPagePanes.CustomerList:
                            await RefreshCustomers();
                            break;

                        case CustomerListPagePanes.CustomerDocuments:
                            await RefreshDocuments();
                            break;
                    }
                }
                catch (Exception ex)
                {
                    App.Current.Messages.Error(ex);
                }
            });

            // Attached here for the list pane shown first; the pane-change handler detaches it
            // before attaching it again, so it is never attached twice.
            this.viewModel.CustomerListPaneViewModel.PropertyChanged += CustomerListPaneViewModel_PropertyChanged;
            // With false this call changes nothing, because SetDocumentsPaneVisible acts only when
            // it is true; the list pane below sets Content.
            SetDocumentsPaneVisible(false);
            SetCustomerListPaneVisible(true);
        }

        #endregion Public Constructors

        #region Private Methods

        private async Task RefreshDocuments()
        {
            // Runs the documents search command on a worker thread with the list pane's search
            // options, so both panes search with the same filters.
            await Task.Run(() => this.viewModel?.CustomerListDocumentsPaneViewModel?.SearchCommand?.Execute(this.viewModel.CustomerListPaneViewModel.SearchOptions));
        }

        private async Task RefreshCustomers()
        {
            // Runs the customer search command on a worker thread; each null-conditional step
            // makes the call do nothing if a view model or command is missing.
            await Task.Run(() => this.viewModel?.CustomerListPaneViewModel?.SearchCommand?.Execute(this.viewModel.CustomerListPaneViewModel.SearchOptions));
        }

        /// <summary>
        /// An async void event handler, so every exception is caught here; an error that escaped
        /// would not return to the code that raised the event.
        /// </summary>
        private async void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(this.viewModel.SelectedPane))
                {
                    switch (this.viewModel.SelectedPane)
                    {
                        case CustomerListPagePanes.CustomerList:
                            // Detaching first keeps the handler to a single subscription, however
                            // often the user returns to the list pane.
                            this.viewModel.CustomerListPaneViewModel.PropertyChanged -= CustomerListPaneViewModel_PropertyChanged;
                            this.viewModel.CustomerListPaneViewModel.PropertyChanged += CustomerListPaneViewModel_PropertyChanged;

                            // Hide comes before show, so the documents pane's toolbar items are
                            // removed before the list pane's items are added.
                            this.SetDocumentsPaneVisible(false);
                            this.SetCustomerListPaneVisible(true);
                            await RefreshCustomers();

                            // The half-second wait lets the new list view load before the search
                            // box takes focus, which happens only on desktop and on the main
                            // thread.
                            await Task.Delay(500);
                            if (Device.Idiom == TargetIdiom.Desktop)
                            {
                                App.Current.InvokeOnMainThread(() => (Content as CustomerListPaneView)?.FocusSearch());
                            }

                            break;

                        case CustomerListPagePanes.CustomerDocuments:
                            this.SetCustomerListPaneVisible(false);
                            this.SetDocumentsPaneVisible(true);
                            await RefreshDocuments();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                App.Current.Messages.Error(ex);
            }
        }

        /// <summary>
        /// Showing builds a new CustomerListPaneView on each call, so view state such as scroll
        /// position does not carry over between pane switches.
        /// </summary>
        private void SetCustomerListPaneVisible(bool isVisible)
        {
            if (isVisible)
            {
                this.toolbarItemToogleDocSuspended.IconImageSource = "ToolbarDocumentSuspend.png";
                this.toolbarItemToogleDocSuspended.Text = "Documenti Sospesi";

                // Inserted at index 0 so "Nuovo" is the first toolbar item.
                if (App.Current.CanCreateCustomers || App.Current.CanCreateContacts)
                    this.ToolbarItems.Insert(0, this.toolbarNewCustomerOrContact);

                // The map toggle is never added on Windows, so the map is only reached from other
                // platforms.
                if (!App.Current.IsWindows)
                    this.ToolbarItems.Add(this.toolbarItemShowHideMap);

                var content = new CustomerListPaneView();
                // The binding path is the property name, resolved against the page's
                // BindingContext, which is the page view model.
                content.SetBinding(BindingContextProperty, nameof(this.viewModel.CustomerListPaneViewModel));
                this.Content = content;
            }
            else
            {
                // Removing an item that is not in the toolbar has no effect, so the
                // change-map-type item can be removed whether or not the map was open.
                if (App.Current.CanCreateCustomers || App.Current.CanCreateContacts)
                    this.ToolbarItems.Remove(this.toolbarNewCustomerOrContact);

                this.ToolbarItems.Remove(this.toolbarItemChangeMapType);

                if (!App.Current.IsWindows)
                    this.ToolbarItems.Remove(this.toolbarItemShowHideMap);
            }
        }

        /// <summary>
        /// Only the show case does anything; the documents view is replaced when the list pane sets
        /// Content.
        /// </summary>
        private void SetDocumentsPaneVisible(bool isVisible)
        {
            if (isVisible)
            {
                this.toolbarItemToogleDocSuspended.IconImageSource = "ToolbarCustomers.png";
                this.toolbarItemToogleDocSuspended.Text = "Clienti";

                // With the CRM module licensed, the toggle label becomes "Clienti & Leads".
                if (App.Current.HasModuleLicensed(LicenseModules.Crm))
                    this.toolbarItemToogleDocSuspended.Text += " & Leads";

                var content = new CustomerListDocumentPaneView();
                content.SetBinding(BindingContextProperty, nameof(this.viewModel.CustomerListDocumentsPaneViewModel));
                this.Content = content;
            }
        }

        /// <summary>
        /// While the map is visible, "Nuovo" gives way to the change-map-type item at the front of
        /// the toolbar, and the map toggle's label changes to "Nascondi Mappa".
        /// </summary>
        private void CustomerListPaneViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(this.viewModel.CustomerListPaneViewModel.IsMapVisible))
            {
                if (this.viewModel.CustomerListPaneViewModel.IsMapVisible)
                {
                    this.ToolbarItems.Remove(this.toolbarNewCustomerOrContact);
                    this.ToolbarItems.Insert(0, this.toolbarItemChangeMapType);
                    this.toolbarItemShowHideMap.Text = "Nascondi Mappa";
                }
                else
                {
                    this.ToolbarItems.Remove(this.toolbarItemChangeMapType);

                    // On hide, "Nuovo" comes back only if the agent's PrivGeAnagra privilege is
                    // non-zero.
                    if (App.Current.CurrentProfile.TbAgente.PrivGeAnagra != 0)
                        this.ToolbarItems.Insert(0, this.toolbarNewCustomerOrContact);

                    this.toolbarItemShowHideMap.Text = "Mappa";
                }
            }
        }

        /// <summary>
        /// Passes the page's appearing and disappearing to the list view; nothing is passed on
        /// while the documents pane is shown.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            (this.Content as CustomerListPaneView)?.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            (this.Content as CustomerListPaneView)?.OnDisappearing();
        }

        /// <summary>
        /// Only flips SelectedPane; ViewModel_PropertyChanged then swaps the Content view, updates
        /// the toolbar and runs the search.
        /// </summary>
        private void ToolbarItemToggleDocSuspended_Clicked(object sender, EventArgs e)
        {
            if (this.viewModel.SelectedPane == CustomerListPagePanes.CustomerList)
                this.viewModel.SelectedPane = CustomerListPagePanes.CustomerDocuments;
            else
                this.viewModel.SelectedPane = CustomerListPagePanes.CustomerList;
        }

        /// <summary>
        /// On the documents pane, back returns to the customer list and the press is consumed; on
        /// the list pane the default back handling applies.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (this.viewModel != null && this.viewModel.SelectedPane == CustomerListPagePanes.CustomerDocuments)
            {
                this.viewModel.SelectedPane = CustomerListPagePanes.CustomerList;
                return true;
            }

            return base.OnBackButtonPressed();
        }

        #endregion Private Methods
    }
}
