// Stand-in for Android.App and Android.App.Job (Mono.Android): Activity and Application driven by the Host, manifest attributes, services, notifications, alarms, the framework Fragment.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Standin;
using Android.Views;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public string Label { get; set; }
        public string Theme { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly)]
    public sealed class ApplicationAttribute : Attribute
    {
        public bool Debuggable { get; set; }
        public string Label { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public bool Exported { get; set; }
        public string Label { get; set; }
        public string Permission { get; set; }
        public bool Enabled { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public string Permission { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
    }

    public class Activity : ContextThemeWrapper
    {
        Window window;

        public Activity() { }
        protected Activity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        // 0 = new, 1 = created, 2 = started, 3 = resumed, -1 = destroyed.
        internal int State;
        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;

        public Intent Intent { get; set; }
        public Window Window => window ??= new Window(this);
        public View CurrentFocus => Window.CurrentFocus;
        public Application Application => Host.Application;
        public bool IsFinishing { get; internal set; }
        public LayoutInflater LayoutInflater => LayoutInflater.From(this);
        public FragmentManager FragmentManager { get; } = new FragmentManager();
        public Activity Parent => null;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnSaveInstanceState(Bundle outState) { }
        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }

        public virtual void OnBackPressed() => Finish();

        public virtual void Finish() => Host.FinishActivity(this);

        public void RunOnUiThread(Action action)
        {
            if (UiLoop.Main.IsCurrent)
            {
                action();
            }
            else
            {
                UiLoop.Main.Enqueue(action);
            }
        }

        public void SetContentView(int layoutResID)
        {
            var content = (ViewGroup)Window.DecorView;
            content.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, content, true);
        }

        public void SetContentView(View view)
        {
            var content = (ViewGroup)Window.DecorView;
            content.RemoveAllViews();
            content.AddView(view);
        }

        public View FindViewById(int id) => Window.DecorView.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => Window.DecorView.FindViewById<T>(id);

        public virtual void StartActivityForResult(Intent intent, int requestCode) => Host.Start(intent, this, null, requestCode, true);
        public void RequestPermissions(string[] permissions, int requestCode) => Host.RequestPermissions(this, null, permissions, requestCode);
        public Permission CheckSelfPermission(string permission) => Host.CheckPermission(permission);
        /// <summary>
        /// Always false, while Android returns true after the user has denied the permission
        /// without choosing not to be asked again.
        /// </summary>
        public bool ShouldShowRequestPermissionRationale(string permission) => false;
        public void SetResult(Result resultCode) => ResultCode = resultCode;
        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }
        internal void DoCreate(Bundle b) => OnCreate(b);
        internal void DoStart() => OnStart();
        internal void DoRestart() => OnRestart();
        internal void DoResume() => OnResume();
        internal void DoPause() => OnPause();
        internal void DoStop() => OnStop();
        internal void DoDestroy() => OnDestroy();
        internal void DoNewIntent(Intent i) => OnNewIntent(i);
        internal virtual void DoActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
        internal virtual void DispatchFragmentState(int state) { }
    }

    public class Application : ContextWrapper
    {
        internal readonly List<IActivityLifecycleCallbacks> Callbacks = new List<IActivityLifecycleCallbacks>();

        public Application() { }
        protected Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public static Context Context => Host.Application;

        public virtual void OnCreate() { }
        public virtual void OnTerminate() { }
        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => Callbacks.Add(callback);
        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => Callbacks.Remove(callback);

        public interface IActivityLifecycleCallbacks : IJavaObject
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityStarted(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityStopped(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityDestroyed(Activity activity);
        }
    }

    public enum StartCommandResult
    {
        StickyCompatibility = 0,
        Sticky = 1,
        NotSticky = 2,
        RedeliverIntent = 3
    }

    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2
    }

    public abstract class Service : ContextWrapper
    {
        protected Service() { }
        protected Service(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public virtual void OnCreate() { }
        public virtual void OnDestroy() { }
        public abstract IBinder OnBind(Intent intent);
        public virtual StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
    }

    public abstract class IntentService : Service
    {
        protected IntentService() { }
        /// <summary>
        /// The name is dropped, whereas on Android it names the worker thread.
        /// </summary>
        protected IntentService(string name) { }
        protected IntentService(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public override IBinder OnBind(Intent intent) => null;
        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            // Each start runs on its own thread-pool task, so intents may be handled at the same
            // time and in any order, unlike Android's IntentService, which handles them one at a
            // time on a single worker thread and then stops itself.
            System.Threading.Tasks.Task.Run(() => OnHandleIntent(intent));
            return StartCommandResult.NotSticky;
        }
        protected abstract void OnHandleIntent(Intent intent);
    }

    public class ActivityManager : Java.Lang.Object { }

    public enum NotificationImportance
    {
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4
    }

    public class NotificationChannel : Java.Lang.Object
    {
        /// <summary>
        /// The name is not kept, unlike Android's channel, which stores and shows it.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Importance = importance;
        }
        public string Id { get; }
        public NotificationImportance Importance { get; }
    }

    public class Notification : Java.Lang.Object
    {
        internal string ChannelId;
        internal string Title;
        internal string Text;
        internal string BigText;
        internal PendingIntent ContentIntent;
        internal bool AutoCancel;
    }

    public class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Instance = new NotificationManager();
        /// <summary>
        /// Replaces any channel with that id, whereas Android keeps an existing channel's
        /// importance and only updates its name and description.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel) => Host.Channels[channel.Id] = channel;
        public void Notify(int id, Notification notification) => Host.PostNotification(id, notification);
        public void Cancel(int id) => Host.CancelNotification(id);
        public void CancelAll() => Host.CancelNotification(null);
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 1073741824,
        NoCreate = 536870912,
        CancelCurrent = 268435456,
        UpdateCurrent = 134217728,
        Immutable = 67108864,
        Mutable = 33554432
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        PendingIntent(Intent intent, string kind, int requestCode)
        {
            Intent = intent;
            Kind = kind;
            RequestCode = requestCode;
        }
        internal Intent Intent { get; private set; }
        internal string Kind { get; }
        internal int RequestCode { get; }
        static readonly Dictionary<(int, System.Type), PendingIntent> made = new Dictionary<(int, System.Type), PendingIntent>();

        // As on Android: an intent for the same activity with the same request code gets the pending intent made before,
        // which keeps its first extras unless UpdateCurrent gives it the new ones.
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            lock (made)
            {
                var key = (requestCode, intent.ComponentType);
                if (!made.TryGetValue(key, out var pending))
                {
                    return made[key] = new PendingIntent(intent, "activity", requestCode);
                }
                // Only UpdateCurrent is looked at: with NoCreate Android returns null when no
                // match exists, and CancelCurrent makes a fresh one, but here both get the stored
                // or new pending intent.
                if (flags.HasFlag(PendingIntentFlags.UpdateCurrent))
                {
                    pending.Intent = intent;
                }
                return pending;
            }
        }
        /// <summary>
        /// Does nothing, so the stored entry stays and later GetActivity calls still return it,
        /// unlike Android, where a cancelled pending intent is dropped.
        /// </summary>
        public void Cancel() { }
    }

    public class AlarmManager : Java.Lang.Object
    {
        internal static readonly AlarmManager Instance = new AlarmManager();
    }

    // The deprecated framework fragments, used only by a navigation helper; this host never adds any.
    public class Fragment : Java.Lang.Object
    {
        public bool IsHidden { get; internal set; }
        public string Tag { get; internal set; }
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal FragmentManager() { }
        public IList<Fragment> Fragments { get; } = new List<Fragment>();
        public int BackStackEntryCount => 0;
        public Fragment FindFragmentByTag(string tag) => null;
        public IBackStackEntry GetBackStackEntryAt(int index) => throw new IndexOutOfRangeException();

        public interface IBackStackEntry : IJavaObject
        {
            string Name { get; }
        }
    }
}

namespace Android.App.Job
{
    public class JobParameters : Java.Lang.Object
    {
        public JobParameters(int jobId) { JobId = jobId; }
        public int JobId { get; }
    }

    public class JobScheduler : Java.Lang.Object
    {
        internal static readonly JobScheduler Instance = new JobScheduler();
        /// <summary>
        /// Both cancel calls do nothing, while Android removes the pending jobs.
        /// </summary>
        public void CancelAll() { }
        public void Cancel(int jobId) { }
    }

    public abstract class JobService : Service
    {
        protected JobService() { }
        protected JobService(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public override IBinder OnBind(Intent intent) => null;
        public abstract bool OnStartJob(JobParameters @params);
        public abstract bool OnStopJob(JobParameters @params);
        /// <summary>
        /// Does nothing, whereas on Android it tells the scheduler the job is done and reschedules
        /// it when asked.
        /// </summary>
        public void JobFinished(JobParameters @params, bool wantsReschedule) { }
    }
}
