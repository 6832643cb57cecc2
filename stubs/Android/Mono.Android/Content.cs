// Stand-in for Android.Content, Android.Content.PM, Android.Content.Res and Android.Database (Mono.Android): Context, Intent, resources, assets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Standin;
using Android.Util;
using Uri = Android.Net.Uri;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string AlarmService = "alarm";
        public const string InputMethodService = "input_method";
        public const string JobSchedulerService = "jobscheduler";
        public const string LayoutInflaterService = "layout_inflater";
        public const string NotificationService = "notification";
        public const string VibratorService = "vibrator";

        protected Context() { }
        protected Context(IntPtr handle, JniHandleOwnership transfer) { }

        public virtual AssetManager Assets => AssetManager.Instance;
        public virtual Res.Resources Resources => Res.Resources.Instance;
        public virtual ContentResolver ContentResolver => ContentResolver.Instance;
        public virtual Context ApplicationContext => (Context)Host.Application ?? this;
        /// <summary>
        /// Each read returns a new, empty Theme in this stub, whereas Android returns the context's
        /// one theme object.
        /// </summary>
        public virtual Res.Resources.Theme Theme => new Res.Resources.Theme();
        public virtual string PackageName => Host.PackageName;
        public virtual Java.Lang.Object GetSystemService(string name) => Host.SystemService(name, this);
        public virtual void StartActivity(Intent intent) => Host.Start(intent, this, null, -1, false);
        public void StartActivity(Type type) => StartActivity(new Intent(this, type));
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper() { }
        /// <summary>
        /// The base context is ignored in this stub, unlike Android's ContextWrapper, which sends
        /// its calls on to that context; every member here comes from Context itself.
        /// </summary>
        public ContextWrapper(Context baseContext) { }
        protected ContextWrapper(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
        SingleTop = 0x20000000,
        ClearTop = 0x04000000,
        ClearTask = 0x00008000,
        GrantWriteUriPermission = 0x00000002,
    }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionPick = "android.intent.action.PICK";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Uri uri) { Action = action; Data = uri; }
        /// <summary>
        /// Only the class is kept; the context is ignored, unlike Android, which builds a component
        /// name from the context's package and the class.
        /// </summary>
        public Intent(Context context, System.Type type) { ComponentType = type; }
        public Intent(Intent other)
        {
            Action = other.Action;
            Data = other.Data;
            Type = other.Type;
            Flags = other.Flags;
            ComponentType = other.ComponentType;
            foreach (var kv in other.extras)
            {
                extras[kv.Key] = kv.Value;
            }
        }

        public string Action { get; set; }
        public Uri Data { get; set; }
        public string Type { get; set; }
        public ActivityFlags Flags { get; set; }
        // The activity (or receiver/service) class this intent names, if any.
        public System.Type ComponentType { get; set; }

        public Intent SetData(Uri data) { Data = data; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent PutExtra(string name, int value) { extras[name] = value; return this; }
        public Intent PutExtra(string name, long value) { extras[name] = value; return this; }
        public Intent PutExtra(string name, bool value) { extras[name] = value; return this; }
        public Intent PutExtra(string name, string value) { extras[name] = value; return this; }
        public Intent PutExtra(string name, string[] value) { extras[name] = value; return this; }
        public Intent PutExtra(string name, IParcelable value) { extras[name] = value; return this; }
        public bool HasExtra(string name) => extras.ContainsKey(name);
        public int GetIntExtra(string name, int defaultValue) => extras.TryGetValue(name, out var v) && v is int i ? i : defaultValue;
        public string GetStringExtra(string name) => extras.TryGetValue(name, out var v) ? v as string : null;
        public Java.Lang.Object GetParcelableExtra(string name) => extras.TryGetValue(name, out var v) ? v as Java.Lang.Object : null;

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.PutExtra(ExtraIntent, target);
            chooser.PutExtra(ExtraTitle, title);
            return chooser;
        }

        public override string ToString()
        {
            var parts = new List<string>();
            if (Action != null) parts.Add("act=" + Action);
            if (Data != null) parts.Add("dat=" + Data);
            if (Type != null) parts.Add("typ=" + Type);
            if (ComponentType != null) parts.Add("cmp=" + ComponentType.Name);
            // Each extra is printed as key=value, with string arrays joined by commas; Android's
            // ToString shows only "(has extras)".
            foreach (var kv in extras)
            {
                parts.Add(kv.Key + "=" + (kv.Value is string[] a ? string.Join(",", a) : kv.Value));
            }
            return "Intent { " + string.Join(" ", parts) + " }";
        }
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException() { }
        public ActivityNotFoundException(string message) : base(message) { }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public BroadcastReceiver() { }
        protected BroadcastReceiver(IntPtr handle, JniHandleOwnership transfer) { }
        public abstract void OnReceive(Context context, Intent intent);
    }

    public interface IDialogInterface : IJavaObject
    {
        void Dismiss();
        void Cancel();
    }

    public interface IDialogInterfaceOnClickListener : IJavaObject
    {
        void OnClick(IDialogInterface dialog, int which);
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public static class DialogButtons
    {
        public const int Positive = -1;
        public const int Negative = -2;
        public const int Neutral = -3;
    }

    public class ClipData : Java.Lang.Object { }

    public class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Instance = new ContentResolver();
        /// <summary>
        /// Every query returns null in this stub, whereas Android asks the content provider and
        /// returns its cursor.
        /// </summary>
        public Database.ICursor Query(Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) => null;
        /// <summary>
        /// The type is guessed from the path alone in this stub: a path ending in ".png" in any
        /// case gives "image/png", and every other path gives "image/jpeg". Android asks the
        /// provider instead.
        /// </summary>
        public string GetType(Uri uri) => uri.Path.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ? "image/png" : "image/jpeg";
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
        Keyboard = 0x10,
        KeyboardHidden = 0x20
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Portrait = 1
    }
}

namespace Android.Content.Res
{
    public class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new AssetManager();
        public Stream Open(string fileName) => Host.OpenAppResource("Assets/" + fileName)
            ?? throw new FileNotFoundException(fileName);
        public string[] List(string path) => Host.ListAppResources("Assets/" + path);
    }

    public class ColorStateList : Java.Lang.Object
    {
        public ColorStateList(Color color) { DefaultColor = color; }
        public Color DefaultColor { get; }
        public static ColorStateList ValueOf(Color color) => new ColorStateList(color);
    }

    public class Configuration : Java.Lang.Object
    {
        public Java.Util.Locale Locale { get; set; } = new Java.Util.Locale(System.Globalization.CultureInfo.CurrentCulture);
    }

    public class TypedArray : Java.Lang.Object
    {
        readonly float[] values;
        internal TypedArray(float[] values) { this.values = values; }
        public float GetDimension(int index, float defValue) => index < values.Length ? values[index] : defValue;
        public void Recycle() { }
    }

    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();
        /// <summary>
        /// This returns the same object as the app's resources, whereas in Android the system
        /// resources are a separate object.
        /// </summary>
        public static Resources System => Instance;
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();
        public Configuration Configuration { get; } = new Configuration();
        public Drawable GetDrawable(int id) => new ResourceDrawable(id);
        /// <summary>
        /// The theme argument is ignored.
        /// </summary>
        public Drawable GetDrawable(int id, Theme theme) => new ResourceDrawable(id);
        public int GetColor(int id) => Host.ResourceColor(id);
        /// <summary>
        /// Every id gives 0 in this stub, whereas Android looks up the dimension and throws for an
        /// unknown id.
        /// </summary>
        public float GetDimension(int id) => 0;

        public class Theme : Java.Lang.Object
        {
            /// <summary>
            /// Only ActionBarSize gets a value, 56 × StandinDensity. Every other attribute gets 0f,
            /// so GetDimension returns 0 for it rather than its defValue, unlike Android.
            /// </summary>
            public TypedArray ObtainStyledAttributes(int[] attrs) =>
                new TypedArray(attrs.Select(a => a == Android.Resource.Attribute.ActionBarSize ? 56f * DisplayMetrics.StandinDensity : 0f).ToArray());
        }
    }
}

namespace Android.Database
{
    public interface ICursor : IJavaObject
    {
        int Count { get; }
        bool MoveToFirst();
        bool MoveToNext();
        int GetColumnIndex(string columnName);
        int GetColumnIndexOrThrow(string columnName);
        int GetInt(int columnIndex);
        string GetString(int columnIndex);
        void Close();
    }
}
