using System.Globalization;
using System.Runtime.CompilerServices;
using Android.OS;

namespace BriraRa.Tests;

/// <summary>
/// The Android stand-in's main thread, as the host makes it: one per process, with its own data folder.
/// </summary>
static class DroidDevice
{
    /// <summary>The device's locale is Italian, as the host makes it: every test runs in it, whatever the machine's is.</summary>
    [ModuleInitializer]
    internal static void Italian()
    {
        var italian = CultureInfo.GetCultureInfo("it-IT");
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = italian;
        CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = italian;
    }

    static readonly Lazy<string> data = new(() =>
    {
        var folder = Directory.CreateTempSubdirectory("brirara-device").FullName;
        Directory.CreateDirectory(Path.Combine(folder, "files"));
        // The app's private files folder, which .NET calls MyDocuments on Android.
        System.Environment.SetEnvironmentVariable("HOME", Path.Combine(folder, "files"));
        System.Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Path.Combine(folder, "files"));
        new Android.App.Application("brirara", folder);
        using var ready = new ManualResetEventSlim();
        new Thread(() =>
        {
            Looper.PrepareMainLooper();
            ready.Set();
            Looper.Loop();
        }) { IsBackground = true }.Start();
        ready.Wait();
        return folder;
    });

    public static string DataFolder => data.Value;

    /// <summary>Runs the work on the main thread and hands back its result or its exception.</summary>
    public static T OnMain<T>(Func<T> work)
    {
        _ = data.Value;
        var done = new TaskCompletionSource<T>();
        new Handler(Looper.MainLooper).Post(() =>
        {
            try { done.SetResult(work()); }
            catch (Exception ex) { done.SetException(ex); }
        });
        return done.Task.GetAwaiter().GetResult();
    }

    /// <summary>Runs the work on the main thread and hands back its exception.</summary>
    public static void OnMain(Action work) => OnMain(() => { work(); return 0; });
}
