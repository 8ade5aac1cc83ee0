// Stand-in for Mono.Android's Android.App: the process's Application (its package and data folder, given by
// the host) and the Activity whose lifecycle the host drives as Android does.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    /// <summary>The application of this process, created by the host before any activity.</summary>
    public class Application : Context
    {
        static Application current;
        readonly string packageName;
        readonly string dataDir;

        /// <summary>Makes this the process's application; its private and shared files live in the data folder.</summary>
        public Application(string packageName, string dataDir)
        {
            this.packageName = packageName;
            this.dataDir = System.IO.Path.GetFullPath(dataDir);
            System.IO.Directory.CreateDirectory(this.dataDir);
            current = this;
        }

        public static Context Context => current;

        public override string PackageName => packageName;

        internal static string DataFolder => current?.dataDir ?? throw new InvalidOperationException("No Android application: the host creates it first.");
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    /// <summary>
    /// An activity. The host calls the Perform* steps in Android's order (create, start, resume; pause, stop,
    /// destroy), which call the activity's overridable On* methods.
    /// </summary>
    public class Activity : Context
    {
        bool finishing;

        public Android.Views.Window Window { get; } = new Android.Views.Window();

        public override string PackageName => Application.Context.PackageName;

        public event EventHandler Finished;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }

        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        public void PerformStart() => OnStart();
        public void PerformResume() => OnResume();
        public void PerformPause() => OnPause();
        public void PerformStop() => OnStop();
        public void PerformDestroy() => OnDestroy();

        /// <summary>With nothing left to go back to, the activity finishes, as on Android.</summary>
        public virtual void OnBackPressed() => Finish();

        public virtual void OnTrimMemory(TrimMemory level) { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        public virtual void StartActivityForResult(Intent intent, int requestCode) => StartActivity(intent);

        public void Finish()
        {
            if (finishing)
                return;
            finishing = true;
            Finished?.Invoke(this, EventArgs.Empty);
        }
    }
}
