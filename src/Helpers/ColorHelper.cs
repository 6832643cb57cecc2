/*
 * Holds the app's fixed color palette as static read-only values behind getter methods. It also
 * provides two factories for rounded GradientDrawable backgrounds whose corner radius is given in
 * dp. Each getter returns the same value on every call, so changing a field here recolors every
 * screen that reads it.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Java.Util.Streams;

namespace RaltaBex.Droid.Helpers
{
    public static class ColorHelper
    {
        /// <summary>
        /// Colors built from three arguments are fully opaque; where a fourth argument is present,
        /// it is the alpha value.
        /// </summary>
        private static readonly Color BackgroundColor = new Color(255, 255, 255);
        private static readonly Color TextColor = new Color(46, 46, 46);
        private static readonly Color SubTextColor = new Color(170, 170, 170);
        private static readonly Color MainColor = new Color(222, 56, 30);
        /// <summary>
        /// Same RGB as MainColor at 175 of 255 opacity; PinkColor below is the same hue at 40 of
        /// 255.
        /// </summary>
        private static readonly Color LightWaveColor = new Color(222, 56, 30, 175);
        private static readonly Color PinkColor = new Color(222, 56, 30, 40);
        private static readonly Color LightPinkColor = new Color(255, 235, 232);
        private static readonly Color PurpleColor = new Color(60, 0, 100);
        private static readonly Color LightGrayColor = new Color(245,245,245);
        /// <summary>
        /// Holds the same value as SubTextColor.
        /// </summary>
        private static readonly Color DarkGrayColor = new Color(170, 170, 170);
        private static readonly Color MoreBtnBackgroundColor = new Color(240, 240, 240);
        private static readonly Color TagsColor = new Color(75, 131, 255);

        public static Color GetBackgroundColor()
        {
            return BackgroundColor;
        }
        public static Color GetMainColor()
        {
            return MainColor;
        }
        public static Color GetLightWaveColor()
        {
            return LightWaveColor;
        }
        public static Color GetTextColor()
        {
            return TextColor;
        }

        public static Color GetSubTextColor()
        {
            return SubTextColor;
        }

        public static Color GetPinkColor()
        {
            return PinkColor;
        }
        public static Color GetLightPinkColor()
        {
            return LightPinkColor;
        }
        public static Color GetPurpleColor()
        {
            return PurpleColor;
        }
        public static Color GetLightGrayColor()
        {
            return LightGrayColor;
        }

        public static Color GetDarkGrayColor()
        {
            return DarkGrayColor;
        }
        public static Color GetMoreBtnBackgroundColor()
        {
            return MoreBtnBackgroundColor;
        }
        public static Color GetTagsColor()
        {
            return TagsColor;
        }

        /// <summary>
        /// Fills with a gradient across colors from the top-left to the bottom-right corner.
        /// cornerRadius is converted from dp to pixels, so 10 dp at density 3 becomes 30 px.
        /// </summary>
        public static GradientDrawable GetBorder(int[] colors, float cornerRadius, Context context)
        {
            var radius = TypedValue.ApplyDimension(ComplexUnitType.Dip, cornerRadius, context.Resources.DisplayMetrics);
            var gd = new GradientDrawable(GradientDrawable.Orientation.TlBr, colors);
            gd.SetCornerRadius(radius);
            return gd;
        }
        /// <summary>
        /// Builds a solid fill with a stroke. cornerRadius is in dp and converted as above, but
        /// borderWidth goes to SetStroke unconverted, in pixels. Passing the same color for fill
        /// and border gives a plain rounded shape.
        /// </summary>
        public static GradientDrawable GetBorder(Android.Graphics.Color backgroundColor, int borderWidth, Android.Graphics.Color borderColor, float cornerRadius, Context context)
        {
            var radius = TypedValue.ApplyDimension(ComplexUnitType.Dip, cornerRadius, context.Resources.DisplayMetrics);
            var gd = new GradientDrawable();
            gd.SetCornerRadius(radius);
            gd.SetColor(backgroundColor);
            gd.SetStroke(borderWidth, borderColor);
            return gd;
        }
    }
}
