/*
 * Binds a list of strings to RecyclerView rows. The first row shows an editable title field
 * instead of text, and every other row shows its string. Row taps pass the bound string to the
 * tapped callback.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using RaltaBex.Droid.Helpers;
using RaltaBex.Droid.ViewHolders;
using RecyclerView = AndroidX.RecyclerView.Widget.RecyclerView;


namespace RaltaBex.Droid.Adapters
{
    public class LabelCategoryAdapter : RecyclerView.Adapter
    {

        SwipeToActionRecyclerView swipeToDeleteCallback;
        List<string> items;
        Activity context;
        LayoutInflater layoutInflater;
        private Action<string> Tapped;
        public LabelCategoryAdapter(Activity context, List<string> items, Action<string> tapped)
        {
            this.context = context;
            this.items = items;
            Tapped = tapped;
            layoutInflater = (LayoutInflater)context.GetSystemService(Android.Content.Context.LayoutInflaterService);
        }

        public void SetItems(List<string> items)
        {
            this.items = items;
            NotifyDataSetChanged();
        }
        public override int ItemCount
        {
            get
            {
                return items.Count;
            }
        }

        /// <summary>
        /// Ids are plain positions, so they change whenever SetItems replaces the list.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var Holder = holder as LabelCategoryViewHolder;
            Holder.Item = items[position];
            // Row 0 swaps which view is visible. Both branches set both visibilities because a
            // recycled holder may still carry the other branch's state.
            if (position == 0)
            {
                Holder.EditTitleTextView.Visibility = ViewStates.Visible;
                Holder.TitleTextView.Visibility = ViewStates.Gone;
            }
            else
            {
                Holder.TitleTextView.Text = Holder.Item;
                Holder.EditTitleTextView.Visibility = ViewStates.Gone;
                Holder.TitleTextView.Visibility = ViewStates.Visible;
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = layoutInflater.Inflate(Resource.Layout.login_category, parent, false);
            var holderContent = new LabelCategoryViewHolder(itemView);
            holderContent.TitleTextView.SetTextColor(Color.Black);
            // The handler is attached once per holder and reads Item at tap time, so it reports
            // the string the holder was last bound to. Before the first bind it does nothing.
            holderContent.ItemView.Click += (a, b) =>
            {
                if (holderContent.Item == null) return;
                Tapped?.Invoke(holderContent.Item);
            };
            return holderContent;
        }



    }

}
