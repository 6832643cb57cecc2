// Stand-in for Android.Views and Android.Views.InputMethods (Mono.Android): in-memory View/ViewGroup trees that keep their state and raise their events, LayoutInflater, Window.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Standin;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        CenterHorizontal = 1,
        Left = 3,
        Right = 5,
        CenterVertical = 16,
        Top = 48,
        Bottom = 80,
        Center = 17,
        Start = 8388611,
        End = 8388613
    }

    [Flags]
    public enum SoftInput
    {
        StateHidden = 2,
        StateAlwaysHidden = 3,
        AdjustResize = 16,
        AdjustPan = 32
    }

    public enum TextAlignment
    {
        Inherit = 0,
        Gravity = 1,
        TextStart = 2,
        TextEnd = 3,
        Center = 4,
        ViewStart = 5,
        ViewEnd = 6
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3
    }

    public enum ViewFocusability
    {
        NotFocusable = 0,
        Focusable = 1,
        FocusableAuto = 16
    }

    [Flags]
    public enum WindowManagerFlags
    {
        NotFocusable = 8,
        NotTouchable = 16,
        KeepScreenOn = 128,
        Fullscreen = 1024,
        DrawsSystemBarBackgrounds = int.MinValue
    }

    public interface IViewParent : IJavaObject { }

    public class ContextThemeWrapper : ContextWrapper
    {
        public ContextThemeWrapper() { }
        public ContextThemeWrapper(Context baseContext, int themeResId) { }
        protected ContextThemeWrapper(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        MotionEvent(MotionEventActions action, float x, float y) { Action = action; X = x; Y = y; }
        public MotionEventActions Action { get; }
        float X { get; }
        float Y { get; }
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) => new MotionEvent(action, x, y);
    }

    public class ViewPropertyAnimator : Java.Lang.Object
    {
        readonly View view;
        internal ViewPropertyAnimator(View view) { this.view = view; }
        /// <summary>
        /// The value is set at once instead of being animated; SetDuration, Start and Cancel do
        /// nothing here.
        /// </summary>
        public ViewPropertyAnimator Alpha(float value) { view.Alpha = value; return this; }
        public ViewPropertyAnimator TranslationX(float value) { view.TranslationX = value; return this; }
        public ViewPropertyAnimator SetDuration(long duration) => this;
        public void Start() { }
        public void Cancel() { }
    }

    public class View : Java.Lang.Object
    {
        static View focused;
        ViewStates visibility;

        public View(Context context) { Context = context; }
        public View(Context context, IAttributeSet attrs) : this(context) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context) { }
        protected View(IntPtr javaReference, JniHandleOwnership transfer) { }

        public Context Context { get; }
        public Resources Resources => Context?.Resources ?? Resources.Instance;
        public int Id { get; set; } = -1;
        public Java.Lang.Object Tag { get; set; }
        public IViewParent Parent { get; internal set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public Drawable Background { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Clickable { get; set; }
        public bool LongClickable { get; set; }
        public bool Focusable { get; set; }
        public bool FocusableInTouchMode { get; set; }
        public bool Selected { get; set; }
        public float Alpha { get; set; } = 1;
        public float TranslationX { get; set; }
        public float ScaleX { get; set; } = 1;
        public float ScaleY { get; set; } = 1;
        public int NextFocusDownId { get; set; }
        public int NextFocusForwardId { get; set; }
        public TextAlignment TextAlignment { get; set; }
        /// <summary>
        /// Always null in this stub; in Android it is null only while the view is not attached to a
        /// window.
        /// </summary>
        public IBinder WindowToken => null;
        public int MinimumHeight { get; private set; }
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }
        /// <summary>
        /// Width comes from a positive layout-params width, otherwise 0, and Height falls back to
        /// the minimum height; in Android both are the measured size set by layout. Left and Top
        /// are fixed at 0 here, unlike Android, where they give the position within the parent.
        /// </summary>
        public int Width => LayoutParameters != null && LayoutParameters.Width > 0 ? LayoutParameters.Width : 0;
        public int Height => LayoutParameters != null && LayoutParameters.Height > 0 ? LayoutParameters.Height : MinimumHeight;
        public int Left => 0;
        public int Top => 0;
        public int Right => Width;
        public int Bottom => Height;
        /// <summary>
        /// True only when this view itself holds focus, unlike Android, where it is also true when
        /// a descendant holds focus.
        /// </summary>
        public bool HasFocus => focused == this;

        public virtual ViewStates Visibility
        {
            get => visibility;
            set => visibility = value;
        }

        public event EventHandler Click;
        public event EventHandler<FocusChangeEventArgs> FocusChange;
        public event EventHandler<TouchEventArgs> Touch;

        // Raises Click, as a tap does.
        public virtual bool PerformClick()
        {
            if (Click == null)
            {
                return false;
            }
            Click(this, EventArgs.Empty);
            return true;
        }

        public bool CallOnClick() => View.PerformClickOf(this);

        static bool PerformClickOf(View v)
        {
            if (v.Click == null)
            {
                return false;
            }
            v.Click(v, EventArgs.Empty);
            return true;
        }

        // Delivers a touch: the Touch event first, then OnTouchEvent when no handler took it.
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (Touch != null)
            {
                var args = new TouchEventArgs(true, e);
                Touch(this, args);
                if (args.Handled)
                {
                    return true;
                }
            }
            return OnTouchEvent(e);
        }

        /// <summary>
        /// Only an Up on a clickable view, or one with a Click handler, is consumed, and the
        /// Enabled flag is ignored; Android consumes every action on a clickable view and does not
        /// click a disabled one.
        /// </summary>
        public virtual bool OnTouchEvent(MotionEvent e)
        {
            if (e.Action == MotionEventActions.Up && (Clickable || Click != null))
            {
                return PerformClick();
            }
            return false;
        }

        /// <summary>
        /// Focus is taken whatever the Focusable, Enabled and Visibility values, and the call
        /// always returns true; Android returns false and leaves focus unchanged for a view that
        /// cannot take focus. One static slot holds focus across all windows.
        /// </summary>
        public bool RequestFocus()
        {
            if (focused == this)
            {
                return true;
            }
            var old = focused;
            focused = this;
            old?.FocusChange?.Invoke(old, new FocusChangeEventArgs(false));
            FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
            return true;
        }

        public void ClearFocus()
        {
            if (focused == this)
            {
                focused = null;
                FocusChange?.Invoke(this, new FocusChangeEventArgs(false));
            }
        }

        internal View FindFocus() => focused != null && focused.IsDescendantOf(this) ? focused : null;

        internal bool IsDescendantOf(View ancestor)
        {
            for (View v = this; v != null; v = v.Parent as View)
            {
                if (v == ancestor)
                {
                    return true;
                }
            }
            return false;
        }

        public View FindViewById(int id) => FindViewTraversal(v => v.Id == id);

        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        public View FindViewWithTag(Java.Lang.Object tag) => tag == null ? null : FindViewTraversal(v => tag.Equals(v.Tag));

        internal virtual View FindViewTraversal(Predicate<View> match) => match(this) ? this : null;

        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
        public void SetBackgroundResource(int resid) => Background = resid == 0 ? null : new ResourceDrawable(resid);
        public void SetBackgroundDrawable(Drawable background) => Background = background;
        public void SetFocusable(ViewFocusability focusable) => Focusable = focusable != ViewFocusability.NotFocusable;
        public void SetMinimumHeight(int minHeight) => MinimumHeight = minHeight;
        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }
        public void SetWillNotDraw(bool willNotDraw) { }
        public void Invalidate() { }
        public void RequestLayout() { }
        public virtual void Draw(Canvas canvas) => OnDraw(canvas);
        protected virtual void OnDraw(Canvas canvas) { }
        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }
        protected virtual void OnFinishInflate() { }
        internal void FinishInflate() => OnFinishInflate();
        public ViewPropertyAnimator Animate() => new ViewPropertyAnimator(this);

        public bool Post(Action action)
        {
            UiLoop.Main.Enqueue(action);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            UiLoop.Main.Enqueue(action, delayMillis);
            return true;
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
            public bool HasFocus { get; }
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }
    }

    public abstract class ViewGroup : View, IViewParent
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public int ChildCount => children.Count;
        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        public void AddView(View child) => AddView(child, -1, null);
        public void AddView(View child, int index) => AddView(child, index, null);
        public void AddView(View child, LayoutParams @params) => AddView(child, -1, @params);
        public void AddView(View child, int width, int height) => AddView(child, -1, GenerateLayoutParams(width, height));

        public virtual void AddView(View child, int index, LayoutParams @params)
        {
            if (child == null)
            {
                throw new ArgumentNullException(nameof(child), "Cannot add a null child view to a ViewGroup");
            }
            if (child.Parent != null)
            {
                throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            }
            if (@params != null)
            {
                child.LayoutParameters = @params;
            }
            else if (child.LayoutParameters == null)
            {
                child.LayoutParameters = GenerateDefaultLayoutParams();
            }
            child.Parent = this;
            children.Insert(index < 0 || index > children.Count ? children.Count : index, child);
        }

        public virtual void RemoveView(View view)
        {
            if (view != null && children.Remove(view))
            {
                view.Parent = null;
            }
        }

        public void RemoveViewAt(int index) => RemoveView(GetChildAt(index));

        public void RemoveViews(int start, int count)
        {
            for (var i = 0; i < count; i++)
            {
                RemoveViewAt(start);
            }
        }

        public virtual void RemoveAllViews()
        {
            foreach (var c in children)
            {
                c.Parent = null;
            }
            children.Clear();
        }

        protected virtual LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

        // The layout params this group gives a child inflated with layout_width/layout_height.
        internal virtual LayoutParams GenerateLayoutParams(int width, int height) => new MarginLayoutParams(width, height);

        public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;

        internal override View FindViewTraversal(Predicate<View> match)
        {
            if (match(this))
            {
                return this;
            }
            foreach (var c in children.ToArray())
            {
                var found = c.FindViewTraversal(match);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public LayoutParams(LayoutParams source) : this(source.Width, source.Height) { }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public MarginLayoutParams(LayoutParams source) : base(source) { }
            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }
            /// <summary>
            /// Reads and writes RightMargin, while in Android MarginEnd is stored apart and
            /// resolved against the layout direction.
            /// </summary>
            public int MarginEnd { get => RightMargin; set => RightMargin = value; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        protected LayoutInflater(Context context) { Context = context; }
        public Context Context { get; }
        public static LayoutInflater From(Context context) => new LayoutInflater(context);
        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);
        public View Inflate(int resource, ViewGroup root, bool attachToRoot) => LayoutBuilder.Inflate(Context, resource, root, attachToRoot);
    }

    public class InflateException : Java.Lang.RuntimeException
    {
        public InflateException(string message, Exception inner) : base(message + (inner == null ? "" : ": " + inner.Message)) { Cause = inner; }
        public Exception Cause { get; }
    }

    public class Window : Java.Lang.Object
    {
        internal Window(Context context)
        {
            Context = context;
            // The decor view itself carries the content id, whereas in Android the content frame
            // is a view nested inside the decor view.
            DecorView = new Android.Widget.FrameLayout(context) { Id = ContentId };
        }

        internal const int ContentId = 16908290;
        public Context Context { get; }
        public View DecorView { get; }
        public View CurrentFocus => DecorView.FindFocus();
        public WindowManagerFlags Flags { get; private set; }
        public void SetSoftInputMode(SoftInput mode) { }
        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Flags = (Flags & ~mask) | (flags & mask);
        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
        public void SetStatusBarColor(Color color) { }
        public void SetBackgroundDrawableResource(int resId) { }
        public void SetBackgroundDrawable(Drawable drawable) { }
        public T FindViewById<T>(int id) where T : View => DecorView.FindViewById<T>(id);
    }

}

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        Unspecified = 0,
        None = 1,
        Go = 2,
        Search = 3,
        Send = 4,
        Next = 5,
        Done = 6
    }

    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
        NotAlways = 2
    }

    public class InputMethodManager : Java.Lang.Object
    {
        internal static readonly InputMethodManager Instance = new InputMethodManager();
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => true;
    }
}

namespace Java.Lang
{
    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException(string message) : base(message) { }
    }
}
