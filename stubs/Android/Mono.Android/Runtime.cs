// Stand-in for Android.Runtime, Android.Manifest and the framework Android.Resource ids (Mono.Android).
using System;

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception exception) { Exception = exception; }
        public Exception Exception { get; }
        public bool Handled { get; set; }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        internal static void Raise(Exception e)
        {
            try
            {
                // Exceptions thrown by a handler are swallowed.
                UnhandledExceptionRaiser?.Invoke(null, new RaiseThrowableEventArgs(e));
            }
            catch (Exception)
            {
            }
        }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string RecordAudio = "android.permission.RECORD_AUDIO";
        }
    }

    public sealed class Resource
    {
        public sealed class Attribute
        {
            public const int ActionBarSize = 16843499;
            public const int ProgressBarStyleLarge = 16842874;
        }

        public sealed class Color
        {
            public const int Transparent = 17170445;
        }
    }
}

namespace Android.Icu.Text
{
    public class DecimalFormat : Java.Lang.Object
    {
        /// <summary>
        /// The pattern is ignored.
        /// </summary>
        public DecimalFormat(string pattern) { }
    }
}

namespace Android.Graphics.Fonts
{
    public sealed class FontStyle : Java.Lang.Object { }
}

namespace Android.Hardware.Camera2
{
    public class CameraManager : Java.Lang.Object { }
}

namespace Android.Opengl
{
    public class GLES20 : Java.Lang.Object { }
}

namespace Android.Telephony
{
    public class TelephonyManager : Java.Lang.Object { }
}

namespace Android.Views.Animations
{
    public abstract class Animation : Java.Lang.Object { }
}

namespace Java.Util.Streams
{
    public interface IBaseStream : Android.Runtime.IJavaObject { }
}
