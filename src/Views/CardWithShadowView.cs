/*
 * Layout that paints a filled card rectangle with a soft, purple-tinted drop shadow behind its
 * children. Each constructor turns on drawing and creates the shadowed Paint once. OnSizeChanged
 * stores the view's size, and Draw paints the rectangle from that size before the base class draws
 * the children.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using RaltaBex.Droid.Helpers;

namespace RaltaBex.Droid.Views
{
    public class CardWithShadowView : RelativeLayout
    {
        Paint paint;
        int W, H;

        readonly Color ShadowColor = Color.ParseColor("#80000000");

        public CardWithShadowView(Context context) : base(context)
        {
            // A ViewGroup skips its own drawing by default. Clearing this flag lets Draw paint the
            // card.
            SetWillNotDraw(false);
            CreatePaint();
            Init();
        }

        public CardWithShadowView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            SetWillNotDraw(false);
            CreatePaint();
            Init();
        }

        public CardWithShadowView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            SetWillNotDraw(false);
            CreatePaint();
            Init();
        }

        public CardWithShadowView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            SetWillNotDraw(false);
            CreatePaint();
            Init();
        }

        protected CardWithShadowView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            SetWillNotDraw(false);
            CreatePaint();
            Init();
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            W = w;
            H = h;

            base.OnSizeChanged(w, h, oldw, oldh);
        }

        public override void Draw(Canvas canvas)
        {
            // The fill color is read again on each draw, and the mask filter is cleared.
            paint.Color = ColorHelper.GetBackgroundColor();
            paint.SetMaskFilter(null);

            int shadowMarginPx = AndroidHelper.pxFromDp(this.Context, 3);

            // Inset 3 dp on the left, top and right and 6 dp at the bottom, leaving room for the
            // downward shadow. For example, at 3 px per dp on a 300×200 view, the rectangle is (9,
            // 9, 291, 182).
            canvas.DrawRect(new RectF(shadowMarginPx, shadowMarginPx, W - shadowMarginPx, H - (shadowMarginPx * 2)), paint);

            base.Draw(canvas);
        }

        void CreatePaint()
        {
            int blurMarginPx = AndroidHelper.pxFromDp(this.Context, 6);

            paint = new Paint(PaintFlags.AntiAlias);
            // Blur radius and downward offset are both 6 dp. The shadow takes the purple color's
            // RGB at alpha 75 out of 255.
            paint.SetShadowLayer(blurMarginPx, 0, blurMarginPx, Color.Argb(75, ColorHelper.GetPurpleColor().R, ColorHelper.GetPurpleColor().G, ColorHelper.GetPurpleColor().B));
            paint.SetStyle(Paint.Style.Fill);
        }

        void Init()
        {

        }
    }
}
