// Stand-in for Xamarin.Essentials: Preferences and SecureStorage in JSON files on this machine, MainThread on the stand-in UI thread, Share/Browser/Launcher open another app's screen through the Host, fixed device facts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Standin;

namespace Xamarin.Essentials
{
    // A string dictionary kept in a JSON file under the Host's data directory: read at first use, written on each change.
    internal sealed class JsonStore
    {
        static readonly List<JsonStore> all = new List<JsonStore>();
        internal static readonly JsonStore Preferences = new JsonStore("preferences.json");
        internal static readonly JsonStore Secure = new JsonStore("securestorage.json");
        readonly string fileName;
        Dictionary<string, string> values;
        string loadedFrom;

        JsonStore(string fileName)
        {
            this.fileName = fileName;
            all.Add(this);
        }

        string FilePath => Path.Combine(Host.DataDirectory, fileName);

        Dictionary<string, string> Values
        {
            get
            {
                if (values == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    values = File.Exists(loadedFrom)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(loadedFrom)) ?? new Dictionary<string, string>()
                        : new Dictionary<string, string>();
                }
                return values;
            }
        }

        internal string Get(string key)
        {
            lock (this)
            {
                return key != null && Values.TryGetValue(key, out var v) ? v : null;
            }
        }

        internal bool Contains(string key) => Get(key) != null;

        internal void Set(string key, string value)
        {
            lock (this)
            {
                if (value == null)
                {
                    Values.Remove(key);
                }
                else
                {
                    Values[key] = value;
                }
                Save();
            }
        }

        internal void Clear()
        {
            lock (this)
            {
                Values.Clear();
                Save();
            }
        }

        void Save()
        {
            Directory.CreateDirectory(Host.DataDirectory);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
        }

        internal static void ResetAll()
        {
            foreach (var s in all)
            {
                lock (s)
                {
                    s.values = null;
                    if (File.Exists(s.FilePath))
                    {
                        File.Delete(s.FilePath);
                    }
                }
            }
        }
    }

    public static class Preferences
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static JsonStore Store => JsonStore.Preferences;

        public static bool ContainsKey(string key) => Store.Contains(key);
        public static void Remove(string key) => Store.Set(key, null);
        public static void Clear() => Store.Clear();

        public static string Get(string key, string defaultValue) => Store.Get(key) ?? defaultValue;
        public static bool Get(string key, bool defaultValue) => Store.Get(key) is string v ? bool.Parse(v) : defaultValue;
        public static int Get(string key, int defaultValue) => Store.Get(key) is string v ? int.Parse(v, Inv) : defaultValue;
        public static long Get(string key, long defaultValue) => Store.Get(key) is string v ? long.Parse(v, Inv) : defaultValue;
        public static double Get(string key, double defaultValue) => Store.Get(key) is string v ? double.Parse(v, Inv) : defaultValue;
        public static float Get(string key, float defaultValue) => Store.Get(key) is string v ? float.Parse(v, Inv) : defaultValue;
        public static DateTime Get(string key, DateTime defaultValue) => Store.Get(key) is string v ? DateTime.FromBinary(long.Parse(v, Inv)) : defaultValue;

        public static void Set(string key, string value) => Store.Set(key, value);
        public static void Set(string key, bool value) => Store.Set(key, value ? "true" : "false");
        public static void Set(string key, int value) => Store.Set(key, value.ToString(Inv));
        public static void Set(string key, long value) => Store.Set(key, value.ToString(Inv));
        public static void Set(string key, double value) => Store.Set(key, value.ToString("R", Inv));
        public static void Set(string key, float value) => Store.Set(key, value.ToString("R", Inv));
        public static void Set(string key, DateTime value) => Store.Set(key, value.ToBinary().ToString(Inv));
    }

    public static class SecureStorage
    {
        /// <summary>
        /// Values are kept unencrypted in a JSON file here; Xamarin.Essentials encrypts them with a
        /// key from the Android Keystore.
        /// </summary>
        public static Task<string> GetAsync(string key) => Task.FromResult(JsonStore.Secure.Get(key));

        public static Task SetAsync(string key, string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            JsonStore.Secure.Set(key, value);
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            var had = JsonStore.Secure.Contains(key);
            JsonStore.Secure.Set(key, null);
            return had;
        }

        public static void RemoveAll() => JsonStore.Secure.Clear();
    }

    public static class FileSystem
    {
        public static string CacheDirectory => Host.DataPath("cache");
    }

    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (Host.IsUiThread)
            {
                action();
            }
            else
            {
                Host.Post(action);
            }
        }

    }

    public static class Platform
    {
        public static Activity CurrentActivity => Host.CurrentActivity;
        public static Context AppContext => Host.Application;
        /// <summary>
        /// Both Init overloads do nothing; the current activity comes from the Host, where
        /// Xamarin.Essentials tracks it through the activity lifecycle that Init hooks into.
        /// </summary>
        public static void Init(Activity activity, Bundle bundle) { }
        public static void Init(Application application) { }
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
    }

    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }

    public static class Connectivity
    {
        /// <summary>
        /// A settable value that starts at Internet and changes only when set; in
        /// Xamarin.Essentials it is read-only and queries the device's connectivity service.
        /// </summary>
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    }

    public readonly struct DevicePlatform
    {
        readonly string name;
        DevicePlatform(string name) { this.name = name; }
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public override string ToString() => name;
    }

    public readonly struct DeviceType
    {
        readonly string name;
        DeviceType(string name) { this.name = name; }
        public static DeviceType Physical { get; } = new DeviceType("Physical");
        public static DeviceType Virtual { get; } = new DeviceType("Virtual");
        public override string ToString() => name;
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;
        /// <summary>
        /// Always Virtual here; Xamarin.Essentials inspects the build properties to tell an
        /// emulator from a physical device.
        /// </summary>
        public static DeviceType DeviceType => DeviceType.Virtual;
        public static string Manufacturer => Build.Manufacturer;
        public static string Model => Build.Model;
        public static string VersionString => Build.VERSION.Release;
    }

    public static class VersionTracking
    {
        /// <summary>
        /// Both values are fixed here; Xamarin.Essentials reads them from the installed package's
        /// version name and version code.
        /// </summary>
        public static string CurrentVersion => "1.0";
        public static string CurrentBuild => "1";
    }

    public static class Permissions
    {
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred = 0,
        External = 1
    }

    public static class Browser
    {
        /// <summary>
        /// launchMode is ignored, and every URI goes out as a plain view intent; in
        /// Xamarin.Essentials, SystemPreferred opens a Custom Tab inside the app.
        /// </summary>
        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode)
        {
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri.AbsoluteUri));
            Record(intent);
            return Task.CompletedTask;
        }

        internal static void Record(Intent intent)
        {
            Host.OpenExternal(intent);
        }
    }

    public abstract class FileBase
    {
        protected FileBase(string fullPath)
        {
            FullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
        }
        public string FullPath { get; }
        public string FileName { get; }
    }

    public class ShareFile : FileBase
    {
        public ShareFile(string fullPath) : base(fullPath) { }
    }

    public class ShareMultipleFilesRequest
    {
        public ShareMultipleFilesRequest() { }
        public string Title { get; set; }
        public List<ShareFile> Files { get; set; } = new List<ShareFile>();
        public override string ToString() => "share files \"" + Title + "\": " + string.Join(", ", Files.ConvertAll(f => f.FullPath));
    }

    // Share opens the system chooser (another app's screen).
    public static class Share
    {
        public static Task RequestAsync(ShareMultipleFilesRequest request) => Record(request, request.Title);

        static Task Record(object request, string title)
        {
            // Only the request's text, the title and file paths, is sent, as a text extra of
            // ACTION_SEND; Xamarin.Essentials attaches the files themselves through a file
            // provider.
            var chooser = Intent.CreateChooser(new Intent(Intent.ActionSend).PutExtra(Intent.ExtraText, request.ToString()), title);
            Browser.Record(chooser);
            return Task.CompletedTask;
        }
    }
}
