// Stand-in for Android.Graphics and Android.Graphics.Drawables (Mono.Android): Color arithmetic, bitmaps that keep their source bytes and size, no-op drawing.
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Android.Content.Res;

namespace Android.Graphics
{
    public struct Color
    {
        uint argb;

        public Color(int argb) { this.argb = (uint)argb; }
        public Color(int r, int g, int b) : this(r, g, b, 255) { }
        public Color(int r, int g, int b, int a) { argb = (uint)(((a & 255) << 24) | ((r & 255) << 16) | ((g & 255) << 8) | (b & 255)); }

        public byte A { get => (byte)(argb >> 24); set => argb = (argb & 0x00FFFFFF) | ((uint)value << 24); }
        public byte R { get => (byte)(argb >> 16); set => argb = (argb & 0xFF00FFFF) | ((uint)value << 16); }
        public byte G { get => (byte)(argb >> 8); set => argb = (argb & 0xFFFF00FF) | ((uint)value << 8); }
        public byte B { get => (byte)argb; set => argb = (argb & 0xFFFFFF00) | value; }

        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color Transparent => new Color(0);
        public static Color DodgerBlue => new Color(unchecked((int)0xFF1E90FF));
        public static Color Gray => new Color(unchecked((int)0xFF808080));

        public static Color Argb(int a, int r, int g, int b) => new Color(r, g, b, a);

        public static Color ParseColor(string text)
        {
            // Only "#RRGGBB" and "#AARRGGBB" are accepted here, while Android's parseColor also
            // takes color names such as "red".
            if (text == null || !text.StartsWith("#") || (text.Length != 7 && text.Length != 9))
            {
                throw new ArgumentException("Unknown color: " + text);
            }
            var v = uint.Parse(text.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return new Color(unchecked((int)(text.Length == 7 ? v | 0xFF000000 : v)));
        }

        public static implicit operator int(Color color) => (int)color.argb;
        public static bool operator ==(Color a, Color b) => a.argb == b.argb;
        public static bool operator !=(Color a, Color b) => a.argb != b.argb;
        public override bool Equals(object obj) => obj is Color c && c.argb == argb;
        public override int GetHashCode() => (int)argb;
        public override string ToString() => "#" + argb.ToString("X8");
    }

    public sealed class Bitmap : Java.Lang.Object
    {
        // 1x1 transparent PNG, written for bitmaps that have no source bytes.
        static readonly byte[] BlankPng = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

        internal Bitmap(int width, int height, byte[] data, string source)
        {
            // Sizes below 1 become 1 here, while Android's createBitmap throws for a width or
            // height of zero or less.
            Width = Math.Max(1, width);
            Height = Math.Max(1, height);
            Data = data;
            Source = source;
        }

        internal byte[] Data { get; }
        internal string Source { get; }
        public int Width { get; }
        public int Height { get; }

        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height, null, null);

        /// <summary>
        /// Here x and y are ignored, no pixels are cropped or rotated, and the source bytes are
        /// kept; a matrix rotation of 90 or 270 degrees only swaps the reported width and height.
        /// </summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            var swap = m != null && Math.Abs(m.Rotation % 180) == 90;
            return new Bitmap(swap ? height : width, swap ? width : height, source.Data, source.Source);
        }

        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height) => CreateBitmap(source, x, y, width, height, null, false);

        /// <summary>
        /// The source bytes are written unchanged, whatever the format and quality, where Android
        /// re-encodes the pixels; bitmaps without source bytes write the blank PNG.
        /// </summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            var bytes = Data ?? BlankPng;
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
            return true;
        }

        public Task<bool> CompressAsync(CompressFormat format, int quality, Stream stream) => Task.FromResult(Compress(format, quality, stream));

        public sealed class CompressFormat : Java.Lang.Object
        {
            CompressFormat() { }
            public static CompressFormat Png { get; } = new CompressFormat();
        }

        public sealed class Config : Java.Lang.Object
        {
            Config() { }
        }
    }

    public class BitmapFactory : Java.Lang.Object
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
            public string OutMimeType { get; set; }
        }

        public static Bitmap DecodeFile(string pathName) => DecodeFile(pathName, null);

        public static Bitmap DecodeFile(string pathName, Options opts) =>
            File.Exists(pathName) ? Decode(File.ReadAllBytes(pathName), opts, pathName) : null;

        public static Task<Bitmap> DecodeFileAsync(string pathName, Options opts) => Task.FromResult(DecodeFile(pathName, opts));

        public static Task<Bitmap> DecodeFileAsync(string pathName) => Task.FromResult(DecodeFile(pathName, null));

        /// <summary>
        /// Gives a 1x1 bitmap for any id, tagged with that id; Android decodes the resource image.
        /// </summary>
        public static Bitmap DecodeResource(Resources res, int id) => new Bitmap(1, 1, null, "res:" + id);

        /// <summary>
        /// With InJustDecodeBounds this returns null without filling OutWidth, OutHeight or
        /// OutMimeType, unlike Android, which reports the resource's size.
        /// </summary>
        public static Bitmap DecodeResource(Resources res, int id, Options opts) => opts != null && opts.InJustDecodeBounds ? null : DecodeResource(res, id);

        static Bitmap Decode(byte[] data, Options opts, string source)
        {
            if (!ReadSize(data, out var w, out var h))
            {
                if (opts != null)
                {
                    opts.OutWidth = opts.OutHeight = -1;
                }
                return null;
            }
            if (opts != null)
            {
                opts.OutWidth = w;
                opts.OutHeight = h;
                opts.OutMimeType = data[0] == 0x89 ? "image/png" : "image/jpeg";
                if (opts.InJustDecodeBounds)
                {
                    return null;
                }
                if (opts.InSampleSize > 1)
                {
                    w /= opts.InSampleSize;
                    h /= opts.InSampleSize;
                }
            }
            return new Bitmap(w, h, data, source);
        }

        // Width and height from a PNG IHDR or a JPEG SOFn header.
        static bool ReadSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d.Length > 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
                h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
                return true;
            }
            if (d.Length > 4 && d[0] == 0xFF && d[1] == 0xD8)
            {
                var i = 2;
                while (i + 9 < d.Length && d[i] == 0xFF)
                {
                    var marker = d[i + 1];
                    var len = (d[i + 2] << 8) | d[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        h = (d[i + 5] << 8) | d[i + 6];
                        w = (d[i + 7] << 8) | d[i + 8];
                        return true;
                    }
                    i += 2 + len;
                }
                w = h = 1;
                return true;
            }
            if (d.Length > 10 && d[0] == 'G' && d[1] == 'I' && d[2] == 'F')
            {
                w = d[6] | (d[7] << 8);
                h = d[8] | (d[9] << 8);
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Only the summed rotation angle is kept, as PreRotate and PostRotate both just add to it;
    /// Android composes a full transform matrix, so order and other transforms are lost here.
    /// </summary>
    public class Matrix : Java.Lang.Object
    {
        internal float Rotation;
        public bool PreRotate(float degrees) { Rotation += degrees; return true; }
        public bool PostRotate(float degrees) { Rotation += degrees; return true; }
    }

    public class RectF : Java.Lang.Object
    {
        public RectF() { }
        public RectF(float left, float top, float right, float bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public float Left { get; set; }
        public float Top { get; set; }
        public float Right { get; set; }
        public float Bottom { get; set; }
    }

    public class Path : Java.Lang.Object
    {
        public void MoveTo(float x, float y) { }
        public void LineTo(float x, float y) { }
        public void Reset() { }
        public void Close() { }
    }

    /// <summary>
    /// Every drawing call is a no-op, and Save always returns 1 rather than Android's current save
    /// count.
    /// </summary>
    public class Canvas : Java.Lang.Object
    {
        public Canvas() { }
        public Canvas(Bitmap bitmap) { }
        public void DrawPaint(Paint paint) { }
        public void DrawPath(Path path, Paint paint) { }
        public void DrawRect(RectF rect, Paint paint) { }
        public void DrawRect(float left, float top, float right, float bottom, Paint paint) { }
        public int Save() => 1;
    }

    [Flags]
    public enum PaintFlags
    {
        AntiAlias = 1
    }

    public class Paint : Java.Lang.Object
    {
        public Paint() { }
        public Paint(PaintFlags flags) { }
        public Color Color { get; set; }
        public Cap StrokeCap { get; set; }
        public float StrokeWidth { get; set; }
        public MaskFilter SetMaskFilter(MaskFilter filter) => filter;
        public Xfermode SetXfermode(Xfermode mode) => mode;
        public void SetShadowLayer(float radius, float dx, float dy, Color shadowColor) { }
        public void SetStyle(Style style) { }

        public sealed class Cap : Java.Lang.Object
        {
            Cap() { }
            public static Cap Round { get; } = new Cap();
        }

        public sealed class Style : Java.Lang.Object
        {
            Style() { }
            public static Style Fill { get; } = new Style();
            public static Style Stroke { get; } = new Style();
        }
    }

    public class MaskFilter : Java.Lang.Object { }

    public class Xfermode : Java.Lang.Object { }

    public class PorterDuffXfermode : Xfermode
    {
        public PorterDuffXfermode(PorterDuff.Mode mode) { }
    }

    public class PorterDuff : Java.Lang.Object
    {
        public sealed class Mode : Java.Lang.Object
        {
            Mode() { }
            public static Mode Clear { get; } = new Mode();
            public static Mode Multiply { get; } = new Mode();
            public static Mode SrcAtop { get; } = new Mode();
            public static Mode Src { get; } = new Mode();
        }
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3
    }

    public class Typeface : Java.Lang.Object
    {
        internal Typeface(string name, TypefaceStyle style) { Name = name; Style = style; }
        internal string Name { get; }
        public TypefaceStyle Style { get; }
        public static Typeface Default { get; } = new Typeface("default", TypefaceStyle.Normal);
        /// <summary>
        /// Nothing is read from the asset manager, so any path gives a typeface named after it.
        /// </summary>
        public static Typeface CreateFromAsset(AssetManager mgr, string path) => new Typeface(path, TypefaceStyle.Normal);
        public static Typeface DefaultFromStyle(TypefaceStyle style) => new Typeface("default", style);
        public static Typeface Create(Typeface family, TypefaceStyle style) => new Typeface(family?.Name ?? "default", style);
        public static Typeface Create(string familyName, TypefaceStyle style) => new Typeface(familyName, style);
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        public virtual int IntrinsicHeight => -1;
        public virtual void Draw(Canvas canvas) { }
        public void SetBounds(int left, int top, int right, int bottom) { }
        public void SetColorFilter(Color color, PorterDuff.Mode mode) { }
    }

    // A drawable loaded from the app's resources: keeps the resource id.
    public class ResourceDrawable : Drawable
    {
        internal ResourceDrawable(int id) { ResourceId = id; }
        public int ResourceId { get; }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap bitmap) { Bitmap = bitmap; }
        public BitmapDrawable(Resources res, Bitmap bitmap) { Bitmap = bitmap; }
        public Bitmap Bitmap { get; }
        public override int IntrinsicHeight => Bitmap?.Height ?? -1;
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable() { }
        public ColorDrawable(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public class GradientDrawable : Drawable
    {
        public GradientDrawable() { }
        public GradientDrawable(Orientation orientation, int[] colors) { Colors = colors; }
        public int[] Colors { get; private set; }
        public int Color { get; private set; }
        public float CornerRadius { get; private set; }
        public void SetColor(int argb) => Color = argb;
        /// <summary>
        /// Only the state list's default color is kept; Android uses the whole list to change color
        /// by state.
        /// </summary>
        public void SetColor(ColorStateList colors) => Color = colors.DefaultColor;
        public void SetCornerRadius(float radius) => CornerRadius = radius;
        /// <summary>
        /// Stroke width and color are ignored here, with no stroke stored.
        /// </summary>
        public void SetStroke(int width, Color color) { }
        public void SetStroke(int width, Color color, float dashWidth, float dashGap) { }

        public sealed class Orientation : Java.Lang.Object
        {
            Orientation() { }
            public static Orientation TlBr { get; } = new Orientation();
        }
    }

}
