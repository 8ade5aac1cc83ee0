// Stand-in for SkiaSharp.Views.Forms' SKCanvasView: InvalidateSurface hands PaintSurface a SkiaSharp raster
// surface of the view's size (its laid-out size, else its requested size), and touches come in through SendTouch
// (the host program calls it where EnableTouchEvents is set) to Touch.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKCanvasView : View
    {
        public static readonly BindableProperty EnableTouchEventsProperty =
            BindableProperty.Create(nameof(EnableTouchEvents), typeof(bool), typeof(SKCanvasView), false);

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        public event EventHandler<SKTouchEventArgs> Touch;

        public bool EnableTouchEvents
        {
            get => (bool)GetValue(EnableTouchEventsProperty);
            set => SetValue(EnableTouchEventsProperty, value);
        }

        public SKSize CanvasSize => new SKSize((float)(Width > 0 ? Width : WidthRequest), (float)(Height > 0 ? Height : HeightRequest));

        public void InvalidateSurface()
        {
            var size = CanvasSize;
            if (size.Width <= 0 || size.Height <= 0)
                return;

            // SkiaSharp raises PaintSurface later, when the platform draws, on a surface sized in
            // device pixels; this stub paints at once on the calling thread, at the layout size
            // rounded up, so a Width of 100.5 gives 101.
            var info = new SKImageInfo((int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height));
            using (var surface = SKSurface.Create(info))
            {
                PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
            }
        }

        public void SendTouch(SKTouchEventArgs e) => Touch?.Invoke(this, e);
    }

    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }

    public class SKTouchEventArgs : EventArgs
    {
        public SKTouchEventArgs(SKTouchAction type, SKPoint location)
        {
            ActionType = type;
            Location = location;
        }

        public SKTouchAction ActionType { get; }

        public SKPoint Location { get; }

        public bool Handled { get; set; }
    }

    public enum SKTouchAction
    {
        Pressed,
        Moved,
        Released,
        Cancelled
    }
}
