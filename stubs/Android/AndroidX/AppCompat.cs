// Stand-in for AndroidX.AppCompat, AndroidX.Core and AndroidX.CardView (Xamarin.AndroidX.*): AppCompatActivity, AppCompat AlertDialog, SearchView, Toolbar, ContextCompat/ActivityCompat, NotificationCompat, FileProvider.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Standin;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
        public AppCompatActivity() { }
        protected AppCompatActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public ActionBar SupportActionBar { get; private set; }
        public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar) => SupportActionBar = toolbar == null ? null : new ActionBar();
    }

    public class ActionBar : Java.Lang.Object
    {
        public void Hide() { }
        public void Show() { }
    }

    public class AppCompatDialog : Dialog
    {
        public AppCompatDialog(Context context) : base(context) { }
    }

    public class AlertDialog : AppCompatDialog
    {
        protected internal AlertDialog(Context context) : base(context) { }

        public void SetMessage(string message) => MessageText = message;
        public void SetView(View view) => SetContentView(view);

        public class Builder : Java.Lang.Object
        {
            readonly Context context;
            readonly AlertSpec spec = new AlertSpec();

            public Builder(Context context) { this.context = context; }
            /// <summary>
            /// The theme id is ignored in this stub, unlike AndroidX, which applies the theme to
            /// the dialog.
            /// </summary>
            public Builder(Context context, int themeResId) : this(context) { }

            public Context Context => context;
            public Builder SetTitle(string title) { spec.Title = title; return this; }
            public Builder SetMessage(string message) { spec.Message = message; return this; }
            public Builder SetView(View view) { spec.View = view; return this; }
            public Builder SetView(int layoutResId) { spec.ViewLayout = layoutResId; return this; }
            public Builder SetCancelable(bool cancelable) { spec.Cancelable = cancelable; return this; }
            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) { spec.Items = items; spec.ItemsHandler = handler; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { spec.Button(DialogButtons.Positive, text, handler, null); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { spec.Button(DialogButtons.Negative, text, handler, null); return this; }
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { spec.Button(DialogButtons.Neutral, text, handler, null); return this; }

            public AlertDialog Create()
            {
                var d = new AlertDialog(context);
                spec.ApplyTo(d);
                return d;
            }

            public AlertDialog Show()
            {
                var d = Create();
                d.Show();
                return d;
            }
        }
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { }
        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public string Title { get; set; }
    }

    public class LinearLayoutCompat : LinearLayout
    {
        public LinearLayoutCompat(Context context) : base(context) { }
        public LinearLayoutCompat(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class AppCompatImageView : ImageView
    {
        public AppCompatImageView(Context context) : base(context) { }
        public AppCompatImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected AppCompatImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class SearchView : LinearLayoutCompat
    {
        IOnQueryTextListener listener;

        public SearchView(Context context) : base(context) { }
        public SearchView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public bool Iconified { get; set; } = true;
        public string Query { get; private set; } = "";
        public string QueryHint { get; set; }
        public bool IconifiedByDefault { get; private set; } = true;
        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;
        public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;

        public void SetIconifiedByDefault(bool iconified) => IconifiedByDefault = iconified;
        public void SetOnQueryTextListener(IOnQueryTextListener listener) => this.listener = listener;

        // Sets the query text, as typing does (OnQueryTextChange), and submits it when asked (OnQueryTextSubmit).
        public void SetQuery(string query, bool submit)
        {
            Query = query ?? "";
            listener?.OnQueryTextChange(Query);
            QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(true, Query));
            if (submit)
            {
                listener?.OnQueryTextSubmit(Query);
                QueryTextSubmit?.Invoke(this, new QueryTextSubmitEventArgs(true, Query));
            }
        }

        public interface IOnQueryTextListener : IJavaObject
        {
            bool OnQueryTextChange(string newText);
            bool OnQueryTextSubmit(string query);
        }

        public class QueryTextChangeEventArgs : EventArgs
        {
            public QueryTextChangeEventArgs(bool handled, string newText) { Handled = handled; NewText = newText; }
            public bool Handled { get; set; }
            public string NewText { get; }
        }

        public class QueryTextSubmitEventArgs : EventArgs
        {
            public QueryTextSubmitEventArgs(bool handled, string query) { Handled = handled; Query = query; }
            public bool Handled { get; set; }
            public string Query { get; }
        }
    }
}

namespace AndroidX.Core.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        public static Drawable GetDrawable(Context context, int id) => new ResourceDrawable(id);
        public static int GetColor(Context context, int id) => Host.ResourceColor(id);
        public static int CheckSelfPermission(Context context, string permission) => (int)Host.CheckPermission(permission);
    }

    public class FileProvider : Java.Lang.Object
    {
        // A content address for the file: here its path is the file's own path.
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) => Android.Net.Uri.Parse("content://" + authority + file.AbsolutePath);
    }

}

namespace AndroidX.Core.App
{
    public class ActivityCompat : AndroidX.Core.Content.ContextCompat
    {
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode) => activity.RequestPermissions(permissions, requestCode);
        /// <summary>
        /// Always false in this stub, unlike AndroidX, where the result depends on whether the user
        /// denied the permission before.
        /// </summary>
        public static bool ShouldShowRequestPermissionRationale(Android.App.Activity activity, string permission) => false;
    }

    public class NotificationCompat : Java.Lang.Object
    {
        public const int PriorityDefault = 0;

        public abstract class Style : Java.Lang.Object
        {
            internal string BigTitle;
            internal string Text;
        }

        public class BigTextStyle : Style
        {
            public BigTextStyle SetBigContentTitle(string title) { BigTitle = title; return this; }
            public BigTextStyle BigText(string text) { Text = text; return this; }
        }

        public class Builder : Java.Lang.Object
        {
            readonly Notification n = new Notification();

            public Builder(Context context, string channelId) { n.ChannelId = channelId; }
            public Builder SetContentTitle(string title) { n.Title = title; return this; }
            public Builder SetContentText(string text) { n.Text = text; return this; }
            /// <summary>
            /// The small icon, large icon, color and priority are ignored by this stub; in AndroidX
            /// they are set on the notification, and a missing small icon makes posting the
            /// notification fail.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetLargeIcon(Bitmap icon) => this;
            public Builder SetColor(int argb) => this;
            public Builder SetPriority(int priority) => this;
            public Builder SetAutoCancel(bool autoCancel) { n.AutoCancel = autoCancel; return this; }
            public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }

            public Builder SetStyle(Style style)
            {
                n.BigText = style?.Text;
                if (style?.BigTitle != null)
                {
                    // In this stub the big title fills an empty content title, whereas AndroidX
                    // shows it only in the expanded view.
                    n.Title ??= style.BigTitle;
                }
                return this;
            }

            public Notification Build() => n;
        }
    }

    public class NotificationManagerCompat : Java.Lang.Object
    {
        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();
        public void Notify(int id, Notification notification) => NotificationManager.Instance.Notify(id, notification);
        public void Cancel(int id) => NotificationManager.Instance.Cancel(id);
        public void CancelAll() => NotificationManager.Instance.CancelAll();
    }
}

namespace AndroidX.Core.View
{
    public class GravityCompat : Java.Lang.Object
    {
        public const int Start = 8388611;
        public const int End = 8388613;
    }
}

namespace AndroidX.Core.Text
{
    public class HtmlCompat : Java.Lang.Object
    {
        /// <summary>
        /// The flags are ignored in this stub, unlike AndroidX, which uses them to choose how the
        /// HTML is parsed.
        /// </summary>
        public static Android.Text.ISpanned FromHtml(string source, int flags) => Android.Text.Html.FromHtml(source);
    }
}
