// Stand-in for Mono.Android's smaller Android namespaces: Manifest permissions, Android.Runtime, Views (the
// window and its flags), Widget (Toast, shown on standard output), Net (Uri), Util, and namespaces that the
// app's files import without using a type from them.
using System;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string Bluetooth = "android.permission.BLUETOOTH";
            public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
            public const string BluetoothScan = "android.permission.BLUETOOTH_SCAN";
            public const string CallPhone = "android.permission.CALL_PHONE";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string ReadPhoneState = "android.permission.READ_PHONE_STATE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public enum JniHandleOwnership
    {
    }

    public static class ResourceIdManager
    {
        /// <summary>The resource ids stand as constants in the designer files: nothing to update.</summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 0x80,
    }

    /// <summary>The activity's window: its flags, of which keeping the screen on is told on standard output.</summary>
    public class Window : Java.Lang.Object
    {
        public WindowManagerFlags Flags { get; private set; }

        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask)
        {
            var was = Flags;
            Flags = (Flags & ~mask) | (flags & mask);
            Report(was);
        }

        public void ClearFlags(WindowManagerFlags flags)
        {
            var was = Flags;
            Flags &= ~flags;
            Report(was);
        }

        void Report(WindowManagerFlags was)
        {
            if ((was ^ Flags).HasFlag(WindowManagerFlags.KeepScreenOn))
                Console.WriteLine("[device] screen " + (Flags.HasFlag(WindowManagerFlags.KeepScreenOn) ? "kept on" : "may turn off"));
        }
    }

    public class View : Java.Lang.Object
    {
        protected View(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }
        public View(Android.Content.Context context) { }
        public View(Android.Content.Context context, Android.Util.IAttributeSet attrs) { }
        public View(Android.Content.Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) { }
    }

    public abstract class ViewGroup : View
    {
        protected ViewGroup(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public ViewGroup(Android.Content.Context context) : base(context) { }
        public ViewGroup(Android.Content.Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        public ViewGroup(Android.Content.Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    }
}

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
    }

    /// <summary>A short message over the screen: the device prints it.</summary>
    public class Toast : Java.Lang.Object
    {
        readonly string text;

        Toast(string text)
        {
            this.text = text;
        }

        public static Toast MakeText(Android.Content.Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => Console.WriteLine("[toast] " + text);
    }
}

namespace Android.Net
{
    /// <summary>An immutable URI reference; a content URI made by a FileProvider remembers the file it shares.</summary>
    public class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text, string filePath = null)
        {
            this.text = text;
            FilePath = filePath;
        }

        internal string FilePath { get; }

        public static Uri Parse(string uriString) => new Uri(uriString);

        internal static Uri ForFile(string text, string filePath) => new Uri(text, filePath);

        public override string ToString() => text;
    }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
    }
}

namespace Android.Provider
{
    /// <summary>The device settings; present so that the files' using directives resolve.</summary>
    public sealed class Settings : Java.Lang.Object
    {
    }
}

namespace Android.AccessibilityServices
{
    /// <summary>Present so that the files' using directives resolve.</summary>
    public abstract class AccessibilityService : Java.Lang.Object
    {
    }
}

namespace Android.Annotation
{
    /// <summary>Present so that the files' using directives resolve.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class TargetApiAttribute : Attribute
    {
    }
}

namespace Android.Locations
{
    /// <summary>Present so that the files' using directives resolve.</summary>
    public class LocationManager : Java.Lang.Object
    {
    }
}
