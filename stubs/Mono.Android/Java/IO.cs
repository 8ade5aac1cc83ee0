// Stand-in for Mono.Android's Java.IO: files, descriptors and byte streams on the host's file system.
using System.IO;

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message) { }
        public IOException(string message, System.Exception inner) : base(message, inner) { }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message, System.Exception inner) : base(message, inner) { }
    }

    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            Path = path;
        }

        public string Path { get; }

        /// <summary>
        /// Path.GetFullPath also folds "." and ".." segments, so "a/../b" resolves to ".../b" here,
        /// whereas Java's getAbsolutePath only puts the working directory in front and keeps them.
        /// </summary>
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        /// <summary>Owner and others may read; the host's file modes are left as they are.</summary>
        public bool SetReadable(bool readable, bool ownerOnly) => System.IO.File.Exists(Path) || Directory.Exists(Path);

        public override string ToString() => Path;
    }

    /// <summary>An open file, as handed over by a ParcelFileDescriptor.</summary>
    public sealed class FileDescriptor : Java.Lang.Object
    {
        /// <summary>
        /// A descriptor here wraps an open .NET Stream instead of a native file handle, and that
        /// stream is what a FileOutputStream built on it writes to and closes.
        /// </summary>
        internal FileDescriptor(Stream stream)
        {
            Stream = stream;
        }

        internal Stream Stream { get; }
    }

    public abstract class InputStream : Java.Lang.Object
    {
        /// <summary>Reads into the buffer; -1 at the end of the stream, as in Java.</summary>
        public abstract int Read(byte[] buffer);

        public abstract void Close();
    }

    public abstract class OutputStream : Java.Lang.Object
    {
        public abstract void Write(byte[] buffer, int offset, int count);

        public abstract void Close();
    }

    public class FileInputStream : InputStream
    {
        readonly Stream stream;

        public FileInputStream(string path)
        {
            try
            {
                stream = System.IO.File.OpenRead(path);
            }
            catch (System.Exception ex)
            {
                throw new FileNotFoundException(path + ": open failed: " + ex.Message, ex);
            }
        }

        public override int Read(byte[] buffer)
        {
            int n = Guard(() => stream.Read(buffer, 0, buffer.Length));
            return n == 0 && buffer.Length > 0 ? -1 : n;
        }

        public override void Close() => Guard(() => { stream.Dispose(); return 0; });

        internal static int Guard(System.Func<int> io)
        {
            try
            {
                return io();
            }
            catch (System.Exception ex) when (ex is System.IO.IOException || ex is System.ObjectDisposedException)
            {
                throw new IOException(ex.Message, ex);
            }
        }
    }

    public class FileOutputStream : OutputStream
    {
        readonly Stream stream;

        public FileOutputStream(FileDescriptor fd)
        {
            stream = fd.Stream;
        }

        public override void Write(byte[] buffer, int offset, int count) => FileInputStream.Guard(() => { stream.Write(buffer, offset, count); return 0; });

        public override void Close() => FileInputStream.Guard(() => { stream.Dispose(); return 0; });
    }
}
