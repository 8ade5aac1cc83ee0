// Stand-in for Mono.Android's Android.Graphics (Canvas, Paint, Bitmap, ...), Android.Graphics.Pdf and
// Android.Text.TextPaint: handed on to SkiaSharp, so a canvas draws for real into a bitmap or a PDF page.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int r, int g, int b, int a)
        {
            SK = new SKColor((byte)r, (byte)g, (byte)b, (byte)a);
        }

        internal SKColor SK { get; }
    }

    /// <summary>Present so that the files' using alias resolves.</summary>
    public class PointF : Java.Lang.Object
    {
    }

    public class Rect : Java.Lang.Object
    {
        public Rect() { }

        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Left { get; set; }
        public int Top { get; set; }
        public int Right { get; set; }
        public int Bottom { get; set; }

        public int Width() => Right - Left;

        internal SKRect ToSK() => new SKRect(Left, Top, Right, Bottom);
    }

    [Flags]
    public enum PaintFlags
    {
        AntiAlias = 0x1,
        Dither = 0x4,
        UnderlineText = 0x8,
        StrikeThruText = 0x10,
        SubpixelText = 0x80,
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3,
    }

    public class Typeface : Java.Lang.Object
    {
        Typeface(SKTypeface sk)
        {
            SK = sk;
        }

        internal SKTypeface SK { get; }

        public static Typeface Create(string familyName, TypefaceStyle style)
        {
            var weight = (style & TypefaceStyle.Bold) != 0 ? SKFontStyleWeight.Bold : SKFontStyleWeight.Normal;
            var slant = (style & TypefaceStyle.Italic) != 0 ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright;
            return new Typeface(SKTypeface.FromFamilyName(familyName, weight, SKFontStyleWidth.Normal, slant) ?? SKTypeface.Default);
        }
    }

    public class Paint : Java.Lang.Object
    {
        internal readonly SKPaint SK = new SKPaint { Color = SKColors.Black, TextSize = 12, Style = SKPaintStyle.Fill };
        PaintFlags flags;

        public enum Align
        {
            Left = 0,
            Center = 1,
            Right = 2,
        }

        public enum Style
        {
            Fill = 0,
            Stroke = 1,
        }

        public sealed class FontMetricsInt : Java.Lang.Object
        {
            public int Ascent { get; set; }
            public int Descent { get; set; }
            public int Leading { get; set; }
        }

        public Color Color
        {
            set => SK.Color = value.SK;
        }

        public float StrokeWidth
        {
            set => SK.StrokeWidth = value;
        }

        public float TextSize
        {
            get => SK.TextSize;
            set => SK.TextSize = value;
        }

        public Align TextAlign
        {
            get => (Align)SK.TextAlign;
            set => SK.TextAlign = (SKTextAlign)value;
        }

        public PaintFlags Flags
        {
            get => flags;
            set
            {
                flags = value;
                SK.IsAntialias = value.HasFlag(PaintFlags.AntiAlias);
                SK.IsDither = value.HasFlag(PaintFlags.Dither);
                SK.SubpixelText = value.HasFlag(PaintFlags.SubpixelText);
            }
        }

        public bool AntiAlias { set => Set(PaintFlags.AntiAlias, value); }
        public bool Dither { set => Set(PaintFlags.Dither, value); }
        public bool SubpixelText { set => Set(PaintFlags.SubpixelText, value); }
        public bool UnderlineText { get => (flags & PaintFlags.UnderlineText) != 0; set => Set(PaintFlags.UnderlineText, value); }

        void Set(PaintFlags flag, bool on) => Flags = on ? flags | flag : flags & ~flag;

        public void SetStyle(Style style) => SK.Style = (SKPaintStyle)style;

        public void SetARGB(int a, int r, int g, int b) => SK.Color = new SKColor((byte)r, (byte)g, (byte)b, (byte)a);

        public Typeface SetTypeface(Typeface typeface)
        {
            SK.Typeface = typeface?.SK;
            return typeface;
        }

        public FontMetricsInt GetFontMetricsInt()
        {
            SK.GetFontMetrics(out var m);
            return new FontMetricsInt
            {
                Ascent = (int)Math.Round(m.Ascent),
                Descent = (int)Math.Round(m.Descent),
                Leading = (int)Math.Round(m.Leading),
            };
        }

        /// <summary>The smallest rectangle, relative to the origin of the baseline, that holds text[start..end).</summary>
        public void GetTextBounds(string text, int start, int end, Rect bounds)
        {
            var r = new SKRect();
            SK.MeasureText(text.Substring(start, end - start), ref r);
            bounds.Left = (int)Math.Floor(r.Left);
            bounds.Top = (int)Math.Floor(r.Top);
            bounds.Right = (int)Math.Ceiling(r.Right);
            bounds.Bottom = (int)Math.Ceiling(r.Bottom);
        }

        public override void Dispose() => SK.Dispose();
    }

    public class Bitmap : Java.Lang.Object
    {
        internal Bitmap(SKBitmap sk)
        {
            SK = sk;
        }

        internal SKBitmap SK { get; private set; }

        public enum Config
        {
            Argb8888 = 5,
        }

        public enum CompressFormat
        {
            Png = 1,
        }

        public int Width => SK.Width;

        public int Height => SK.Height;

        /// <summary>A new bitmap, every pixel transparent.</summary>
        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            var sk = new SKBitmap(width, height, SKColorType.Rgba8888, SKAlphaType.Premul);
            sk.Erase(SKColors.Transparent);
            return new Bitmap(sk);
        }

        /// <summary>Writes the bitmap as PNG, the one format the app asks for.</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            // The format argument is ignored and the bitmap is always encoded as PNG, unlike
            // Android, which writes the format it is given.
            using (var data = SK.Encode(SKEncodedImageFormat.Png, quality))
            {
                if (data == null)
                    return false;
                data.SaveTo(stream);
                return true;
            }
        }

        public void Recycle()
        {
            SK?.Dispose();
            SK = null;
        }

        public override void Dispose() => Recycle();
    }

    public static class BitmapFactory
    {
        /// <summary>The decoded image, or null where the file is missing or holds no image.</summary>
        public static Bitmap DecodeFile(string pathName) => Wrap(File.Exists(pathName) ? SKBitmap.Decode(pathName) : null);

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => Wrap(SKBitmap.Decode(new ReadOnlySpan<byte>(data, offset, length)));

        static Bitmap Wrap(SKBitmap sk) => sk == null ? null : new Bitmap(sk);
    }

    public class Canvas : Java.Lang.Object
    {
        readonly SKCanvas sk;
        readonly bool owned;

        public Canvas(Bitmap bitmap)
            : this(new SKCanvas(bitmap.SK), bitmap.Width, bitmap.Height, true)
        {
        }

        internal Canvas(SKCanvas sk, int width, int height, bool owned)
        {
            this.sk = sk;
            this.owned = owned;
            Width = width;
            Height = height;
        }

        public int Width { get; }

        public int Height { get; }

        public void DrawText(string text, float x, float y, Paint paint)
        {
            sk.DrawText(text, x, y, paint.SK);
            if (paint.UnderlineText || paint.Flags.HasFlag(PaintFlags.StrikeThruText))
            {
                float width = paint.SK.MeasureText(text);
                float left = paint.TextAlign == Paint.Align.Left ? x : paint.TextAlign == Paint.Align.Center ? x - width / 2 : x - width;
                using (var line = new SKPaint { Color = paint.SK.Color, StrokeWidth = Math.Max(1, paint.TextSize / 18) })
                {
                    if (paint.UnderlineText)
                        sk.DrawLine(left, y + paint.TextSize / 9, left + width, y + paint.TextSize / 9, line);
                    if (paint.Flags.HasFlag(PaintFlags.StrikeThruText))
                        sk.DrawLine(left, y - paint.TextSize / 3, left + width, y - paint.TextSize / 3, line);
                }
            }
        }

        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint) => sk.DrawLine(startX, startY, stopX, stopY, paint.SK);

        public void DrawRect(Rect rect, Paint paint) => sk.DrawRect(rect.ToSK(), paint.SK);

        public void DrawRect(float left, float top, float right, float bottom, Paint paint) => sk.DrawRect(new SKRect(left, top, right, bottom), paint.SK);

        public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint) => sk.DrawBitmap(bitmap.SK, src.ToSK(), dst.ToSK(), paint?.SK);

        public override void Dispose()
        {
            if (owned)
                sk.Dispose();
        }
    }
}

namespace Android.Graphics.Pdf
{
    /// <summary>A PDF made page by page; the pages are drawn through SkiaSharp's PDF back end.</summary>
    public class PdfDocument : Java.Lang.Object
    {
        readonly MemoryStream buffer = new MemoryStream();
        readonly SKDocument document;

        public PdfDocument()
        {
            document = SKDocument.CreatePdf(buffer);
        }

        public sealed class Page : Java.Lang.Object
        {
            internal Page(Canvas canvas)
            {
                Canvas = canvas;
            }

            public Canvas Canvas { get; }
        }

        /// <summary>Starts a page of the size in points, drawn within the content rectangle.</summary>
        internal Page StartPage(int width, int height, Rect content)
        {
            var sk = document.BeginPage(width, height);
            sk.ClipRect(content.ToSK());
            sk.Translate(content.Left, content.Top);
            return new Page(new Canvas(sk, width, height, false));
        }

        /// <summary>
        /// The page argument is ignored and whatever page SkiaSharp has open is ended, unlike
        /// Android, which finishes the page it is passed.
        /// </summary>
        public void FinishPage(Page page) => document.EndPage();

        public void WriteTo(Stream output)
        {
            document.Close();
            buffer.WriteTo(output);
        }

        public void Close() => document.Dispose();
    }
}

namespace Android.Text
{
    public class TextPaint : Android.Graphics.Paint
    {
    }
}
