/*
 * Builds the application shell: a MasterDetailPage whose master is a menu page hosting
 * MainMenuView and whose detail is a NavigationPage rooted at MainPage. Menu selections and
 * PageOpenRequest messages both end in ActivatePage, which pushes onto the detail navigation stack
 * or opens a modal. The static appContentPage and appHomePage back the static Navigation and
 * CurrentPage properties, so those can be used only after the constructor has created them.
 * Process-wide exception hooks log crashes, and a failure during construction replaces the main
 * page with a crash page.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using BriraRa.Common.UI;
using BriraRa.Entities;
using BriraRa.Forms.Platform;
using BriraRa.Forms.ViewModels;
using BriraRa.Forms.Views;
using BriraRa.Messaging;
using SkiaSharp.Views.Forms;
using Syncfusion.SfChart.XForms;
using Syncfusion.SfSchedule.XForms;
using LorleTec.Core.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.WindowsSpecific;
using One;
using One.Core;
using One.Core.Data;
using One.Forms;
using One.Forms.Platform;
using Rg.Plugins.Popup.Extensions;
using MasterDetailPage = Xamarin.Forms.MasterDetailPage;
using MenuItem = BriraRa.Common.UI.MenuItem;
using Page = Xamarin.Forms.Page;

namespace BriraRa.Forms
{
    public partial class App : Application
    {
        /// <summary>
        /// Set once by the constructor; reading Navigation or CurrentPage before that dereferences
        /// null.
        /// </summary>
        private static NavigationPage appContentPage;
        private static Page appHomePage;
        private ContentPage appMenuPage;
        private MainMenuView menuView;
        /// <summary>
        /// Updated by the home page's SizeChanged handler, not by the main MasterDetailPage.
        /// </summary>
        private bool isLandscape;

        #region Static Properties
        public static INavigation Navigation => appContentPage.Navigation;
        public static Page CurrentPage => appContentPage.CurrentPage;
        /// <summary>
        /// Riferimento tipizzato all'applicazione corrente.
        /// </summary>
        public static new App Current => (App) OneApp.Current;
        #endregion

        #region Public Properties
        public MainMenuView MainMenu => menuView;
        public bool IsLandscape
        {
            get
            {
                return isLandscape;
            }
            private set
            {
                isLandscape = value;
            }
        }
        #endregion        

        #region Public Methods

        /// <summary>
        /// With a document that has TbMagsAnag entries, collects the entries whose CodDest matches
        /// doc.CodDest case-insensitively, falls back to entries with no CodDest when nothing
        /// matched, and finally puts TbAgente.CodMag first. Without a document or entries, the
        /// comma-separated ShowDispCodMags option is split instead, so "A,,B" gives ["A","B"] and a
        /// null option gives an empty array. No de-duplication is done.
        /// </summary>
        public string[] GetDispCodMags(Documento doc = null)
        {
            List<string> result = new List<string>();

            if (doc?.TbMagsAnag != null && doc.TbMagsAnag.Count > 0)
            {
                if (!string.IsNullOrEmpty(doc.CodDest))
                {
                    // A null CodDest on an entry is compared as the text "null", so it can only
                    // match a document whose CodDest is that text in any case.
                    result.AddRange(doc.TbMagsAnag.Where(tbMag => string.Compare(tbMag.CodDest ?? "null", doc?.CodDest, true) == 0).Select(tbMag => tbMag.Key.Cod.ToString()));
                }

                if (result.Count == 0)
                {
                    // Reached also when doc.CodDest is empty, since the matching step is then
                    // skipped.
                    result.AddRange(doc.TbMagsAnag.Where(tbMag => (tbMag.CodDest ?? "") == "").Select(tbMag => tbMag.Key.Cod.ToString()));
                }

                result.Insert(0, doc?.TbAgente.CodMag.ToString());
            }
            else
            {
                result.AddRange((Application.Current.Options.ShowDispCodMags ?? "").Split(",", StringSplitOptions.RemoveEmptyEntries));
            }

            return result.ToArray();
        }

        #endregion

        #region Application Lifecycle Event Handlers []

        public App(Config config)
            : base(config, new Forms.Interaction.Messages())
        {
            InitializeComponent();

            try
            {
                // Registered before any other setup so that later failures in the process reach
                // LogException or the message display.
                AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
                TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;

                StringExtensions.StringTagsProviders.Add(new StandardStringTagsProvider());
                // Only the UI culture is fixed to Italian; CurrentCulture, which drives number and
                // date parsing, is left unchanged.
                CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo("it-IT");

                // Picks how FieldMetadata sets properties: compiled lambdas on iOS, property-call
                // adapters on every other platform.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    FieldMetadata.PropertySetOptimizerFactory = FieldMetadata.CompiledLambdaAdapterFactory;
                }
                else
                {
                    FieldMetadata.PropertySetOptimizerFactory = FieldMetadata.PropertyCallAdapterFactory;
                }

                SetupFormsServices();

                appHomePage = new MainPage();
                appHomePage.SizeChanged += (sender, e) =>
                {
                    // A square page counts as portrait; for example 800x600 gives true and 600x600
                    // gives false.
                    if (sender is Page p) IsLandscape = p.Width > p.Height;
                };

                appContentPage = new NavigationPage(appHomePage);

                // Important: NavigationPage can NOT be styled with "styles.xml", it has to be STYLED HERE !!!
                if (Application.Current.IsWindows)
                {
                    appContentPage.HeightRequest = 22;
                    appContentPage.BarTextColor = Color.White;
                    appContentPage.BarBackgroundColor = Color.FromRgb(0, 120, 215);
                }

                // Swiping the menu open is turned off as soon as any page is pushed. The cast
                // relies on MainPage already being the MasterDetailPage assigned further down,
                // which holds by the time navigation can happen.
                appContentPage.Pushed += (sender, e) =>
                {
                    var p = (MasterDetailPage) MainPage;
                    if (p.IsGestureEnabled) p.IsGestureEnabled = false;
                };

                // The gesture comes back only when popping returns to the home page, not after
                // each pop.
                appContentPage.Popped += (sender, e) =>
                {
                    if (appContentPage.CurrentPage == appHomePage)
                    {
                        var p = (MasterDetailPage) MainPage;
                        if (!p.IsGestureEnabled) p.IsGestureEnabled = true;
                    }
                };

                // Create the Menu.
                menuView = new MainMenuView();
                menuView.MenuItemSelected += MenuView_MenuItemSelected;

                menuView.WidthRequest = 40;
                menuView.HorizontalOptions = LayoutOptions.FillAndExpand;
                menuView.VerticalOptions = LayoutOptions.FillAndExpand;

                // The pinned state is restored from device preferences; the pin handler writes the
                // toggled value both to the view and back to preferences, so it survives restarts.
                menuView.IsPinned = Application.Current.DevicePreferences.MenuPinned;

                menuView.PinClicked += (sender, e) =>
                {
                    var newValue = !menuView.IsPinned;
                    menuView.IsPinned = Application.Current.DevicePreferences.MenuPinned = newValue;
                };

                var layout = new StackLayout
                {
                    BackgroundColor = Color.GhostWhite,
                    Children =
                    {
                        menuView
                    }
                };

                appMenuPage = new ContentPage
                {
                    Content = layout,
                    Title = "One",
                    IconImageSource = "Home",
                    WidthRequest = 40,
                    BackgroundColor = Color.LightGray,
                };

                // iOS gets 20 units of top padding on the menu layout plus a 1-unit right edge;
                // Windows gets a 2-unit right edge, other platforms none.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    layout.Padding = new Thickness(0, 20, 0, 0);
                    appMenuPage.Padding = new Thickness(0, 0, 1, 0);
                }
                else if (Application.Current.IsWindows)
                {
                    appMenuPage.Padding = new Thickness(0, 0, 2, 0);
                }
                else
                {
                    appMenuPage.Padding = new Thickness(0, 0, 0, 0);
                }

                appMenuPage.WidthRequest = 90;

                // The menu is rebuilt only when the license modules or one of the two schema
                // versions change, since those change which entries UpdateMenu shows.
                Application.Current.DevicePreferences.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == "LicenseModules" || e.PropertyName == "SubscriberSchemaVer" ||
                        e.PropertyName == "LocalSchemaVer")
                    {
                        menuView.UpdateMenu();
                    }
                };

                // The menu stays docked beside the detail in landscape and becomes a flyout in
                // portrait.
                var mainPage = new MasterDetailPage
                {
                    Master = appMenuPage,
                    Detail = appContentPage,
                    MasterBehavior = MasterBehavior.SplitOnLandscape,
                };

                mainPage.SizeChanged += (sender, e) =>
                {
                    // Forza il ridisegno del menu forzato a Landscape.
                    // Per via della chiamata odiosa che Xamarin fa ad ogni cambio di "focus" che
                    // mi capita ogni qual volta apro una drawer di Syncfusion, mi accorgo che la
                    // la riga di menu (che è forzata a Landscape em vertical layout) se viene 
                    // programmata l'aggiunta di un nuovo menu o cambiata la varibile Current
                    // non viene ridisegnata.
                    layout.ForceLayout();
                };

                MainPage = mainPage;

                // When no initialisation is required but the local schema is not up to date, a
                // send-and-receive connections page is pushed above the home page at startup.
                if (!Application.Current.IsInitRequired && !Application.Current.IsLocalDatabaseSchemaUpdated)
                {
                    var connectionsPage = new ConnectionsPage(global::One.Common.Constants.SynchronizeMode.SendAndReceive);

                    appContentPage.PushAsync(connectionsPage);
                }

                On<Xamarin.Forms.PlatformConfiguration.Windows>().SetImageDirectory("Assets\\Images");

                // The message name comes from converting a PageOpenRequestMessage to string, and
                // only messages sent with an App as sender are received.
                MessagingCenter.Subscribe<App, PageOpenRequestArgs>(this, (string) new PageOpenRequestMessage(),
                    OnMessagePageOpenRequestReceived);
            }
            catch (Exception ex)
            {
                // Any setup failure is logged and the whole UI is replaced by
                // UnrecoverableCrashPage, so the app does not start half-built.
                MainOnHandledException(this, ex);
            }
        }

        /// <summary>
        /// As an async void handler it must catch here, otherwise an exception would escape to the
        /// synchronization context.
        /// </summary>
        private async void OnMessagePageOpenRequestReceived(App sender, PageOpenRequestArgs args)
        {
            try
            {
                await ActivatePage(args.Page, args.Modal);
            }
            catch (Exception ex)
            {
                Current.Messages.Error(ex);
            }
        }

        private void SetupFormsServices()
        {
            DependencyService.Register<MessageService>();
            SetupSpeechService();
        }

        private void SetupSpeechService()
        {
        }

        private async void MenuView_MenuItemSelected(object sender, MenuItemSelectedEventArgs e)
        {
            await ActivateMenu(e.MenuItem);
        }

        /// <summary>
        /// Closes the flyout first, then lets the menu view model veto access before its
        /// PageFactory builds a page for the detail navigation stack. A menu item that is not a
        /// MenuItemViewModel fails the cast and is reported through Messages like any other error.
        /// </summary>
        public async Task ActivateMenu(MenuItem item)
        {
            try
            {
                var mp = (MasterDetailPage) MainPage;
                mp.IsPresented = false;

                var model = (MenuItemViewModel) item;

                if (!await model.IsAccessAllowed(mp, Navigation)) return;

                var page = await model.PageFactory(appContentPage);
                // null: PageFactory ha gestito la navigazione in modo esterno.
                if (page != null) await ActivatePage(page, item.DisplayModal);
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }

        /// <summary>
        /// A modal page is wrapped in its own NavigationPage so it gets a navigation bar; on
        /// Windows that bar is given the same colours as the main one, which styles cannot set.
        /// Push errors are reported rather than rethrown, so callers never see them.
        /// </summary>
        private async Task ActivatePage(Page page, bool modal)
        {
            try
            {
                if (modal)
                {
                    var modalPage = new NavigationPage(page);
                    if (Application.Current.IsWindows)
                    {
                        modalPage.BarTextColor = Color.White;
                        modalPage.BarBackgroundColor = Color.FromRgb(0, 120, 215);
                    }

                    await Navigation.PushModalAsync(modalPage);
                }
                else
                {
                    await Navigation.PushAsync(page);
                }
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }

        /// <summary>
        /// The three checks run one after another; if one throws, the remaining ones are skipped
        /// and the error is shown.
        /// </summary>
        protected override async void OnStart()
        {
            // This is where the CheckPermission code SHOULD be executed.
            try
            {
                await RuntimePermissions.CheckPermission<Permissions.StorageRead>();
                await RuntimePermissions.CheckPermission<Permissions.StorageWrite>();
                await RuntimePermissions.CheckPermission<Permissions.Phone>();
            }
            catch (Exception ex)
            {
                Messages.Error(ex);
            }
        }

        /// <summary>
        /// Sleeping closes the One connection and resuming asks for a status refresh, so work done
        /// while asleep must not rely on it staying open.
        /// </summary>
        protected override void OnSleep() => Application.Current.One.Close();

        protected override void OnResume() => Application.Current.RefreshStatus(true);

        #endregion

        #region Error Handling
        
        /// <summary>
        /// Marking the exception observed keeps it from escalating; the wrapped exception is then
        /// shown on the main thread because Messages touches the UI.
        /// </summary>
        private static void TaskSchedulerOnUnobservedTaskException(object sender,
            UnobservedTaskExceptionEventArgs unobservedTaskExceptionEventArgs)
        {
            var newExc = new Exception("TaskSchedulerOnUnobservedTaskException",
                unobservedTaskExceptionEventArgs.Exception);
            unobservedTaskExceptionEventArgs.SetObserved();

            Current.InvokeOnMainThread(() => { Current.Messages.Error(newExc); });
        }

        /// <summary>
        /// Only logs, with no UI; when ExceptionObject is not an Exception the wrapper carries no
        /// inner exception.
        /// </summary>
        private static void CurrentDomainOnUnhandledException(object sender,
            UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            LogException(new Exception("CurrentDomainOnUnhandledException",
                unhandledExceptionEventArgs.ExceptionObject as Exception));
        }

        private static void MainOnHandledException(App sender, Exception exception)
        {
            LogException(new Exception("MainOnHandledException", exception));

            sender.MainPage = new UnrecoverableCrashPage(exception);
        }

        /// <summary>
        /// Errors raised while logging are swallowed so that the crash handlers that call this
        /// cannot throw a second exception.
        /// </summary>
        internal static void LogException(Exception exception)
        {
            try
            {
                OneApp.LogCrash(exception);
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
