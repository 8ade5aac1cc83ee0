// Stand-in for Mono.Android's Android.OS: the device's build, storage, power and main-thread looper, with the
// folders of the data folder that the host hands to Android.App.Application.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Android.OS
{
    /// <summary>Saved instance state; this device never saves any, so activities start with null.</summary>
    public sealed class Bundle : Java.Lang.Object
    {
    }

    public enum BuildVersionCodes
    {
        Tiramisu = 33,
    }

    public static class Build
    {
        /// <summary>The host machine is the device: it names itself, and says it is a virtual one.</summary>
        public static string Manufacturer => "AndroidHost";

        public static string Model => "AndroidHost";

        public static string Device => System.Environment.MachineName;

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;

            public static string Release => "13";
        }
    }

    public static class Environment
    {
        public const string MediaMounted = "mounted";
        public const string DirectoryDocuments = "Documents";

        /// <summary>The shared storage: the folder "sdcard" of the data folder.</summary>
        public static Java.IO.File ExternalStorageDirectory => Dir(System.IO.Path.Combine(Android.App.Application.DataFolder, "sdcard"));

        public static string ExternalStorageState => MediaMounted;

        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => Dir(System.IO.Path.Combine(ExternalStorageDirectory.Path, type));

        internal static Java.IO.File Dir(string path)
        {
            System.IO.Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }

    /// <summary>Nothing cancels a print job on this device.</summary>
    public class CancellationSignal : Java.Lang.Object
    {
        public bool IsCanceled { get; }
    }

    /// <summary>A file opened for a reader or writer on the other side (the print spooler's output file).</summary>
    public class ParcelFileDescriptor : Java.Lang.Object
    {
        internal ParcelFileDescriptor(System.IO.Stream stream)
        {
            FileDescriptor = new Java.IO.FileDescriptor(stream);
        }

        public Java.IO.FileDescriptor FileDescriptor { get; }
    }

    [Flags]
    public enum WakeLockFlags
    {
        Full = 26,
        AcquireCausesWakeup = 0x10000000,
    }

    public class PowerManager : Java.Lang.Object
    {
        internal PowerManager()
        {
        }

        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock(tag);

        /// <summary>A reference-counted wake lock: each Acquire needs a Release.</summary>
        public class WakeLock : Java.Lang.Object
        {
            readonly string tag;
            int count;

            internal WakeLock(string tag)
            {
                this.tag = tag;
            }

            public void Acquire()
            {
                lock (this)
                {
                    if (count++ == 0)
                        Console.WriteLine($"[device] wake lock \"{tag}\" held: the device stays awake");
                }
            }

            public void Release()
            {
                lock (this)
                {
                    if (count == 0)
                        throw new Java.Lang.RuntimeException("WakeLock under-locked " + tag);
                    if (--count == 0)
                        Console.WriteLine($"[device] wake lock \"{tag}\" released");
                }
            }
        }
    }

    /// <summary>
    /// A thread's message loop. The host makes its main thread the main looper, as Android does for an app's
    /// process; everything the app posts to the main thread runs there, one message at a time.
    /// </summary>
    public sealed class Looper
    {
        static Looper mainLooper;
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        int busy;

        readonly Thread thread;

        Looper(Thread thread)
        {
            this.thread = thread;
        }

        public static Looper MainLooper => mainLooper;

        public bool IsCurrentThread => thread == Thread.CurrentThread;

        /// <summary>True while a message runs or waits to run.</summary>
        public bool IsBusy => Volatile.Read(ref busy) > 0;

        /// <summary>Makes the calling thread the main looper's thread, with a synchronization context that posts to it.</summary>
        public static void PrepareMainLooper()
        {
            if (mainLooper != null)
                throw new Java.Lang.RuntimeException("The main Looper has already been prepared.");
            mainLooper = new Looper(Thread.CurrentThread);
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(mainLooper));
        }

        /// <summary>Runs the main looper's messages on the calling thread until Quit.</summary>
        public static void Loop()
        {
            foreach (var message in mainLooper.queue.GetConsumingEnumerable())
            {
                try
                {
                    message();
                }
                finally
                {
                    Interlocked.Decrement(ref mainLooper.busy);
                }
            }
        }

        public void Quit() => queue.CompleteAdding();

        internal void Post(Action action)
        {
            Interlocked.Increment(ref busy);
            if (!queue.TryAdd(action))
                Interlocked.Decrement(ref busy);
        }

        sealed class LooperSynchronizationContext : SynchronizationContext
        {
            readonly Looper looper;

            public LooperSynchronizationContext(Looper looper)
            {
                this.looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (looper.IsCurrentThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    Exception error = null;
                    looper.Post(() =>
                    {
                        try { d(state); }
                        catch (Exception ex) { error = ex; }
                        finally { done.Set(); }
                    });
                    done.Wait();
                    if (error != null)
                        throw error;
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    /// <summary>Posts work to a looper, now or after a delay.</summary>
    public class Handler : Java.Lang.Object
    {
        readonly Looper looper;

        public Handler(Looper looper)
        {
            this.looper = looper;
        }

        public bool Post(Action action)
        {
            looper.Post(action);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            if (delayMillis <= 0)
                return Post(action);
            Timer timer = null;
            timer = new Timer(_ => { timer.Dispose(); looper.Post(action); }, null, delayMillis, Timeout.Infinite);
            return true;
        }
    }
}
