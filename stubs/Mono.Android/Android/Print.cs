// Stand-in for Mono.Android's Android.Print and Android.Print.Pdf: the print manager of this device takes the
// job at once, as if the user had picked "Save as PDF": it lays out and writes the document through the
// app's adapter into the folder "printed" of the data folder, and says so on standard output.
using System;
using System.IO;
using System.Linq;
using Android.Content;
using Android.OS;

namespace Android.Print
{
    public enum PrintColorMode
    {
        Color = 2,
    }

    public enum PrintContentType
    {
        Document = 0,
    }

    public sealed class PrintAttributes : Java.Lang.Object
    {
        internal MediaSize Media;
        internal Margins MinMargins;

        public sealed class Builder : Java.Lang.Object
        {
            readonly PrintAttributes attributes = new PrintAttributes();

            /// <summary>
            /// Color mode is dropped in this stub, as is the resolution below; Android's builder
            /// keeps both in the attributes it builds.
            /// </summary>
            public Builder SetColorMode(PrintColorMode colorMode) => this;
            public Builder SetMediaSize(MediaSize mediaSize) { attributes.Media = mediaSize; return this; }
            public Builder SetResolution(Resolution resolution) => this;
            public Builder SetMinMargins(Margins margins) { attributes.MinMargins = margins; return this; }
            public PrintAttributes Build() => attributes;
        }

        /// <summary>A paper size in mils (thousandths of an inch).</summary>
        public sealed class MediaSize : Java.Lang.Object
        {
            /// <summary>
            /// The id and label are ignored and nothing is checked in this stub; Android's
            /// constructor throws IllegalArgumentException on an empty id or label, or on a width
            /// or height that is not positive.
            /// </summary>
            public MediaSize(string id, string label, int widthMils, int heightMils)
            {
                WidthMils = widthMils;
                HeightMils = heightMils;
            }

            public int WidthMils { get; }
            public int HeightMils { get; }

            static MediaSize Inches(string id, double w, double h) => new MediaSize(id, id, (int)Math.Round(w * 1000), (int)Math.Round(h * 1000));
            static MediaSize Mm(string id, double w, double h) => Inches(id, w / 25.4, h / 25.4);

            public static readonly MediaSize NaQuarto = Inches("NA_QUARTO", 8, 10);
            public static readonly MediaSize NaFoolscap = Inches("NA_FOOLSCAP", 8, 13);
            public static readonly MediaSize NaGovtLetter = Inches("NA_GOVT_LETTER", 8, 10.5);
            public static readonly MediaSize NaLetter = Inches("NA_LETTER", 8.5, 11);
            public static readonly MediaSize NaLegal = Inches("NA_LEGAL", 8.5, 14);
            public static readonly MediaSize NaLedger = Inches("NA_LEDGER", 17, 11);
            public static readonly MediaSize NaTabloid = Inches("NA_TABLOID", 11, 17);
            public static readonly MediaSize JisExec = Mm("JIS_EXEC", 216, 330);
            public static readonly MediaSize IsoA0 = Mm("ISO_A0", 841, 1189);
            public static readonly MediaSize IsoA1 = Mm("ISO_A1", 594, 841);
            public static readonly MediaSize IsoA2 = Mm("ISO_A2", 420, 594);
            public static readonly MediaSize IsoA3 = Mm("ISO_A3", 297, 420);
            public static readonly MediaSize IsoA4 = Mm("ISO_A4", 210, 297);
            public static readonly MediaSize IsoA5 = Mm("ISO_A5", 148, 210);
            public static readonly MediaSize IsoA6 = Mm("ISO_A6", 105, 148);
            public static readonly MediaSize IsoA7 = Mm("ISO_A7", 74, 105);
            public static readonly MediaSize IsoA8 = Mm("ISO_A8", 52, 74);
            public static readonly MediaSize IsoA9 = Mm("ISO_A9", 37, 52);
            public static readonly MediaSize IsoA10 = Mm("ISO_A10", 26, 37);
            public static readonly MediaSize IsoB0 = Mm("ISO_B0", 1000, 1414);
            public static readonly MediaSize IsoB1 = Mm("ISO_B1", 707, 1000);
            public static readonly MediaSize IsoB2 = Mm("ISO_B2", 500, 707);
            public static readonly MediaSize IsoB3 = Mm("ISO_B3", 353, 500);
            public static readonly MediaSize IsoB4 = Mm("ISO_B4", 250, 353);
            public static readonly MediaSize IsoB5 = Mm("ISO_B5", 176, 250);
            public static readonly MediaSize IsoB6 = Mm("ISO_B6", 125, 176);
            public static readonly MediaSize IsoB7 = Mm("ISO_B7", 88, 125);
            public static readonly MediaSize IsoB8 = Mm("ISO_B8", 62, 88);
            public static readonly MediaSize IsoB9 = Mm("ISO_B9", 44, 62);
            public static readonly MediaSize IsoB10 = Mm("ISO_B10", 31, 44);
            public static readonly MediaSize IsoC0 = Mm("ISO_C0", 917, 1297);
            public static readonly MediaSize IsoC1 = Mm("ISO_C1", 648, 917);
            public static readonly MediaSize IsoC2 = Mm("ISO_C2", 458, 648);
            public static readonly MediaSize IsoC3 = Mm("ISO_C3", 324, 458);
            public static readonly MediaSize IsoC4 = Mm("ISO_C4", 229, 324);
            public static readonly MediaSize IsoC5 = Mm("ISO_C5", 162, 229);
            public static readonly MediaSize IsoC6 = Mm("ISO_C6", 114, 162);
            public static readonly MediaSize IsoC7 = Mm("ISO_C7", 81, 114);
            public static readonly MediaSize IsoC8 = Mm("ISO_C8", 57, 81);
            public static readonly MediaSize IsoC9 = Mm("ISO_C9", 40, 57);
            public static readonly MediaSize IsoC10 = Mm("ISO_C10", 28, 40);
        }

        public sealed class Resolution : Java.Lang.Object
        {
            public Resolution(string id, string label, int horizontalDpi, int verticalDpi) { }
        }

        /// <summary>Margins in mils.</summary>
        public sealed class Margins : Java.Lang.Object
        {
            public Margins(int leftMils, int topMils, int rightMils, int bottomMils)
            {
                LeftMils = leftMils;
                TopMils = topMils;
                RightMils = rightMils;
                BottomMils = bottomMils;
            }

            public int LeftMils { get; }
            public int TopMils { get; }
            public int RightMils { get; }
            public int BottomMils { get; }
        }
    }

    public sealed class PageRange : Java.Lang.Object
    {
        public static readonly PageRange AllPages = new PageRange();

        PageRange() { }
    }

    public sealed class PrintDocumentInfo : Java.Lang.Object
    {
        PrintDocumentInfo() { }

        public sealed class Builder : Java.Lang.Object
        {
            /// <summary>
            /// The name is ignored here; Android's builder throws IllegalArgumentException when the
            /// name is empty.
            /// </summary>
            public Builder(string name) { }

            public Builder SetContentType(PrintContentType type) => this;
            public PrintDocumentInfo Build() => new PrintDocumentInfo();
        }
    }

    /// <summary>The app's side of a print job: it lays out the document and writes it where the spooler says.</summary>
    public abstract class PrintDocumentAdapter : Java.Lang.Object
    {
        public abstract void OnLayout(PrintAttributes oldAttributes, PrintAttributes newAttributes, CancellationSignal cancellationSignal, LayoutResultCallback callback, Bundle extras);

        public abstract void OnWrite(PageRange[] pages, ParcelFileDescriptor destination, CancellationSignal cancellationSignal, WriteResultCallback callback);

        public class LayoutResultCallback : Java.Lang.Object
        {
            internal LayoutResultCallback() { }

            public virtual void OnLayoutFinished(PrintDocumentInfo info, bool changed) { }
        }

        public class WriteResultCallback : Java.Lang.Object
        {
            internal WriteResultCallback() { }

            public virtual void OnWriteFinished(PageRange[] pages) { }
            public virtual void OnWriteFailed(string error) { }
            public virtual void OnWriteCancelled() { }
        }
    }

    public class PrintJob : Java.Lang.Object
    {
        internal PrintJob() { }
    }

    public class PrintManager : Java.Lang.Object
    {
        internal PrintManager() { }

        /// <summary>Prints the adapter's document to a PDF file in the folder "printed" of the data folder.</summary>
        public PrintJob Print(string printJobName, PrintDocumentAdapter documentAdapter, PrintAttributes attributes)
        {
            var folder = Path.Combine(Android.App.Application.DataFolder, "printed");
            Directory.CreateDirectory(folder);
            var safeName = string.Concat((printJobName ?? "document").Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
            var file = Path.Combine(folder, $"{Directory.GetFiles(folder).Length + 1:000}-{safeName}.pdf");
            var signal = new CancellationSignal();

            // The app's adapter (GenericPrintAdapter) answers each step before it returns.
            documentAdapter.OnLayout(null, attributes, signal, new PrintDocumentAdapter.LayoutResultCallback(), new Bundle());
            var write = new WriteResult();
            using (var stream = new FileStream(file, FileMode.Create))
                documentAdapter.OnWrite(new[] { PageRange.AllPages }, new ParcelFileDescriptor(stream), signal, write);

            if (write.Error != null)
            {
                File.Delete(file);
                Console.WriteLine($"[device] print job \"{printJobName}\" failed: {write.Error}");
                return new PrintJob();
            }
            Console.WriteLine($"[device] printed \"{printJobName}\" to {file} ({new FileInfo(file).Length} bytes)");
            return new PrintJob();
        }

        sealed class WriteResult : PrintDocumentAdapter.WriteResultCallback
        {
            public string Error = "the app did not write the document";

            public override void OnWriteFinished(PageRange[] pages) => Error = null;
            public override void OnWriteFailed(string error) => Error = error ?? "write failed";
        }
    }
}

namespace Android.Print.Pdf
{
    /// <summary>A PDF document whose pages have the size and margins of the print attributes.</summary>
    public class PrintedPdfDocument : Android.Graphics.Pdf.PdfDocument
    {
        readonly int width;
        readonly int height;
        readonly Android.Graphics.Rect content;

        public PrintedPdfDocument(Context context, PrintAttributes attributes)
        {
            // A missing media size falls back to ISO A4 here, and missing margins fall back to
            // zero; Android's PrintedPdfDocument reads both without a null check, so it fails on
            // them.
            var media = attributes.Media ?? PrintAttributes.MediaSize.IsoA4;
            width = Points(media.WidthMils);
            height = Points(media.HeightMils);
            var m = attributes.MinMargins ?? new PrintAttributes.Margins(0, 0, 0, 0);
            content = new Android.Graphics.Rect(Points(m.LeftMils), Points(m.TopMils), width - Points(m.RightMils), height - Points(m.BottomMils));
        }

        /// <summary>
        /// Rounds to the nearest point, where Android truncates the float result: 11693 mils gives
        /// 841.9, so 842 points here but 841 on Android.
        /// </summary>
        static int Points(int mils) => (int)Math.Round(mils * 72 / 1000.0);

        public Page StartPage(int pageNumber) => StartPage(width, height, content);
    }
}
