// Stand-in for Xamarin.Essentials (Android): Platform, DeviceInfo, MainThread and Permissions answered by this
// device, and the calls that hand over to another app (Launcher, Email, Map) or to a location or geocoding
// service, which the device prints on standard output. It has no GPS fix and no geocoder, so those
// answer with nothing found.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        /// <summary>
        /// Does nothing here, whereas Xamarin.Essentials records the given activity so that its
        /// later calls can use it.
        /// </summary>
        public static void Init(Activity activity, Bundle bundle)
        {
        }

        /// <summary>The answers to permission requests; this device grants every permission before it is asked.</summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
        }

        internal static void Tell(string what) => Console.WriteLine("[device] " + what);
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
    }

    public class PermissionException : UnauthorizedAccessException
    {
    }

    public enum DeviceType
    {
        /// <summary>
        /// Only Virtual is declared, with the value it has in Xamarin.Essentials, whose enum also
        /// has Unknown (0) and Physical (1).
        /// </summary>
        Virtual = 2,
    }

    /// <summary>A platform, known by its name (the app only shows it).</summary>
    public readonly struct DevicePlatform
    {
        readonly string name;

        internal DevicePlatform(string name)
        {
            this.name = name;
        }

        public override string ToString() => name;
    }

    /// <summary>A kind of device, known by its name (the app only shows it).</summary>
    public readonly struct DeviceIdiom
    {
        readonly string name;

        internal DeviceIdiom(string name)
        {
            this.name = name;
        }

        public override string ToString() => name;
    }

    /// <summary>This device: the host machine, an Android tablet that says it is virtual.</summary>
    public static class DeviceInfo
    {
        public static string Model => Build.Model;
        public static string Manufacturer => Build.Manufacturer;
        public static string Name => Build.Device;
        public static string VersionString => Build.VERSION.Release;
        public static Version Version => new Version(int.Parse(VersionString), 0);
        public static DevicePlatform Platform => new DevicePlatform("Android");
        public static DeviceIdiom Idiom => new DeviceIdiom("Tablet");
        public static DeviceType DeviceType => DeviceType.Virtual;
    }

    public static class MainThread
    {
        public static bool IsMainThread => Looper.MainLooper?.IsCurrentThread ?? false;
    }

    public enum PermissionStatus
    {
        Unknown = 0,
        Denied = 1,
        Disabled = 2,
        Granted = 3,
        Restricted = 4,
    }

    public static class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() => new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() => new TPermission().RequestAsync();

        public abstract class BasePermission
        {
            public abstract Task<PermissionStatus> CheckStatusAsync();
            public abstract Task<PermissionStatus> RequestAsync();
        }

        /// <summary>A permission made of Android permissions, granted when the device grants each of them.</summary>
        public class BasePlatformPermission : BasePermission
        {
            public virtual (string androidPermission, bool isRuntime)[] RequiredPermissions => Array.Empty<(string, bool)>();

            public override Task<PermissionStatus> CheckStatusAsync()
            {
                var context = Android.App.Application.Context;
                // A permission that the manifest does not declare just yields Denied here, whereas
                // Xamarin.Essentials throws PermissionException for it; an empty
                // RequiredPermissions list yields Granted.
                var granted = RequiredPermissions.All(p => !p.isRuntime || context.CheckSelfPermission(p.androidPermission) == Android.Content.PM.Permission.Granted);
                return Task.FromResult(granted ? PermissionStatus.Granted : PermissionStatus.Denied);
            }

            /// <summary>The device asks nothing of the user for a permission it already grants.</summary>
            public override Task<PermissionStatus> RequestAsync() => CheckStatusAsync();
        }

        public class LocationWhenInUse : BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions => new[]
            {
                (Android.Manifest.Permission.AccessCoarseLocation, true),
                (Android.Manifest.Permission.AccessFineLocation, true),
            };
        }

        public class Phone : BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions => new[]
            {
                (Android.Manifest.Permission.ReadPhoneState, true),
                (Android.Manifest.Permission.CallPhone, true),
            };
        }

        public class StorageRead : BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions => new[] { (Android.Manifest.Permission.ReadExternalStorage, true) };
        }

        public class StorageWrite : BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions => new[] { (Android.Manifest.Permission.WriteExternalStorage, true) };
        }
    }

    public enum DistanceUnits
    {
        Kilometers = 0,
        Miles = 1,
    }

    public class Location
    {
        const double EarthRadiusKm = 6371;

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }

        /// <summary>The great-circle (haversine) distance.</summary>
        public double CalculateDistance(Location locationEnd, DistanceUnits units)
        {
            double Rad(double deg) => deg * Math.PI / 180;
            var dLat = Rad(locationEnd.Latitude - Latitude);
            var dLon = Rad(locationEnd.Longitude - Longitude);
            var a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(Rad(Latitude)) * Math.Cos(Rad(locationEnd.Latitude)) * Math.Pow(Math.Sin(dLon / 2), 2);
            var km = 2 * EarthRadiusKm * Math.Asin(Math.Min(1, Math.Sqrt(a)));
            return units == DistanceUnits.Miles ? km / 1.609344 : km;
        }

        /// <summary>
        /// Writes "latitude,longitude" in invariant format, for example 48.85,2.35, which is the
        /// text Map.OpenAsync prints; Xamarin.Essentials' Location writes each property with its
        /// name instead.
        /// </summary>
        public override string ToString() => $"{Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture)},{Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture)}";
    }

    public enum GeolocationAccuracy
    {
        /// <summary>
        /// Only Low and Best are declared, with the values they have in Xamarin.Essentials, whose
        /// enum also has Default, Lowest, Medium and High.
        /// </summary>
        Low = 2,
        Best = 5,
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy)
        {
            DesiredAccuracy = accuracy;
        }

        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
            DesiredAccuracy = accuracy;
            Timeout = timeout;
        }

        public TimeSpan Timeout { get; set; }
        public GeolocationAccuracy DesiredAccuracy { get; set; }
    }

    public static class Geolocation
    {
        public static Task<Location> GetLocationAsync(GeolocationRequest request) => GetLocationAsync(request, CancellationToken.None);

        /// <summary>This device has no location fix: like a device whose providers found none in time, it answers null.</summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            // The token is never looked at, as the null answer is ready at once; in
            // Xamarin.Essentials, cancelling it ends the wait for a fix.
            Platform.Tell($"location asked (accuracy {request.DesiredAccuracy}, timeout {request.Timeout.TotalSeconds}s): no fix");
            return Task.FromResult<Location>(null);
        }
    }

    public static class Geocoding
    {
        /// <summary>This device has no geocoder service, so no address is found.</summary>
        public static Task<IEnumerable<Location>> GetLocationsAsync(string address)
        {
            Platform.Tell($"geocoding asked for \"{address}\": no geocoder, nothing found");
            return Task.FromResult(Enumerable.Empty<Location>());
        }
    }

    public class MapLaunchOptions
    {
        public string Name { get; set; }
    }

    public static class Map
    {
        public static Task OpenAsync(Location location, MapLaunchOptions options)
        {
            Platform.Tell($"maps opened at {location}" + (string.IsNullOrEmpty(options?.Name) ? "" : $" \"{options.Name}\""));
            return Task.CompletedTask;
        }
    }

    public abstract class FileBase
    {
        string fileName;

        protected FileBase(string fullPath, string contentType = null)
        {
            FullPath = fullPath ?? throw new ArgumentNullException(nameof(fullPath));
            ContentType = contentType;
        }

        public string FullPath { get; }
        public string ContentType { get; }
        public string FileName
        {
            get => fileName ?? Path.GetFileName(FullPath);
            set => fileName = value;
        }

        internal string Describe() => FullPath + (fileName != null && fileName != Path.GetFileName(FullPath) ? $" as \"{fileName}\"" : "") + (ContentType != null ? " (" + ContentType + ")" : "") + (File.Exists(FullPath) ? "" : " [missing]");
    }

    public class ReadOnlyFile : FileBase
    {
        public ReadOnlyFile(string fullPath, string contentType = null) : base(fullPath, contentType) { }
    }

    public class OpenFileRequest
    {
        public ReadOnlyFile File { get; set; }
    }

    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            Platform.Tell("opened " + uri);
            return Task.CompletedTask;
        }

        public static Task OpenAsync(OpenFileRequest request)
        {
            Platform.Tell("opened file " + request.File.Describe());
            return Task.CompletedTask;
        }

        /// <summary>
        /// Always true here, as nothing is really opened; Xamarin.Essentials returns false when no
        /// app on the device can handle the URI.
        /// </summary>
        public static async Task<bool> TryOpenAsync(Uri uri)
        {
            await OpenAsync(uri);
            return true;
        }
    }

    public enum EmailBodyFormat
    {
        /// <summary>
        /// Html, the other format in Xamarin.Essentials, is not declared here.
        /// </summary>
        PlainText = 0,
    }

    public class EmailAttachment : FileBase
    {
        public EmailAttachment(string fullPath, string contentType = null) : base(fullPath, contentType) { }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public EmailBodyFormat BodyFormat { get; set; }
        public List<string> To { get; set; }
        public List<string> Cc { get; set; }
        public List<string> Bcc { get; set; }
        public List<EmailAttachment> Attachments { get; set; } = new List<EmailAttachment>();
    }

    public static class Email
    {
        /// <summary>The mail app opens with the message ready; the device prints it, with its attachments' paths.</summary>
        public static Task ComposeAsync(EmailMessage message)
        {
            var text = "e-mail composed:"
                + $"\n  to: {string.Join(", ", message.To)}"
                + (message.Cc.Count > 0 ? $"\n  cc: {string.Join(", ", message.Cc)}" : "")
                + (message.Bcc.Count > 0 ? $"\n  bcc: {string.Join(", ", message.Bcc)}" : "")
                + $"\n  subject: {message.Subject}"
                + $"\n  body ({message.BodyFormat}): {message.Body}";
            foreach (var attachment in message.Attachments)
                text += "\n  attachment: " + attachment.Describe();
            Platform.Tell(text);
            return Task.CompletedTask;
        }
    }

    /// <summary>The device's contacts; present so that the files' using alias resolves (no member is called).</summary>
    public static class Contacts
    {
    }
}
