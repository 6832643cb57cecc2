// Stand-in for AndroidX.RecyclerView (Xamarin.AndroidX.RecyclerView): the adapter creates and binds a holder for every item, whose views become the RecyclerView's children; ItemTouchHelper swipes through the Host.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Standin;
using Android.Util;
using Android.Views;

namespace AndroidX.RecyclerView.Widget
{
    public class RecyclerView : ViewGroup
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;
        public const int NoPosition = -1;

        Adapter adapter;
        readonly List<ViewHolder> holders = new List<ViewHolder>();
        internal readonly List<ItemTouchHelper> TouchHelpers = new List<ItemTouchHelper>();

        public RecyclerView(Context context) : base(context) { }
        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RecyclerView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
        protected RecyclerView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// The layout manager is ignored here, and Rebuild adds every item as a child in adapter
        /// order; in AndroidX the layout manager measures and positions the children and decides
        /// which items exist as views.
        /// </summary>
        public void SetLayoutManager(LayoutManager layout) { }

        public void SetAdapter(Adapter adapter)
        {
            this.adapter?.Attached.Remove(this);
            this.adapter = adapter;
            adapter?.Attached.Add(this);
            Rebuild();
        }

        public ViewHolder FindViewHolderForAdapterPosition(int position) => position >= 0 && position < holders.Count ? holders[position] : null;

        // Creates and binds a holder for every item of the adapter.
        internal void Rebuild()
        {
            foreach (var h in holders)
            {
                h.AdapterPosition = NoPosition;
            }
            holders.Clear();
            RemoveAllViews();
            if (adapter == null)
            {
                return;
            }
            var count = adapter.ItemCount;
            for (var i = 0; i < count; i++)
            {
                var type = adapter.GetItemViewType(i);
                var holder = adapter.OnCreateViewHolder(this, type);
                holder.ItemViewType = type;
                holder.AdapterPosition = i;
                holder.ItemId = adapter.GetItemId(i);
                adapter.OnBindViewHolder(holder, i);
                holders.Add(holder);
                (holder.ItemView.Parent as ViewGroup)?.RemoveView(holder.ItemView);
                AddView(holder.ItemView);
            }
        }

        internal bool Swipe(int position, int direction)
        {
            var holder = FindViewHolderForAdapterPosition(position);
            if (holder == null || TouchHelpers.Count == 0)
            {
                return false;
            }
            foreach (var helper in TouchHelpers.ToArray())
            {
                var flags = helper.TouchCallback.GetMovementFlags(this, holder);
                if (((flags >> 8) & direction) == 0)
                {
                    return false;
                }
                helper.TouchCallback.OnSwiped(holder, direction);
                helper.TouchCallback.ClearView(this, holder);
            }
            return true;
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal readonly List<RecyclerView> Attached = new List<RecyclerView>();

            protected Adapter() { }
            protected Adapter(IntPtr javaReference, JniHandleOwnership transfer) { }

            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public virtual int GetItemViewType(int position) => 0;
            public virtual long GetItemId(int position) => NoPosition;

            public void NotifyDataSetChanged()
            {
                foreach (var rv in Attached.ToArray())
                {
                    if (UiLoop.Main.IsCurrent)
                    {
                        rv.Rebuild();
                    }
                    else
                    {
                        UiLoop.Main.Enqueue(rv.Rebuild);
                    }
                }
            }
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView) { ItemView = itemView ?? throw new ArgumentNullException(nameof(itemView), "itemView may not be null"); }
            protected ViewHolder(IntPtr javaReference, JniHandleOwnership transfer) { }

            public View ItemView { get; }
            public int AdapterPosition { get; internal set; } = NoPosition;
            public int ItemViewType { get; internal set; }
            public long ItemId { get; internal set; } = NoPosition;
        }

        public abstract class LayoutManager : Java.Lang.Object { }

        public abstract class ItemDecoration : Java.Lang.Object { }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;

        public LinearLayoutManager(Context context) { }
        /// <summary>
        /// reverseLayout is dropped here, while AndroidX keeps it and lays the items out from the
        /// end.
        /// </summary>
        public LinearLayoutManager(Context context, int orientation, bool reverseLayout)
        {
            Orientation = orientation;
        }

        public int Orientation { get; set; } = Vertical;
    }

    public class StaggeredGridLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;

        public StaggeredGridLayoutManager(int spanCount, int orientation)
        {
            SpanCount = spanCount;
            Orientation = orientation;
        }

        public int SpanCount { get; set; }
        public int Orientation { get; set; }

        public new class LayoutParams : RecyclerView.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public abstract class OrientationHelper : Java.Lang.Object
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;
    }

    public class ItemTouchHelper : RecyclerView.ItemDecoration
    {
        public const int Left = 4;

        public ItemTouchHelper(Callback callback) { TouchCallback = callback; }

        internal Callback TouchCallback { get; }

        /// <summary>
        /// Null does nothing here, and a helper attached to a second RecyclerView stays on the
        /// first; in AndroidX, null or a new RecyclerView detaches the helper from its previous
        /// one.
        /// </summary>
        public void AttachToRecyclerView(RecyclerView recyclerView)
        {
            if (recyclerView != null && !recyclerView.TouchHelpers.Contains(this))
            {
                recyclerView.TouchHelpers.Add(this);
            }
        }

        public abstract class Callback : Java.Lang.Object
        {
            public static int MakeMovementFlags(int dragFlags, int swipeFlags) => (dragFlags | swipeFlags) | (swipeFlags << 8) | (dragFlags << 16);
            public abstract int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder);
            public abstract bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target);
            public abstract void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction);
            public virtual void ClearView(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder) { }
            public virtual void OnChildDraw(Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive) { }
            public virtual void OnChildDrawOver(Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive) { }
        }

        public abstract class SimpleCallback : Callback
        {
            readonly int dragDirs;
            readonly int swipeDirs;

            protected SimpleCallback(int dragDirs, int swipeDirs)
            {
                this.dragDirs = dragDirs;
                this.swipeDirs = swipeDirs;
            }

            public virtual int GetSwipeDirs(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder) => swipeDirs;
            public virtual int GetDragDirs(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder) => dragDirs;
            public override int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder) =>
                MakeMovementFlags(GetDragDirs(recyclerView, viewHolder), GetSwipeDirs(recyclerView, viewHolder));
        }
    }
}

namespace AndroidX.RecyclerView.Widget.Helper
{
    public interface IItemTouchUIUtil : IJavaObject { }
}
