// Stand-in for AndroidX.ViewPager, AndroidX.SwipeRefreshLayout and AndroidX.DrawerLayout (Xamarin.AndroidX.*): the pager instantiates its current page, the drawer keeps its open state, pull-to-refresh raises Refresh.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace AndroidX.ViewPager.Widget
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public const int PositionUnchanged = -1;
        internal ViewPager Pager;

        protected PagerAdapter() { }
        protected PagerAdapter(IntPtr javaReference, JniHandleOwnership transfer) { }

        public abstract int Count { get; }
        public abstract bool IsViewFromObject(View view, Java.Lang.Object @object);
        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => throw new NotSupportedException("Required method instantiateItem was not overridden");
        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) => throw new NotSupportedException("Required method destroyItem was not overridden");
        public void NotifyDataSetChanged() => Pager?.DataSetChanged();
    }

    public class ViewPager : ViewGroup
    {
        PagerAdapter adapter;
        int current;
        Java.Lang.Object page;

        public ViewPager(Context context) : base(context) { }
        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected ViewPager(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<PageSelectedEventArgs> PageSelected;
        public int CurrentItem { get => current; set => SetCurrentItem(value, false); }

        public PagerAdapter Adapter
        {
            get => adapter;
            set
            {
                DestroyPage();
                if (adapter != null)
                {
                    adapter.Pager = null;
                }
                adapter = value;
                current = 0;
                if (value != null)
                {
                    value.Pager = this;
                    Populate();
                }
            }
        }

        // Shows that page: the adapter destroys the old page and instantiates the new one; PageSelected is raised.
        public void SetCurrentItem(int item, bool smoothScroll)
        {
            if (adapter == null || adapter.Count == 0)
            {
                return;
            }
            item = Math.Clamp(item, 0, adapter.Count - 1);
            if (item == current && page != null)
            {
                return;
            }
            DestroyPage();
            current = item;
            Populate();
            PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
        }

        /// <summary>
        /// Both touch handlers refuse every event, so pages change only through SetCurrentItem; the
        /// AndroidX ViewPager turns horizontal drags into page swipes.
        /// </summary>
        public override bool OnInterceptTouchEvent(MotionEvent ev) => false;
        public override bool OnTouchEvent(MotionEvent e) => false;

        internal void DataSetChanged()
        {
            // Every data change destroys and recreates the current page here; AndroidX asks the
            // adapter for each page's position first and keeps pages reported as unchanged.
            DestroyPage();
            current = adapter.Count == 0 ? 0 : Math.Clamp(current, 0, adapter.Count - 1);
            Populate();
        }

        /// <summary>
        /// Only the current page is ever instantiated; AndroidX also instantiates the neighbouring
        /// pages up to its offscreen limit, one on each side by default.
        /// </summary>
        void Populate()
        {
            if (adapter != null && adapter.Count > 0)
            {
                page = adapter.InstantiateItem(this, current);
            }
        }

        void DestroyPage()
        {
            if (adapter != null && page != null)
            {
                var p = page;
                page = null;
                adapter.DestroyItem(this, current, p);
            }
        }

        public class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position) { Position = position; }
            public int Position { get; }
        }

    }
}

namespace AndroidX.SwipeRefreshLayout.Widget
{
    public class SwipeRefreshLayout : ViewGroup
    {
        public SwipeRefreshLayout(Context context) : base(context) { }
        public SwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler Refresh;
        public bool Refreshing { get; set; }

        // The user's pull: shows the spinner and raises Refresh.
        internal void PullToRefresh()
        {
            if (!Enabled)
            {
                return;
            }
            Refreshing = true;
            Refresh?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace AndroidX.DrawerLayout.Widget
{
    public class DrawerLayout : ViewGroup
    {
        public const int LockModeUnlocked = 0;
        public const int LockModeLockedClosed = 1;
        readonly HashSet<int> open = new HashSet<int>();

        public DrawerLayout(Context context) : base(context) { }
        public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<DrawerSlideEventArgs> DrawerSlide;
        public int LockMode { get; private set; }

        View DrawerView => ChildCount > 1 ? GetChildAt(ChildCount - 1) : (View)GetChildAt(0) ?? this;

        /// <summary>
        /// Gravity is only a key in a set here, so Start and Left count as two drawers;
        /// DrawerLayout resolves both to the same drawer for left-to-right layouts.
        /// </summary>
        public bool IsDrawerOpen(int gravity) => open.Contains(gravity);
        public void SetDrawerLockMode(int lockMode) => LockMode = lockMode;
        public void OpenDrawer(int gravity) => OpenDrawer(gravity, true);
        public void CloseDrawer(int gravity) => CloseDrawer(gravity, true);
        public void OpenDrawer(int gravity, bool animate)
        {
            if (open.Add(gravity))
            {
                DrawerSlide?.Invoke(this, new DrawerSlideEventArgs(DrawerView, 1f));
            }
        }

        public void CloseDrawer(int gravity, bool animate)
        {
            if (open.Remove(gravity))
            {
                DrawerSlide?.Invoke(this, new DrawerSlideEventArgs(DrawerView, 0f));
            }
        }

        public class DrawerSlideEventArgs : EventArgs
        {
            public DrawerSlideEventArgs(View drawerView, float slideOffset)
            {
                DrawerView = drawerView;
                SlideOffset = slideOffset;
            }
            public View DrawerView { get; }
            public float SlideOffset { get; }
        }

    }
}
