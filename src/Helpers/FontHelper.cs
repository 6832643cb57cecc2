/*
 * Loads custom typefaces from the app's asset files and caches each one in a static field. Every
 * later request for the same face returns the same Typeface object without reading the asset
 * again. It also renders HTML into a TextView, using the call that matches the device's API level.
 */
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Widget;
using Java.Lang;

namespace RaltaBex.Droid.Helpers
{
    public static class FontHelper
    {
        /// <summary>
        /// Each field stays null until its getter first runs. After that, the getter ignores the
        /// context argument for that face.
        /// </summary>
        static Typeface SFDisplayBold;
        static Typeface SFTextBold;
        static Typeface SFTextSemiBold;
        static Typeface SFTextRegular;
        static Typeface PoppinsSemiBold;
        static Typeface PoppinsRegular;
        static Typeface PoppinsMedium;

        /// <summary>
        /// Only the first call reads the asset, using that call's context; the other getters below
        /// follow the same pattern.
        /// </summary>
        public static Typeface GetSFDisplayBold(Context context)
        {
            if (SFDisplayBold == null)
            {
                SFDisplayBold = Typeface.CreateFromAsset(context.Assets, "SFUIDisplay-Bold.otf");
            }
            return SFDisplayBold;
        }
        public static Typeface GetSFTextBold(Context context)
        {
            if (SFTextBold == null)
            {
                SFTextBold = Typeface.CreateFromAsset(context.Assets, "SFUIText-Bold.ttf");
            }
            return SFTextBold;
        }
        public static Typeface GetSFTextSemiBold(Context context)
        {
            if (SFTextSemiBold == null)
            {
                SFTextSemiBold = Typeface.CreateFromAsset(context.Assets, "SFUIText-Semibold.ttf");
            }
            return SFTextSemiBold;
        }
        public static Typeface GetSFTextRegular(Context context)
        {
            if (SFTextRegular == null)
            {
                SFTextRegular = Typeface.CreateFromAsset(context.Assets, "SFUIText-Regular.ttf");
            }
            return SFTextRegular;
        }
        public static Typeface GetPoppinsSemiBold(Context context)
        {
            if (PoppinsSemiBold == null)
            {
                PoppinsSemiBold = Typeface.CreateFromAsset(context.Assets, "Poppins-SemiBold.ttf");
            }
            return PoppinsSemiBold;
        }

        public static Typeface GetPoppinsRegular(Context context)
        {
            if (PoppinsRegular == null)
            {
                PoppinsRegular = Typeface.CreateFromAsset(context.Assets, "Poppins-Regular.ttf");
            }
            return PoppinsRegular;
        }

        public static Typeface GetPoppinsMedium(Context context)
        {
            if (PoppinsMedium == null)
            {
                PoppinsMedium = Typeface.CreateFromAsset(context.Assets, "Poppins-Medium.ttf");
            }
            return PoppinsMedium;
        }

        /// <summary>
        /// From API level N onward, FromHtml uses compact mode, which separates block elements with
        /// single line breaks. Older levels use the one-argument overload. Both store the result as
        /// spannable text.
        /// </summary>
        public static void SetHtmlText(TextView textView, string text)
        {
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.N)
            {
                textView.SetText(Html.FromHtml(text, FromHtmlOptions.ModeCompact), TextView.BufferType.Spannable);
            }
            else
            {
#pragma warning disable CS0618 // Type or member is obsolete
                textView.SetText(Html.FromHtml(text), TextView.BufferType.Spannable);
#pragma warning restore CS0618 // Type or member is obsolete
            }
        }

    }
}
