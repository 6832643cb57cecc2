// Stand-in for the Android system around the app (zygote, activity manager, window manager, system UI): all host-facing state and controls of the Android stand-in.
//
// Host API (used by stubs/Device and the tests; everything else they touch is public Android view API):
//   Set-up      Assembly AppAssembly {get;set;}      the app assembly (found by scanning loaded assemblies for Resource.Layout if unset)
//               string DataDirectory                 $RALTABEX_DATA, else LocalApplicationData/RaltaBex; Preferences, SecureStorage, cache, files live here
//               string PackageName                   the app's package; every permission request is granted, but:
//               HashSet<string> DeniedPermissions    permissions the user refuses (checks and requests answer denied)
//               void ResetStorage()                  forget Preferences and SecureStorage (memory and files)
//   UI thread   void RunOnUi(Action) / T RunOnUi<T>(Func<T>)   run on the UI thread and wait (exceptions reach the caller)
//               void Post(Action)                    bool IsUiThread     bool WaitIdle(int timeoutMs = 10000)  (UI queue empty, incl. work due within 1 s)
//               List<Exception> Errors               exceptions thrown by UI work items (the app would have crashed)
//   App         Application Application               void StartApplication(Type applicationType)   (creates it, calls OnCreate)
//               Activity StartActivity(Type activityType, Intent intent = null)   (OnCreate, OnStart, OnResume)
//               Activity CurrentActivity              IReadOnlyList<Activity> Activities     bool InBackground
//               void SendToBackground() / BringToForeground()   (home button: OnPause+OnStop / OnRestart+OnStart+OnResume)
//               void Back()                           external screen open: return from it; dialog open: cancel it; else OnBackPressed
//   Dialogs     IReadOnlyList<Dialog> OpenDialogs     Dialog TopDialog (null if none)
//               string DialogTitle(Dialog) / DialogMessage(Dialog)   IReadOnlyList<string> DialogButtons(Dialog) (buttons, then list items)
//               View DialogView(Dialog)               the dialog's content view (custom dialogs), or null
//               bool ClickDialogButton(string text)   click a button or list item of the top dialog (handler, then dismiss)
//               bool AnswerDatePicker(DateTime) / AnswerTimePicker(int hour, int minute)   answer the top picker dialog
//               List<string> Toasts
//   Intents     Intent ExternalIntent                 the other app's screen now in front (the app is stopped), or null
//               ActivityRequest PendingActivityResult a StartActivityForResult waiting for an answer
//               void AnswerActivityResult(Result resultCode, Intent data)   answer it (returns to the app)
//   System      List<PostedNotification> Notifications   void OpenNotification(int index)  (tap: deliver its intent)
//               List<QueuedWork> QueuedWork           int RunQueuedWork()  (runs each queued Worker's DoWork now, on the caller's thread)
//               void DeliverBroadcast(Type receiverType, Intent intent) / int DeliverBroadcast(Intent intent)  (to [IntentFilter] receivers of the app)
//   Views       string IdName(int id) / int IdOf(string name)   string ImageSource(ImageView)   ("drawable/<name>", path, url)
//               void PullToRefresh(SwipeRefreshLayout)   bool Swipe(RecyclerView, int position, int direction)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using AndroidX.Work;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace Android.Standin
{
    public sealed class PostedNotification
    {
        public int Id { get; internal set; }
        public string Channel { get; internal set; }
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public string BigText { get; internal set; }
        public Intent Intent { get; internal set; }
        public bool AutoCancel { get; internal set; }
        public override string ToString() => "#" + Id + " " + Title + ": " + (BigText ?? Text);
    }

    public sealed class QueuedWork
    {
        public Type WorkerType { get; internal set; }
        public Data InputData { get; internal set; }
        public IReadOnlyCollection<string> Tags { get; internal set; }
        public TimeSpan InitialDelay { get; internal set; }
        public DateTime EnqueuedAt { get; internal set; }
    }

    public sealed class ActivityRequest
    {
        public Activity Activity { get; internal set; }
        public Fragment Fragment { get; internal set; }
        public Intent Intent { get; internal set; }
        public int RequestCode { get; internal set; }
    }

    public static class Host
    {
        static readonly object gate = new object();
        static readonly List<Activity> activities = new List<Activity>();
        static readonly List<Dialog> dialogs = new List<Dialog>();
        static readonly HashSet<string> granted = new HashSet<string>();
        static readonly Dictionary<string, int> syntheticIds = new Dictionary<string, int>();
        static Dictionary<(string, string), int> resourceIds;
        static Dictionary<int, string> resourceNames;
        static Application application;
        static Assembly appAssembly;

        public static string PackageName => "nl.lorsaro.raltabex";
        public static HashSet<string> DeniedPermissions { get; } = new HashSet<string>();
        public static List<Exception> Errors { get; } = new List<Exception>();
        public static List<string> Toasts { get; } = new List<string>();
        public static List<PostedNotification> Notifications { get; } = new List<PostedNotification>();
        public static List<QueuedWork> QueuedWork { get; } = new List<QueuedWork>();
        public static Intent ExternalIntent { get; private set; }
        public static ActivityRequest PendingActivityResult { get; private set; }
        public static bool InBackground { get; private set; }
        internal static Dictionary<string, NotificationChannel> Channels { get; } = new Dictionary<string, NotificationChannel>();

        public static Assembly AppAssembly
        {
            get => appAssembly ??= FindAppAssembly();
            set
            {
                appAssembly = value;
                resourceIds = null;
            }
        }

        public static string DataDirectory =>
            Environment.GetEnvironmentVariable("RALTABEX_DATA") is string d && d.Length > 0 ? d
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RaltaBex");

        public static void ResetStorage() => Xamarin.Essentials.JsonStore.ResetAll();

        // ---- UI thread ----

        public static bool IsUiThread => UiLoop.Main.IsCurrent;

        public static void RunOnUi(Action action) => UiLoop.Main.Invoke(action);

        public static T RunOnUi<T>(Func<T> func)
        {
            T result = default;
            UiLoop.Main.Invoke(() => result = func());
            return result;
        }

        public static void Post(Action action) => UiLoop.Main.Enqueue(action);

        public static bool WaitIdle(int timeoutMs = 10000) => UiLoop.Main.WaitIdle(1000, timeoutMs);

        internal static void ReportError(Exception e)
        {
            lock (Errors)
            {
                Errors.Add(e);
            }
            Android.Runtime.AndroidEnvironment.Raise(e);
        }

        // ---- application and activities ----

        public static Application Application
        {
            get
            {
                lock (gate)
                {
                    return application ??= new Application();
                }
            }
        }

        public static IReadOnlyList<Activity> Activities
        {
            get
            {
                lock (gate)
                {
                    return activities.ToArray();
                }
            }
        }

        public static Activity CurrentActivity
        {
            get
            {
                lock (gate)
                {
                    return activities.LastOrDefault();
                }
            }
        }

        public static void StartApplication(Type applicationType)
        {
            appAssembly ??= applicationType.Assembly;
            RunOnUi(() =>
            {
                var app = (Application)Activator.CreateInstance(applicationType, true);
                lock (gate)
                {
                    application = app;
                }
                app.OnCreate();
            });
        }

        public static Activity StartActivity(Type activityType, Intent intent = null)
        {
            appAssembly ??= activityType.Assembly;
            return RunOnUi(() => Launch(activityType, intent ?? new Intent(Intent.ActionMain) { ComponentType = activityType }));
        }

        static Activity Launch(Type type, Intent intent)
        {
            var previous = CurrentActivity;
            if (previous != null && previous.State == 3)
            {
                Pause(previous);
            }
            var a = (Activity)Activator.CreateInstance(type);
            a.Intent = intent;
            lock (gate)
            {
                activities.Add(a);
            }
            a.DoCreate(null);
            a.State = 1;
            a.DispatchFragmentState(1);
            Callbacks(c => c.OnActivityCreated(a, null));
            StartAndResume(a, false);
            if (previous != null && previous.State == 2)
            {
                Stop(previous);
            }
            return a;
        }

        static void Callbacks(Action<Application.IActivityLifecycleCallbacks> call)
        {
            foreach (var c in Application.Callbacks.ToArray())
            {
                call(c);
            }
        }

        static void StartAndResume(Activity a, bool restart)
        {
            if (a.State < 2)
            {
                if (restart)
                {
                    a.DoRestart();
                }
                a.DoStart();
                a.State = 2;
                a.DispatchFragmentState(2);
                Callbacks(c => c.OnActivityStarted(a));
            }
            if (a.State == 2)
            {
                a.DoResume();
                a.State = 3;
                a.DispatchFragmentState(3);
                Callbacks(c => c.OnActivityResumed(a));
            }
        }

        static void Pause(Activity a)
        {
            if (a.State != 3)
            {
                return;
            }
            a.DispatchFragmentState(2);
            a.DoPause();
            a.State = 2;
            Callbacks(c => c.OnActivityPaused(a));
        }

        static void Stop(Activity a)
        {
            Pause(a);
            if (a.State != 2)
            {
                return;
            }
            a.DispatchFragmentState(1);
            a.DoStop();
            a.State = 1;
            Callbacks(c => c.OnActivityStopped(a));
        }

        static void Destroy(Activity a)
        {
            Stop(a);
            a.DispatchFragmentState(0);
            a.DoDestroy();
            a.State = -1;
            Callbacks(c => c.OnActivityDestroyed(a));
            lock (gate)
            {
                activities.Remove(a);
            }
        }

        internal static void FinishActivity(Activity a)
        {
            if (a.IsFinishing)
            {
                return;
            }
            a.IsFinishing = true;
            Post(() =>
            {
                // The finishing activity is paused, stopped and destroyed before the next one
                // restarts and resumes. On Android the next activity resumes between the finishing
                // one's OnPause and its OnStop and OnDestroy.
                var wasTop = CurrentActivity == a;
                Destroy(a);
                var next = CurrentActivity;
                if (wasTop && next != null && !InBackground && ExternalIntent == null)
                {
                    StartAndResume(next, true);
                }
            });
        }

        public static void SendToBackground() => RunOnUi(() =>
        {
            if (CurrentActivity is Activity a)
            {
                Stop(a);
            }
            InBackground = true;
        });

        public static void BringToForeground() => RunOnUi(() =>
        {
            InBackground = false;
            if (ExternalIntent != null)
            {
                ReturnFromExternal(Result.Canceled, null);
            }
            else if (CurrentActivity is Activity a)
            {
                StartAndResume(a, true);
            }
        });

        public static void Back() => RunOnUi(() =>
        {
            if (ExternalIntent != null)
            {
                ReturnFromExternal(Result.Canceled, null);
            }
            else if (TopDialog is Dialog d)
            {
                if (d.Cancelable)
                {
                    d.Cancel();
                }
            }
            else
            {
                CurrentActivity?.OnBackPressed();
            }
        });

        // ---- intents, results, permissions ----

        // startActivity / startActivityForResult from an activity, fragment or other context.
        internal static void Start(Intent intent, Context from, Fragment fragment, int requestCode, bool forResult)
        {
            var type = intent.ComponentType;
            if (type != null && typeof(Activity).IsAssignableFrom(type))
            {
                Post(() => LaunchOwn(type, intent));
                return;
            }
            // As on Android 7 and later (the manifest's target SDK is 24 or more), a file:// address may not leave the app.
            if (intent.GetParcelableExtra(Android.Provider.MediaStore.ExtraOutput) is Android.Net.Uri output && output.Scheme == "file")
            {
                // Android raises android.os.FileUriExposedException itself. Here it is a
                // Java.Lang.RuntimeException whose message starts with that class name.
                throw new Java.Lang.RuntimeException("android.os.FileUriExposedException: " + output + " exposed beyond app through Intent");
            }
            var activity = fragment?.Activity ?? from as Activity ?? CurrentActivity;
            if (forResult)
            {
                PendingActivityResult = new ActivityRequest { Activity = activity, Fragment = fragment, Intent = intent, RequestCode = requestCode };
            }
            OpenExternal(intent);
        }

        // Another app's screen comes to the front: the app's activity pauses and stops.
        internal static void OpenExternal(Intent intent)
        {
            Post(() =>
            {
                ExternalIntent = intent;
                if (CurrentActivity is Activity a)
                {
                    Stop(a);
                }
            });
        }

        static void LaunchOwn(Type type, Intent intent)
        {
            InBackground = false;
            var existing = Activities.LastOrDefault(x => x.GetType() == type && !x.IsFinishing);
            var singleTop = intent.Flags.HasFlag(ActivityFlags.SingleTop);
            // ClearTop always reuses the existing instance through DoNewIntent. On Android,
            // ClearTop without SingleTop, for an activity with the standard launch mode, finishes
            // that instance and creates a new one.
            if (existing != null && (intent.Flags.HasFlag(ActivityFlags.ClearTop) || (singleTop && existing == CurrentActivity)))
            {
                foreach (var above in Activities.SkipWhile(x => x != existing).Skip(1).Reverse())
                {
                    Destroy(above);
                }
                Pause(existing);
                existing.DoNewIntent(intent);
                StartAndResume(existing, true);
                return;
            }
            Launch(type, intent);
        }

        public static void AnswerActivityResult(Result resultCode, Intent data) => RunOnUi(() => ReturnFromExternal(resultCode, data));

        static void ReturnFromExternal(Result resultCode, Intent data)
        {
            ExternalIntent = null;
            var req = PendingActivityResult;
            PendingActivityResult = null;
            var a = req?.Activity ?? CurrentActivity;
            if (a != null && a.State >= 0 && a.State < 2)
            {
                a.DoRestart();
                a.DoStart();
                a.State = 2;
                a.DispatchFragmentState(2);
                Callbacks(c => c.OnActivityStarted(a));
            }
            if (req != null)
            {
                if (req.Fragment != null)
                {
                    req.Fragment.OnActivityResult(req.RequestCode, (int)resultCode, data);
                }
                else
                {
                    req.Activity?.DoActivityResult(req.RequestCode, resultCode, data);
                }
            }
            if (a != null && !InBackground)
            {
                StartAndResume(a, true);
            }
        }

        internal static void RequestPermissions(Activity activity, Fragment fragment, string[] permissions, int requestCode)
        {
            Post(() =>
            {
                // No permission dialog appears. Each permission is answered at once, and is denied
                // only if it is listed in DeniedPermissions. Every requested name is then recorded
                // as asked for, whatever the answer.
                var results = permissions.Select(p => DeniedPermissions.Contains(p) ? Permission.Denied : Permission.Granted).ToArray();
                lock (granted)
                {
                    granted.UnionWith(permissions);
                }
                if (fragment != null)
                {
                    fragment.OnRequestPermissionsResult(requestCode, permissions, results);
                }
                else
                {
                    activity?.OnRequestPermissionsResult(requestCode, permissions, results);
                }
            });
        }

        internal static Permission CheckPermission(string permission)
        {
            lock (granted)
            {
                // A permission counts as granted only after it has been requested and while it is
                // not denied. Android grants normal install-time permissions without any request.
                return granted.Contains(permission) && !DeniedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;
            }
        }

        // ---- dialogs and toasts ----

        public static IReadOnlyList<Dialog> OpenDialogs
        {
            get
            {
                lock (dialogs)
                {
                    return dialogs.ToArray();
                }
            }
        }

        public static Dialog TopDialog
        {
            get
            {
                lock (dialogs)
                {
                    return dialogs.LastOrDefault();
                }
            }
        }

        internal static void ShowDialog(Dialog d)
        {
            lock (dialogs)
            {
                dialogs.Add(d);
            }
            d.IsShowing = true;
        }

        internal static void DismissDialog(Dialog d)
        {
            lock (dialogs)
            {
                dialogs.Remove(d);
            }
            d.IsShowing = false;
        }

        public static string DialogTitle(Dialog d) => d.TitleText;
        public static string DialogMessage(Dialog d) => d.MessageText;
        public static View DialogView(Dialog d) => d.ContentView;

        public static IReadOnlyList<string> DialogButtons(Dialog d) =>
            d.Buttons.OrderBy(b => b.Which).Select(b => b.Text).Concat(d.Items ?? Array.Empty<string>()).ToArray();

        public static bool ClickDialogButton(string text) => RunOnUi(() => TopDialog?.Click(text) ?? false);

        public static bool AnswerDatePicker(DateTime date) => RunOnUi(() =>
        {
            if (TopDialog is DatePickerDialog d)
            {
                d.Answer(date);
                return true;
            }
            return false;
        });

        public static bool AnswerTimePicker(int hour, int minute) => RunOnUi(() =>
        {
            if (TopDialog is TimePickerDialog d)
            {
                d.Answer(hour, minute);
                return true;
            }
            return false;
        });

        internal static void ShowToast(string text)
        {
            lock (Toasts)
            {
                Toasts.Add(text);
            }
        }

        // ---- notifications, work, broadcasts ----

        internal static void PostNotification(int id, Notification n)
        {
            lock (Notifications)
            {
                Notifications.RemoveAll(x => x.Id == id);
                Notifications.Add(new PostedNotification
                {
                    Id = id,
                    Channel = n.ChannelId,
                    Title = n.Title,
                    Text = n.Text,
                    BigText = n.BigText,
                    Intent = n.ContentIntent?.Intent,
                    AutoCancel = n.AutoCancel
                });
            }
        }

        internal static void CancelNotification(int? id)
        {
            lock (Notifications)
            {
                Notifications.RemoveAll(x => id == null || x.Id == id);
            }
        }

        // A tap on the notification: its intent goes to the activity (OnNewIntent if running single-top, else a new start).
        public static void OpenNotification(int index)
        {
            PostedNotification n;
            lock (Notifications)
            {
                n = Notifications[index];
                if (n.AutoCancel)
                {
                    Notifications.Remove(n);
                }
            }
            // If a notification's intent names no component type, a tap on it does nothing beyond
            // the auto-cancel above.
            if (n.Intent?.ComponentType == null)
            {
                return;
            }
            RunOnUi(() =>
            {
                InBackground = false;
                var top = CurrentActivity;
                LaunchOwn(n.Intent.ComponentType, n.Intent);
                if (top != null && top == CurrentActivity)
                {
                    StartAndResume(top, true);
                }
            });
        }

        internal static void Enqueue(QueuedWork work)
        {
            lock (QueuedWork)
            {
                QueuedWork.Add(work);
            }
        }

        public static int RunQueuedWork()
        {
            QueuedWork[] all;
            lock (QueuedWork)
            {
                all = QueuedWork.ToArray();
                QueuedWork.Clear();
            }
            // Each item runs at once on the caller's thread and ignores InitialDelay. The Result
            // of DoWork is discarded, so failed or retried work never runs again. WorkManager runs
            // work on a background thread, honours the delay and reschedules retries.
            foreach (var w in all)
            {
                var worker = (Worker)Activator.CreateInstance(w.WorkerType, (Context)Application, new WorkerParameters(w.InputData, w.Tags));
                worker.DoWork();
            }
            return all.Length;
        }

        public static void DeliverBroadcast(Type receiverType, Intent intent) => RunOnUi(() =>
        {
            var receiver = (BroadcastReceiver)Activator.CreateInstance(receiverType, true);
            receiver.OnReceive(Application, intent);
        });

        public static int DeliverBroadcast(Intent intent)
        {
            // Receivers are matched on the action alone. Categories, data and the other parts of a
            // filter are not compared, as Android's intent resolution would do.
            var receivers = AppTypes().Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action))).ToList();
            foreach (var r in receivers)
            {
                DeliverBroadcast(r, intent);
            }
            return receivers.Count;
        }

        // ---- views ----

        public static string ImageSource(ImageView view) => view.Source;

        public static void PullToRefresh(SwipeRefreshLayout layout) => RunOnUi(layout.PullToRefresh);

        public static bool Swipe(RecyclerView recyclerView, int position, int direction = ItemTouchHelper.Left) => RunOnUi(() => recyclerView.Swipe(position, direction));

        internal static Java.Lang.Object SystemService(string name, Context context) => name switch
        {
            Context.LayoutInflaterService => LayoutInflater.From(context),
            Context.InputMethodService => Android.Views.InputMethods.InputMethodManager.Instance,
            Context.NotificationService => NotificationManager.Instance,
            Context.AlarmService => AlarmManager.Instance,
            Context.JobSchedulerService => Android.App.Job.JobScheduler.Instance,
            Context.VibratorService => new Android.OS.Vibrator(),
            _ => null
        };

        // ---- files and resources ----

        internal static string DataPath(string relative)
        {
            var path = Path.Combine(DataDirectory, relative);
            Directory.CreateDirectory(path);
            return path;
        }

        static Assembly FindAppAssembly()
        {
            var own = typeof(Host).Assembly;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm == own || asm.IsDynamic || asm.GetName().Name.StartsWith("System") || asm.GetName().Name.StartsWith("Microsoft"))
                {
                    continue;
                }
                try
                {
                    if (asm.GetTypes().Any(t => t.Name == "Resource" && t.GetNestedType("Layout") != null))
                    {
                        return asm;
                    }
                }
                catch (ReflectionTypeLoadException)
                {
                }
            }
            return null;
        }

        static IEnumerable<Type> AppTypes()
        {
            try
            {
                return AppAssembly?.GetTypes() ?? Array.Empty<Type>();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        static void LoadResources()
        {
            if (resourceIds != null)
            {
                return;
            }
            var ids = new Dictionary<(string, string), int>();
            var names = new Dictionary<int, string>();
            var res = AppTypes().FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Layout") != null);
            foreach (var kind in res?.GetNestedTypes() ?? Array.Empty<Type>())
            {
                foreach (var f in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                {
                    var v = (int)f.GetValue(null);
                    ids[(kind.Name, f.Name)] = v;
                    names.TryAdd(v, f.Name);
                }
            }
            resourceNames = names;
            resourceIds = ids;
        }

        static string KindName(string kind) => kind switch
        {
            "anim" => "Animation",
            "attr" => "Attribute",
            _ => char.ToUpperInvariant(kind[0]) + kind.Substring(1)
        };

        internal static int ResourceId(string kind, string name)
        {
            LoadResources();
            return name != null && resourceIds.TryGetValue((KindName(kind), name), out var id) ? id : 0;
        }

        internal static string ResourceName(int id)
        {
            LoadResources();
            return resourceNames.TryGetValue(id, out var n) ? n : null;
        }

        internal static string LayoutName(int id)
        {
            LoadResources();
            return resourceIds.Where(kv => kv.Key.Item1 == "Layout" && kv.Value == id).Select(kv => kv.Key.Item2).FirstOrDefault();
        }

        public static string IdName(int id)
        {
            LoadResources();
            lock (syntheticIds)
            {
                return resourceIds.Where(kv => kv.Key.Item1 == "Id" && kv.Value == id).Select(kv => kv.Key.Item2).FirstOrDefault()
                    ?? syntheticIds.FirstOrDefault(kv => kv.Value == id).Key;
            }
        }

        public static int IdOf(string name) => IdOf(name, false);

        internal static int IdOf(string name, bool create)
        {
            var id = ResourceId("id", name);
            if (id != 0)
            {
                return id;
            }
            lock (syntheticIds)
            {
                if (!syntheticIds.TryGetValue(name, out id) && create)
                {
                    id = 0x7f3f0000 + syntheticIds.Count;
                    syntheticIds[name] = id;
                }
                return id;
            }
        }

        internal static Stream OpenAppResource(string logicalName)
        {
            var asm = AppAssembly;
            if (asm == null)
            {
                return null;
            }
            var name = asm.GetManifestResourceNames().FirstOrDefault(n => n == logicalName)
                ?? asm.GetManifestResourceNames().FirstOrDefault(n => string.Equals(n, logicalName, StringComparison.OrdinalIgnoreCase));
            return name == null ? null : asm.GetManifestResourceStream(name);
        }

        internal static string[] ListAppResources(string prefix) =>
            AppAssembly?.GetManifestResourceNames().Where(n => n.StartsWith(prefix)).Select(n => n.Substring(prefix.Length).TrimStart('/')).ToArray() ?? Array.Empty<string>();

        // A colour from the app's values/colors.xml (if embedded as Resources/values/colors.xml), else black.
        internal static int ResourceColor(int id)
        {
            var name = ResourceName(id);
            using var s = OpenAppResource("Resources/values/colors.xml");
            var value = s == null || name == null ? null : System.Xml.Linq.XDocument.Load(s).Root.Elements("color")
                .FirstOrDefault(e => (string)e.Attribute("name") == name)?.Value.Trim();
            // Where Android's Resources throws NotFoundException for an unknown colour, this gives
            // black. A value that does not start with #, such as a reference to another colour,
            // also gives black.
            return value != null && value.StartsWith("#") ? Android.Graphics.Color.ParseColor(value) : Android.Graphics.Color.Black;
        }
    }
}
