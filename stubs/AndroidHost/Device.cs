// Stand-in for the Android device: AndroidHost DATA_FOLDER does for BriraRa's MainActivity what Android does and no
// more. It gives the app a data folder (private files in DATA/files, which is the app's Documents folder; shared
// storage in DATA/sdcard; cache in DATA/cache; shared preferences in DATA/shared_prefs), makes this thread the main
// looper, creates the activity and lets it create, start and resume itself; then it shows the screen as text after
// every touch and reads the touches from standard input, one per line:
//   tap TEXT          a button, toolbar item, menu entry, list row or group header, or tappable label whose
//                     text is TEXT (an entry of the closed drawer too: the drawer opens and the entry is tapped;
//                     what a list's row holds also after the row's first text: tap "CAFM25 switch"); a tappable
//                     picture or image button by its file, also after the text beside it, so that two alike can
//                     be told apart: tap "Tutti i raggruppamenti FilterSettings.png"
//   type LABEL TEXT   put TEXT into the field whose placeholder or label is LABEL, then complete it
//                     (LABEL may be quoted: type "Codice agente" 5; under a section heading it may be
//                     preceded by the section's title: type "Connessione WAN Indirizzo server" 127.0.0.1).
//                     A field's label is the one beside it, else the one above it (in a list's row under
//                     column headings, the heading above it); a date is typed as the screen shows it, or as
//                     2026-12-01
//   back              the hardware back button (the activity's OnBackPressed)
//   quit              the activity stops and the program ends (so does the end of the input)
// An empty line shows the screen again.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using Android.App;
using Android.OS;
using Xamarin.Forms.Platform.Android;

namespace AndroidHost
{
    public sealed class Device
    {
        Activity activity;
        volatile bool finished;

        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: AndroidHost DATA_FOLDER");
                return 2;
            }
            var data = Path.GetFullPath(args[0]);
            var files = Path.Combine(data, "files");
            var cache = Path.Combine(data, "cache");
            Directory.CreateDirectory(files);
            Directory.CreateDirectory(cache);
            // The app's private files folder is what .NET calls Personal / MyDocuments on Android (and the other
            // user folders lie inside it); temp files go to its cache.
            System.Environment.SetEnvironmentVariable("HOME", files);
            System.Environment.SetEnvironmentVariable("TMPDIR", cache);
            System.Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", files);
            foreach (var xdg in new[] { "XDG_DATA_HOME", "XDG_CONFIG_HOME", "XDG_CACHE_HOME" })
                System.Environment.SetEnvironmentVariable(xdg, null);
            Console.OutputEncoding = Encoding.UTF8;
            Italian();

            timersAtRest = Timer.ActiveCount;
            new Android.App.Application("brirara", data);
            Looper.PrepareMainLooper();
            var device = new Device();
            new Thread(device.Drive) { IsBackground = true, Name = "touches" }.Start();
            try
            {
                Looper.Loop();
                return 0;
            }
            catch (Exception ex)
            {
                // As on Android, an exception that the app leaves uncaught on the main thread ends it.
                Console.Out.Flush();
                Console.Error.WriteLine("FATAL EXCEPTION: main");
                Console.Error.WriteLine(ex);
                return 1;
            }
        }

        /// <summary>
        /// The device's locale is Italian, as on the devices the app is made for: like Xamarin.Android, which gives
        /// the process the device's locale, the host sets the culture of every thread (numbers, dates), whatever the
        /// machine's own locale is. .NET takes the culture's data from ICU, not from the machine's locales.
        /// </summary>
        static void Italian()
        {
            var italian = CultureInfo.GetCultureInfo("it-IT");
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = italian;
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = italian;
        }

        void Drive()
        {
            OnMain(() =>
            {
                activity = new BriraRa.Forms.Droid.MainActivity();
                activity.Finished += (s, e) => finished = true;
                activity.PerformCreate(null);
                activity.PerformStart();
                activity.PerformResume();
                return 0;
            });
            Show(Settle());

            string line;
            while (!finished && (line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0)
                {
                    Show();
                    continue;
                }
                if (Console.IsInputRedirected)
                    Console.WriteLine("> " + line);
                if (line == "quit")
                    break;
                var answer = OnMain(() => Execute(line));
                if (answer != null)
                    Console.WriteLine("(" + answer + ")");
                var settled = Settle();
                if (!finished)
                    Show(settled);
            }
            if (finished)
                Console.WriteLine("(the app has closed)");
            OnMain(() =>
            {
                activity.PerformPause();
                activity.PerformStop();
                activity.PerformDestroy();
                return 0;
            });
            Settle();
            Looper.MainLooper.Quit();
        }

        /// <summary>Runs one touch on the main thread; answers a note for the user, or null.</summary>
        string Execute(string line)
        {
            var space = line.IndexOf(' ');
            var verb = space < 0 ? line : line.Substring(0, space);
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (verb)
            {
                case "back":
                    // A dialog takes the back button before the activity: an alert, else a toolkit popup.
                    var dialogs = FormsDialog.Open;
                    var popups = Xamarin.CommunityToolkit.Extensions.NavigationExtensions.PopupStack;
                    if (dialogs.Count > 0)
                        dialogs[dialogs.Count - 1].Cancel();
                    else if (popups.Count > 0)
                        popups[popups.Count - 1].LightDismiss();
                    else
                        activity.OnBackPressed();
                    return null;
                case "tap":
                    return Screen.Take().Tap(rest);
                case "type":
                    return Screen.Take().Type(rest);
                default:
                    return "touches: tap TEXT | type LABEL TEXT | back | quit";
            }
        }

        /// <summary>Prints the screen: the one taken when the app settled, else (on a redraw, or when it did not settle) a new one.</summary>
        void Show(Screen screen = null)
        {
            var text = screen?.Text ?? OnMain(() => Screen.Take().Text);
            Console.Write(text);
            Console.Out.Flush();
        }

        static T OnMain<T>(Func<T> work)
        {
            T result = default;
            using (var done = new ManualResetEventSlim())
            {
                new Handler(Looper.MainLooper).Post(() =>
                {
                    result = work();
                    done.Set();
                });
                done.Wait();
            }
            return result;
        }

        /// <summary>The timers that stay when the app is at rest; more of them are waits (Task.Delay) still to end.</summary>
        static long timersAtRest;

        /// <summary>
        /// Waits until the app is quiet: the main thread and the thread pool idle for 300 ms (the pool's threads
        /// may be held while an alert is open), no wait of the app's still to end (a timer that stays for 2 s
        /// counts as one that runs at rest), and no page busy or activity indicator running, also for a while after
        /// the screen was taken; 15 s at most. Answers the screen taken last, or null when the app did not settle.
        /// </summary>
        static Screen Settle()
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            int quiet = 0;
            bool taken = false;
            while (clock.Elapsed < TimeSpan.FromSeconds(15))
            {
                Thread.Sleep(50);
                ThreadPool.GetAvailableThreads(out var available, out _);
                ThreadPool.GetMaxThreads(out var max, out _);
                var timers = Timer.ActiveCount;
                timersAtRest = Math.Min(timersAtRest, timers);
                // While an alert waits for the user, work that waits for its answer may hold a thread.
                var idle = !Looper.MainLooper.IsBusy && ThreadPool.PendingWorkItemCount == 0 && (available == max || FormsDialog.Open.Count > 0);
                quiet = idle ? quiet + 1 : 0;
                if ((quiet >= 6 && timers <= timersAtRest || quiet >= 40) && OnMain(Screen.Take) is var screen && !screen.Busy)
                {
                    timersAtRest = timers;
                    if (taken)
                        return screen;
                    // Taking the screen may start work of the app (a list's rows made, a value read for the first
                    // time): the app is quiet when it stays so a little longer.
                    taken = true;
                    quiet = Math.Min(quiet, 4);
                }
            }
            return null;
        }
    }
}
