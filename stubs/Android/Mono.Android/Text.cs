// Stand-in for Android.Text, Android.Text.Method, Android.Text.Style and Android.Util (Mono.Android): char sequences that keep their text, spans stored only.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Java.Lang;

namespace Android.Text
{
    public interface ISpanned : ICharSequence { }
    public interface ISpannable : ISpanned { }
    public interface IEditable : ISpannable { }

    public enum SpanTypes
    {
        ExclusiveExclusive = 33,
    }

    public enum FromHtmlOptions
    {
        ModeCompact = 63
    }

    public class SpannableString : Java.Lang.Object, ISpannable
    {
        readonly string text;
        internal readonly List<Java.Lang.Object> Spans = new List<Java.Lang.Object>();
        public SpannableString(string text) { this.text = text ?? ""; }
        public SpannableString(ICharSequence text) { this.text = text?.ToString() ?? ""; }
        public int Length() => text.Length;
        /// <summary>
        /// Only the span object is kept; start, end and flags are dropped.
        /// </summary>
        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags) => Spans.Add(what);
        public override string ToString() => text;
    }

    // The text of an EditText, handed to AfterTextChanged.
    public class Editable : SpannableString, IEditable
    {
        public Editable(string text) : base(text) { }
    }

    public class Html : Java.Lang.Object
    {
        public static ISpanned FromHtml(string source) => FromHtml(source, 0);

        public static ISpanned FromHtml(string source, FromHtmlOptions flags)
        {
            // Gives plain text with tags removed and no spans, so links and styling in the HTML
            // are lost, unlike Android's Html.fromHtml.
            var text = Regex.Replace(source ?? "", @"<br\s*/?>|</p>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]+>", "");
            return new SpannableString(System.Net.WebUtility.HtmlDecode(text).Trim());
        }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int beforeCount, int afterCount)
        {
            Text = text;
            Start = start;
            BeforeCount = beforeCount;
            AfterCount = afterCount;
        }
        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable) { Editable = editable; }
        public IEditable Editable { get; }
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod : IJavaObject { }
    public interface ITransformationMethod : IJavaObject { }

    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        public static IMovementMethod Instance { get; } = new LinkMovementMethod();
    }

    public class PasswordTransformationMethod : Java.Lang.Object, ITransformationMethod
    {
        public PasswordTransformationMethod() { }
        public static PasswordTransformationMethod Instance { get; } = new PasswordTransformationMethod();
    }

}

namespace Android.Text.Style
{
    public abstract class CharacterStyle : Java.Lang.Object { }

    public abstract class ClickableSpan : CharacterStyle
    {
        protected ClickableSpan() { }
        public abstract void OnClick(View widget);
    }

    public class URLSpan : ClickableSpan
    {
        public URLSpan(string url) { URL = url; }
        public URLSpan(Parcel src) { }
        protected URLSpan(IntPtr handle, JniHandleOwnership transfer) { }
        public string URL { get; }
        public override void OnClick(View widget) { }
    }

    public class BackgroundColorSpan : CharacterStyle
    {
        public BackgroundColorSpan(Color color) { BackgroundColor = color; }
        public Color BackgroundColor { get; }
    }

    public class TypefaceSpan : CharacterStyle
    {
        public TypefaceSpan(Typeface typeface) { }
        public TypefaceSpan(string family) { }
    }
}

namespace Android.Util
{
    public interface IAttributeSet : IJavaObject
    {
        int AttributeCount { get; }
        string GetAttributeName(int index);
        string GetAttributeValue(int index);
        string GetAttributeValue(string namespaceUri, string name);
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2,
        Pt = 3
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        internal const float StandinDensity = 2.625f;
        public float Density { get; set; } = StandinDensity;
        public float ScaledDensity { get; set; } = StandinDensity;
        public int WidthPixels { get; set; } = 1080;
    }

    public sealed class Log
    {
        /// <summary>
        /// Writes nothing and returns 0, where Android logs the message and returns the bytes
        /// written.
        /// </summary>
        public static int Debug(string tag, string msg) => 0;
    }

    public class TypedValue : Java.Lang.Object
    {
        /// <summary>
        /// Points use a fixed 420 dpi rather than metrics.Xdpi as on Android: 12pt gives 12 * 420 /
        /// 72 = 70 px.
        /// </summary>
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) => unit switch
        {
            ComplexUnitType.Dip => value * metrics.Density,
            ComplexUnitType.Sp => value * metrics.ScaledDensity,
            ComplexUnitType.Pt => value * 420 / 72f,
            _ => value
        };
    }
}
