/*
 * Displays a list of (name, chapters) tuples in a RecyclerView, one bible_cell row each, and
 * reports a tapped row's tuple to an optional callback. SetItems replaces the list and redraws.
 * Binding copies the tuple at a position into the holder. The click handler created with each
 * holder reads that holder's current Item, so a recycled row reports whatever it was last bound
 * to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using RaltaBex.Droid.ViewHolders;
using RaltaBex.Store.Models.Posts;
namespace RaltaBex.Droid.Adapters
{
    public class BibleAdapter : RecyclerView.Adapter
    {
         Context Context;
        readonly LayoutInflater LayoutInflater;
        List<(string name, int chapters)> Books = new List<(string name, int chapters)>();
        /// <summary>
        /// May be null, in which case a tap does nothing.
        /// </summary>
        private Action<(string name, int chapters)> Selected;

        public BibleAdapter(Context context, Action<(string name, int chapters)> sel = null)
        {
            this.Context = context;
            LayoutInflater = context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
            Selected = sel;
        }

        /// <summary>
        /// The list must not be null, since ItemCount reads its Count on every layout pass.
        /// </summary>
        public void SetItems(List<(string name, int chapters)> items)
        {
            Books = items;
            NotifyDataSetChanged();
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var holderContent = holder as BibleViewHolder;
            var item = Books.ElementAt(position);
            holderContent.Item = item;
            holderContent.SetData();
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.Inflate(Resource.Layout.bible_cell, parent, false);
            var holderContent = new BibleViewHolder(itemView);
            holderContent.ItemView.Click += (object sender, System.EventArgs e) =>
            {
                if (holderContent.ItemView == null) { return; }
                Selected?.Invoke(holderContent.Item);
            };
            return holderContent;
        }

        public override int ItemCount => Books.Count;
    }
}
