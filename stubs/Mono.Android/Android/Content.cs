// Stand-in for Mono.Android's Android.Content: Context (system services, shared preferences, files, starting
// other apps), Intent, and SharedPreferences kept as Android keeps them, in shared_prefs/NAME.xml of the
// application's data folder, so that they persist between runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content.PM;

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0,
    }

    /// <summary>The levels of OnTrimMemory; this device never asks the app to trim its memory.</summary>
    public enum TrimMemory
    {
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        GrantWriteUriPermission = 0x2,
        NewDocument = 0x80000,
        NewTask = 0x10000000,
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string PrintService = "print";
        public const string PowerService = "power";

        static readonly Dictionary<string, SharedPreferences> preferences = new Dictionary<string, SharedPreferences>();
        static Android.Print.PrintManager printManager;
        static Android.OS.PowerManager powerManager;

        public abstract string PackageName { get; }

        /// <summary>
        /// The mode argument is ignored, and each name maps to one shared instance for the process;
        /// an entry is never reloaded from disk, so edits made to the file by other means are not
        /// seen while the app runs.
        /// </summary>
        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            lock (preferences)
            {
                if (!preferences.TryGetValue(name, out var prefs))
                {
                    var file = Path.Combine(Android.App.Application.DataFolder, "shared_prefs", name + ".xml");
                    preferences[name] = prefs = new SharedPreferences(file);
                }
                return prefs;
            }
        }

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            lock (preferences)
            {
                switch (name)
                {
                    case PrintService: return printManager ??= new Android.Print.PrintManager();
                    case PowerService: return powerManager ??= new Android.OS.PowerManager();
                    default: return null;
                }
            }
        }

        /// <summary>The app's own folder on shared storage: sdcard/Android/data/PACKAGE/files[/TYPE].</summary>
        public virtual Java.IO.File GetExternalFilesDir(string type)
        {
            var path = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.Path, "Android", "data", PackageName, "files");
            return Android.OS.Environment.Dir(type == null ? path : Path.Combine(path, type));
        }

        /// <summary>This device has every permission the app asks for: the user granted them.</summary>
        public virtual Permission CheckSelfPermission(string permission) => Permission.Granted;

        /// <summary>Another app would take the intent over: the device says on standard output what was asked.</summary>
        public virtual void StartActivity(Intent intent)
        {
            Console.WriteLine("[device] start activity: " + intent);
        }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionCall = "android.intent.action.CALL";

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
            : this(action)
        {
            Data = uri;
        }

        public string Action { get; }
        public Android.Net.Uri Data { get; private set; }
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public override string ToString()
        {
            var text = "act=" + Action;
            if (Data != null)
                text += " dat=" + Data + (Data.FilePath != null ? " (file " + Data.FilePath + ")" : "");
            if (Type != null)
                text += " typ=" + Type;
            if (Flags != 0)
                text += " flg=0x" + ((int)Flags).ToString("x");
            return text;
        }
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor Remove(string key);
        bool Commit();
    }

    /// <summary>One preferences file, read once and written whole on every commit.</summary>
    sealed class SharedPreferences : ISharedPreferences
    {
        readonly string file;
        readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public SharedPreferences(string file)
        {
            this.file = file;
            if (File.Exists(file))
            {
                // Only string entries are read, unlike Android, whose preference files also hold
                // int, long, float, boolean and set entries; any such entries are dropped here and
                // lost when the next commit rewrites the file.
                foreach (var e in XDocument.Load(file).Root.Elements("string"))
                    values[(string)e.Attribute("name")] = e.Value;
            }
        }

        public string GetString(string key, string defValue)
        {
            lock (values)
                return values.TryGetValue(key, out var value) ? value : defValue;
        }

        public ISharedPreferencesEditor Edit() => new Editor(this);

        bool Commit(Editor editor)
        {
            lock (values)
            {
                foreach (var change in editor.Changes)
                {
                    if (change.Value == null)
                        values.Remove(change.Key);
                    else
                        values[change.Key] = change.Value;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                var map = new XElement("map", values.OrderBy(v => v.Key, StringComparer.Ordinal)
                    .Select(v => new XElement("string", new XAttribute("name", v.Key), v.Value)));
                using (var writer = System.Xml.XmlWriter.Create(file, new System.Xml.XmlWriterSettings { Indent = true, Encoding = new System.Text.UTF8Encoding(false) }))
                    new XDocument(new XDeclaration("1.0", "utf-8", "yes"), map).Save(writer);
                // Always true: a failed write throws here, where Android's Commit returns false.
                return true;
            }
        }

        sealed class Editor : ISharedPreferencesEditor
        {
            readonly SharedPreferences owner;

            public Editor(SharedPreferences owner)
            {
                this.owner = owner;
            }

            public Dictionary<string, string> Changes { get; } = new Dictionary<string, string>();

            /// <summary>As on Android, a null value removes the key.</summary>
            public ISharedPreferencesEditor PutString(string key, string value)
            {
                Changes[key] = value;
                return this;
            }

            public ISharedPreferencesEditor Remove(string key)
            {
                Changes[key] = null;
                return this;
            }

            public bool Commit() => owner.Commit(this);
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Keyboard = 0x10,
        KeyboardHidden = 0x20,
        Orientation = 0x80,
        ScreenSize = 0x400,
    }

    public enum Permission
    {
        Granted = 0,
    }
}

namespace Android.Content.Res
{
    /// <summary>The application's resources; present so that the files' using directives resolve.</summary>
    public class Resources : Java.Lang.Object
    {
    }
}
