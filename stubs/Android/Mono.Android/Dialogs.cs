// Stand-in for Android.App.Dialog, AlertDialog(.Builder), DatePickerDialog and TimePickerDialog (Mono.Android): Show() puts the dialog on the Host's dialog stack, buttons are clicked through the Host.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Standin;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    // A dialog button: its text and what a click does.
    internal sealed class DialogButton
    {
        internal int Which;
        internal string Text;
        internal EventHandler<DialogClickEventArgs> Handler;
        internal IDialogInterfaceOnClickListener Listener;
    }

    // What an alert builder collects; shared by the framework and the AppCompat AlertDialog.
    internal sealed class AlertSpec
    {
        internal string Title;
        internal string Message;
        internal View View;
        internal int ViewLayout;
        internal string[] Items;
        internal EventHandler<DialogClickEventArgs> ItemsHandler;
        internal bool Cancelable = true;
        internal readonly List<DialogButton> Buttons = new List<DialogButton>();

        internal void Button(int which, string text, EventHandler<DialogClickEventArgs> handler, IDialogInterfaceOnClickListener listener)
        {
            Buttons.RemoveAll(b => b.Which == which);
            Buttons.Add(new DialogButton { Which = which, Text = text, Handler = handler, Listener = listener });
        }

        internal void ApplyTo(Dialog d)
        {
            d.TitleText = Title;
            d.MessageText = Message;
            d.Items = Items;
            d.ItemsHandler = ItemsHandler;
            d.Cancelable = Cancelable;
            d.Buttons.AddRange(Buttons);
            if (View != null)
            {
                d.SetContentView(View);
            }
            else if (ViewLayout != 0)
            {
                d.SetContentView(ViewLayout);
            }
        }
    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        internal string TitleText;
        internal string MessageText;
        internal string[] Items;
        internal EventHandler<DialogClickEventArgs> ItemsHandler;
        internal bool Cancelable = true;
        internal readonly List<DialogButton> Buttons = new List<DialogButton>();

        public Dialog(Context context) { Context = context; Window = new Window(context); }
        /// <summary>
        /// The theme id is ignored here, while Android styles the dialog with it; the builder's
        /// themed constructor ignores it in the same way.
        /// </summary>
        public Dialog(Context context, int themeResId) : this(context) { }

        public Context Context { get; }
        public Window Window { get; }
        public bool IsShowing { get; internal set; }
        internal View ContentView => ((ViewGroup)Window.DecorView).GetChildAt(0);

        public event EventHandler DismissEvent;
        public event EventHandler CancelEvent;
        public event EventHandler ShowEvent;

        public void SetContentView(View view)
        {
            var content = (ViewGroup)Window.DecorView;
            content.RemoveAllViews();
            content.AddView(view);
        }

        public void SetContentView(int layoutResID)
        {
            var content = (ViewGroup)Window.DecorView;
            content.RemoveAllViews();
            LayoutInflater.From(Context).Inflate(layoutResID, content, true);
        }

        public T FindViewById<T>(int id) where T : View => Window.DecorView.FindViewById<T>(id);
        public void SetTitle(string title) => TitleText = title;
        public void SetCancelable(bool flag) => Cancelable = flag;
        /// <summary>
        /// Ignored here: touches outside a dialog are never simulated, so this setting has no
        /// effect.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel) { }
        /// <summary>
        /// Does nothing here, while Android builds the dialog's views on Create; content is only in
        /// place once SetContentView or the builder's ApplyTo has run.
        /// </summary>
        public void Create() { }

        public virtual void Show()
        {
            if (!IsShowing)
            {
                Host.ShowDialog(this);
                ShowEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        public virtual void Dismiss()
        {
            if (IsShowing)
            {
                Host.DismissDialog(this);
                DismissEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Hide dismisses the dialog and raises DismissEvent here, unlike Android, where Hide keeps
        /// the dialog and can show it again without a dismiss.
        /// </summary>
        public void Hide() => Dismiss();

        public virtual void Cancel()
        {
            CancelEvent?.Invoke(this, EventArgs.Empty);
            Dismiss();
        }

        // A click on the button (or list item) with that text, as the user's tap: handler, then dismiss.
        internal bool Click(string text)
        {
            var b = Buttons.Find(x => string.Equals(x.Text, text, StringComparison.OrdinalIgnoreCase));
            if (b != null)
            {
                b.Handler?.Invoke(this, new DialogClickEventArgs(b.Which));
                b.Listener?.OnClick(this, b.Which);
                Dismiss();
                return true;
            }
            var i = Items == null ? -1 : Array.FindIndex(Items, x => string.Equals(x, text, StringComparison.OrdinalIgnoreCase));
            if (i >= 0)
            {
                ItemsHandler?.Invoke(this, new DialogClickEventArgs(i));
                Dismiss();
                return true;
            }
            return false;
        }
    }

    public class AlertDialog : Dialog
    {
        protected internal AlertDialog(Context context) : base(context) { }
        protected AlertDialog(Context context, int themeResId) : base(context, themeResId) { }

        public void SetMessage(string message) => MessageText = message;
        public void SetView(View view) => SetContentView(view);
        /// <summary>
        /// This adds another entry even when a button with that which value already exists, unlike
        /// Android, where setButton replaces it; Click then acts on the first entry whose text
        /// matches.
        /// </summary>
        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler) =>
            Buttons.Add(new DialogButton { Which = whichButton, Text = text, Handler = handler });

        public class Builder : Java.Lang.Object
        {
            readonly Context context;
            readonly AlertSpec spec = new AlertSpec();

            public Builder(Context context) { this.context = context; }
            public Builder(Context context, int themeResId) : this(context) { }

            public Context Context => context;
            public Builder SetTitle(string title) { spec.Title = title; return this; }
            public Builder SetMessage(string message) { spec.Message = message; return this; }
            public Builder SetView(View view) { spec.View = view; return this; }
            public Builder SetView(int layoutResId) { spec.ViewLayout = layoutResId; return this; }
            public Builder SetCancelable(bool cancelable) { spec.Cancelable = cancelable; return this; }
            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) { spec.Items = items; spec.ItemsHandler = handler; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { spec.Button(DialogButtons.Positive, text, handler, null); return this; }
            public Builder SetPositiveButton(string text, IDialogInterfaceOnClickListener listener) { spec.Button(DialogButtons.Positive, text, null, listener); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { spec.Button(DialogButtons.Negative, text, handler, null); return this; }
            public Builder SetNegativeButton(string text, IDialogInterfaceOnClickListener listener) { spec.Button(DialogButtons.Negative, text, null, listener); return this; }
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

    public class DatePickerDialog : AlertDialog
    {
        readonly EventHandler<DateSetEventArgs> callBack;

        public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            this.callBack = callBack;
            DatePicker = new DatePicker(context);
            DatePicker.UpdateDate(year, monthOfYear, dayOfMonth);
        }

        public DatePicker DatePicker { get; }
        public void UpdateDate(int year, int month, int dayOfMonth) => DatePicker.UpdateDate(year, month, dayOfMonth);

        // The user picks a date (not after MaxDate, as the picker allows) and taps OK.
        internal void Answer(DateTime date)
        {
            var ms = new DateTimeOffset(date.Date).ToUnixTimeMilliseconds();
            if (ms > DatePicker.MaxDate)
            {
                date = DateTimeOffset.FromUnixTimeMilliseconds(DatePicker.MaxDate).LocalDateTime;
            }
            DatePicker.UpdateDate(date.Year, date.Month - 1, date.Day);
            var args = new DateSetEventArgs(DatePicker, date.Year, date.Month - 1, date.Day);
            callBack?.Invoke(this, args);
            Dismiss();
        }

        public class DateSetEventArgs : EventArgs
        {
            public DateSetEventArgs(DatePicker view, int year, int monthOfYear, int dayOfMonth)
            {
                View = view;
                Year = year;
                Month = monthOfYear;
                DayOfMonth = dayOfMonth;
            }
            public DatePicker View { get; }
            public int Year { get; }
            public int Month { get; }
            public int DayOfMonth { get; }
            public DateTime Date => new DateTime(Year, Month + 1, DayOfMonth);
        }
    }

    public class TimePickerDialog : AlertDialog
    {
        readonly EventHandler<TimeSetEventArgs> callBack;

        /// <summary>
        /// The initial hour, minute and 24-hour flag are discarded; Answer supplies the time, while
        /// Android's dialog opens at the given time.
        /// </summary>
        public TimePickerDialog(Context context, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView) : base(context)
        {
            this.callBack = callBack;
        }

        internal void Answer(int hour, int minute)
        {
            callBack?.Invoke(this, new TimeSetEventArgs(hour, minute));
            Dismiss();
        }

        public class TimeSetEventArgs : EventArgs
        {
            public TimeSetEventArgs(int hourOfDay, int minute)
            {
                HourOfDay = hourOfDay;
                Minute = minute;
            }
            public int HourOfDay { get; }
            public int Minute { get; }
        }
    }
}
