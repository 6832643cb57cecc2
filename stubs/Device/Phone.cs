// Stand-in for the phone: starts the app as Android does at launch (the [Application] class, then the MainLauncher
// activity) and carries out what a user does on its screen, one command at a time. The tests drive the app through it.
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Text;
using Android.App;
using Android.Content;
using Android.Provider;
using Android.Standin;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using Activity = Android.App.Activity;

namespace RaltaBex.Device;

public class Phone : IDisposable
{
    const string Help = @"screen                 the current screen: a toast shown since the last command and the open dialog first
tap ID|TEXT [N]        tap the Nth visible view with that id name, text or type
swipe ID|TEXT [N]      swipe away the list row that holds that view, or a pager to its next page
pull                   pull the list down to refresh it
type ID TEXT           type TEXT into the field ID: its id name, or its hint, in quotes if it has spaces
key ID go|next|done    the keyboard's action key on the field ID (named as for type)
back | home            the back button | leave the app and come back
wait TEXT              wait until TEXT is on the screen
pick FILE              answer the open image pick or camera with FILE
date YYYY-MM-DD        answer the open date picker
time HH:MM             answer the open time picker
notifications          the posted notifications
open-notification N    tap notification N
run-work               run the queued background work now
boot                   deliver BOOT_COMPLETED
help | quit";

    readonly Assembly app = typeof(RaltaBex.Droid.Resource).Assembly;
    int errorsShown, idleWorkers, toastsShown;

    // Requests to the backend still waiting for their answer: HttpClient reports each as an activity of System.Net.Http.
    static int requests;

    static Phone() => ActivitySource.AddActivityListener(new ActivityListener
    {
        ShouldListenTo = source => source.Name == "System.Net.Http",
        Sample = (ref ActivityCreationOptions<ActivityContext> _) => ActivitySamplingResult.PropagationData,
        ActivityStarted = _ => Interlocked.Increment(ref requests),
        ActivityStopped = _ => Interlocked.Decrement(ref requests),
    });

    public Phone(string apiUrl = null)
    {
        if (!string.IsNullOrEmpty(apiUrl))
        {
            ConfigSettings.ApiUrl = apiUrl.TrimEnd('/') + "/";
        }
    }

    public void Start()
    {
        Host.AppAssembly = app;
        // The folders a phone gives each app before it starts; its documents (the personal folder) are its own.
        Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Path.GetFullPath(Path.Combine(Host.DataDirectory, "files")));
        foreach (var folder in new[] { Environment.SpecialFolder.ApplicationData, Environment.SpecialFolder.Personal })
        {
            Directory.CreateDirectory(Environment.GetFolderPath(folder, Environment.SpecialFolderOption.DoNotVerify));
        }
        errorsShown = Host.Errors.Count;
        toastsShown = Host.Toasts.Count;
        idleWorkers = int.MaxValue;
        Settle();
        Host.StartApplication(app.GetTypes().Single(t => t.GetCustomAttribute<ApplicationAttribute>() != null));
        Host.StartActivity(app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true));
        Settle();
    }

    public void Dispose() => Stop();

    // Closes what is open, as a phone does when the app's process ends.
    public void Stop()
    {
        if (Host.ExternalIntent != null)
        {
            Host.Back();
        }
        Host.RunOnUi(() =>
        {
            foreach (var dialog in Host.OpenDialogs.Reverse())
            {
                dialog.Dismiss();
            }
            foreach (var activity in Host.Activities.Reverse())
            {
                activity.Finish();
            }
        });
        Settle();
        Host.Notifications.Clear();
        Host.QueuedWork.Clear();
    }

    public string Execute(string line)
    {
        var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return "";
        }
        var rest = words.Length > 1 ? words[1].Trim() : "";
        if (words[0] is not ("screen" or "wait"))
        {
            toastsShown = Host.Toasts.Count;
        }
        string result;
        try
        {
            result = words[0] switch
            {
                "screen" => Screen(),
                "tap" => Tap(rest),
                "swipe" => Swipe(rest),
                "pull" => Pull(),
                "type" => Type(First(rest), After(rest)),
                "key" => Key(First(rest), After(rest)),
                "back" => Do(Host.Back),
                "home" => Do(() => { Host.SendToBackground(); Host.BringToForeground(); }),
                "wait" => Wait(rest) ? "ok" : "not on the screen: " + rest,
                "pick" => Pick(rest),
                "date" => Answer(Host.AnswerDatePicker(DateTime.ParseExact(rest, "yyyy-MM-dd", CultureInfo.InvariantCulture)), "date picker"),
                "time" => Answer(Host.AnswerTimePicker(int.Parse(rest.Split(':')[0]), int.Parse(rest.Split(':')[1])), "time picker"),
                "notifications" => Notifications(),
                "open-notification" => Do(() => Host.OpenNotification(int.Parse(rest) - 1)),
                "run-work" => Host.RunQueuedWork() + " work items run" + Settled(),
                "boot" => Host.DeliverBroadcast(new Intent(Intent.ActionBootCompleted)) + " receivers" + Settled(),
                "help" => Help,
                _ => "unknown command; help lists them",
            };
        }
        catch (Exception e) when (e is FormatException or IndexOutOfRangeException or ArgumentOutOfRangeException)
        {
            result = "cannot do that: " + e.Message;
        }
        return result + NewErrors();
    }

    public string Screen() => Host.RunOnUi(() =>
    {
        var text = new StringBuilder();
        if (Host.ExternalIntent is Intent intent)
        {
            text.AppendLine("[other app] " + Describe(intent));
        }
        foreach (var toast in Host.Toasts.Skip(toastsShown).ToList())
        {
            text.AppendLine("[toast] " + toast);
        }
        if (Host.TopDialog is Dialog dialog)
        {
            text.AppendLine("[dialog] " + (dialog is DatePickerDialog ? "date picker" : dialog is TimePickerDialog ? "time picker" : Host.DialogTitle(dialog)));
            if (!string.IsNullOrEmpty(Host.DialogMessage(dialog)))
            {
                text.AppendLine("  " + Host.DialogMessage(dialog));
            }
            foreach (var button in Host.DialogButtons(dialog))
            {
                text.AppendLine("  [button] " + button);
            }
            if (Host.DialogView(dialog) is View content)
            {
                Dump(content, 1, text);
            }
            text.AppendLine("[app]");
        }
        if (Host.CurrentActivity is Activity activity)
        {
            Dump(activity.Window.DecorView, 0, text);
        }
        return text.ToString().TrimEnd();
    });

    public string Tap(string target)
    {
        var (name, n) = SplitIndex(target);
        if (Host.TopDialog is Dialog dialog && Host.DialogButtons(dialog).Contains(name))
        {
            return Do(() => Host.ClickDialogButton(name));
        }
        var view = Find(name, n);
        if (view == null)
        {
            return "no such view: " + target;
        }
        return Do(() => Host.RunOnUi(() => Touch(view)));
    }

    public string Swipe(string target)
    {
        var (name, n) = SplitIndex(target);
        var row = Find(name, n);
        if (row is AndroidX.ViewPager.Widget.ViewPager pager)
        {
            return Do(() => Host.RunOnUi(() => pager.SetCurrentItem(pager.CurrentItem + 1, true)));
        }
        while (row?.Parent is View parent && parent is not RecyclerView)
        {
            row = parent;
        }
        if (row?.Parent is not RecyclerView list)
        {
            return "no list row with " + target;
        }
        var position = Host.RunOnUi(() => Enumerable.Range(0, list.ChildCount).First(i => list.GetChildAt(i) == row));
        return Host.Swipe(list, position) ? "ok" + Settled() : "that list cannot be swiped";
    }

    public string Pull()
    {
        var layout = Host.CurrentActivity == null ? null : Host.RunOnUi(() => Visible(Host.CurrentActivity.Window.DecorView).OfType<SwipeRefreshLayout>().LastOrDefault());
        return layout == null ? "nothing to pull here" : Do(() => Host.PullToRefresh(layout));
    }

    public string Type(string id, string text) => Find(id, 1, v => v is EditText or SearchView) switch
    {
        TextView field => Do(() => Host.RunOnUi(() => field.Text = text)),
        SearchView search => Do(() => Host.RunOnUi(() => search.SetQuery(text, false))),
        _ => "no such field: " + id,
    };

    // The keyboard's action key; on a search field it submits the query.
    public string Key(string id, string action)
    {
        var ime = action switch { "go" => ImeAction.Go, "next" => ImeAction.Next, _ => ImeAction.Done };
        return Find(id, 1, v => v is EditText or SearchView) switch
        {
            TextView field => Do(() => Host.RunOnUi(() => field.OnEditorAction(ime))),
            SearchView search => Do(() => Host.RunOnUi(() => search.SetQuery(search.Query, true))),
            _ => "no such field: " + id,
        };
    }

    public bool Wait(string text, int seconds = 10)
    {
        var until = DateTime.Now.AddSeconds(seconds);
        while (!Screen().Contains(text))
        {
            if (DateTime.Now > until)
            {
                return false;
            }
            Thread.Sleep(50);
        }
        Settle();
        return true;
    }

    // The camera writes the photo where the app asked; a gallery pick answers with the file's address.
    public string Pick(string file)
    {
        var request = Host.PendingActivityResult;
        if (request == null)
        {
            return "no pick or camera is open";
        }
        if (!File.Exists(file))
        {
            return "no such file: " + file;
        }
        var output = request.Intent.GetParcelableExtra(MediaStore.ExtraOutput) as Android.Net.Uri;
        if (output != null)
        {
            File.Copy(file, output.Path, true);
            return Do(() => Host.AnswerActivityResult(Result.Ok, null));
        }
        var data = new Intent();
        data.SetData(Android.Net.Uri.FromFile(new Java.IO.File(Path.GetFullPath(file))));
        return Do(() => Host.AnswerActivityResult(Result.Ok, data));
    }

    public string Notifications()
    {
        var list = Host.Notifications.ToList();
        return list.Count == 0 ? "no notifications" : string.Join("\n", list.Select((n, i) => $"{i + 1}. [{n.Channel}] {n.Title}: {n.BigText ?? n.Text}"));
    }

    // Waits until the app has done what the last action started: the UI queue is empty, no request to the backend waits
    // for its answer, and the thread pool neither holds nor runs work (a long work item completes nothing meanwhile)
    // beyond the threads that were busy when all was last idle (the caller's own host, a test runner, keeps some busy).
    public void Settle()
    {
        for (var i = 0; i < 100; i++)
        {
            Host.WaitIdle();
            var done = ThreadPool.CompletedWorkItemCount;
            Thread.Sleep(50);
            var working = Working();
            if (done == ThreadPool.CompletedWorkItemCount && ThreadPool.PendingWorkItemCount == 0 && working <= idleWorkers && requests == 0 && Host.WaitIdle(0))
            {
                idleWorkers = working;
                return;
            }
        }
    }

    // The thread-pool threads running a work item, the caller's own left out.
    static int Working()
    {
        ThreadPool.GetMaxThreads(out var threads, out _);
        ThreadPool.GetAvailableThreads(out var free, out _);
        return threads - free - (Thread.CurrentThread.IsThreadPoolThread ? 1 : 0);
    }

    string Do(Action action)
    {
        action();
        return "ok" + Settled();
    }

    string Settled()
    {
        Settle();
        return "";
    }

    string Answer(bool answered, string what) => answered ? "ok" + Settled() : "no " + what + " is open";

    string NewErrors()
    {
        var errors = Host.Errors.ToList();
        var text = string.Concat(errors.Skip(errorsShown).Select(e => "\n! the app failed: " + e.GetType().Name + ": " + e.Message));
        errorsShown = errors.Count;
        return text;
    }

    // The view the user sees with that id name, text or type: the open dialog's first, then the app's.
    View Find(string name, int n, Func<View, bool> field = null) => Host.RunOnUi(() =>
    {
        var roots = new List<View>();
        if (Host.TopDialog is Dialog dialog)
        {
            roots.Add(Host.DialogView(dialog));
        }
        else if (Host.CurrentActivity is Activity activity)
        {
            roots.Add(activity.Window.DecorView);
        }
        var matches = roots.Where(r => r != null).SelectMany(Visible)
            .Where(v => (v.Id > 0 && Host.IdName(v.Id) == name) || v.GetType().Name == name || (v is TextView t && (t.Text == name || (string.IsNullOrEmpty(t.Text) && t.Hint == name))))
            .Where(v => field == null || field(v))
            .ToList();
        return n <= matches.Count ? matches[n - 1] : null;
    });

    static IEnumerable<View> Visible(View view)
    {
        if (view.Visibility != ViewStates.Visible)
        {
            yield break;
        }
        yield return view;
        foreach (var child in Shown(view))
        {
            foreach (var shown in Visible(child))
            {
                yield return shown;
            }
        }
    }

    // The children a user sees: in a FrameLayout the top one covers the others (the screens are stacked there), and
    // an open drawer covers the content.
    static IEnumerable<View> Shown(View view)
    {
        if (view is not ViewGroup group)
        {
            return [];
        }
        var children = Enumerable.Range(0, group.ChildCount).Select(group.GetChildAt).Where(c => c.Visibility == ViewStates.Visible).ToList();
        // Android draws every visible child of a FrameLayout, each later one over the earlier
        // ones, so a child that only partly covers the others leaves them on screen. Here every
        // child but the last is left out of what is dumped and found, whatever its size.
        return view switch
        {
            FrameLayout => children.TakeLast(1),
            AndroidX.DrawerLayout.Widget.DrawerLayout drawer when drawer.IsDrawerOpen((int)GravityFlags.Start) || drawer.IsDrawerOpen((int)GravityFlags.Left) => children.Skip(1),
            AndroidX.DrawerLayout.Widget.DrawerLayout => children.Take(1),
            _ => children,
        };
    }

    // A finger on the view: a field takes the focus; the touch goes to the view, or up to the first parent that takes it.
    static void Touch(View view)
    {
        if (view.FocusableInTouchMode || view is EditText)
        {
            view.RequestFocus();
        }
        for (var v = view; v != null; v = v.Parent as View)
        {
            // Android hands a touch down from the window, and ViewGroups pick the child under the
            // finger by its coordinates. A view that does not take the down gets no up. Here a
            // down and then an up, both at 0,0, go straight to the view, and then to each parent
            // in turn until one takes either of them. The up is sent even when the down was not
            // taken.
            var down = v.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, 0, 0, 0));
            if (v.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Up, 0, 0, 0)) || down)
            {
                return;
            }
        }
    }

    static void Dump(View view, int depth, StringBuilder text)
    {
        if (view.Visibility != ViewStates.Visible)
        {
            return;
        }
        var line = new StringBuilder(new string(' ', depth * 2)).Append(view.GetType().Name);
        if (view.Id > 0 && Host.IdName(view.Id) is string id)
        {
            line.Append(" #").Append(id);
        }
        if (view is TextView t)
        {
            if (!string.IsNullOrEmpty(t.Text))
            {
                var shown = t.TransformationMethod is Android.Text.Method.PasswordTransformationMethod ? new string('•', t.Text.Length) : t.Text;
                line.Append(" \"").Append(shown.Replace("\n", "\\n")).Append('"');
            }
            else if (!string.IsNullOrEmpty(t.Hint))
            {
                line.Append(" hint \"").Append(t.Hint).Append('"');
            }
        }
        if (view is ImageView image && Host.ImageSource(image) is string source)
        {
            line.Append(" [").Append(source).Append(']');
        }
        if (view is SearchView search)
        {
            line.Append(string.IsNullOrEmpty(search.Query) ? " hint \"" + search.QueryHint + "\"" : " \"" + search.Query + "\"");
        }
        if (view is CompoundButton c)
        {
            line.Append(c.Checked ? " [x]" : " [ ]");
        }
        text.AppendLine(line.ToString());
        foreach (var child in Shown(view))
        {
            Dump(child, depth + 1, text);
        }
    }

    // An intent as the other app shows it; a chooser shows what it offers to send.
    static string Describe(Intent intent)
    {
        var offered = intent.GetParcelableExtra(Intent.ExtraIntent) is Intent inner ? "(" + Describe(inner) + ")" : null;
        return string.Join(" ", new[] { intent.Action, intent.Data?.ToString(), intent.GetStringExtra(Intent.ExtraText), offered }.Where(s => !string.IsNullOrEmpty(s)));
    }

    static (string name, int n) SplitIndex(string target)
    {
        var last = target.LastIndexOf(' ');
        return last > 0 && int.TryParse(target[(last + 1)..], out var n) ? (target[..last], n) : (target, 1);
    }

    // A field's name: the first word, or the words in quotes at the start (a hint with spaces); then what follows it.
    static int NameEnd(string rest) =>
        rest.StartsWith('"') && rest.IndexOf('"', 1) > 0 ? rest.IndexOf('"', 1) + 1 : rest.Contains(' ') ? rest.IndexOf(' ') : rest.Length;

    static string First(string rest) => rest[..NameEnd(rest)].Trim('"');

    static string After(string rest) => rest.Length > NameEnd(rest) ? rest[(NameEnd(rest) + 1)..] : "";
}
