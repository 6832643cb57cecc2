/*
 * Draws a set of animated sine waves on a tinted background, driven by a level value. Each
 * UpdateWithLevel call shifts the phase by a fixed step, stores the level as the amplitude and
 * requests a redraw. Draw then paints three waves across the full width. The first wave is thicker
 * and in the main color; the others are thinner, lighter and scaled down.
 */
using System;
using System.Linq;

using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;

using RaltaBex.Droid.Helpers;

using static Android.Graphics.Paint;

namespace RaltaBex.Droid.Views
{
    public class AudioWaveView : View
    {
        Color WaveColor = ColorHelper.GetMainColor();
        Color LightWaveColor = ColorHelper.GetLightWaveColor();

        float DefaultFrequency = 1.5f;
        float IdleAmplitude = 0.01f;
        float NumberOfWaves = 3;
        float DefaultPhaseShift = -300;
        float DefaultDensity = 1.0f;
        float DefaultPrimaryLineWidth = 5.0f;
        float DefaultSecondaryLineWidth = 2.0f;

        float Amplitude = 0;
        float Phase = 0;
        
        public Color BackgroundColor { get; set; } = ColorHelper.GetLightPinkColor();
        Paint BackgroundPaint;
        Paint WavePaint;

        protected AudioWaveView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Init();
        }

        public AudioWaveView(Context context) : base(context)
        {
            Init();
        }

        public AudioWaveView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public AudioWaveView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        public AudioWaveView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init();
        }

        private void Init()
        {
            BackgroundColor = ColorHelper.GetLightPinkColor();

            BackgroundPaint = new Paint(PaintFlags.AntiAlias) { Color = BackgroundColor };
            BackgroundPaint.SetStyle(Paint.Style.Fill);

            WavePaint = new Paint(PaintFlags.AntiAlias) { Color = WaveColor };
            WavePaint.SetStyle(Paint.Style.Stroke);
        }

        /// <summary>
        /// Levels below 0.01 are raised to 0.01, so the waves keep a slight motion. Each call moves
        /// the phase by -300 radians.
        /// </summary>
        public void UpdateWithLevel(float level)
        {
            Phase += DefaultPhaseShift;
            Amplitude = Math.Max(level, IdleAmplitude);

            Invalidate();
        }

        public override void Draw(Canvas canvas)
        {
            base.Draw(canvas);

            canvas.DrawPaint(BackgroundPaint);

            // mid and maxAmplitude are integer halves of the height and width. maxAmplitude is the
            // horizontal centre used by the envelope below, not a vertical limit.
            var mid = Height / 2;
            var width = Width;
            var maxAmplitude = width / 2;

            for (int i = 0; i < NumberOfWaves; i++)
            {
                var path = new Path();
                var lineWidth = i == 0 ? DefaultPrimaryLineWidth : DefaultSecondaryLineWidth;

                WavePaint.StrokeWidth = lineWidth;

                // The line width is subtracted so a full-amplitude stroke stays inside the view's
                // height.
                var halfHeightAvailable = mid - lineWidth;
                var progress = 1 - (1.0f * i / NumberOfWaves);
                // The per-wave factor is 1.5 × progress − 2/3. With three waves it comes to 0.833,
                // 0.333 and −0.167, so the third wave is small and inverted.
                var normedAmplitude = ((1.5f * progress) - (2.0f / NumberOfWaves)) * Amplitude;
                WavePaint.Color = i == 0 ? WaveColor : LightWaveColor;
                WavePaint.StrokeCap = Paint.Cap.Round;

                var xOffset = 0f;

                // Steps one pixel at a time up to just past the right edge, so the path reaches
                // the full width.
                while (xOffset < width + DefaultDensity)
                {
                    // A parabolic envelope, 1 − ((x − w/2)/(w/2))², that is 0 at both edges and 1
                    // at the centre. For example, at width 400, x = 100 gives 0.75, so every wave
                    // pinches to the middle line at the ends.
                    float scaling = (float)(-Math.Pow(1.0f / maxAmplitude * (xOffset - maxAmplitude), 2) + 1);
                    // y = mid + envelope × (mid − lineWidth) × factor × amplitude × sin(2π × 1.5 ×
                    // x/width + phase), which gives one and a half cycles across the width.
                    float y = (float)(scaling * halfHeightAvailable * normedAmplitude * Math.Sin((((2 * Math.PI) * (xOffset / width)) * DefaultFrequency) + Phase) + mid);

                    // The first point starts the path; the later points extend it with straight
                    // segments.
                    if (xOffset == 0)
                    {
                        path.MoveTo(xOffset, y);
                    }
                    else
                    {
                        path.LineTo(xOffset, y);
                    }

                    xOffset += DefaultDensity;
                }

                canvas.DrawPath(path, WavePaint);
            }
        }
    }
}
