/*
 * An ItemTouchHelper callback that turns a swipe on a RecyclerView row into a delete request.
 * While a row is being swiped, it paints a red strip and a delete icon over the uncovered area.
 * When the swipe completes, it passes the row's adapter position to the caller's action. Dragging
 * to reorder is refused, and removing the item is left to that action.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using Java.Util;

namespace RaltaBex.Droid.Helpers
{
    public class SwipeToActionRecyclerView : ItemTouchHelper.SimpleCallback
    {
        Android.Views.View v;
        /// <summary>
        /// Receives the adapter position of each fully swiped row.
        /// </summary>
        readonly Action<int> ToDeleteItemPosition;
        readonly Context context;
        readonly Android.Graphics.Drawables.Drawable deleteIcon;
        int intrinsicWidth;
        readonly int intrinsicHeight;

        readonly Android.Graphics.Drawables.ColorDrawable background;

        Color backgroundColor;

        readonly Paint clearPaint;
        readonly Android.Widget.TextView deleteTv;

        public SwipeToActionRecyclerView(int dragDirs, int swipeDirs, Context context, Action<int> toDeleteItemPosition) : base(dragDirs, swipeDirs)
        {
            this.context = context;
            this.ToDeleteItemPosition = toDeleteItemPosition;


            deleteIcon = ContextCompat.GetDrawable(context, Resource.Drawable.delete_icon);

            // Icon width is fixed at 30 dp converted to pixels, while its height is the drawable's
            // own intrinsic height.
            intrinsicWidth = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 30, context.Resources.DisplayMetrics);
            intrinsicHeight = deleteIcon.IntrinsicHeight;

            background = new Android.Graphics.Drawables.ColorDrawable();
            backgroundColor = Color.ParseColor("#f44336");
            clearPaint = new Paint();

            // Clear mode makes the painted area fully transparent, erasing whatever was drawn
            // there before.
            clearPaint.SetXfermode(new PorterDuffXfermode(PorterDuff.Mode.Clear));

        }
        public override int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
        {
            return base.GetMovementFlags(recyclerView, viewHolder);
        }

        public override void OnChildDraw(Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive)
        {

            base.OnChildDraw(c, recyclerView, viewHolder, dX, dY, actionState, isCurrentlyActive);
        }

        public override bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target)
        {

            // Returning false rejects every drag move, so rows never change places.
            return false;
        }

        public override void OnChildDrawOver(Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive)
        {


            Android.Views.View itemView = viewHolder.ItemView;
            int iconMargin = 20;

            // dX is 0 with no active touch once a swipe has been cancelled and the row has settled
            // back.
            bool isCanceled = dX == 0f && !isCurrentlyActive;
            if (isCanceled)
            {
                // Erases the strip from Right + dX to Right; with dX at 0 that strip has no width.
                clearCanvas(c, itemView.Right + dX, itemView.Top, itemView.Right, itemView.Bottom);
                base.OnChildDrawOver(c, recyclerView, viewHolder, dX, dY, actionState, isCurrentlyActive);
                return;
            }

            background.Color = backgroundColor;

            // dX is negative for a leftward swipe, so the strip runs from the row's right edge
            // back by the distance swiped.
            background.SetBounds(itemView.Right + (int)dX, itemView.Top, itemView.Right, itemView.Bottom);
            background.Draw(c);

            // Example: with iconMargin 20, a 48 px intrinsic height and density 3 (width 90 px),
            // iconMarginVertical is -14. The icon then spans Right-166 to Right-76 horizontally
            // and Top+10 to Top+58 vertically. Its position does not depend on dX.
            int iconTop = itemView.Top + (iconMargin / 2);
            int iconMarginVertical = (iconMargin - intrinsicHeight) / 2;

            int iconLeft = itemView.Right - iconMarginVertical - intrinsicWidth * 2;
            int iconRight = itemView.Right - iconMarginVertical - intrinsicWidth;

            int iconBottom = iconTop + intrinsicHeight;

            deleteIcon.SetBounds(iconLeft, iconTop, iconRight, iconBottom);
            deleteIcon.Draw(c);

            base.OnChildDrawOver(c, recyclerView, viewHolder, dX, dY, actionState, isCurrentlyActive);
        }

        void clearCanvas(Canvas c, float left, float top, float right, float bottom)
        {
            c.DrawRect(left, top, right, bottom, clearPaint);
        }


        public override void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction)
        {
            // The action receives whatever AdapterPosition reports at the moment the swipe
            // completes.
            int swipedPosition = viewHolder.AdapterPosition;

            ToDeleteItemPosition?.Invoke(swipedPosition);
        }

        public override void ClearView(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
        {
            base.ClearView(recyclerView, viewHolder);
        }
    }
}
