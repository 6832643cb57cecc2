/*
 * Shows a header followed by day rows in a RecyclerView. The data is a list of dictionaries that
 * map a day key to that day's posts. SetItems stores the list and caches how many entries the
 * first two dictionaries hold. ItemCount, GetItemViewType and OnBindViewHolder all work from those
 * cached counts, so data changes must go through SetItems. Each day row looks up its name in
 * ConfigSettings.Days by key and reports taps through postTapped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.App;
using Android.Media;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using RaltaBex.Droid.ViewHolders;
using RaltaBex.Store.Models.Posts;
using RecyclerView = AndroidX.RecyclerView.Widget.RecyclerView;
using Android.Util;

namespace RaltaBex.Droid.Adapters
{
    public class DayPrayerAdapter : RecyclerView.Adapter
    {
        Context Context;
        LayoutInflater LayoutInflater;

        Action<int> PostTapped;
        Action<Post> AddToBlessingsTapped;

        public Action MoreItems;

        /// <summary>
        /// Only the first two dictionaries are read. Any further entries in the list are ignored by
        /// both the counts and the binding.
        /// </summary>
        List<Dictionary<int, List<Post>>> Posts = new List<Dictionary<int, List<Post>>>();

        int FirstSectionCount;
        int SecondSectionCount;
        public DayPrayerAdapter(Context context, Action<int> postTapped = null)
        {
            Context = context;
            LayoutInflater = context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
            PostTapped = postTapped;
        }

        public void SetItems(List<Dictionary<int, List<Post>>> items)
        {
            Posts = items;
            // Both counts are reset first so that a shorter list does not keep a stale count. For
            // example, going from two dictionaries to one leaves SecondSectionCount at zero.
            FirstSectionCount = SecondSectionCount = 0;
            if (Posts.Count > 0)
            {
                FirstSectionCount = Posts.ElementAt(0).Count;
            }
            if (Posts.Count > 1)
            {
                SecondSectionCount = Posts.ElementAt(1).Count;
            }
            NotifyDataSetChanged();
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder.ItemViewType == (int)ViewTypes.NoResults)
            {
                var noItemsHolder = holder as TimeLineNoItemsViewHolder;
                noItemsHolder.SetData();
                return;
            }

            switch (holder.ItemViewType)
            {
                case (int)ViewTypes.SectionHeader:
                    var sectionHolder = holder as TimeLineSectionViewHolder;
                    sectionHolder.PostItem = new Post() { Title = "PLANNED" };
                    sectionHolder.SetData();
                    break;
                case (int)ViewTypes.PostBlock:
                    // Position 0 is the header, so rows are shifted by one. With sections of 3 and
                    // 2 entries, positions 1–3 map to first-section indexes 0–2, and positions 4–5
                    // map to second-section indexes 0–1 (4 - 3 - 1 = 0). Entries come in each
                    // dictionary's enumeration order. A position past both sections gets a default
                    // pair.
                    var item = position - 1 < FirstSectionCount ? Posts.ElementAt(0).ElementAt(position - 1) : (position - FirstSectionCount - 1 < SecondSectionCount ? Posts.ElementAt(1).ElementAt(position - FirstSectionCount - 1) : new KeyValuePair<int, List<Post>>());
                    var dayItem = holder as DayPrayerViewHolder;

                    // First throws if ConfigSettings.Days has no entry with the row's key. The
                    // label comes from the day's first post, or is empty if it has none. The last
                    // argument flags a day named "others", compared in lower case.
                    var day = ConfigSettings.Days.First(d => d.Key == item.Key);
                    dayItem.SetData(day.Key, "", day.Value, item.Value.FirstOrDefault()?.Label ?? "", day.Value.ToLower() == "others");
                    break;

            }
            // With 6 items this fires when position 2 is bound. It fires on every bind of that
            // position, so the listener can be called more than once.
            if (position == this.ItemCount - 4)
            {
                MoreItems?.Invoke();
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            switch (viewType)
            {
                case (int)ViewTypes.SectionHeader:
                    return getRecyclerSectionHeader(parent);
                case (int)ViewTypes.PostBlock:
                    return getRecyclerDefault(parent);
                default:
                    return getRecyclerNoItems(parent);
            }
        }
        RecyclerView.ViewHolder getRecyclerPrayer(ViewGroup parent)
        {
            var itemView = LayoutInflater.Inflate(Resource.Layout.prayer_item, parent, false);
            var holderContent = new PrayerItemViewHolder(itemView);

            holderContent.ItemView.Click += (a, b) =>
            {
            };
            holderContent.AddToBlessingsTapped = AddToBlessingsTapped;
            return holderContent;
        }

        RecyclerView.ViewHolder getRecyclerDefault(ViewGroup parent)
        {
            var itemView = LayoutInflater.Inflate(Resource.Layout.new_timeline_item, parent, false);
            var holderContent = new DayPrayerViewHolder(itemView);

            holderContent.ItemView.Click += (a, b) =>
            {
                // CurrentDay is read when the tap happens, not when the handler is attached. A
                // recycled holder therefore reports the day it was last bound to.
                PostTapped?.Invoke(holderContent.CurrentDay);
            };

            return holderContent;
        }
        RecyclerView.ViewHolder getRecyclerSectionHeader(ViewGroup parent)
        {
            var view = LayoutInflater.Inflate(Resource.Layout.timeline_section_item, parent, false);
            var holder = new TimeLineSectionViewHolder(view);

            return holder;
        }
        RecyclerView.ViewHolder getRecyclerNoItems(ViewGroup parent)
        {
            var view = LayoutInflater.Inflate(Resource.Layout.no_items, parent, false);
            var holder = new TimeLineNoItemsViewHolder(view);

            return holder;
        }

        public override int ItemCount
        {
            get
            {
                // The extra item is the header. A non-empty list whose dictionaries are all empty
                // shows only the header, while an empty list shows one no-results row.
                if (Posts.Count > 0)
                    return FirstSectionCount + SecondSectionCount + 1;
                else
                    return 1;
            }
        }

        public override int GetItemViewType(int position)
        {
            if (Posts.Count == 0)
            {
                return (int)ViewTypes.NoResults;
            }
            if (position == 0)
            {
                return (int)ViewTypes.SectionHeader;
            }

            return (int)ViewTypes.PostBlock;
        }
    }

}
