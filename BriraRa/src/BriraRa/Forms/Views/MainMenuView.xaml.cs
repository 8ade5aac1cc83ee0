/*
 * Builds and shows the app's grouped side menu and raises events when the user taps an enabled
 * item or the pin button. CreateMenus assembles the groups from the current application state
 * (schema, licence modules, permissions, profiles, platform) and is rerun by UpdateMenu whenever
 * the application status changes. Each item carries either a page type or a PageFactory; some
 * factories do their work in dialogs and return no page. Admin-protected items call
 * CheckAccessAllowed before access. The Info page adds diagnostic entries and, with the Zebra
 * Bluetooth backend, uses FirstAvailablePrinter to find a printer that accepts a connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using One.Common.Constants;
using One.Common.ViewModels;
using One.Core;
using One.Forms;
using One.Forms.Commands;
using One.Forms.ViewModels;
using BriraRa.Common.UI;
using BriraRa.Constants;
using BriraRa.Entities;
using BriraRa.Forms.ViewModels;
using BriraRa.Repositories;
using BriraRa.Services;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainMenuView : ContentView
    {
        /// <summary>
        /// Raised by OnMenuItemSelected with the tapped item; subscribers handle the navigation
        /// itself.
        /// </summary>
        public event EventHandler<MenuItemSelectedEventArgs> MenuItemSelected;
        /// <summary>
        /// Raised by the tap recognizer on buttonPin; this view never changes IsPinned itself, so
        /// subscribers must set it.
        /// </summary>
        public event EventHandler PinClicked;
        /// <summary>
        /// Loaded once and shared by all instances, so switching icons in IsPinned does not reload
        /// the files.
        /// </summary>
        private static readonly ImageSource PinImage = ImageSource.FromFile("Pin.png");
        private static readonly ImageSource UnpinImage = ImageSource.FromFile("Unpin.png");
        /// <summary>
        /// Read when the view is created; Instance_StatusChanged later forces it to true, which
        /// adds "Riepilogo Attività" on the next rebuild if documents or payments are enabled.
        /// </summary>
        private bool dailyStatsPageIsVisible = Application.Current.CurrentProfile.TbAgente.Exists;
        private bool isPinned = false;

        /// <summary>
        /// Holds the groups last given to listView, so GetMenuItem searches the same items the user
        /// sees.
        /// </summary>
        private List<GroupedItemsViewModel<MenuItemViewModel>> menus;

        public MainMenuView()
        {
            InitializeComponent();
            buttonPin.Source = PinImage;
            // Uses a gesture recognizer because buttonPin is given an image source here; the
            // command ignores its parameter and only raises PinClicked.
            buttonPin.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(_ => PinClicked?.Invoke(this, EventArgs.Empty)) });
            // Stores the list in both the field and the ListView so they stay the same instance;
            // UpdateMenu repeats this assignment.
            listView.ItemsSource = menus = CreateMenus();
            // Selection is cleared at once in ListView_ItemSelected, so a row never stays
            // highlighted and tapping the same row again still works.
            listView.ItemSelected += ListView_ItemSelected;
            // The subscription is never removed here, so the application keeps this view alive and
            // its menu is rebuilt on every status change.
            Application.Current.StatusChanged += Instance_StatusChanged;
            UpdateWelcomeInfo();
        }

        private void Instance_StatusChanged(object sender, System.EventArgs e)
        {
            // Set before UpdateMenu so that the rebuilt menu includes the daily statistics entry.
            dailyStatsPageIsVisible = true;
            UpdateWelcomeInfo();
            UpdateMenu();
        }

        private void UpdateWelcomeInfo()
        {
            labelInfo.Text = $"{Application.Current.CurrentProfile.TbAgente?.Des ?? ""}";
            labelInfo.IsVisible = Application.Current.CurrentProfile.TbAgente?.Exists ?? false;
        }

        /// <summary>
        /// Determina se il primo elemento dovrebbe essere mostrato pinnato/unpinnato.
        /// </summary>
        public bool IsPinned
        {
            // With isPinned true the pin icon is shown and with false the unpin icon; the
            // constructor shows the pin icon while the field starts false.
            get => isPinned;
            set
            {
                isPinned = value;
                buttonPin.Source = isPinned ? PinImage : UnpinImage;
            }
        }

        /// <summary>
        /// Disabled items and taps on group headers (anything not a MenuItemViewModel) are ignored.
        /// Try.Execute wraps the handler call, so a subscriber's exception goes to that helper
        /// instead of propagating out of the tap.
        /// </summary>
        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item is MenuItemViewModel item && item.Enabled)
                Try.Execute(() => OnMenuItemSelected(new MenuItemSelectedEventArgs(item)));
        }

        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Menu deselect
            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// Virtual so a subclass can intercept or replace the notification before MenuItemSelected
        /// reaches subscribers.
        /// </summary>
        protected virtual void OnMenuItemSelected(MenuItemSelectedEventArgs e)
        {
            MenuItemSelected?.Invoke(this, e);
        }

        /// <summary>
        /// Rebuilds every group from scratch, so conditions such as licence modules, schema state
        /// and profile count are checked again on each call.
        /// </summary>
        public void UpdateMenu()
        {
            // Regenerazione del menu
            listView.ItemsSource = menus = CreateMenus();
        }

        /// <summary>
        /// Group order is fixed: "Principale", then "Tentata vendita" only when it has items, then
        /// "Altro" and "Impostazioni". "Principale" always holds at least "Invia &amp; Ricevi",
        /// since that item is added whatever the schema state.
        /// </summary>
        private List<GroupedItemsViewModel<MenuItemViewModel>> CreateMenus()
        {
            var list = new List<GroupedItemsViewModel<MenuItemViewModel>>();

            // Menu principale
            var main = new GroupedItemsViewModel<MenuItemViewModel>("Principale");
            // With an outdated local schema only sync, info, profile change and settings stay,
            // because the remaining pages rely on the local database.
            if (Application.Current.IsLocalDatabaseSchemaUpdated)
            {
                main.Add(new MenuItemViewModel(typeof(CustomerListPage))
                {
                    Title = "Clienti",
                    SubTitle = "Anagrafica clienti",
                    IconSource = "MenuCustomers.png",
                    RequireAgent = true
                });

                // Catalogo appears if either permission holds; for example a profile allowed only
                // to collect payments still sees it.
                if (Application.Current.CanEmitDocuments || Application.Current.CanEmitPayments)
                {
                    main.Add(new MenuItemViewModel
                    {
                        Title = "Catalogo",
                        SubTitle = "Catalogo prodotti",
                        IconSource = "MenuProducts.png",
                        RequireInit = true,
                        RequireAgent = true,
                        PageFactory = owner =>
                            Task.FromResult<Page>(new ProductListPage(new ProductListPageViewModel(owner.Navigation, true)))
                    });
                }
                // Shown only when the CRM licence module is active; the page gets the navigation
                // of the page that opens it.
                if (Application.Current.HasModuleLicensed(LicenseModules.Crm))
                {
                    main.Add(new MenuItemViewModel
                    {
                        Title = "Agenda",
                        SubTitle = "Agenda attività CRM",
                        IconSource = "MenuSchedule.png",
                        RequireInit = true,
                        RequireAgent = true,
                        PageFactory = owner =>
                            Task.FromResult<Page>(new CrmSchedulePage(new CrmSchedulePageViewModel(owner.Navigation)))
                    });
                }
                // Needs both the document/payment permission and the visibility flag from the
                // agent or a status change.
                if (Application.Current.CanEmitDocuments || Application.Current.CanEmitPayments)
                {
                    if (dailyStatsPageIsVisible)
                    {
                        main.Add(
                            new MenuItemViewModel(typeof(DailyStatsPage))
                            {
                                Title = "Riepilogo Attività",
                                SubTitle = "Attività svolta",
                                IconSource = "MenuWorkshiftStatistics.png",
                                RequireInit = true,
                                RequireAgent = true
                            });
                    }
                }

                // Shown only when at least one statistic is defined.
                if (Application.Current.HasAnyStatDefined)
                {
                    main.Add(new MenuItemViewModel
                    {
                        Title = "Statistiche",
                        SubTitle = "Stampe & statistiche",
                        IconSource = "MenuReports.png",
                        RequireInit = true,
                        RequireAgent = true,
                        PageFactory = page =>
                            Task.FromResult<Page>(new StatsAndReportsPage(new StatsAndReportsPageViewModel(page.Navigation)))
                    });
                }
            }

            main.Add(new MenuItemViewModel
            {
                Title = "Invia & Ricevi",
                SubTitle = "Sincronizzazione dati",
                IconSource = "MenuConnect.png",
                RequireInit = true,
                RequireAgent = true,
                PageFactory = page => Task.FromResult<Page>(new ConnectionsPage(SynchronizeMode.SendAndReceive))
            });
            list.Add(main);

            // Emissione documenti & pagamenti
            if (Application.Current.IsLocalDatabaseSchemaUpdated)
            {
                var emissione = new GroupedItemsViewModel<MenuItemViewModel>("Tentata vendita");
                // Goods-loading items need documents enabled and an initialized database, since
                // the document type is read from the local repository here.
                if (Application.Current.CanEmitDocuments && !Application.Current.IsInitRequired)
                {
                    // Carico merce
                    TbDocTipo tipoDoc = null;
                    // Picks the document type for loading: non-purchase types with a nonzero icon
                    // id and customer code that the current agent may use, ordered by IdIcona,
                    // lowest first. With candidate icon ids 5 and 2, the type with 2 is chosen.
                    tipoDoc = new TbDocTipoRepository(Application.Current.One).GetAll().Where(item => !item.IsAcq() && item.IdIcona != 0 && item.AnaCod != 0 && Application.Current.CurrentProfile.TbAgente.IsTipoDocAllowed(item.Key.Cod)).OrderBy(item => item.IdIcona).FirstOrDefault();
                    // Without a matching type neither "Carico merce" nor "Scarico merce resa" is
                    // added, and the group may remain empty.
                    if (tipoDoc != null)
                    {
                        emissione.Add(new MenuItemViewModel
                        {
                            Title = "Carico merce",
                            SubTitle = "Carico o reintegro prodotti",
                            IconSource = "MenuProductLoad.png",
                            RequireInit = true,
                            RequireAgent = true,
                            DisplayModal = true,
                            PageFactory = owner =>
                            {
                                // The document key is taken when the item is tapped, not when the
                                // menu is built, so every tap starts a new document number for the
                                // current fiscal year.
                                var docTesKey = DocTesKey.Next(tipoDoc.Key.Az, Application.Current.AnnoFiscaleCorrente, tipoDoc.Key.Cod);
                                // The counterparty comes from the chosen type's own registry type
                                // and code, read again on each tap.
                                var anag = new AnagRepository(Application.Current.One).Read(new AnagKey(tipoDoc.Key.Az, tipoDoc.AnaTipo, tipoDoc.AnaCod));

                                var docOptions = new DocumentoOptions { DocKey = docTesKey, AnagKey = anag.Key, DefaultQtyNrDec = Application.Current.QtyNumberOfDecimals };
                                // Mandatory fields come from a comma-separated option; empty
                                // entries are dropped, so "a,,b" gives "a" and "b".
                                docOptions.UserMandatoryFields.AddRange(App.Current.Options.DocCampiObbligatori.Split(',', StringSplitOptions.RemoveEmptyEntries));
                                
                                // Passes this view's Navigation to the view model and marks the
                                // document as a restock.
                                return Task.FromResult<Page>(new DocumentPage(new DocumentViewModel(Navigation, Documento.New(docOptions)) { IsDocReintegro = true }));
                            }
                        });

                        emissione.Add(new MenuItemViewModel
                        {
                            Title = "Scarico merce resa",
                            SubTitle = "Ribaltamento dei resi nel magazzino sede",
                            IconSource = "MenuProductUnLoad.png",
                            RequireInit = true,
                            RequireAgent = true,
                            DisplayModal = true,
                            PageFactory = page => Task.FromResult<Page>(new ScaricoResiPage(new ScaricoResiViewModel(page.Navigation)))
                        });
                    }
                }

                // The group is added only when it holds at least one item, so no empty header is
                // shown.
                if (emissione.Count > 0)
                {
                    list.Add(emissione);
                }
            }

            // Altro
            var other = new GroupedItemsViewModel<MenuItemViewModel>("Altro");

            //Cambio azienda solo se presenti più di una configurazione agenti
            if (Application.Current.Config.Profiles.Count > 1)
            {
                // Needs more than one configured profile, since there would be no other company to
                // switch to.
                other.Add(new MenuItemViewModel
                {
                    Title = "Cambio azienda",
                    SubTitle = "Cambia l'area di lavoro corrente",
                    IconSource = "MenuChangeArea.png",
                    RequireInit = false,
                    RequireAgent = false,
                    PageFactory = async owner =>
                    {
                        var options = new List<string>();
                        foreach (var profile in Application.Current.Config.Profiles)
                        {
                            // Lists every profile whose area differs from the current one,
                            // case-insensitively, treating a null area as empty.
                            if (string.Compare(profile.Area ?? "", Application.Current.CurrentProfile?.Area ?? "", true) != 0)
                                options.Add(profile.Description);
                        }

                        // The chosen description is matched against profiles case-sensitively;
                        // text that matches no profile description leaves everything as it is.
                        var selectedProfile = await owner.DisplayActionSheet("Seleziona un'azienda", "Annulla", null, options.ToArray());
                        try
                        {
                            var newProfile = Application.Current.Config.Profiles.FirstOrDefault(item => string.Compare(item.Description, selectedProfile) == 0);
                            // Also skips the current profile, so picking it again does not reset
                            // the navigation.
                            if (newProfile != null && newProfile != Application.Current.CurrentProfile)
                            {
                                // The stack is popped to the root before ChangeProfile, so no page
                                // of the old company stays open after the switch.
                                Application.Current.InvokeOnMainThread(async () =>
                                {
                                    await App.Navigation.PopToRootAsync();
                                    Application.Current.ChangeProfile(newProfile);
                                });
                            }
                        }
                        catch (Exception ex)
                        {
                            Application.Current.InvokeOnMainThread(() => Application.Current.Messages.Error(ex));
                        }
                        // Returns no page; the work is done through the action sheet and the
                        // profile switch.
                        return null;
                    }
                });
            }

            other.Add(new MenuItemViewModel
            {
                Title = "Info",
                SubTitle = "Informazioni programma",
                IconSource = "MenuAbout.png",
                RequireInit = false,
                RequireAgent = false,
                PageFactory = async owner =>
                {
                    // The activation callback writes the agent name and code into the activation
                    // note; a missing agent leaves the name blank.
                    var page = new AboutPage(activation => { activation.Note = $"Agente {Application.Current.CurrentProfile.TbAgente?.Des} ({Application.Current.CurrentProfile.CodAge})"; });
                    page.CustomInfo = $"Licenza: {(Application.Current.DevicePreferences.Licensed ? "OK" : "Demo")}";

                    page.DiagnosticPageViewModel.CustomInfo.Add(new CustomInfoItem("Percorsi e dati", "Percorso catalogo", Application.Current.CurrentProfile.CatalogPath));
                    page.DiagnosticPageViewModel.CustomInfo.Add(new CustomInfoItem("Percorsi e dati", "Versione schema", Application.Current.DevicePreferences.SubscriberSchemaVer.ToString()));

                    page.DiagnosticPageViewModel.CustomInfo.Add(new CustomInfoItem("Licenza", "Stato licenza", Application.Current.DevicePreferences.Licensed ? "OK" : "Demo",
                        new Command(() =>
                        {
                            // The command clears the licence flag and resets the modules to 0,
                            // then raises a property change named "LicenseState" on this view.
                            Application.Current.DevicePreferences.Licensed = false;
                            Application.Current.DevicePreferences.LicenseModules = 0;
                            OnPropertyChanged("LicenseState");
                        })));
                    page.DiagnosticPageViewModel.CustomInfo.Add(new CustomInfoItem("Licenza", "Moduli licenza", Application.Current.DevicePreferences.LicenseModules.ToString()));

                    // Print info
                    var printService = DependencyService.Get<IPrintService>();
                    var printer = "N/A";
                    var printerInfo = (Zebra.PrinterInfo)null;
                    // Printer discovery runs only for the Zebra Bluetooth backend; otherwise the
                    // label stays "N/A" and a test command is still created for it.
                    if (printService != null && Application.Current.Options.PrintBackend == PrintBackend.ZebraBluetooth)
                    {
                        // The fallback covers a null task; the awaited result is null when no
                        // printer answered.
                        printerInfo = await (FirstAvailablePrinter(printService) ?? Task.FromResult<Zebra.PrinterInfo>(null));
                        printer = printerInfo?.Description;
                    }

                    var testCommand = !String.IsNullOrEmpty(printer) ? new DelegateCommand<object>(async (cmd, arg) =>
                    {
                        try
                        {
                            if (!String.IsNullOrEmpty(printer))
                            {
                                // The service is fetched again when the command runs, so it
                                // reflects the service registered at that moment.
                                var printService = DependencyService.Get<IPrintService>();
                                if (printService == null)
                                    throw new WarningException("Nessuno servizio di stampa disponibile");
                                if (Application.Current.Options.PrintBackend == PrintBackend.ZebraBluetooth)
                                {
                                    if (printerInfo == null)
                                        throw new WarningException("Nessuna stampante disponibile");
                                    // The spooler and printer are disposed when the test page
                                    // finishes; the info message is shown before printing starts.
                                    using (var spooler = await printService.Manager.CreateSpooler(printerInfo))
                                    using (var zebraPrinter = new Zebra.Printer(spooler))
                                    {
                                        OneApp.Current.Messages.Info("Test di stampa inviato");
                                        await zebraPrinter.TestPage();
                                    }
                                }
                            }
                        } catch (Exception ex)
                        {
                            OneApp.Current.Messages.Error(ex);
                        }
                    }) : null;
                    if (String.IsNullOrEmpty(printer))
                    {
                        printer = "Nessuna stampante disponibile";
                    }
                    page.DiagnosticPageViewModel.CustomInfo.Add(new CustomInfoItem("Applicazione e dispositivo", "Driver di stampa", Application.Current.Options.PrintBackend.ToString()));
                    // The printer row gets the test command (null when no printer was found) with
                    // a print icon for triggering it.
                    page.DiagnosticPageViewModel.CustomInfo.Add(new CustomInfoItem("Applicazione e dispositivo", "Stampante", printer, testCommand) { CommandIcon = "Print.png"});
                    return page;
                }
            });
            list.Add(other);

            // Impostazioni
            var settings = new GroupedItemsViewModel<MenuItemViewModel>("Impostazioni");
            // Reinitializing the database is guarded by the admin password through
            // IsAccessAllowed.
            settings.Add(new MenuItemViewModel(typeof(ConnectionsPage))
            {
                Title = "Prima sincronizzazione",
                SubTitle = "Inizializzazione database",
                IconSource = "MenuConnectInit.png",
                RequireInit = false,
                RequireAgent = true,
                PageFactory = owner => Task.FromResult<Page>(new ConnectionsPage(SynchronizeMode.Initialize)),
                IsAccessAllowed = async (owner, navigation) =>
                {
                    return await CheckAccessAllowed();
                }
            });
            // Configuration is not offered on iOS.
            if (Device.RuntimePlatform != "iOS")
            {
                settings.Add(new MenuItemViewModel(typeof(ConfigPage))
                {
                    Title = "Configurazioni",
                    SubTitle = "Configurazioni & Opzioni",
                    IconSource = "MenuSettings.png",
                    RequireInit = false,
                    RequireAgent = false,
                    IsAccessAllowed = async (owner, navigation) =>
                    {
                        return await CheckAccessAllowed();
                    }
                });
            }
            list.Add(settings);

            return list;
        }

        /// <summary>
        /// Returns true at once, with no prompt and no toast, when no admin password is set.
        /// Otherwise the input must equal the password exactly. A wrong non-empty entry shows a
        /// denial message, while an empty entry or cancel is denied silently. Any exception is
        /// reported and denies access.
        /// </summary>
        private async Task<bool> CheckAccessAllowed()
        {
            var okAccess = true;
            var inputPassword = (string)null;
            try
            {
                if (!String.IsNullOrEmpty(App.Current.Options.AdminPassword))
                {
                    inputPassword = await App.Current.Messages.Input<string>("Inserire la password amministrativa", "Ok", "Annulla", isPassword: true);
                    okAccess = App.Current.Options.AdminPassword == inputPassword;
                }
                if (!okAccess)
                {
                    if (!String.IsNullOrEmpty(inputPassword))
                        App.Current.Messages.Info("Password errata, accesso negato.");
                }
                // Only inform admin user
                else if (!String.IsNullOrEmpty(App.Current.Options.AdminPassword))
                {
                    // The toast is not awaited, so access is returned without waiting for the
                    // two-second message to close.
                    App.CurrentPage.DisplayToastAsync(new ToastOptions
                    {
                        Duration = TimeSpan.FromSeconds(2),
                        MessageOptions = new MessageOptions
                        {
                            Message = "Accesso garantito",
                            Padding = new Thickness(8),
                            Foreground = Color.White
                        },
                        BackgroundColor = Color.DeepSkyBlue,
                    });
                }
            }
            catch (Exception ex)
            {
                App.Current.Messages.Error(ex);
                okAccess = false;
            }
            return okAccess;
        }

        /// <summary>
        /// Searches the groups from the last build, comparing titles case-insensitively; returns
        /// the first match, or null when no item has that title, for example after a rebuild
        /// removed it.
        /// </summary>
        public MenuItemViewModel GetMenuItem(string title)
        {
            foreach (var item in menus)
            {
                foreach (var menuItem in item)
                {
                    if (String.Compare(menuItem.Title, title, true) == 0)
                        return menuItem;
                }
            }
            return null;
        }

        /// <summary>
        /// Determines the first printer is available.
        /// </summary>
        /// <returns>The first printer available found.</returns>
        /// <param name="printService">Print service reference</param>
        private async System.Threading.Tasks.Task<BriraRa.Zebra.PrinterInfo> FirstAvailablePrinter(BriraRa.Services.IPrintService printService)
        {
            // A missing service or manager gives null, and so does a null discovery result; then
            // the method returns null.
            var printers = await (printService?.Manager?.DiscoverPrinters() ?? Task.FromResult<BriraRa.Zebra.PrinterInfo[]>(null));
            if (printers != null)
            {
                foreach (var printer in printers)
                {
                    try
                    {
                        // The spooler is opened only to test the connection and is disposed at
                        // once; a printer that throws here is skipped.
                        using (var spooler = await printService.Manager.CreateSpooler(printer))
                        {
                            // Just need to control printer connection and availability
                        }
                        // Returns the first printer, in discovery order, whose spooler opens.
                        return printer;
                    } catch (Exception)
                    {
                        // Ignore exception and continue with next printer
                    }
                }
            }
            return null;
        }

    }
}
