/*
 * Runs one synchronization session with a server inside a popup page and reports how it ended. The
 * public constructor stores the connection, mode and sync option, then hands Synchronize to
 * OnFirstAppearing. Synchronize builds a SyncOptions object in layers: profile values first, then
 * settings picked by the SynchronizeMode, then overrides from the SyncOption, then rules for file
 * tables and upload permission. It sends any pending crash log, runs SyncAll on a background task,
 * and, if the client reported a finished session, updates device preferences and shows a summary.
 * Listeners learn the result through the Done and Error events and through MessagingCenter start,
 * end and exception messages.
 */
using Newtonsoft.Json;
using One.Common;
using One.Common.Constants;
using One.Common.Entities;
using One.Core;
using One.Core.Data;
using One.Core.Services;
using One.Forms;
using One.Sync;
using BriraRa.Constants;
using BriraRa.Messaging;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Application = BriraRa.Application;
using ErrorEventArgs = One.Core.ErrorEventArgs;

namespace BriraRa.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SyncPage : PopupPage
    {
        /// <summary>
        /// Rebuilt on each Synchronize call. The SyncSysTableCreated handler reads its Storage
        /// after construction.
        /// </summary>
        private BriraRa.Sync.SyncOptions syncOptions;
        private ProfileConnection connection;

        /// <summary>
        /// Kept in a field, but Synchronize receives the same value as a parameter and reads that
        /// instead.
        /// </summary>
        private BriraRa.Constants.SyncOption connectionType;
        private SynchronizeMode synchornizeMode;

        /// <summary>
        /// Raised only after a session that reported its end, once the user closes the summary
        /// message. It is not raised on failure.
        /// </summary>
        public event EventHandler Done;
        /// <summary>
        /// Raised from the catch block with the exception that stopped the session. Done is not
        /// raised in that case.
        /// </summary>
        public event EventHandler<ErrorEventArgs> Error;

        /// <summary>
        /// Only loads the XAML. Every real instance goes through the public constructor, which
        /// chains here.
        /// </summary>
        private SyncPage()
        {
            this.InitializeComponent();
        }

        public SyncPage(ProfileConnection connection, SynchronizeMode synchornizeMode, BriraRa.Constants.SyncOption connectionType) : this()
        {
            this.synchornizeMode = synchornizeMode;
            this.connection = connection;
            this.connectionType = connectionType;
            // The callback captures the constructor argument, so the sync option used is the one
            // given at construction.
            this.OnFirstAppearing(async (s) => {
                await Synchronize(connectionType);
            });
        }

        private async Task Synchronize(BriraRa.Constants.SyncOption connectionType)
        {
            try
            {
                try
                {
                    string codAge = Application.Current.CurrentProfile.CodAge;
                    string publicationName = Application.Current.CurrentProfile.PublicationName;

                    // Sent before any option is built, so a failure in the setup below still pairs
                    // this start message with an exception message.
                    MessagingCenter.Send(Application.Current, new SyncStartMessage());

                    syncOptions = new BriraRa.Sync.SyncOptions(Application.Current.One, "mobile", Application.Current.SubscriberPartId, codAge, publicationName, Application.Current.Config.DeviceId.ToString("N"), Application.Current.CurrentProfile.CodAz, Application.Current.DevicePreferences.SubscriberSchemaVer, new LorleTec.Sync.One.PublicationMetadata());

                    // These values come from the current profile and connection and hold for every
                    // mode. The switches below only change direction, files, statistics, shift
                    // closing, document creation and resource downloads.
                    syncOptions.ServerAddress = connection.Url;
                    syncOptions.Credentials = BriraRa.Sync.SyncBriraRaCredentials.Create();
                    syncOptions.SyncTmpPath = Path.Combine(Application.Current.CurrentProfile.BasePath, "tmp");
                    syncOptions.SyncFilesDestinationPath = Application.Current.CurrentProfile.CatalogPath;
                    syncOptions.CloseWorkShift = false;
                    syncOptions.CreateXEDocument = false;
                    syncOptions.ResourceFilesPath = Application.Current.CurrentProfile.ResourceFilesPath;
                    syncOptions.CodAge = Application.Current.CurrentProfile.CodAge;
                    syncOptions.CodMag = Application.Current.CurrentProfile.TbAgente.CodMag;
                    // Produces a string of the form "BriraRa/<assembly version> (<runtime
                    // platform>)" to identify the client to the server.
                    syncOptions.ClientAgent = $"BriraRa/{typeof(App).Assembly.GetName().Version} ({Device.RuntimePlatform})";

                    switch (this.synchornizeMode)
                    {
                        // A full initialization only downloads. It always requests init, resource
                        // files and statistics.
                        case One.Common.Constants.SynchronizeMode.Initialize:
                            syncOptions.RequestInit = true;
                            syncOptions.DownloadResourceFiles = true;
                            syncOptions.SyncDirection = One.Common.Constants.SyncMode.Download;
                            syncOptions.SyncStatistics = SyncFilesMode.ForceInit;
                            // Catalog files are forced only for a demo server or a connection that
                            // Network classifies as not remote. A remote connection gets files
                            // disabled. RequestInit is true here, so the table check further down
                            // does not replace this choice.
                            if (connection.IsDemoServer || Network.GetConnectionType(connection.Url) != One.Common.Constants.ConnectionTypes.Remote)
                            {
                                syncOptions.SyncFiles = SyncFilesMode.ForceInit;
                            }
                            else
                            {
                                syncOptions.SyncFiles = SyncFilesMode.SyncDisabled;
                            }
                            syncOptions.CloseWorkShift = false;
                            syncOptions.CreateXEDocument = false;
                            break;
                        case One.Common.Constants.SynchronizeMode.SendAndReceive:
                            syncOptions.RequestInit = false;
                            syncOptions.DownloadResourceFiles = !Application.Current.IsLocalDatabaseSchemaUpdated;
                            switch (Application.Current.Options.SyncDownloadOnSendReceive)
                            {
                                case -1:
                                    syncOptions.SyncDirection = SyncMode.Upload;
                                    break;
                                case 0: //always
                                    syncOptions.SyncDirection = SyncMode.Both;
                                    break;
                                default:
                                    if (Application.Current.DevicePreferences.SyncLastDate.AddMinutes(Application.Current.Options.SyncDownloadOnSendReceive) < DateTime.Now)
                                    {
                                        syncOptions.SyncDirection = SyncMode.Both;
                                    }
                                    else
                                    {
                                        syncOptions.SyncDirection = SyncMode.Upload;
                                    }
                                    break;
                            }
                            syncOptions.SyncDirection = SyncMode.Both;

                            syncOptions.SyncFiles = SyncFilesMode.SyncDifferences;
                            // The option is read as minutes: -1 disables statistics, 0 always
                            // forces them, and any other value forces them once that many minutes
                            // have passed since SyncStatsLastDate. For example, with 60 and a last
                            // stats sync at 10:00, a run at 11:30 gets ForceInit (11:00 < 11:30),
                            // while a run at 10:30 gets SyncDisabled.
                            switch (Application.Current.Options.SyncStatsOnSendReceive)
                            {
                                case -1:
                                    syncOptions.SyncStatistics = SyncFilesMode.SyncDisabled;
                                    break;
                                case 0: //always
                                    syncOptions.SyncStatistics = SyncFilesMode.ForceInit;
                                    break;
                                default:
                                    if (Application.Current.DevicePreferences.SyncStatsLastDate.AddMinutes(Application.Current.Options.SyncStatsOnSendReceive) < DateTime.Now)
                                    {
                                        syncOptions.SyncStatistics = SyncFilesMode.ForceInit;
                                    }
                                    else
                                    {
                                        syncOptions.SyncStatistics = SyncFilesMode.SyncDisabled;
                                    }
                                    break;
                            }
                            break;
                        default:
                            break;
                    }

                    // Runs after the mode switch, so each case here overrides the values set by
                    // the mode for the fields it assigns. Fields a case leaves out keep their mode
                    // values.
                    switch (connectionType)
                    {
                        case BriraRa.Constants.SyncOption.SoloDati:
                            syncOptions.SyncDirection = SyncMode.Both;
                            syncOptions.SyncFiles = SyncFilesMode.SyncDisabled;
                            syncOptions.SyncStatistics = SyncFilesMode.SyncDisabled;
                            syncOptions.CloseWorkShift = false;
                            syncOptions.CreateXEDocument = false;
                            break;
                        case BriraRa.Constants.SyncOption.Statistiche:
                            // Direction None means no record exchange. Only statistics and
                            // resource files are requested.
                            syncOptions.SyncDirection = SyncMode.None;
                            syncOptions.SyncFiles = SyncFilesMode.SyncDisabled;
                            syncOptions.SyncStatistics = SyncFilesMode.ForceInit;
                            syncOptions.CloseWorkShift = false;
                            syncOptions.CreateXEDocument = false;
                            syncOptions.DownloadResourceFiles = true;
                            break;
                        case BriraRa.Constants.SyncOption.XECarico:
                            syncOptions.SyncDirection = SyncMode.Both;
                            syncOptions.SyncFiles = SyncFilesMode.SyncDifferences;
                            syncOptions.SyncStatistics = SyncFilesMode.SyncDisabled;
                            syncOptions.CloseWorkShift = false;
                            syncOptions.CreateXEDocument = true;
                            // WaitServer is only ever set to true here. The option string is
                            // checked for this case's code without regard to case, and WaitServer
                            // keeps its prior value when the code is absent.
                            if (App.Current.Options.WaitServerElab.Contains("XC", StringComparison.InvariantCultureIgnoreCase))
                                syncOptions.WaitServer = true;
                            syncOptions.XEType = DocXETipo.Carico;
                            // The document date is today's date with no time part.
                            syncOptions.XEDocumentDate = DateTime.Now.Date;
                            break;
                        case BriraRa.Constants.SyncOption.XEScarico:
                            syncOptions.SyncDirection = SyncMode.Both;
                            syncOptions.SyncFiles = SyncFilesMode.SyncDifferences;
                            syncOptions.SyncStatistics = SyncFilesMode.SyncDisabled;
                            syncOptions.CloseWorkShift = false;
                            syncOptions.CreateXEDocument = true;
                            if (App.Current.Options.WaitServerElab.Contains("XS", StringComparison.InvariantCultureIgnoreCase))
                                syncOptions.WaitServer = true;
                            syncOptions.XEType = DocXETipo.Scarico;
                            syncOptions.XEDocumentDate = DateTime.Now.Date;
                            break;
                        case BriraRa.Constants.SyncOption.FineGiornata:
                            syncOptions.SyncDirection = SyncMode.Both;
                            syncOptions.SyncFiles = SyncFilesMode.SyncDifferences;
                            syncOptions.SyncStatistics = SyncFilesMode.SyncDisabled;
                            // Only this option closes the work shift. The other cases set
                            // CloseWorkShift to false.
                            syncOptions.CloseWorkShift = true;
                            if (App.Current.Options.WaitServerElab.Contains("CT", StringComparison.InvariantCultureIgnoreCase))
                                syncOptions.WaitServer = true;
                            syncOptions.CreateXEDocument = false;
                            break;
                        case BriraRa.Constants.SyncOption.DatiECatalogo:
                            syncOptions.SyncDirection = SyncMode.Both;
                            syncOptions.SyncStatistics = SyncFilesMode.SyncDisabled;
                            syncOptions.SyncFiles = SyncFilesMode.SyncDifferences;
                            syncOptions.CloseWorkShift = false;
                            syncOptions.CreateXEDocument = false;
                            break;
                        case BriraRa.Constants.SyncOption.ScaricaIFileDiSupporto:
                            syncOptions.SyncDirection = SyncMode.None;
                            syncOptions.SyncFiles = SyncFilesMode.SyncDisabled;
                            syncOptions.SyncStatistics = SyncFilesMode.SyncDisabled;
                            syncOptions.CloseWorkShift = false;
                            syncOptions.CreateXEDocument = false;
                            // Turning off RequestInit here means the table check below also
                            // applies, even when the mode was Initialize.
                            syncOptions.RequestInit = false;
                            syncOptions.DownloadResourceFiles = true;
                            break;
                        case BriraRa.Constants.SyncOption.EliminaDatiETrasferisciImmagini:
                            syncOptions.SyncFiles = SyncFilesMode.ForceInit;
                            break;
                        default:
                            break;
                    }
                    // Whenever no init is requested, any SyncFiles value chosen above is replaced.
                    // Differences are synced only if both FilesTes and FilesRig exist locally,
                    // otherwise file sync is disabled.
                    if (!syncOptions.RequestInit)
                    {
                        if ((Application.Current.One.ExistsTable("FilesTes")) && (Application.Current.One.ExistsTable("FilesRig")))
                        {
                            syncOptions.SyncFiles = SyncFilesMode.SyncDifferences;
                        }
                        else
                        {
                            syncOptions.SyncFiles = SyncFilesMode.SyncDisabled;
                        }
                    }
                    // When uploads are not allowed, Upload and Both are reduced to Download. None
                    // and Download pass through unchanged.
                    if (!Application.Current.CanUploadData)
                    {
                        if ((syncOptions.SyncDirection == SyncMode.Upload) || (syncOptions.SyncDirection == SyncMode.Both))
                        {
                            syncOptions.SyncDirection = SyncMode.Download;
                        }
                    }

                    // Paired with the EnableOrDisable(false) call in the outer finally, which runs
                    // whether the session succeeds or fails.
                    DependencyService.Get<ISuspendModeService>().EnableOrDisable(true);

                    labelStatus.Text = $"{connection.Name} - {(syncOptions.RequestInit ? "inizializzazione" : "sincronizzazione")} in corso...";

                    // The client raises the events wired below while SyncAll runs. The handlers
                    // must be attached before SyncAll starts.
                    var syncOneClient = new BriraRa.Sync.SyncBriraRaClient(syncOptions);

                    syncOneClient.StatusMessage += (sender, e) =>
                    {
                        // SyncAll runs inside Task.Run, so events can arrive off the UI thread.
                        // Label updates are therefore marshalled to the main thread.
                        Application.Current.InvokeOnMainThread(() =>
                        {
                            this.labelDetail.Text = e.Message;
                        });
                    };
                    syncOneClient.SyncSessionReadOnly += (sender, e) =>
                    {
                        Application.Current.InvokeOnMainThread(() =>
                        {
                            var warning = "Server in sola lettura, i dati inseriti non saranno inviati.";
                            this.labelWarning.Text = warning;
                            this.labelWarning.IsVisible = true;
                        });
                    };

                    // Set only by the SyncTerminated handler. If that event never fires during
                    // SyncAll, it stays null and the result handling below is skipped.
                    SyncSessionInfo syncSessionInfo = null;
                    syncOneClient.SyncTerminated += (sender, e) =>
                    {
                        syncSessionInfo = e.SyncSessionInfo;
                    };

                    syncOneClient.SyncSysTableCreated += (sender, e) =>
                    {
                        // Creates the application tables in the storage held by the options
                        // whenever the client reports that its system tables were created.
                        Application.Current.CreateTables(syncOptions.Storage);
                    };

                    this.activityIndicator.IsRunning = true;
                    try
                    {
                        // Any pending crash log is sent before the session starts. The boolean
                        // result is ignored, and failures inside it are swallowed, so they never
                        // stop the sync.
                        await TrySendLogCrash(syncOneClient);
                        await Task.Run(() =>
                        {
                            syncOneClient.SyncAll();
                        });

                    }
                    finally
                    {
                        // Stops the spinner even when SyncAll throws. The exception then reaches
                        // the outer catch.
                        this.activityIndicator.IsRunning = false;
                    }

                    if (syncSessionInfo != null)
                    {
                        labelDetail.Text = "rilettura opzioni";
                        // The status refresh receives whether init was requested.
                        Application.Current.RefreshStatus(syncOptions.RequestInit);

                        labelDetail.Text = "operazione terminata";
                        imageInitIndicator.IsVisible = syncSessionInfo.IsInit && !syncOptions.RequestInit; ;

                        // The server-side IsInit flag counts as an init just like a requested one.
                        // In either case the publication's schema version becomes the stored
                        // subscriber version.
                        if (syncSessionInfo.IsInit || syncOptions.RequestInit)
                        {
                            Application.Current.DevicePreferences.SubscriberSchemaVer = syncOptions.SubscriberPublicationMetadata.SchemaVer;
                        }
                        // Takes the stored value whether or not it changed in this session.
                        EntityMetadata.CurrentSchemaRevision = Application.Current.DevicePreferences.SubscriberSchemaVer;

                        Application.Current.DevicePreferences.Licensed = syncSessionInfo.Licensed;
                        // An unlicensed result clears the module flags to 0 rather than keeping
                        // older values.
                        if (syncSessionInfo.Licensed)
                        {
                            Application.Current.DevicePreferences.LicenseModules = syncSessionInfo.LicenseModules;
                        }
                        else
                        {
                            Application.Current.DevicePreferences.LicenseModules = 0;
                        }

                        if (syncSessionInfo.IsInit || syncOptions.RequestInit)
                        {
                            Application.Current.DevicePreferences.SyncLastInitDate = DateTime.Now;
                            Application.Current.CurrentProfile.Initialize();
                        }
                        // The last-sync time moves forward only when data could have been
                        // downloaded. That time feeds the download interval check in
                        // SendAndReceive mode.
                        if ((syncOptions.RequestInit) || (syncOptions.SyncDirection == SyncMode.Both) || (syncOptions.SyncDirection == SyncMode.Download))
                        {
                            Application.Current.DevicePreferences.SyncLastDate = DateTime.Now;
                        }
                        // Updates the time that the statistics interval check in SendAndReceive
                        // mode compares against.
                        if ((syncOptions.RequestInit) || (syncOptions.SyncStatistics == SyncFilesMode.ForceInit) || (syncOptions.SyncStatistics == SyncFilesMode.SyncDifferences))
                        {
                            Application.Current.DevicePreferences.SyncStatsLastDate = DateTime.Now;
                        }

                        var message = "";
                        if (!string.IsNullOrEmpty(syncSessionInfo.ServerMessage))
                        {
                            message += syncSessionInfo.ServerMessage + "\n\n";
                        }
                        // When the elapsed time has a minutes part, the total is shown in minutes
                        // with two decimals, otherwise as whole seconds. For example, 90 seconds
                        // shows "1.5 minuti" and 45 seconds shows "45 secondi".
                        message += $"{(syncOptions.RequestInit ? "inizializzazione" : "sincronizzazione")} terminata\nRicevuti {syncSessionInfo.RecordReceived}, inviati {syncSessionInfo.RecordSent} in {(syncSessionInfo.ElapsedTime.Minutes > 0 ? Math.Round(syncSessionInfo.ElapsedTime.TotalMinutes,2) : Math.Round(syncSessionInfo.ElapsedTime.TotalSeconds))} {(syncSessionInfo.ElapsedTime.Minutes > 0 ? "minuti" : "secondi")}";
                        // Hides the main layout before the summary. Done waits for the user to
                        // close the message.
                        layoutMain.IsVisible = false;
                        Application.Current.Messages.Info(message, () =>
                        {
                            Done?.Invoke(this, EventArgs.Empty);
                        });
                    }
                    // Reached only when no exception occurred, including the case where no session
                    // info was reported. Failures send SyncExceptionMessage instead.
                    MessagingCenter.Send(Application.Current, new SyncEndMessage());
                }
                catch (Exception ex)
                {
                    // Waits half a second before raising Error and sending the exception message.
                    await Task.Delay(500);
                    Error?.Invoke(this, new ErrorEventArgs(ex));
                    MessagingCenter.Send(Application.Current, new SyncExceptionMessage(ex));
                }
            }
            finally
            {
                try
                {
                    // Runs after both success and failure, even if the exception came before the
                    // matching call with true. Its own failures are shown through Messages.Error
                    // so they do not escape the finally block.
                    DependencyService.Get<ISuspendModeService>().EnableOrDisable(false);
                }
                catch (Exception ex)
                {
                    Application.Current.Messages.Error(ex);
                }
            }
        }

        /// <summary>
        /// Reads the crash log, sends its whole text as an Error-level message, and deletes the
        /// file only after sending completes. Any exception is swallowed, so a failed send leaves
        /// the file in place and returns false. True means the file existed, was sent and was
        /// deleted.
        /// </summary>
        private async Task<bool> TrySendLogCrash(BriraRa.Sync.SyncBriraRaClient one)
        {
            bool fileSent = false;
            try
            {
                if (File.Exists(One.Forms.OneApp.CrashLogFilePath))
                {
                    var message = File.ReadAllText(One.Forms.OneApp.CrashLogFilePath);
                    await one.LogMessage(BriraRa.Sync.LogLevel.Error, message);
                    File.Delete(One.Forms.OneApp.CrashLogFilePath);

                    fileSent = true;
                }
            }
            catch (Exception) { }

            return fileSent;
        }

        /// <summary>
        /// Returning true marks the hardware back button as handled, so the popup cannot be
        /// dismissed with it while the page is shown.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
