/*
 * Draws the colour scales for the VT, SDNN and PWV results on SkiaSharp surfaces. Each public
 * handler fills the canvas with a horizontal gradient, then reads the matching cumulative value
 * from App.DataStorage. It maps that value into 0 to 1 against its Globals range and draws a black
 * marker at that fraction of the width. The marker must be drawn after the gradient, because the
 * gradient covers the whole canvas.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using static CalriNia.Globals;

namespace CalriNia
{
    public class ScalePainter
    {
        /// <summary>
        /// These are gradient stops from left to right. With no positions given, Skia spaces them
        /// evenly, so green sits in the centre of this scale.
        /// </summary>
        private readonly SKColor[] color_VT =
            {
            new SKColor(255, 0, 0),     // Red
            new SKColor(255, 255, 0),   // Yellow
            new SKColor(0, 255, 0),     // Green
            new SKColor(255, 255, 0),   // Yellow
            new SKColor(255, 0, 0)      // Red
            };

        private readonly SKColor[] color_SDNN =
            {
            new SKColor(255, 0, 0),     // Red
            new SKColor(255, 255, 0),   // Yellow
            new SKColor(0, 255, 0),     // Green
            new SKColor(255, 255, 0),   // Yellow
            new SKColor(255, 0, 0)      // Red
            };

        /// <summary>
        /// Three evenly spaced stops: the left end is green, the centre yellow and the right end
        /// red.
        /// </summary>
        private readonly SKColor[] color_PWV =
            {
            new SKColor(0, 255, 0),     // Green
            new SKColor(255, 255, 0),   // Yellow
            new SKColor(255, 0, 0)      // Red
            };

        private void PaintScale(SKPaintSurfaceEventArgs e, SKColor[] colors)
        {
            //Draw gradient on scale
            SKCanvas canvas = e.Surface.Canvas;

            float center_Y = e.Info.Height / 2f;
            float width = e.Info.Width;

            // Clamp repeats the end colours beyond the two points, which here lie on the canvas
            // edges.
            SKShader shader = SKShader.CreateLinearGradient(
                new SKPoint(0, center_Y),
                new SKPoint(width, center_Y),
                colors,
                null,
                SKShaderTileMode.Clamp);

            SKPaint paint = new SKPaint
            {
                Shader = shader
            };

            canvas.DrawPaint(paint);
        }

        private void PaintScaleMarker(SKPaintSurfaceEventArgs e, float value) //value: Between 0 and 1
        {
            //Draw current value on scale
            SKCanvas canvas = e.Surface.Canvas;

            float height = e.Info.Height;
            float width = value * e.Info.Width;
            int line_width = 4;

            SKPaint paint = new SKPaint
            {
                Color = SKColors.Black,
                StrokeWidth = line_width,
            };

            // The bar is twice line_width wide and centred on the value; at 0 or 1, half of it
            // falls outside the canvas.
            SKRect rect = new SKRect
            {
                Left = width - line_width,
                Top = 0,
                Right = width + line_width,
                Bottom = height
            };

            canvas.DrawRect(rect, paint);
        }

        public void OnPainting_Scale_VT(SKPaintSurfaceEventArgs e)
        {
            PaintScale(e, color_VT);

            float cumulative = GetPaintableValue(App.DataStorage.CumulativeVT, VT_MIN, VT_MAX);

            PaintScaleMarker(e, cumulative);
        }

        public void OnPainting_Scale_SDNN(SKPaintSurfaceEventArgs e)
        {
            PaintScale(e, color_SDNN);

            float cumulative = GetPaintableValue(App.DataStorage.CumulativeSDNN, SDNN_MIN, SDNN_MAX);

            PaintScaleMarker(e, cumulative);
        }

        public void OnPainting_Scale_PWV(SKPaintSurfaceEventArgs e)
        {
            PaintScale(e, color_PWV);

            float cumulative = GetPaintableValue(App.DataStorage.CumulativePWV, PWV_MIN, PWV_MAX);

            PaintScaleMarker(e, cumulative);
        }

        /// <summary>
        /// Clamps into min..max, then scales to 0..1. For example, with min 4 and max 12, a value
        /// of 6 gives 2/8 = 0.25 and 15 gives 1.
        /// </summary>
        private float GetPaintableValue(float cumulative, int min, int max)
        {
            cumulative = (cumulative < min) ? min : cumulative;
            cumulative = (cumulative > max) ? max : cumulative;
            return (cumulative - min) / (max - min);
        }
    }
}
