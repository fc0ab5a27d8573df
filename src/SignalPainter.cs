/*
 * Draws the ECG and pulse signals as sweeping traces on two SkiaSharp canvases. Each paint call
 * takes every sample waiting in the matching App.DataStorage buffer, converts it to a y offset,
 * draws it one pixel further right and then empties the buffer. LastPointEcg and LastPointPulse
 * carry the pen position between frames, and an X of 0 means the trace must be started over, which
 * ResetSignals forces. When the pen passes the right edge it jumps back to the left, and a white
 * strip ahead of the pen erases the previous sweep as it advances.
 */
using System;
using SkiaSharp;
using SkiaSharp.Views.Forms;

namespace CalriNia
{
    public class SignalPainter
    {
        private readonly SKPaint PaintEcg;
        private readonly SKPaint PaintPulse;
        private readonly SKPaint PaintBackground;

        private const int PADDING = 40;

        private const int BLANK_SPACE = 15;
        private const int TRANSLATION_STEPSIZE = 1;
        private const float TEXTSIZE = 30F;
        private const int STROKEWIDTH = 2;

        private readonly float PULSE_RANGE = 3000;
        /// <summary>
        /// This is read once when the painter is created, so a later change of Settings.Zoom_ECG
        /// takes effect only in a new SignalPainter. A larger zoom gives a smaller range and so a
        /// taller trace.
        /// </summary>
        private readonly float ECG_RANGE = (3.5f - Settings.Zoom_ECG);

        private const float Y_MIN_ECG = 1.5f;
        private const float Y_MAX_ECG = 5f;

        private const float Y_MIN_PULSE = 5500;
        private const float Y_MAX_PULSE = 8500;

        /// <summary>
        /// Pen positions kept across paint calls and updated field by field.
        /// </summary>
        private SKPoint LastPointEcg;
        private SKPoint LastPointPulse;

        private const float ECG_OFFSET = 0f;

        public SignalPainter()
        {
            PaintEcg = new SKPaint
            {
                TextSize = TEXTSIZE,
                IsAntialias = true,
                Color = SKColors.Red,
                Style = SKPaintStyle.StrokeAndFill,
                StrokeWidth = STROKEWIDTH
            };

            PaintPulse = new SKPaint
            {
                TextSize = TEXTSIZE,
                IsAntialias = true,
                Color = SKColors.Blue,
                Style = SKPaintStyle.StrokeAndFill,
                StrokeWidth = STROKEWIDTH
            };

            PaintBackground = new SKPaint
            {
                Color = SKColors.White,
                StrokeWidth = STROKEWIDTH / 2
            };

            LastPointEcg = new SKPoint(0, 0);
            LastPointPulse = new SKPoint(0, 0);
        }

        public void OnPainting_ECG(SKPaintSurfaceEventArgs e)
        {
            SKCanvas canvas = e.Surface.Canvas;
            float canvas_height = e.Info.Height;
            float canvas_width = e.Info.Width;

            // InitEcg clears the canvas and leaves X at 0, so while the buffer stays empty, every
            // call clears the canvas again until a sample moves X.
            if (LastPointEcg.X == 0)
            {
                InitEcg(e);
            }

            // Wenn x-Achse am Ende --> Von vorn anfangen
            if (LastPointEcg.X >= canvas_width)
            {
                // The pen restarts at the stroke width rather than 0, because an X of 0 would
                // trigger a full re-initialisation on the next call.
                LastPointEcg.X = PaintEcg.StrokeWidth;
                SKRect rect = new SKRect(0, PADDING - PaintEcg.StrokeWidth, LastPointEcg.X + BLANK_SPACE, canvas_height - PADDING);
                canvas.DrawRect(rect, PaintBackground);
            }

            float val = 0;

            // Alle aktuell verfügbaren Messwerte auswerten -> Zeichnen
            for (int i = 0; i < App.DataStorage.EcgBuffer.Count; i++)
            {
                val = ConvertAS7024Ecg(App.DataStorage.EcgBuffer[i]);

                val += ECG_OFFSET;

                //Daten zeichnen
                val = ConvertToDrawableValue(val, ECG_RANGE, canvas_height);

                // Erases a strip from just right of the pen to BLANK_SPACE pixels ahead, which
                // leaves a gap between the new trace and the old sweep.
                SKRect rect = new SKRect(LastPointEcg.X + TRANSLATION_STEPSIZE, PADDING - PaintEcg.StrokeWidth, LastPointEcg.X + BLANK_SPACE, canvas_height - PADDING + PaintEcg.StrokeWidth);
                canvas.DrawRect(rect, PaintBackground);

                // Canvas y grows downwards, so subtracting val from the middle line draws positive
                // values upwards.
                canvas.DrawLine(LastPointEcg.X, LastPointEcg.Y, LastPointEcg.X + TRANSLATION_STEPSIZE, canvas_height / 2 - val, PaintEcg);

                LastPointEcg.X += TRANSLATION_STEPSIZE;
                LastPointEcg.Y = canvas_height / 2 - val;
            }
            // Samples are consumed here, so the buffer only holds what arrived since the last
            // paint.
            App.DataStorage.EcgBuffer.Clear();
        }

        public void OnPainting_Pulse(SKPaintSurfaceEventArgs e)
        {
            SKCanvas canvas = e.Surface.Canvas;
            float canvas_height = e.Info.Height;
            float canvas_width = e.Info.Width;

            if (LastPointPulse.X == 0)
            {
                InitPulse(e);
            }

            // Wenn x-Achse am Ende --> Von vorn anfangen
            if (LastPointPulse.X >= canvas_width)
            {
                LastPointPulse.X = PaintPulse.StrokeWidth;
                SKRect rect = new SKRect(0, PADDING - PaintPulse.StrokeWidth, LastPointPulse.X + BLANK_SPACE, canvas_height - PADDING + PaintPulse.StrokeWidth);
                canvas.DrawRect(rect, PaintBackground);
            }

            float val = 0;

            // Alle aktuell verfügbaren Messwerte auswerten -> Zeichnen
            for (int i = 0; i < App.DataStorage.PulseBuffer.Count; i++)
            {
                val = ConvertAS7024Pulse(App.DataStorage.PulseBuffer[i]);

                //Daten zeichnen
                val = ConvertToDrawableValue(val, PULSE_RANGE, canvas_height);

                SKRect rect = new SKRect(LastPointPulse.X + TRANSLATION_STEPSIZE, PADDING - PaintPulse.StrokeWidth, LastPointPulse.X + BLANK_SPACE, canvas_height - PADDING + PaintPulse.StrokeWidth);
                canvas.DrawRect(rect, PaintBackground);

                canvas.DrawLine(LastPointPulse.X, LastPointPulse.Y, LastPointPulse.X + TRANSLATION_STEPSIZE, canvas_height / 2 - val, PaintPulse);

                LastPointPulse.X += TRANSLATION_STEPSIZE;
                LastPointPulse.Y = canvas_height / 2 - val;
            }
            App.DataStorage.PulseBuffer.Clear();
        }

        private void InitEcg(SKPaintSurfaceEventArgs e)
        {
            SKCanvas canvas = e.Surface.Canvas;

            canvas.Clear(PaintBackground.Color);

            // The trace starts at the vertical middle, which acts as the zero line.
            LastPointEcg = new SKPoint(0, e.Info.Height / 2);

            // A baseline at y = TextSize puts the label in the top margin, above the strips erased
            // during the sweep.
            canvas.DrawText(AppResources.ECG, PADDING, PaintEcg.TextSize, PaintEcg);
        }

        private void InitPulse(SKPaintSurfaceEventArgs e)
        {
            SKCanvas canvas = e.Surface.Canvas;

            canvas.Clear(PaintBackground.Color);

            LastPointPulse = new SKPoint(0, e.Info.Height / 2);

            canvas.DrawText(AppResources.Pulse, PADDING, PaintPulse.TextSize, PaintPulse);

        }

        /// <summary>
        /// Scales val by canvas_height / range pixels per unit and clamps the result to half the
        /// height minus PADDING. For example, a height of 400 and a range of 3000 map 1500 to 200,
        /// which is clamped to 160.
        /// </summary>
        private float ConvertToDrawableValue(float val, float range, float canvas_height)
        {
            float max = canvas_height / 2 - PADDING;
            float result = (canvas_height / range) * val;
            if (Math.Abs(result) > max)
            {
                return Math.Sign(result) * max;
            }
            else
            {
                return result;
            }
        }

        /// <summary>
        /// Setting X to 0 makes the next paint call clear its canvas and redraw the label. The
        /// buffers are emptied so that stale samples are not drawn.
        /// </summary>
        public void ResetSignals()
        {
            LastPointEcg.X = 0;
            LastPointPulse.X = 0;

            App.DataStorage.EcgBuffer.Clear();
            App.DataStorage.PulseBuffer.Clear();
        }

        //6100 = 0 V
        //6825 = 1 V
        //--> 1 V   = 725 LSB
        //--> 1 LSB = 1,37931034483 mV
        private float ConvertAS7024Ecg(ushort val)
        {
            // For example, a raw 6825 gives 1.0 and 6100 gives 0.
            return (val - 6100f) / 725f;
        }

        private float ConvertAS7024Pulse(ushort val)
        {
            // Only removes a fixed offset, so the result stays in raw counts, which PULSE_RANGE
            // then scales. For example, 6600 gives 600.
            return (val - 6000f);
        }
    }
}
