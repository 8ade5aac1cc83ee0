/*
 * Android entry activity that hosts the Xamarin.Forms app and wires platform services into it.
 * OnCreate sets the toolbar layouts, initialises the current-activity plugin, builds the App
 * through CreateApplication and loads it, then publishes itself as Instance. CreateApplication
 * registers dependency services, initialises the UI libraries and creates the SQLite-backed
 * configuration passed to App. The other members expose printing, activity results, a screen wake
 * lock, permission results and back handling to shared code.
 */
using System;

using Android.App;
using Android.Content.PM;
using Android.Content;
using Android.OS;
using One.Core;
using BriraRa.Data;
using BriraRa.Entities;
using BriraRa.Repositories;
using BriraRa.Forms.Droid.Services;
using Android.Print;
using Android.Views;
using Xamarin.Forms.Maps;
using Xamarin.Forms;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup;

namespace BriraRa.Forms.Droid
{
    /// <summary>
    /// Because rotation, screen size and keyboard changes are listed, Android delivers them to the
    /// running activity instead of recreating it, so the loaded app is not rebuilt on rotation.
    /// </summary>
    [Activity(Label = "BriraRa",
              Icon = "@drawable/icon",
              ConfigurationChanges = ConfigChanges.ScreenSize |
              ConfigChanges.Orientation |
              ConfigChanges.KeyboardHidden |
              ConfigChanges.Keyboard)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        App mobileApp;
        /// <summary>
        /// Set only after LoadApplication returns, so it is null while the app is being
        /// constructed.
        /// </summary>
        public static MainActivity Instance;
        /// <summary>
        /// Guards creation and release of the single shared wake lock.
        /// </summary>
        static object powerManagerLock = new object();
        private static Android.OS.PowerManager.WakeLock wakeLock;
        private const int RequestCode = 16041; // A fake request code value for the activity we are responsible for.
        /// <summary>
        /// Filled by CreateApplication; PrintJob depends on that having run.
        /// </summary>
        private static Android.Print.PrintManager mgr = null;

        protected override void OnCreate(Bundle bundle)
        {
            // Layout resources must be assigned before base.OnCreate, which uses them to build the
            // tab bar and toolbar.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;
            base.OnCreate(bundle);
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Init(this, bundle);
            this.mobileApp = CreateApplication(bundle);
            this.LoadApplication(this.mobileApp);
            Instance = this;
        }

        private App CreateApplication(Bundle bundle)
        {
            mgr = (PrintManager)GetSystemService(Context.PrintService);
            Xamarin.Forms.DependencyService.Register<DiagnosticService>();
            Xamarin.Forms.DependencyService.Register<PhoneCallServiceImlementation>();
            Xamarin.Forms.DependencyService.Register<PrintServiceImplementation>();
            Xamarin.Forms.DependencyService.Register<SuspendModeServiceImplementation>();

            Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");
            FFImageLoading.Forms.Platform.CachedImageRenderer.Init();
            FFImageLoading.ImageService.Instance.Initialize(new FFImageLoading.Config.Configuration()
            {
                VerboseLogging = false,
                VerbosePerformanceLogging = false,
                VerboseMemoryCacheLogging = false,
                VerboseLoadingCancelledLogging = false,
            });

            // Initialize the popup library.
            Popup.Init(this);
            Xamarin.Essentials.Platform.Init(this, bundle);

            // Flags have to be set before Forms.Init to take effect.
            Xamarin.Forms.Forms.SetFlags("FastRenderers_Experimental", "CollectionView_Experimental");
            Xamarin.Forms.Forms.Init(this, bundle);

            Xamarin.FormsMaps.Init(this, bundle);
            PanCardView.Droid.CardsViewRenderer.Preserve();
            XamForms.Controls.Droid.Calendar.Init();

            var n = CheckSelfPermission(Android.Manifest.Permission.Bluetooth); 
            var n1 = CheckSelfPermission(Android.Manifest.Permission.BluetoothConnect);
            var n2 = CheckSelfPermission(Android.Manifest.Permission.BluetoothScan); 

            // The configuration combines the "android" and "tablet" labels, this SQLite provider,
            // the app documents folder and the external storage root; Preferences are set up from
            // it before App is constructed.
            DataProviderSQLite dataProvider = new DataProviderSQLite();
            
            Config setup = new Config("android", "tablet", dataProvider, System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), Android.OS.Environment.ExternalStorageDirectory.AbsolutePath);
            Preferences.Setup(setup);

            return new App(setup);
        }

        public PrintJob PrintJob(string name, PrintDocumentAdapter adapter, PrintAttributes attrs)
        {
            return (mgr.Print(name, adapter, attrs));
        }

        /// <summary>
        /// On memory pressure the image memory cache is dropped and a full blocking garbage
        /// collection forced, whatever the trim level.
        /// </summary>
        public override void OnTrimMemory([Android.Runtime.GeneratedEnum] TrimMemory level)
        {
            FFImageLoading.ImageService.Instance.InvalidateMemoryCache();
            System.GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
            base.OnTrimMemory(level);
        }

        /// <summary>
        /// Always uses the fixed RequestCode; a failure to start is shown as an error instead of
        /// thrown.
        /// </summary>
        public void StartActivityForResult(Intent intent)
        {
            try
            {
                StartActivityForResult(intent, RequestCode);
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }

        /// <summary>
        /// True keeps the device awake: a full wake lock, created once and reused, is acquired and
        /// the window keeps the screen on. False releases the lock if one exists and clears the
        /// flag; errors are shown rather than thrown.
        /// </summary>
        public void EnableOrDisableSuspendMode(bool suspendMode)
        {
            try
            {
                if (suspendMode)
                {
                    lock (powerManagerLock)
                    {
                        if (wakeLock == null)
                        {
                            var powerManager = (Android.OS.PowerManager)GetSystemService(Context.PowerService);
                            wakeLock = powerManager.NewWakeLock(Android.OS.WakeLockFlags.Full | Android.OS.WakeLockFlags.AcquireCausesWakeup, "One Sync WakeLock Tag");
                        }
                    }
                    wakeLock.Acquire();
                    Window.SetFlags(Android.Views.WindowManagerFlags.KeepScreenOn, Android.Views.WindowManagerFlags.KeepScreenOn);
                }
                else
                {
                    lock (powerManagerLock)
                    {
                        if (wakeLock != null)
                        {
                            wakeLock.Release();
                        }
                    }
                    Window.ClearFlags(Android.Views.WindowManagerFlags.KeepScreenOn);
                }
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }

        /// <summary>
        /// Results go to Xamarin.Essentials first so its permission requests complete; an
        /// InvalidOperationException from either call is ignored.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults)
        {
            try
            {
                Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
            catch (System.InvalidOperationException)
            {
                // Ignore
            }
        }

        /// <summary>
        /// Rg.Plugins.Popup offers the back press to an open popup first and calls
        /// base.OnBackPressed only when none handles it.
        /// </summary>
        public override void OnBackPressed()
        {
            Popup.SendBackPressed(base.OnBackPressed);
        }
    }
}
