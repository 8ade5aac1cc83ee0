/*
 * Maps report drawing calls onto an Android Canvas, turning report coordinates into canvas pixels
 * by the ratio of canvas size to report size. The constructor fixes the scales once, so every
 * later call depends on the canvas dimensions at construction time. Text, lines, rectangles and
 * images each build a fresh Paint, convert their coordinates through the same X and Y helpers and
 * draw straight onto the shared canvas. Text in a non-empty box is laid out by TextRect, with the
 * horizontal anchor chosen from the alignment.
 */
using System;
using System.IO;
using Android.Graphics;
using Android.Text;

using LorleTec.Reports;

using LorleTec.Core;

using PointF = Android.Graphics.PointF;

namespace LorleTec.Reports.Renders
{
    class Renderer : global::LorleTec.Reports.IRender 
    {
        /// <summary>
        /// Canvas pixels per converted report unit; the millimetre factor cancels, so X maps as p *
        /// canvas.Width / reportWidth (canvas 1000 wide, report 500 wide: x 250 becomes 500).
        /// </summary>
        private float xScale;
        private float yScale;
        /// <summary>
        /// Average of the two axis scales divided by 8, applied to font sizes (xScale 2, yScale 4:
        /// size 12 becomes 12 * 0.375 = 4.5).
        /// </summary>
        private float fontScale;
        private Canvas canvas;
        private float reportWidth = 1;
        private float reportHeight = 1;

        public Renderer(Canvas canvas, int reportWidth, int reportHeight)
        {
            this.reportWidth = reportWidth;
            this.reportHeight = reportHeight;
            this.canvas = canvas;

            float wmm = millimetersToPoints(reportWidth);
            float hmm = millimetersToPoints(reportHeight);

            // A zero-width canvas would give a zero scale and collapse every X coordinate, so the
            // scale falls back to 1 instead.
            xScale = canvas.Width / wmm;
            if (xScale == 0)
                xScale = 1;
            yScale = canvas.Height / hmm;
            if (yScale == 0)
                yScale = 1;

            fontScale = (xScale + yScale) / 2 / 8;
        }

        private Canvas Canvas
        {
            get { return canvas; }
            set { canvas = value; }
        }

        public void DrawString(String s, global::LorleTec.Reports.Font font, global::LorleTec.Reports.Color color, global::LorleTec.Reports.Rectangle rect, global::LorleTec.Reports.StringAlignment alignment)
        {
            TextPaint textPaint = new TextPaint
                                      {
                                          Color = ToNativeColor(color), 
                                          TextSize = font.Size*fontScale, 
                                          SubpixelText = true, 
                                          UnderlineText = ((font.Style & global::LorleTec.Reports.FontStyle.Underline) == global::LorleTec.Reports.FontStyle.Underline)
                                      };
            textPaint.SetTypeface(ToNativeTypeface(font));
            textPaint.AntiAlias = true;
            textPaint.Dither = true;
            textPaint.Flags = ToNativePaintFlags(font, textPaint.Flags);

            // A box with zero width and height is treated as a single point, and the text is drawn
            // left-aligned with its baseline at the converted Y, skipping any wrapping.
            if (rect.Height == 0 && rect.Width == 0)
            {
                textPaint.TextAlign = Paint.Align.Left;
                canvas.DrawText(s, ToXNativePoint(rect.X), ToYNativePoint(rect.Y), textPaint);
                return;
            }

            // Sets the paint's alignment and returns the anchor X in report units, which is
            // converted only when drawing so it uses the same scaling as the box.
            int refX = ToNativeAlignment(textPaint, alignment, rect);

            var textRect = new global::LorleTec.Core.TextRect(textPaint);

            // The box size is passed in canvas pixels, and the fractional part is truncated by the
            // int casts.
            textRect.Prepare(s, (int)ToXNativePoint(rect.Width), (int)ToYNativePoint(rect.Height));
            textRect.Draw(canvas, (int)ToXNativePoint(refX), (int)ToYNativePoint(rect.Y));
        }

        public void DrawLine(float width, global::LorleTec.Reports.Color color, global::LorleTec.Reports.Point pt1, global::LorleTec.Reports.Point pt2)
        {
            Android.Graphics.Paint paint = new Android.Graphics.Paint
                                               {
                                                   Color = ToNativeColor(color),
                                                   StrokeWidth = 1
                                               };

            // Both ends are raised by 3 canvas pixels after scaling, so this shift stays the same
            // at any scale.
            canvas.DrawLine(ToXNativePoint(pt1.X), ToYNativePoint(pt1.Y) -3, ToXNativePoint(pt2.X), ToYNativePoint(pt2.Y) -3, paint);
        }

        public void DrawRectangle(float width, global::LorleTec.Reports.Color color, global::LorleTec.Reports.Rectangle rect)
        {

            Android.Graphics.Paint paint = new Android.Graphics.Paint
                                               {
                                                   Color = ToNativeColor(color),
                                                   StrokeWidth = 1
                                               };
            // A rectangle field draws its border only, so what stands inside stays readable.
            paint.SetStyle(Android.Graphics.Paint.Style.Stroke);
            canvas.DrawRect(ToNativeRectangle(rect), paint);
        }

        public void DrawImage(string filename, global::LorleTec.Reports.Rectangle destrect)
        {
            try
            {
                // Image files are looked up in a ResourceFiles folder under the app's personal
                // folder.
                String path = System.IO.Path.Combine(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "ResourceFiles"), filename);
                using (Android.Graphics.Bitmap fileImg = BitmapFactory.DecodeFile(path))
                {
                    DrawImage(fileImg, destrect);
                }
            }
            catch (Exception ex)
            {
                // Any exception raised while building the path, decoding or drawing is rethrown as
                // FileNotFoundException with the original kept as the inner exception.
                throw new FileNotFoundException(string.Format("Immagine {0} non trovata", filename), ex);
            }
        }

        public void DrawImage(byte[] data, global::LorleTec.Reports.Rectangle destrect)
        {
            // Unlike the file overload, decoding or drawing errors here are not wrapped and reach
            // the caller unchanged.
            using (Android.Graphics.Bitmap fileImg =  BitmapFactory.DecodeByteArray(data, 0, data.Length))
            {
                DrawImage(fileImg, destrect);
            }
        }

        /// <summary>
        /// Stretches the whole bitmap into the destination box without keeping its aspect ratio;
        /// the caller's using block disposes the bitmap afterwards.
        /// </summary>
        void DrawImage(Android.Graphics.Bitmap fileImg, global::LorleTec.Reports.Rectangle destrect)
        {
            using (Android.Graphics.Paint paint = new Android.Graphics.Paint {StrokeWidth = 1})
            {
                Rect srcImgRect = new Rect(0, 0, fileImg.Width, fileImg.Height);
                canvas.DrawBitmap(fileImg, srcImgRect, ToNativeRectangle(destrect), paint);
            }
        }

        private float millimetersToPoints(float value)
        {
            // Multiplies by 0.352778; because the constructor divides by the same factor, it
            // cancels out of every final pixel value.
            return 0.352778f * value;
        }

        private float ToYNativePoint(int p)
        {
            return millimetersToPoints(p)*yScale;
        }

        private float ToXNativePoint(int p)
        {
            return millimetersToPoints(p)*xScale;
        }

        private Android.Graphics.Rect ToNativeRectangle(global::LorleTec.Reports.Rectangle rect)
        {
            // Both corners are scaled separately and truncated, so with xScale 2 a box at X 3 and
            // width 4 spans pixels 2 to 4.
            return new Android.Graphics.Rect((int) ToXNativePoint(rect.X), (int) ToYNativePoint(rect.Y),(int)ToXNativePoint(rect.X + rect.Width), (int) ToYNativePoint( rect.Y + rect.Height));
        }

        private Android.Graphics.Color ToNativeColor(global::LorleTec.Reports.Color color)
        {
            // Android's Color constructor takes red, green, blue, then alpha.
            return new Android.Graphics.Color(color.R, color.G, color.B, color.A);
        }

        private int ToNativeAlignment(TextPaint txt, global::LorleTec.Reports.StringAlignment alignment, global::LorleTec.Reports.Rectangle rect)
        {
            switch (alignment)
            {
                case global::LorleTec.Reports.StringAlignment.Right:
                    txt.TextAlign = Android.Graphics.Paint.Align.Right;
                    // Right alignment anchors at the box's right edge, so the text ends there.
                    return rect.X + rect.Width;
                case global::LorleTec.Reports.StringAlignment.Center:
                    txt.TextAlign = Android.Graphics.Paint.Align.Center;
                    // Integer division truncates the half width: X 10 with width 41 anchors at 30.
                    return rect.X + rect.Width / 2;
                default:
                    txt.TextAlign = Paint.Align.Left;
                    return rect.X;
            }
        }

        private PaintFlags ToNativePaintFlags(global::LorleTec.Reports.Font font, PaintFlags flags)
        {

            // Strikeout is added on top of the existing flags, so flags already set on the paint
            // are kept.
            if ((font.Style & global::LorleTec.Reports.FontStyle.Strikeout) == global::LorleTec.Reports.FontStyle.Strikeout)
                return flags | PaintFlags.StrikeThruText;

            return flags;
        }

        private Android.Graphics.Typeface ToNativeTypeface(global::LorleTec.Reports.Font font)
        {
            TypefaceStyle style = TypefaceStyle.Normal;

            global::LorleTec.Reports.FontStyle fstyle = font.Style;

            if ((fstyle & global::LorleTec.Reports.FontStyle.Bold) == global::LorleTec.Reports.FontStyle.Bold)
                style = TypefaceStyle.Bold;
            if ((fstyle & global::LorleTec.Reports.FontStyle.Italic) == global::LorleTec.Reports.FontStyle.Italic)
                style = style == TypefaceStyle.Bold ? TypefaceStyle.BoldItalic : TypefaceStyle.Italic;
            // The typeface is requested by family name with the combined style.
            return Typeface.Create(font.Name, style);
        }


    }
}
