// Stand-in for Android.OS (Mono.Android): Looper/Handler on the stand-in UI thread, Bundle, Build, Environment, Vibrator.
using System;
using System.Collections.Generic;
using Android.Runtime;
using Android.Standin;

namespace Android.OS
{
    public sealed class Looper : Java.Lang.Object
    {
        static readonly Looper main = new Looper();
        Looper() { }
        public static Looper MainLooper => main;
        public static void Prepare() { }
    }

    public class Handler : Java.Lang.Object
    {
        public Handler() { }
        /// <summary>
        /// The looper is ignored: every handler posts to UiLoop.Main.
        /// </summary>
        public Handler(Looper looper) { }
        public bool Post(Action action)
        {
            UiLoop.Main.Enqueue(action, 0, this);
            return true;
        }
        public bool PostDelayed(Action action, long delayMillis)
        {
            UiLoop.Main.Enqueue(action, delayMillis, this);
            return true;
        }
        /// <summary>
        /// The token is ignored, so every callback of this handler is removed, whereas Android
        /// removes only those with a non-null token it is given.
        /// </summary>
        public void RemoveCallbacksAndMessages(Java.Lang.Object token) => UiLoop.Main.Remove(this);
    }

    public interface IParcelable : IJavaObject { }
    public interface IBinder : IJavaObject { }

    public class Binder : Java.Lang.Object, IBinder
    {
        public Binder() { }
    }

    public class Parcel : Java.Lang.Object { }

    public sealed class Bundle : Java.Lang.Object, IParcelable
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public Bundle() { }
        public void PutInt(string key, int value) => values[key] = value;
        public int GetInt(string key) => Get<int>(key);
        public void PutString(string key, string value) => values[key] = value;
        public string GetString(string key) => Get<string>(key);
        public void PutBoolean(string key, bool value) => values[key] = value;
        public bool GetBoolean(string key) => Get<bool>(key);
        public void PutIntArray(string key, int[] value) => values[key] = value;
        public int[] GetIntArray(string key) => Get<int[]>(key);
        public void PutStringArray(string key, string[] value) => values[key] = value;
        public string[] GetStringArray(string key) => Get<string[]>(key);
        T Get<T>(string key) => values.TryGetValue(key, out var value) && value is T found ? found : default;
    }

    public sealed class PersistableBundle : Java.Lang.Object { }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        M = 23,
        N = 24,
        O = 26,
        P = 28,
        Q = 29,
        R = 30
    }

    public static class Build
    {
        public static string Manufacturer => "Standin";
        public static string Model => "Standin Phone";

        public static class VERSION
        {
            /// <summary>
            /// The version is fixed at R in this stub.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.R;
            public static string Release => "11";
        }
    }

    public class Environment : Java.Lang.Object
    {
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Host.DataPath("external"));
    }

    public class VibrationEffect : Java.Lang.Object
    {
        public static VibrationEffect CreateOneShot(long milliseconds, int amplitude) => new VibrationEffect();
    }

    public class Vibrator : Java.Lang.Object
    {
        public void Vibrate(long milliseconds) { }
        public void Vibrate(VibrationEffect effect) { }
    }
}
