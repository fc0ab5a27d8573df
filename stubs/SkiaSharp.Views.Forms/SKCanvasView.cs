// Stand-in for SkiaSharp.Views.Forms (not served here): a Xamarin.Forms view that paints on a
// real SkiaSharp surface of its laid-out size. The surface persists between paints, as a phone's
// does, so painters may draw incrementally. The host snaps it to PNG.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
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

    public class SKCanvasView : View
    {
        private SKSurface surface;
        private SKImageInfo info;

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        /// <summary>Tells whether the view is on screen now; the host sets it (a phone only paints shown views).</summary>
        public static Func<Element, bool> IsShown = view => true;

        /// <summary>Paints now when the view has a size and is shown, as the phone's next frame would.</summary>
        public void InvalidateSurface()
        {
            int width = (int)Math.Round(Width), height = (int)Math.Round(Height);
            if (width <= 0 || height <= 0 || !IsShown(this))
                return;
            if (surface == null || info.Width != width || info.Height != height)
            {
                surface?.Dispose();
                info = new SKImageInfo(width, height);
                surface = SKSurface.Create(info);
                surface.Canvas.Clear(SKColors.White);
            }
            PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
            surface.Canvas.Flush();
        }

        /// <summary>What the view shows now, or null before its first paint.</summary>
        public SKImage Snapshot()
        {
            return surface?.Snapshot();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            InvalidateSurface();
        }
    }
}
