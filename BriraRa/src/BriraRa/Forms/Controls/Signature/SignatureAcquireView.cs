/*
 * Draws a signature pad with SkiaSharp: a white background, the bound SignatureImage, the
 * watermark text and the finger strokes collected from touch events. Touch handling appends to the
 * stroke list and repaints. GetUpdateSignature runs the same Draw into an off-screen surface of
 * the canvas's pixel size, so the image matches what is on screen.
 */
using System.Collections.Generic;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace BriraRa.Forms.Controls.Signature
{
    /// <summary>
    /// A pad drawn with SkiaSharp: the stored signature, the watermark naming the document and the
    /// strokes made with the finger. GetUpdateSignature renders the same picture into an image.
    /// </summary>
    public class SignatureAcquireView : ContentView
    {
        /// <summary>
        /// Setting a new stored image repaints the pad.
        /// </summary>
        public static readonly BindableProperty SignatureImageProperty = BindableProperty.Create(nameof(SignatureImage), typeof(SKImage), typeof(SignatureAcquireView), null,
            propertyChanged: (bindable, oldValue, newValue) => ((SignatureAcquireView)bindable).canvasView.InvalidateSurface());

        /// <summary>
        /// TwoWay so the owner sees when strokes were drawn. This view only ever sets it to true,
        /// on the first movement of a stroke.
        /// </summary>
        public static readonly BindableProperty IsDirtyProperty = BindableProperty.Create(nameof(IsDirty), typeof(bool), typeof(SignatureAcquireView), false, BindingMode.TwoWay);

        public static readonly BindableProperty WatermarkTextProperty = BindableProperty.Create(nameof(WatermarkText), typeof(string), typeof(SignatureAcquireView), null,
            propertyChanged: (bindable, oldValue, newValue) => ((SignatureAcquireView)bindable).canvasView.InvalidateSurface());

        private readonly SKCanvasView canvasView;
        /// <summary>
        /// Every stroke since the view was created, in drawing order. currentStroke is also in this
        /// list while the finger is down, so it is drawn as it grows.
        /// </summary>
        private readonly List<SKPath> strokes = new List<SKPath>();
        private SKPath currentStroke;

        public SignatureAcquireView()
        {
            // The pad fills the page; the size requested is what it measures before it is laid out.
            canvasView = new SKCanvasView { EnableTouchEvents = true, WidthRequest = 400, HeightRequest = 200 };
            canvasView.PaintSurface += CanvasView_PaintSurface;
            canvasView.Touch += CanvasView_Touch;
            Content = canvasView;
        }

        public SKImage SignatureImage
        {
            get => (SKImage)GetValue(SignatureImageProperty);
            set => SetValue(SignatureImageProperty, value);
        }

        public bool IsDirty
        {
            get => (bool)GetValue(IsDirtyProperty);
            set => SetValue(IsDirtyProperty, value);
        }

        public string WatermarkText
        {
            get => (string)GetValue(WatermarkTextProperty);
            set => SetValue(WatermarkTextProperty, value);
        }

        /// <summary>
        /// The signature as shown on the pad, at the pad's size in pixels.
        /// </summary>
        public SKImage GetUpdateSignature()
        {
            // CanvasSize is in pixels. Before layout it can be zero, and Max(1, …) keeps the image
            // at least 1×1.
            var size = canvasView.CanvasSize;
            var info = new SKImageInfo(System.Math.Max(1, (int)size.Width), System.Math.Max(1, (int)size.Height));
            using (var surface = SKSurface.Create(info))
            {
                Draw(surface.Canvas, info);
                // Flushing ensures all drawing reaches the surface before the snapshot.
                surface.Canvas.Flush();
                return surface.Snapshot();
            }
        }

        private void CanvasView_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            Draw(e.Surface.Canvas, e.Info);
        }

        /// <summary>
        /// Later layers cover earlier ones. The stored image is drawn unscaled at the top-left, the
        /// watermark's baseline sits 10 px above the bottom edge, and the strokes go on top.
        /// </summary>
        private void Draw(SKCanvas canvas, SKImageInfo info)
        {
            canvas.Clear(SKColors.White);

            if (SignatureImage != null)
                canvas.DrawImage(SignatureImage, 0, 0);

            if (!string.IsNullOrEmpty(WatermarkText))
            {
                using (var paint = new SKPaint { Color = SKColors.LightGray, TextSize = 24, IsAntialias = true })
                    canvas.DrawText(WatermarkText, 10, info.Height - 10, paint);
            }

            using (var paint = new SKPaint { Color = SKColors.Black, Style = SKPaintStyle.Stroke, StrokeWidth = 4, StrokeCap = SKStrokeCap.Round, StrokeJoin = SKStrokeJoin.Round, IsAntialias = true })
            {
                foreach (var stroke in strokes)
                    canvas.DrawPath(stroke, paint);
            }
        }

        /// <summary>
        /// A press starts a new path at the touch point and adds it to the strokes. A press
        /// released without moving leaves a path with no line, draws nothing and does not set
        /// IsDirty.
        /// </summary>
        private void CanvasView_Touch(object sender, SKTouchEventArgs e)
        {
            switch (e.ActionType)
            {
                case SKTouchAction.Pressed:
                    currentStroke = new SKPath();
                    currentStroke.MoveTo(e.Location);
                    strokes.Add(currentStroke);
                    break;
                case SKTouchAction.Moved:
                    if (currentStroke != null)
                    {
                        currentStroke.LineTo(e.Location);
                        IsDirty = true;
                    }
                    break;
                case SKTouchAction.Released:
                case SKTouchAction.Cancelled:
                    currentStroke = null;
                    break;
            }
            // Marking the event handled keeps the Moved and Released events of the gesture coming
            // to this view.
            e.Handled = true;
            canvasView.InvalidateSurface();
        }
    }
}
