// Stand-in for Xamarin.Forms.Platform.Android's Forms class and platform services: Init makes this device the
// platform of Xamarin.Forms (RuntimePlatform "Android", a tablet held upright): main-thread work and timers run
// on Android's main looper, and the system resources that Application asks for are registered.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>Flags that turn on experimental features; Device.SetFlags takes them at Init.</summary>
        public static void SetFlags(params string[] flags) => pendingFlags = flags;

        static string[] pendingFlags = Array.Empty<string>();

        public static void Init(Context activity, Bundle bundle)
        {
            if (IsInitialized)
                return;
            Device.SetFlags(pendingFlags);
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo();
            // The idiom is always Tablet here; Xamarin.Forms on Android picks Phone or Tablet from
            // the device's smallest screen width.
            Device.SetIdiom(TargetIdiom.Tablet);
            DependencyService.Register<ISystemResourcesProvider, ResourcesProvider>();
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>The screen: a tablet of 800 x 1280 dp held upright, one pixel to the dp.</summary>
    sealed class AndroidDeviceInfo : DeviceInfo
    {
        public AndroidDeviceInfo()
        {
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize => new Size(800, 1280);
        public override Size ScaledScreenSize => PixelScreenSize;
        public override double ScalingFactor => 1;
    }

    /// <summary>The styles that Device.Styles names, as the Android platform gives them.</summary>
    public sealed class ResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            // Each style is an empty Style for Label with no setters; on Android these styles
            // carry the platform's text appearances.
            foreach (var key in new[] { Device.Styles.TitleStyleKey, Device.Styles.SubtitleStyleKey, Device.Styles.BodyStyleKey,
                Device.Styles.CaptionStyleKey, Device.Styles.ListItemTextStyleKey, Device.Styles.ListItemDetailTextStyleKey })
                resources[key] = new Style(typeof(Label));
            return resources;
        }
    }

    sealed class AndroidPlatformServices : IPlatformServices
    {
        static Handler Main => new Handler(Looper.MainLooper ?? throw new InvalidOperationException("No main looper: the host prepares it."));

        public bool IsInvokeRequired => !(Looper.MainLooper?.IsCurrentThread ?? false);

        /// <summary>
        /// Always Light here; on Android the theme follows the system's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => Main.Post(action);

        public Ticker CreateTicker() => new LooperTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
            {
                var response = await client.GetAsync(uri, cancellationToken).ConfigureAwait(false);
                // A failed status throws HttpRequestException here; Xamarin.Forms on Android logs
                // a warning and returns null.
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStorage(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal));

        /// <summary>
        /// Only writes a line to the console; on Android the URI is opened by starting a view
        /// intent.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("[device] opened " + uri);

        /// <summary>The callback runs on the main thread after each interval for as long as it answers true.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            void Tick()
            {
                if (callback())
                    Main.PostDelayed(Tick, (long)interval.TotalMilliseconds);
            }
            Main.PostDelayed(Tick, (long)interval.TotalMilliseconds);
        }

        public void QuitApplication() => Console.Error.WriteLine("Xamarin.Forms on Android does not quit the application.");

        /// <summary>
        /// What a native view measures, roughly, as no renderer runs: a text takes half its font size a character and
        /// 1.3 times it a line (wrapped to the width given where it wraps), a control is 48 high to be touched, a
        /// picture 24 square; a view of its own kind (a list, map, chart, web or drawing area) takes the room given.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            double fontSize = view is IFontElement fe && fe.FontSize > 0 ? fe.FontSize : 14;
            Size Text(string text, bool wrap, double padWidth, double padHeight, double minHeight)
            {
                var lines = (text ?? "").Split('\n');
                var width = lines.Max(l => l.Length) * fontSize * 0.5;
                var count = (double)lines.Length;
                var room = widthConstraint - padWidth;
                if (wrap && width > room && room > 0)
                {
                    count = lines.Sum(l => Math.Max(1, Math.Ceiling(l.Length * fontSize * 0.5 / room)));
                    width = room;
                }
                return new Size(width + padWidth, Math.Max(minHeight, count * fontSize * 1.3 + padHeight));
            }
            Size size;
            switch (view)
            {
                case Label label:
                    size = Text(label.FormattedText?.ToString() ?? label.Text, label.LineBreakMode == LineBreakMode.WordWrap || label.LineBreakMode == LineBreakMode.CharacterWrap,
                        label.Padding.HorizontalThickness, label.Padding.VerticalThickness, 0);
                    break;
                case Button button:
                    size = string.IsNullOrEmpty(button.Text) ? new Size(48, 48) : Text(button.Text, false, 32, 16, 48);
                    break;
                case Editor editor:
                    size = Text(string.IsNullOrEmpty(editor.Text) ? editor.Placeholder : editor.Text, true, 16, 24, 48);
                    break;
                case InputView input:
                    size = Text(string.IsNullOrEmpty(input.Text) ? input.Placeholder : input.Text, false, 16, 24, 48);
                    break;
                case Picker picker:
                    size = Text(picker.SelectedItem?.ToString() ?? picker.Title, false, 16, 24, 48);
                    break;
                case DatePicker date:
                    size = Text(date.Date.ToString(string.IsNullOrEmpty(date.Format) ? "d" : date.Format), false, 16, 24, 48);
                    break;
                case TimePicker time:
                    size = Text(DateTime.Today.Add(time.Time).ToString(string.IsNullOrEmpty(time.Format) ? "t" : time.Format), false, 16, 24, 48);
                    break;
                case Switch _:
                    size = new Size(52, 48);
                    break;
                case CheckBox _:
                case ActivityIndicator _:
                case ImageButton _:
                    size = new Size(48, 48);
                    break;
                case Image image:
                    size = image.Source == null ? Size.Zero : new Size(24, 24);
                    break;
                default:
                    size = new Size(double.IsInfinity(widthConstraint) ? 300 : widthConstraint, Math.Min(heightConstraint, 300));
                    break;
            }
            return new SizeRequest(size);
        }
    }

    /// <summary>Animations are off on this device (as with Android's animator scale at 0): they end at once.</summary>
    sealed class LooperTicker : Ticker
    {
        Timer timer;

        public override bool SystemEnabled => false;

        protected override void EnableTimer() => timer = new Timer(_ => new Handler(Looper.MainLooper).Post(() => SendSignals()), null, 16, 16);

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    /// <summary>The application's private files, for Application.Properties and the like.</summary>
    sealed class IsolatedStorage : IIsolatedStorageFile
    {
        readonly string root;

        public IsolatedStorage(string root)
        {
            this.root = root;
        }

        string Full(string path) => Path.Combine(root, path);

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(File.Open(Full(path), mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(File.Open(Full(path), mode, access, share));
    }
}
