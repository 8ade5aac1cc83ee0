/*
 * Builds a tabbed detail screen for one Anag record, adding tabs and toolbar commands according to
 * what the running application permits. The customer tab is always first; CRM, documents, Chiamate
 * and Attrezzatura tabs depend on licences, permissions or available data. When a CRM tab exists,
 * it is loaded on first appearance and refreshed from data-change messages. OnAppearing subscribes
 * to those messages and OnDisappearing drops the subscription, so refreshes happen only while the
 * page is visible. Confirming a customer edit rebuilds the first tab from the edited record.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using One.Forms;
using BriraRa.Entities;
using BriraRa.Forms.ViewModels;
using BriraRa.Forms.Commands;
using TabbedPage = Xamarin.Forms.TabbedPage;
using BriraRa.Constants;
using BriraRa.Messaging;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BriraRa.Forms {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomerDetailsPage : TabbedPage {
        private Action<object> crmRefresh;
        private bool hasAppeared;

        /// <summary>
        /// Shared setup for the public constructor. Swipe paging is turned off on Android, so tabs
        /// change only through the tab bar.
        /// </summary>
        private CustomerDetailsPage() {
            InitializeComponent();
            Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, "Indietro");
            this.On<Xamarin.Forms.PlatformConfiguration.Android>().SetIsSwipePagingEnabled(false);
        }

        public CustomerDetailsPage(Anag anag)
            : this() {
            BindingContext = anag;
            var customer = new CustomerPageViewModel(Navigation, anag);
            Children.Add(new CustomerPage(customer, false));

            // The CRM tab needs both the licensed module and an existing lead. Otherwise
            // crmRefresh stays null and OnAppearing skips the subscription entirely.
            if(Application.Current.HasModuleLicensed(LicenseModules.Crm) && anag.Lead.Exists) {
                var viewModel = new CrmEventListPageViewModel(Navigation);
                Children.Add(new CrmEventListPage(viewModel));
                // Refreshes the CRM tab whenever the activity data changes. The subscription is
                // tied to this page as subscriber and is held only while the page is shown.
                crmRefresh = async (sender) =>
                {
                    await UpdateView(viewModel, anag.Lead.Key);
                };
                // The initial load runs here. OnAppearing does not call crmRefresh on the first
                // show because hasAppeared is still false, so the events are not loaded twice.
                this.OnFirstAppearing(async (sender) => {
                    await UpdateView(viewModel, anag.Lead.Key);
                });
            }

            if(Application.Current.CanEmitDocuments) {
                var documentsViewModel = new DocumentBrowserViewModel(Navigation, anag);
                Children.Add(DocumentPage.CreateSelectDocumentPage(Navigation, documentsViewModel, "Documenti"));
            }

            Children.Add(new ScadenSummaryPage(anag));

            var statisticPage = new StatisticPage() { BindingContext = customer.StatisticPageViewModel };
            Children.Add(statisticPage);
            // This stays null when Chiamate cannot be edited and is passed on as null to the
            // new-document command below.
            ChiamataBrowserPageViewModel chiamateViewModel = null;
            if (Application.Current.CanEditChiam) {
                chiamateViewModel = new ChiamataBrowserPageViewModel(Navigation, true, anag);
                Children.Add(ChiamataBrowserPage.CreateSelectChiamataPage(Navigation, chiamateViewModel, "Chiamate"));
            }

            if (Application.Current.CanEmitDocuments) {
                toolbarItemNewDocument.Command = new CreateAndEditDocumentCommand(Navigation, true, chiamateViewModel);
                toolbarItemNewDocument.CommandParameter = anag;
            }
            else {
                // Toolbar items come from the XAML. Those the user may not use are removed rather
                // than left without a command.
                this.ToolbarItems.Remove(toolbarItemNewDocument);
            }

            if(Application.Current.CanEditCustomers) {
                var cmd = new CreateAndEditCustomerCommand(Navigation, customer);
                cmd.Confirmed += CreateAndEditCustomerCommand_Confirmed;
                toolbarItemEditCustomer.Command = cmd;
            }
            else {
                this.ToolbarItems.Remove(toolbarItemEditCustomer);
            }

            // The view model is always built so it can report HasAttrezzatura; the tab is added
            // only when that is true.
            var invtVM = new AttrezzaturaBrowserPageViewModel(Navigation, anag);
            if (invtVM.HasAttrezzatura) {
                Children.Add(AttrezzaturaBrowserPage.CreateSelectAttrezzaturaPage(Navigation, invtVM));
            }
        }

        protected override void OnAppearing() {
            base.OnAppearing();
            if (crmRefresh != null) {
                MessagingCenter.Subscribe<object>(this, DataChangedMessage.AttivDataChangedMessage, crmRefresh);
                // Changes made while the page was hidden are picked up when it shows again.
                if (hasAppeared)
                    crmRefresh(this);
            }
            // Set after the check above, so only later appearances trigger the catch-up refresh.
            hasAppeared = true;
        }

        protected override void OnDisappearing() {
            base.OnDisappearing();
            // Pairs with the Subscribe in OnAppearing, keyed on this page as subscriber.
            MessagingCenter.Unsubscribe<object>(this, DataChangedMessage.AttivDataChangedMessage);
        }

        private void CreateAndEditCustomerCommand_Confirmed(object sender, Anag e) {
            var customer = new CustomerPageViewModel(Navigation, e);
            // Index 0 is the customer tab added first in the constructor. It is replaced with a
            // page built from the edited Anag passed in e.
            Children[0] = new CustomerPage(customer, false);
        }

        private async Task UpdateView(CrmEventListPageViewModel viewModel, ContattoKey contattoKey) {
            try {
                // Loads events from one year before the current time up to now for the given lead
                // key.
                await viewModel.UpdateView(DateTime.Now.AddYears(-1),DateTime.Now,contattoKey);
            }
            catch(Exception e) {
                // Errors are reported through the application's messages instead of escaping the
                // async delegates that call this method.
                Application.Current.Messages.Error(e, null);
            }
        }
    }
}
