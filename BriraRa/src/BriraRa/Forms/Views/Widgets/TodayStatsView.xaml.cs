/*
 * Shows today's document statistics in a widget whose view model is also its binding context, and
 * keeps them current through messages. Setup subscribes to the container's events and to
 * application messages, and Cleanup undoes those same subscriptions, so the two calls must be
 * paired. Sync start and document create, update or delete only mark the data stale through
 * shouldUpdateView. A sync end, or an Appearing message from a visible container while the data is
 * stale, reloads it. Tapping a counter opens a related page, but only when that counter is above
 * zero.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using One.Common.Constants;
using BriraRa.Forms.ViewModels;
using BriraRa.Messaging;
using One.UI;

namespace BriraRa.Forms.Views.Widgets
{
    public partial class TodayStatsView : ContentView, IWidget
    {
        TodayStatsViewModel viewModel;

        /// <summary>
        /// Starts true, so the first Appearing loads data even if no message has arrived yet.
        /// </summary>
        bool shouldUpdateView = true;

        public TodayStatsView()
        {
            InitializeComponent();

            BindingContext = viewModel = new TodayStatsViewModel();
        }

        #region IWidget implementation

        public void Setup(IWidgetContainer container)
        {
            container.ContainerMessage += Container_ContainerMessage;

            // Messaggio inviato all'inizio del DoSync

            MessagingCenter.Subscribe<Application>(this, new SyncStartMessage(), (sender) =>
            {
                shouldUpdateView = true;
            });

            // Messaggio inviato alla fine del DoSync

            MessagingCenter.Subscribe<Application>(this, new SyncEndMessage(), async (sender) =>
            {
                try
                {
                    await UpdateData();

                    shouldUpdateView = false;
                }
                catch
                {
                }
            });

            // Messaggi inviati al salvataggio, alla modifica o
            // all'eliminazione di un documento

            MessagingCenter.Subscribe<Application>(this, new DocumentCreatedMessage(), (sender) =>
            {
                shouldUpdateView = true;
            });

            MessagingCenter.Subscribe<Application>(this, new DocumentUpdatedMessage(), (sender) =>
            {
                shouldUpdateView = true;
            });

            MessagingCenter.Subscribe<Application>(this, new DocumentDeletedMessage(), (sender) =>
            {
                shouldUpdateView = true;
            });

            // Forza popolamento dati se la vista è stata caricata in un momento
            // in cui non erano ancora disponibili

            _ = Task.Run(async () =>
            {
                // Runs on a thread-pool thread, so the first load does not wait for an Appearing
                // message.
                await UpdateData();
            });
        }

        public void Cleanup(IWidgetContainer container)
        {
            container.ContainerMessage -= Container_ContainerMessage;

            MessagingCenter.Unsubscribe<Application>(this, new SyncStartMessage());
            MessagingCenter.Unsubscribe<Application>(this, new SyncEndMessage());

            MessagingCenter.Unsubscribe<Application>(this, new DocumentCreatedMessage());
            MessagingCenter.Unsubscribe<Application>(this, new DocumentUpdatedMessage());
            MessagingCenter.Unsubscribe<Application>(this, new DocumentDeletedMessage());
        }

        #endregion

        /// <summary>
        /// This is an async void event handler, so exceptions cannot reach the caller; UpdateData
        /// catches and reports its own errors.
        /// </summary>
        async void Container_ContainerMessage(object sender, ContainerMessageEventArgs e)
        {
            if (e.Message == "Appearing")
            {
                var container = sender as IWidgetContainer;

                // The `as` cast yields null when the sender is not a container, and that case is
                // skipped. Hidden containers and fresh data also skip the reload.
                if (container != null && container.IsVisible && shouldUpdateView)
                {
                    await UpdateData();
                }
            }
        }

        void TapGestureRecognizerDocEmessi_Tapped(object sender, System.EventArgs e)
        {
            // A count of zero leaves the tap with no effect, because there is nothing to list.
            if (viewModel.Stats.DocEmessi > 0)
            {
                var dailyStatsPage = new DailyStatsPage();

                MessagingCenter.Send(App.Current, new PageOpenRequestMessage(), new PageOpenRequestArgs(dailyStatsPage));
            }
        }

        void TapGestureRecognizerDocSospesi_Tapped(object sender, System.EventArgs e)
        {
            if (viewModel.Stats.DocSospesi > 0)
            {
                var customerListPage = new CustomerListPage();

                // The documents pane is preselected only when the page's binding context is that
                // view model type; otherwise the page opens on its default pane.
                if (customerListPage.BindingContext is CustomerListPageViewModel customerListPageViewModel)
                {
                    customerListPageViewModel.SelectedPane = CustomerListPagePanes.CustomerDocuments;
                }

                MessagingCenter.Send(App.Current, new PageOpenRequestMessage(), new PageOpenRequestArgs(customerListPage));
            }
        }

        void TapGestureRecognizerDocDaInviare_Tapped(object sender, System.EventArgs e)
        {
            if (viewModel.Stats.DocDaInviare > 0)
            {
                // Opens the connections page in send-and-receive mode, so the pending documents
                // can be sent.
                var connectionsPage = new ConnectionsPage(SynchronizeMode.SendAndReceive);

                MessagingCenter.Send(App.Current, new PageOpenRequestMessage(), new PageOpenRequestArgs(connectionsPage));
            }
        }

        async Task UpdateData()
        {
            try
            {
                await viewModel.Update();
                    
                // The flag is cleared only after a successful update, so a failed load is retried
                // on the next Appearing.
                shouldUpdateView = false;
            }
            catch (Exception exception)
            {
                // Errors are reported rather than rethrown, because callers include an async void
                // handler and a fire-and-forget task.
                Application.Current.Messages.Error(exception);
            }
        }
    }
}
