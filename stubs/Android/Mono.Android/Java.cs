// Stand-in for the Java.* namespaces of Mono.Android (Java.Lang.Object and friends, Java.IO.File, Java.Util).
using System;
using System.Collections.Generic;
using Android.Runtime;

namespace Java.Interop
{
    public interface IJavaPeerable : IDisposable { }
}

namespace Java.Lang
{
    public interface ICharSequence : IJavaObject
    {
        int Length();
    }

    public class Object : IJavaObject, Java.Interop.IJavaPeerable
    {
        public Object() { }
        public Object(IntPtr handle, JniHandleOwnership transfer) { }
        /// <summary>
        /// No Java peer exists here, so the handle is always zero and Dispose has nothing to
        /// release.
        /// </summary>
        public IntPtr Handle => IntPtr.Zero;
        public Class Class => new Class(GetType());
        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing) { }

        public static implicit operator Object(string value) => value == null ? null : new JavaString(value);
        public static implicit operator Object(int value) => new Boxed(value);
        public static implicit operator Object(long value) => new Boxed(value);
        public static implicit operator Object(bool value) => new Boxed(value);
        public static explicit operator int(Object value) => Convert.ToInt32(Unwrap(value));
        public static explicit operator string(Object value) => value?.ToString();

        internal static object Unwrap(Object value) => value is Boxed b ? b.Value : value is JavaString s ? s.ToString() : value;
    }

    // A boxed Java value (java.lang.Integer, Long, Boolean): compares by value like Java equals().
    internal sealed class Boxed : Object
    {
        internal readonly object Value;
        internal Boxed(object value) { Value = value; }
        public override bool Equals(object obj) => obj is Boxed b && Equals(Value, b.Value);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture);
    }

    public sealed class JavaString : Object, ICharSequence
    {
        readonly string value;
        public JavaString(string value) { this.value = value ?? ""; }
        public int Length() => value.Length;
        public override bool Equals(object obj) => obj is JavaString s && s.value == value;
        public override int GetHashCode() => value.GetHashCode();
        public override string ToString() => value;
    }

    public sealed class Class : Object
    {
        readonly Type type;
        internal Class(Type type) { this.type = type; }
        public string Name => type.FullName;
        public override bool Equals(object obj) => obj is Class c && c.type == type;
        public override int GetHashCode() => type.GetHashCode();
        public override string ToString() => "class " + type.FullName;
    }

    public class Throwable : System.Exception, IJavaObject
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
        public IntPtr Handle => IntPtr.Zero;
        public void Dispose() { }
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string message) : base(message) { }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { Path = path; }
        public File(File parent, string child) { Path = System.IO.Path.Combine(parent.Path, child); }
        public File(string parent, string child) { Path = System.IO.Path.Combine(parent, child); }
        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public string Name => System.IO.Path.GetFileName(Path);
        public bool Exists() => System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);
        public long Length() => System.IO.File.Exists(Path) ? new System.IO.FileInfo(Path).Length : 0;
        public override string ToString() => Path;
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        readonly System.Globalization.CultureInfo culture;
        public Locale(string language) { culture = new System.Globalization.CultureInfo(language); }
        internal Locale(System.Globalization.CultureInfo culture) { this.culture = culture; }
        /// <summary>
        /// The default starts as the invariant culture, whose language Language reports as "en",
        /// while Android's default follows the device settings.
        /// </summary>
        public static Locale Default { get; set; } = new Locale(System.Globalization.CultureInfo.InvariantCulture);
        public string Language => culture.TwoLetterISOLanguageName == "iv" ? "en" : culture.TwoLetterISOLanguageName;
        public override string ToString() => Language;
    }
}

namespace Java.Util.Concurrent
{
    public enum TimeUnit
    {
        Milliseconds,
        Seconds,
        Minutes,
        Hours,
        Days
    }
}
