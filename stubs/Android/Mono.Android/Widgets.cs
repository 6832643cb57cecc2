// Stand-in for Android.Widget (Mono.Android): text views that raise their text events, buttons that toggle on click, image views that keep their source, layouts and their LayoutParams, Toast.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Standin;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Java.Lang;
using Exception = System.Exception;

namespace Android.Widget
{
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public enum LayoutRules
    {
        LeftOf = 0,
        RightOf = 1,
        Above = 2,
        Below = 3,
        AlignBaseline = 4,
        AlignLeft = 5,
        AlignTop = 6,
        AlignRight = 7,
        AlignBottom = 8,
        AlignParentLeft = 9,
        AlignParentTop = 10,
        AlignParentRight = 11,
        AlignParentBottom = 12,
        CenterInParent = 13,
        CenterHorizontal = 14,
        CenterVertical = 15,
        StartOf = 16,
        EndOf = 17,
        AlignParentStart = 20,
        AlignParentEnd = 21
    }

    public class TextView : View
    {
        string text = "";
        ICharSequence textFormatted;

        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<TextChangedEventArgs> BeforeTextChanged;
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        // Setting the text raises BeforeTextChanged, TextChanged and AfterTextChanged, as Android's setText does.
        public string Text
        {
            get => text;
            set => SetTextInternal(value ?? "", null);
        }

        public ICharSequence TextFormatted
        {
            get => textFormatted ?? new JavaString(text);
            set => SetTextInternal(value?.ToString() ?? "", value);
        }

        void SetTextInternal(string value, ICharSequence formatted)
        {
            var old = text;
            BeforeTextChanged?.Invoke(this, new TextChangedEventArgs(old, 0, old.Length, value.Length));
            text = value;
            textFormatted = formatted;
            TextChanged?.Invoke(this, new TextChangedEventArgs(value, 0, old.Length, value.Length));
            AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(new Editable(value)));
        }

        public string Hint { get; set; }
        public ICharSequence HintFormatted { get => Hint == null ? null : new JavaString(Hint); set => Hint = value?.ToString(); }
        public GravityFlags Gravity { get; set; }
        public float TextSize { get; set; } = 14;
        public Typeface Typeface { get; set; }
        public int LineHeight { get; set; }
        public int MaxLines { get; private set; } = int.MaxValue;
        public ImeAction ImeOptions { get; set; }
        public IMovementMethod MovementMethod { get; set; }
        public ITransformationMethod TransformationMethod { get; set; }
        public Color CurrentTextColor { get; private set; } = Color.Black;

        public void SetText(ICharSequence text, BufferType type) => TextFormatted = text;
        public void SetText(string text) => Text = text;
        public void SetTextColor(Color color) => CurrentTextColor = color;
        public void SetTextColor(ColorStateList colors) => CurrentTextColor = colors.DefaultColor;
        /// <summary>
        /// The hint color and the link color are both dropped in this stub, unlike Android, which
        /// applies them.
        /// </summary>
        public void SetHintTextColor(Color color) { }
        public void SetLinkTextColor(Color color) { }
        /// <summary>
        /// The unit is ignored and the raw number is stored, so TextSize then reads back that
        /// number, whereas Android converts it to pixels.
        /// </summary>
        public void SetTextSize(ComplexUnitType unit, float size) => TextSize = size;
        public void SetMaxLines(int maxLines) => MaxLines = maxLines;
        public void SetSingleLine(bool singleLine) => MaxLines = singleLine ? 1 : int.MaxValue;
        /// <summary>
        /// All-caps is ignored in this stub.
        /// </summary>
        public void SetAllCaps(bool allCaps) { }

        // Performs the editor action, as the keyboard's action key does: raises EditorAction.
        public virtual void OnEditorAction(ImeAction actionCode)
        {
            EditorAction?.Invoke(this, new EditorActionEventArgs(false, actionCode, null));
        }

        public enum BufferType
        {
            Normal = 0,
            Spannable = 1,
            Editable = 2
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e)
            {
                Handled = handled;
                ActionId = actionId;
                Event = e;
            }
            public bool Handled { get; set; }
            public ImeAction ActionId { get; }
            public KeyEvent Event { get; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { Focusable = FocusableInTouchMode = true; }
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { Focusable = FocusableInTouchMode = true; }
        public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        /// <summary>
        /// The cursor is not moved, and an out-of-range index does not throw as it does in Android.
        /// </summary>
        public void SetSelection(int index) { }

        public override bool PerformClick()
        {
            RequestFocus();
            return base.PerformClick();
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { Clickable = true; }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; }
        public Button(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Clickable = true; }
    }

    public abstract class CompoundButton : Button
    {
        bool isChecked;

        protected CompoundButton(Context context) : base(context) { }
        protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        // Setting a different value raises CheckedChange.
        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value)
                {
                    return;
                }
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                OnCheckedChanged();
            }
        }

        internal virtual void OnCheckedChanged() { }

        public virtual void Toggle() => Checked = !Checked;

        /// <summary>
        /// This always returns true, whereas Android's CompoundButton returns whatever the base
        /// PerformClick reported.
        /// </summary>
        public override bool PerformClick()
        {
            Toggle();
            base.PerformClick();
            return true;
        }

        /// <summary>
        /// The button drawable is dropped in this stub, whether it is given as a resource id or as
        /// a drawable.
        /// </summary>
        public void SetButtonDrawable(int resId) { }
        public void SetButtonDrawable(Drawable drawable) { }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context) { }
        public Switch(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public Drawable ThumbDrawable { get; set; } = new ColorDrawable();
        public Drawable TrackDrawable { get; set; } = new ColorDrawable();
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Drawable Drawable { get; private set; }
        // What the image shows: "drawable/<name>", a file path, a url, or "bitmap".
        internal string Source { get; set; }
        public Color? ColorFilter { get; private set; }

        public void SetImageResource(int resId)
        {
            Drawable = resId == 0 ? null : new ResourceDrawable(resId);
            Source = resId == 0 ? null : "drawable/" + (Host.ResourceName(resId) ?? resId.ToString());
        }

        public void SetImageBitmap(Bitmap bm)
        {
            Drawable = bm == null ? null : new BitmapDrawable(bm);
            Source = bm?.Source ?? "bitmap";
        }

        public void SetImageDrawable(Drawable drawable)
        {
            Drawable = drawable;
            Source = drawable is ResourceDrawable r ? "drawable/" + Host.ResourceName(r.ResourceId) : drawable?.GetType().Name;
        }

        public void SetColorFilter(Color color) => ColorFilter = color;
        public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilter = color;
        /// <summary>
        /// The scale type is ignored.
        /// </summary>
        public void SetScaleType(ScaleType scaleType) { }

        public sealed class ScaleType : Java.Lang.Object
        {
            ScaleType() { }
            public static ScaleType Center { get; } = new ScaleType();
            public static ScaleType CenterCrop { get; } = new ScaleType();
            public static ScaleType CenterInside { get; } = new ScaleType();
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { Clickable = true; }
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected FrameLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
        internal override ViewGroup.LayoutParams GenerateLayoutParams(int width, int height) => new LayoutParams(width, height);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height) { Gravity = gravity; }
            public GravityFlags Gravity { get; set; }
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected LinearLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual Orientation Orientation { get; set; }
        public GravityFlags Gravity { get; set; }

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() =>
            Orientation == Orientation.Horizontal ? new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent) : new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
        internal override ViewGroup.LayoutParams GenerateLayoutParams(int width, int height) => new LayoutParams(width, height);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            public GravityFlags Gravity { get; set; }
            public float Weight { get; set; }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected RelativeLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public GravityFlags Gravity { get; set; }

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
        internal override ViewGroup.LayoutParams GenerateLayoutParams(int width, int height) => new LayoutParams(width, height);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            public Dictionary<LayoutRules, int> Rules { get; } = new Dictionary<LayoutRules, int>();
            public void AddRule(LayoutRules verb) => Rules[verb] = -1;
            public void AddRule(LayoutRules verb, int subject) => Rules[verb] = subject;
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context) { }
        public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        // As Android's, it takes the touches on its content (to scroll it).
        public override bool OnTouchEvent(MotionEvent e) => ChildCount > 0;
    }

    public class ProgressBar : View
    {
        int progress;

        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public bool Indeterminate { get; set; }
        public Drawable IndeterminateDrawable { get; set; } = new ColorDrawable();
        public ColorStateList ProgressTintList { get; set; }
        public ColorStateList SecondaryProgressTintList { get; set; }
        /// <summary>
        /// Lowering Max leaves a larger Progress as it is in this stub, whereas Android lowers the
        /// progress to the new maximum.
        /// </summary>
        public int Max { get; set; } = 100;

        public int Progress
        {
            get => progress;
            set => SetProgressInternal(value, false);
        }

        /// <summary>
        /// The animate flag is ignored, and the value is set at once.
        /// </summary>
        public void SetProgress(int progress, bool animate) => SetProgressInternal(progress, false);

        internal virtual void SetProgressInternal(int value, bool fromUser) => progress = Math.Clamp(value, 0, Max);
    }

    public abstract class AbsSeekBar : ProgressBar
    {
        protected AbsSeekBar(Context context) : base(context) { }
        protected AbsSeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ColorStateList ThumbTintList { get; set; }
        public Drawable Thumb { get; private set; }
        public void SetThumb(Drawable thumb) => Thumb = thumb;
    }

    public class SeekBar : AbsSeekBar
    {
        public SeekBar(Context context) : base(context) { }
        public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        internal override void SetProgressInternal(int value, bool fromUser)
        {
            var old = Progress;
            base.SetProgressInternal(value, fromUser);
            if (old != Progress)
            {
                ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, Progress, fromUser));
            }
        }

        public class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser)
            {
                SeekBar = seekBar;
                Progress = progress;
                FromUser = fromUser;
            }
            public SeekBar SeekBar { get; }
            public int Progress { get; }
            public bool FromUser { get; }
        }
    }

    public class DatePicker : FrameLayout
    {
        public DatePicker(Context context) : base(context) { }
        public DatePicker(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public long MaxDate { get; set; } = long.MaxValue;
        /// <summary>
        /// Year, Month and DayOfMonth start at 0 until UpdateDate is called, whereas Android's
        /// DatePicker starts at the current date.
        /// </summary>
        public int Year { get; private set; }
        public int Month { get; private set; }
        public int DayOfMonth { get; private set; }
        public DateTime DateTime => new DateTime(Year, Month + 1, DayOfMonth);

        public void UpdateDate(int year, int month, int dayOfMonth)
        {
            Year = year;
            Month = month;
            DayOfMonth = dayOfMonth;
        }
    }

    public class Toast : Java.Lang.Object
    {
        Toast(string text, ToastLength duration) { Text = text; Duration = duration; }
        internal string Text { get; }
        public ToastLength Duration { get; set; }
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text, duration);
        public static Toast MakeText(Context context, ICharSequence text, ToastLength duration) => new Toast(text?.ToString(), duration);
        /// <summary>
        /// The toast text is the resource name from Host, whereas Android shows the string
        /// resource's text.
        /// </summary>
        public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast(Host.ResourceName(resId), duration);
        public void Show() => Host.ShowToast(Text);
        /// <summary>
        /// Cancel does nothing in this stub.
        /// </summary>
        public void Cancel() { }
    }
}

namespace Android.Text
{
}

namespace Android.Views
{
    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code) { Action = action; KeyCode = code; }
        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
    }

    public enum KeyEventActions { Down = 0, Up = 1 }
    public enum Keycode { Back = 4, Enter = 66 }
}
