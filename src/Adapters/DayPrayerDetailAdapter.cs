/*
 * Lists a day's prayer posts, mixing bold section headers with prayer_day_detail_cell rows, and
 * shows a single placeholder row when there are no posts. GetItemViewType picks the row kind from
 * each post's PostType, OnCreateViewHolder builds the matching holder, and OnBindViewHolder fills
 * it. Detail rows also receive the CurrentDay set by SetItems. Taps on detail rows pass the
 * holder's post to the optional callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using RaltaBex.Store.Models.Posts;
namespace RaltaBex.Droid.Adapters
{
    public class DayPrayerDetailAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// View type codes that must only differ from one another; OnCreateViewHolder sends any
        /// unknown code to the no-content holder.
        /// </summary>
        private const int SectionHeaderType = 2;
        private const int PrayerDetailType = 5;
        private const int NoContentType = 6;

         Context Context;
        readonly LayoutInflater LayoutInflater;
        /// <summary>
        /// Day number handed to every detail row at bind time; it stays 0 until SetItems is called.
        /// </summary>
        int CurrentDay;
        List<Post> Posts = new List<Post>();
        private Action<Post> userSelected;

        /// <summary>
        /// The initial list may be null or empty; the adapter then shows only the placeholder row.
        /// </summary>
        public DayPrayerDetailAdapter(Context context, List<Post> posts, Action<Post> sel = null)
        {
            this.Context = context;
            LayoutInflater = context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
            userSelected = sel;
            Posts = posts;
        }

        /// <summary>
        /// Sets the day before swapping the list and redrawing, so every rebound row sees the new
        /// day.
        /// </summary>
        public void SetItems(List<Post> items, int currentDay)
        {
            CurrentDay = currentDay;
            Posts = items;
            NotifyDataSetChanged();
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Checked before the switch because with no posts there is no element at this position
            // to read.
            if (holder.ItemViewType == NoContentType) { var holderNoContent = holder as ViewHolders.TimeLineNoItemsViewHolder; holderNoContent.SetData(); return; }
            switch (holder.ItemViewType)
            {
                case SectionHeaderType:
                    var headerHolder = holder as ViewHolders.TimeLineSectionViewHolder;
                    headerHolder.PostItem = Posts.ElementAt(position);
                    // Headers here get the bold font and color styling before SetData fills them.
                    headerHolder.SetToBoldFontAndColor();
                    headerHolder.SetData();
                    break;
                case PrayerDetailType:
                    var holderContent = holder as ViewHolders.DayPrayerDetailViewHolder;
                    holderContent.SetData(Posts.ElementAt(position), CurrentDay);
                    break;
            }
        }

        private RecyclerView.ViewHolder GetRecyclerDefault(ViewGroup parent)
        {
            var itemView = LayoutInflater.Inflate(Resource.Layout.prayer_day_detail_cell, parent, false);
            var holderContent = new ViewHolders.DayPrayerDetailViewHolder(itemView);
            holderContent.ItemView.Click += (object sender, System.EventArgs e) =>
            {
                if (holderContent.ItemView == null) { return; }
                userSelected?.Invoke(holderContent.postItem);
            };
            return holderContent;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            switch (viewType)
            {
                case SectionHeaderType:
                    return GetRecyclerSectionHeader(parent);
                case PrayerDetailType:
                    return GetRecyclerDefault(parent);
                default:
                    return GetRecyclerNoItems(parent);
            }
        }

        private RecyclerView.ViewHolder GetRecyclerNoItems(ViewGroup parent)
        {
            var itemView = LayoutInflater.Inflate(Resource.Layout.timeline_noitems, parent, false);
            var holderContent = new ViewHolders.TimeLineNoItemsViewHolder(itemView);
            return holderContent;
        }

        private RecyclerView.ViewHolder GetRecyclerSectionHeader(ViewGroup parent)
        {
            var itemView = LayoutInflater.Inflate(Resource.Layout.timeline_section_layout, parent, false);
            var holderContent = new ViewHolders.TimeLineSectionViewHolder(itemView);
            return holderContent;

        }

        public override int GetItemViewType(int position)
        {
            // With a null or empty list, ItemCount reports 1 and this maps that single position to
            // the placeholder. Otherwise Header posts become section headers and every other
            // PostType becomes a detail row.
            if (Posts == null || Posts?.Count == 0){ return NoContentType; }
            switch (Posts.ElementAt(position).PostType)
            {
                case PostType.Header:
                    return SectionHeaderType;
            }
            return PrayerDetailType;
        }

        public override int ItemCount => Posts == null || Posts.Count == 0 ? 1 : Posts.Count;
    }
}
