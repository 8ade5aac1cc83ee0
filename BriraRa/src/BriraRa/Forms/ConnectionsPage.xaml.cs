/*
 * Lists the configured connections and starts a data synchronization or initialization against the
 * one the user picks. The parameterless constructor builds one view model per configured
 * connection and binds them to the list. The public constructor then stores the mode, which the
 * title, the tip header, the confirmation texts and the options sheet all read. A row tap, or a
 * choice from the options sheet, goes to Synchronize, which asks for confirmation and pushes a
 * SyncPage popup. The popup's Error and Done events come back to the two handlers here, which
 * close it and either report the failure or return navigation to the root.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using One.Common;
using One.Common.Entities;
using One.Common.Extensions;
using BriraRa.Forms.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using One.Core;
using One.Core.Exceptions;
using One.Common.Constants;

namespace BriraRa.Forms
{
    public partial class ConnectionsPage
    {
        /// <summary>
        /// Defaults to SendAndReceive. The parameterless constructor is private, so outside callers
        /// go through the public constructor, which always overwrites this value.
        /// </summary>
        SynchronizeMode synchornizeMode = SynchronizeMode.SendAndReceive;

        ConnectionsPage()
        {
            InitializeComponent();
            // iOS gets a 20-unit top inset; UWP, WPF and every other platform get no padding.
            switch (Device.RuntimePlatform)
            {
                case Device.UWP:
                case Device.WPF:
                    {
                        // Windows Desktop
                        Padding = new Thickness(0, 0, 0, 0);
                        break;
                    }


                case Device.iOS:
                    {
                        //Apple iOS
                        Padding = new Thickness(0, 20, 0, 0);
                        break;
                    }

                default:
                    {
                        //Android phones
                        Padding = new Thickness(0, 0, 0, 0);
                        break;
                    }
            }
            var collectionCfg = new ObservableCollection<ProfileConnectionViewModel>();
            foreach (var conn in Application.Current.Config.Connections)
            {
                // When at least one profile exists, each row shows the connection name followed by
                // the current profile's description, e.g. "Sede - Rossi". Every row uses the same
                // current profile, not a profile tied to that connection. With no profiles the row
                // shows the bare name.
                collectionCfg.Add(new ProfileConnectionViewModel(conn, Application.Current.Config.Profiles.Count > 0 ? (conn.Name + " - " + Application.Current.CurrentProfile.Description) : conn.Name));
            }
            listViewConnections.ItemsSource = collectionCfg;
            // This is the default synchronization title; the public constructor replaces it only
            // in Initialize mode.
            Title = $"Sincronizzazione dati - {Application.Current.CurrentProfile.Description}";
        }
        public ConnectionsPage(SynchronizeMode synchornizeMode) : this()
        {
            this.synchornizeMode = synchornizeMode;
            Title = synchornizeMode == SynchronizeMode.Initialize ? $"Inizializzazione dati - {Application.Current.CurrentProfile.Description}" : Title;
            // Runs after the mode is assigned because the header depends on synchornizeMode.
            UpdateTipHeader();
        }
        void tapGestureRecognizerSelectItem_Tapped(object sender, EventArgs e)
        {
            // The sender is expected to be the item template's Grid, whose BindingContext is the
            // row's view model. Any other sender makes the casts yield null and throws a
            // NullReferenceException here.
            var bmp = sender as Grid;
            var conn = (bmp.BindingContext as ProfileConnectionViewModel).ProfileConnection;
            Synchronize(conn);
        }
        void UpdateTipHeader()
        {
            // The tip asking for a synchronization appears only when the local schema is not
            // updated and the page is not initializing. Otherwise any existing header is removed.
            if (!Application.Current.IsLocalDatabaseSchemaUpdated && synchornizeMode != SynchronizeMode.Initialize)
            {
                var st = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 12, Padding = 12, HeightRequest = 48 };
                st.Children.Add(new Image { Source = "TipIcon.png", HorizontalOptions = LayoutOptions.Center });
                st.Children.Add(new Label { Text = "Prima di usare questa versione è necessario eseguire una sincronizzazione dati", FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center });
                listViewConnections.Header = st;
            }
            else
            {
                listViewConnections.Header = null;
            }
        }
        /// <summary>
        /// A row tap uses the default Normale option; the options sheet passes the option the user
        /// chose. A null connection returns without any prompt.
        /// </summary>
        void Synchronize(ProfileConnection conn, BriraRa.Constants.SyncOption opt = BriraRa.Constants.SyncOption.Normale)
        {
            if (conn == null) return;
            string text, okText;
            // The support-files option uses its own prompt whatever the mode. Every other option
            // words the prompt as initialization or synchronization, according to synchornizeMode.
            if (opt == BriraRa.Constants.SyncOption.ScaricaIFileDiSupporto)
            {
                text = $"Scaricare i soli file di supporto?";
                okText = "Scarica files";
            }
            else
            {
                text = $"{conn.Name} - Eseguire {(synchornizeMode == SynchronizeMode.Initialize ? "l'inizializzazione" : "la sincronizzazione")} dati?";
                okText = synchornizeMode == SynchronizeMode.Initialize ? "Inizializza" : "Sincronizza";
            }
            // The SyncPage is built and pushed only inside the callback given to Query. Exceptions
            // while creating or pushing it are shown through Messages.Error instead of escaping
            // the async lambda.
            Application.Current.Messages.Query(text, okText, "No", async () =>
            {
                try
                {
                    var syncPage = new SyncPage(conn, synchornizeMode, opt);
                    // Both handlers are attached before the popup is pushed, so its outcome is
                    // reported back to this page.
                    syncPage.Error += syncPage_Error;
                    syncPage.Done += syncPage_Done;
                    await PopupNavigation.Instance.PushAsync(syncPage);
                }
                catch (Exception exc)
                {
                    Application.Current.Messages.Error(exc);
                }
            });
        }
        /// <summary>
        /// Closes the sync popup before reporting. Only a TimeoutException gets a retry message;
        /// every other exception type ends in Messages.Error.
        /// </summary>
        async void syncPage_Error(object sender, One.Core.ErrorEventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
            if (e.Exception is TimeoutException)
            {
                Application.Current.Messages.Info("Problemi di connessione con il server. Riprovare");
            }
            else if (e.Exception is ConnectionRefusedException)
            {
                Application.Current.Messages.Error(e.Exception);
            }
            else if (e.Exception is One.Core.WarningException)
            { // Let show WarningException
                Application.Current.Messages.Error(e.Exception);
            }
            else
            {
                Application.Current.Messages.Error(e.Exception);
            }
        }
        async void syncPage_Done(object sender, EventArgs e)
        {
            // Closes the popup, then returns the navigation stack to its root without animation.
            // CustomerListPage is pushed afterwards only when no initialization is still required.
            await PopupNavigation.Instance.PopAsync();
            await Navigation.PopToRootAsync(false);
            if (!Application.Current.IsInitRequired)
                await App.CurrentPage.Navigation.PushAsync(new CustomerListPage());
        }
        /// <summary>
        /// Decides whether an options-sheet entry is visible from SyncMenuConfig, using
        /// case-insensitive substring checks. A null or empty config hides everything. "!code"
        /// hides the entry and is checked first, because "!SS" also contains "SS". Next, the bare
        /// code shows it, and "*" shows any entry not excluded. Example: with "*;!SS", "SS" is
        /// hidden and "SD" is shown through the wildcard.
        /// </summary>
        bool CanShowMenuItem(string menuItemCod)
        {
            if (string.IsNullOrEmpty(App.Current.Options.SyncMenuConfig))
                return false;
            else if (App.Current.Options.SyncMenuConfig.Contains("!" + menuItemCod, StringComparison.OrdinalIgnoreCase))
                return false;
            else if (App.Current.Options.SyncMenuConfig.Contains(menuItemCod, StringComparison.OrdinalIgnoreCase))
                return true;
            else if (App.Current.Options.SyncMenuConfig.Contains("*", StringComparison.OrdinalIgnoreCase))
                return true;
            else
                return false;
        }
        async void OnButtonShowSyncOptions(object sender, EventArgs e)
        {

            try
            {
                var button = sender as Button;
                // Assumes the button sits two levels below the ViewCell. A different layout throws
                // an InvalidCastException or NullReferenceException, which the catch below
                // reports.
                var vmodel = (ProfileConnectionViewModel)((ViewCell)button.Parent.Parent).BindingContext;
                ProfileConnection connection = vmodel.ProfileConnection;

                BriraRa.Constants.SyncOption connectionType = BriraRa.Constants.SyncOption.Normale;
                var startSync = true;
                List<string> commands;
                string title;

                // Initialize mode offers a fixed list that ignores SyncMenuConfig. The
                // support-files entry is added only when initialization is no longer required.
                if (synchornizeMode == SynchronizeMode.Initialize)
                {
                    title = $"{connection.Name} - Opzioni inizializzazione";
                    commands = new List<string>() {
                        "Elimina dati & Inizializza",
                        "Elimina dati & Trasferisci immagini",
                    };
                    if (!Application.Current.IsInitRequired)
                        commands.Add("Aggiorna le stampe e gli altri files");
                }
                else
                {
                    title = $"{connection.Name} - Opzioni sincronizzazione";
                    commands = new List<string>();

                    // Each synchronization entry needs its config code plus any license,
                    // capability or table check next to it. "Fine turno" needs either the
                    // TentataVendita module or payment emission.
                    if (CanShowMenuItem("CT"))
                    {
                        if (Application.Current.HasModuleLicensed(BriraRa.Constants.LicenseModules.TentataVendita) || Application.Current.CanEmitPayments)
                        {
                            commands.Add("Fine turno");
                        }
                    }
                    // "Dati & Catalogo" is offered only when both FilesTes and FilesRig exist in
                    // the local database.
                    if (CanShowMenuItem("SA") && Application.Current.One.ExistsTable("FilesTes") && Application.Current.One.ExistsTable("FilesRig"))
                    {
                        commands.Add("Dati & Catalogo");
                    }
                    if (CanShowMenuItem("SD"))
                    {
                        commands.Add("Solo Dati");
                    }
                    if (CanShowMenuItem("SS"))
                    {
                        commands.Add("Aggiorna statistiche");
                    }
                    // Both XE entries need TV document emission and the TentataVendita license
                    // before their own codes are checked.
                    if (Application.Current.CanEmitTvDocuments && Application.Current.HasModuleLicensed(BriraRa.Constants.LicenseModules.TentataVendita))
                    {
                        if (CanShowMenuItem("XC"))
                        {
                            commands.Add("XE Carico");
                        }
                        if (CanShowMenuItem("XS"))
                        {
                            commands.Add("XE Scarico");
                        }
                    }
                    // The placeholder keeps the sheet from being empty; choosing it starts
                    // nothing.
                    if (commands.Count == 0)
                    {
                        commands.Add("Nessuna opzione disponibile");
                    }
                }
                // The choice is mapped back by its display text, so every string added above must
                // match its case label exactly. "Annulla" comes back from the cancel button, and
                // null when the sheet is dismissed.
                string action = await DisplayActionSheet(title, "Annulla", null, commands.ToArray());
                switch (action)
                {
                    case "Nessuna opzione disponibile": startSync = false; break;
                    case "XE Carico": { connectionType = BriraRa.Constants.SyncOption.XECarico; break; }
                    case "XE Scarico": { connectionType = BriraRa.Constants.SyncOption.XEScarico; break; }
                    case "Solo Dati": { connectionType = BriraRa.Constants.SyncOption.SoloDati; break; }
                    case "Dati & Catalogo": { connectionType = BriraRa.Constants.SyncOption.DatiECatalogo; break; }
                    case "Fine turno": { connectionType = BriraRa.Constants.SyncOption.FineGiornata; break; }
                    case "Aggiorna le stampe e gli altri files": { connectionType = BriraRa.Constants.SyncOption.ScaricaIFileDiSupporto; break; }
                    case "Elimina dati & Inizializza": { connectionType = BriraRa.Constants.SyncOption.EliminaDatiEInizializza; break; }
                    case "Elimina dati & Trasferisci immagini": { connectionType = BriraRa.Constants.SyncOption.EliminaDatiETrasferisciImmagini; break; }
                    case "Aggiorna statistiche": { connectionType = BriraRa.Constants.SyncOption.Statistiche; break; }
                    case null: startSync = false; break;
                    case "Annulla": { startSync = false; break; }
                    default: startSync = false; break;
                }
                // Synchronize still asks for confirmation before anything runs.
                if (startSync)
                {
                    Synchronize(connection, connectionType);
                }
            }
            catch (Exception exc)
            {
                // Covers both failures in building the sheet and failures raised synchronously by
                // Synchronize.
                Application.Current.Messages.Error(exc);
            }
        }
    }
}
