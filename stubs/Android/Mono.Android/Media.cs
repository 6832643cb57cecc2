// Stand-in for Android.Media, Android.Net and Android.Provider (Mono.Android): a recording is a file whose length grows with the recorded time; playback derives its duration from it.
using System;
using System.Diagnostics;
using System.IO;
using Android.Content;
using Android.Graphics;
using Android.Standin;

namespace Android.Net
{
    public abstract class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        sealed class StringUri : Uri
        {
            internal StringUri(string text) : base(text) { }
        }

        readonly string text;
        protected Uri(string text) { this.text = text; }
        public static Uri Parse(string uriString) => new StringUri(uriString);
        public static Uri FromFile(Java.IO.File file) => new StringUri("file://" + file.AbsolutePath);
        public string Scheme => text.IndexOf(':') > 0 ? text.Substring(0, text.IndexOf(':')) : null;
        public string Path
        {
            get
            {
                if (Scheme == null) return text;
                if (Scheme == "file") return System.Uri.UnescapeDataString(text.Substring(7));
                return System.Uri.TryCreate(text, UriKind.Absolute, out var u) ? u.AbsolutePath : text.Substring(Scheme.Length + 1);
            }
        }
        public string Host => System.Uri.TryCreate(text, UriKind.Absolute, out var u) ? u.Host : null;
        public override bool Equals(object obj) => obj is Uri u && u.text == text;
        public override int GetHashCode() => text.GetHashCode();
        public override string ToString() => text;
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";

        public static class Images
        {
            public static class ImageColumns
            {
                public const string Orientation = "orientation";
                public const string Data = "_data";
            }

            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/images/media");

                // Saves the bitmap to the device's picture folder and returns its uri, as the gallery would.
                public static string InsertImage(ContentResolver cr, Bitmap source, string title, string description)
                {
                    var dir = Host.DataPath("external/Pictures");
                    var path = System.IO.Path.Combine(dir, (string.IsNullOrEmpty(title) ? "image" : title) + "_" + DateTime.Now.Ticks + ".png");
                    using (var f = File.Create(path))
                    {
                        source.Compress(Bitmap.CompressFormat.Png, 100, f);
                    }
                    return "file://" + path;
                }

                public static class InterfaceConsts
                {
                    public const string Data = "_data";
                    public const string Id = "_id";
                }
            }
        }
    }

    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
    }
}

namespace Android.Media
{
    public enum AudioSource { Default = 0, Mic = 1 }
    public enum OutputFormat { Default = 0, ThreeGpp = 1, Mpeg4 = 2, AacAdts = 6 }
    public enum AudioEncoder { Default = 0, AmrNb = 1, Aac = 3 }
    public enum MetadataKey { Duration = 9 }

    public enum Orientation
    {
        Undefined = 0,
        Normal = 1,
        FlipHorizontal = 2,
        Rotate180 = 3,
        FlipVertical = 4,
        Transpose = 5,
        Rotate90 = 6,
        Transverse = 7,
        Rotate270 = 8
    }

    internal static class AudioFile
    {
        // Bytes a recording takes per millisecond (about 128 kbit/s).
        internal const int BytesPerMs = 16;

        internal static int DurationMs(string path) =>
            path != null && File.Exists(path) ? (int)(new FileInfo(path).Length / BytesPerMs) : 0;
    }

    public class MediaRecorder : Java.Lang.Object
    {
        readonly Stopwatch watch = new Stopwatch();
        string output;
        readonly Random random = new Random();

        /// <summary>
        /// Source, format and encoder are ignored and no audio is captured; Stop writes a
        /// zero-filled file of 16 bytes per elapsed millisecond, so a 2.5 s recording is 40,000
        /// bytes.
        /// </summary>
        public void SetAudioSource(AudioSource source) { }
        public void SetOutputFormat(OutputFormat format) { }
        public void SetAudioEncoder(AudioEncoder encoder) { }
        public void SetOutputFile(string path) => output = path;
        public void Prepare()
        {
            if (output == null)
            {
                throw new Java.Lang.Exception("setOutputFile not called");
            }
        }
        public void Start() => watch.Restart();
        /// <summary>
        /// Random values while recording, not the peak level since the last call.
        /// </summary>
        public int MaxAmplitude => watch.IsRunning ? random.Next(1000, 20000) : 0;

        public void Stop()
        {
            if (!watch.IsRunning)
            {
                throw new Java.Lang.RuntimeException("stop failed.");
            }
            watch.Stop();
            var dir = System.IO.Path.GetDirectoryName(output);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
            File.WriteAllBytes(output, new byte[Math.Max(1, watch.ElapsedMilliseconds) * AudioFile.BytesPerMs]);
        }

        public void Reset() => watch.Reset();
        public void Release() => watch.Reset();
    }

    public class MediaPlayer : Java.Lang.Object
    {
        readonly Stopwatch watch = new Stopwatch();
        readonly object token = new object();
        string source;
        int startPosition;

        public event EventHandler Completion;

        public bool IsPlaying => watch.IsRunning;
        public int Duration => AudioFile.DurationMs(source);
        public int CurrentPosition => Math.Min(Duration, startPosition + (int)watch.ElapsedMilliseconds);
        public Android.OS.PersistableBundle Metrics => new Android.OS.PersistableBundle();

        public void SetDataSource(string path)
        {
            if (source != null)
            {
                // Android throws IllegalStateException here; this stub throws a plain
                // Java.Lang.Exception carrying that name as its message.
                throw new Java.Lang.Exception("IllegalStateException");
            }
            source = path;
        }

        public void Prepare()
        {
            // A source starting with http passes without being fetched, and its Duration is then 0
            // because it is no local file.
            if (source == null || (!File.Exists(source) && !source.StartsWith("http")))
            {
                throw new Java.IO.IOException("Prepare failed.");
            }
        }


        public void Start()
        {
            if (watch.IsRunning)
            {
                return;
            }
            watch.Restart();
            UiLoop.Main.Enqueue(() =>
            {
                if (watch.IsRunning)
                {
                    watch.Reset();
                    // Position stays at the end after completion, so a later Start completes again
                    // at once instead of replaying from the beginning as Android does.
                    startPosition = Duration;
                    Completion?.Invoke(this, EventArgs.Empty);
                }
            }, Math.Max(0, Duration - startPosition), token);
        }

        public void Pause()
        {
            if (!watch.IsRunning)
            {
                return;
            }
            startPosition = CurrentPosition;
            watch.Reset();
            UiLoop.Main.Remove(token);
        }

        public void Stop()
        {
            Pause();
            startPosition = 0;
        }

        public void SeekTo(int msec)
        {
            var playing = watch.IsRunning;
            Pause();
            startPosition = Math.Clamp(msec, 0, Duration);
            if (playing)
            {
                Start();
            }
        }

        public void Reset()
        {
            Stop();
            source = null;
        }

        public void Release() => Reset();
    }

    public class MediaMetadataRetriever : Java.Lang.Object
    {
        string source;
        public void SetDataSource(string path) => source = path;
        public string ExtractMetadata(MetadataKey key) => key == MetadataKey.Duration ? AudioFile.DurationMs(source).ToString() : null;
        public void Release() { }
    }

    public class ExifInterface : Java.Lang.Object
    {
        public const string TagOrientation = "Orientation";
        public ExifInterface(string filename) { }
        public ExifInterface(Stream stream) { }
        /// <summary>
        /// Always returns the default; the file or stream is never read for EXIF data.
        /// </summary>
        public int GetAttributeInt(string tag, int defaultValue) => defaultValue;
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message) { }
    }
}
