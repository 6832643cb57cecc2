/*
 * Shows search results as a RecyclerView list that starts with a fixed header row followed by one
 * row per post. GetItemViewType lays each post out as a section header, prayer cell or default
 * timeline cell. OnCreateViewHolder inflates the matching layout, and OnBindViewHolder gives the
 * holder its post. Taps on prayer and default cells send the post to PostTapped, and those holders
 * are also handed the tag and type callbacks.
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
    public class SearchAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Row kind codes returned by GetItemViewType; HeaderType marks only position 0.
        /// </summary>
        private const int HeaderType = 1;
        private const int SectionHeaderType = 2;
        private const int PrayerType = 3;
        private const int PostItemType = 4;

         Context Context;
        LayoutInflater LayoutInflater;
        Action<Post> PostTapped;
        Action<string> TagTapped;
        Action<MenuItemObject> TypeTapped;
        /// <summary>
        /// Results without the leading header, so list position p shows Posts[p - 1].
        /// </summary>
        List<Post> Posts = new List<Post>();

        public SearchAdapter(Context context, Action<Post> postTapped, Action<string> tagTapped, Action<MenuItemObject> typeTapped)
        {
            this.Context = context;
            this.LayoutInflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            PostTapped = postTapped;
            TagTapped = tagTapped;
            TypeTapped = typeTapped;
        }

        /// <summary>
        /// Replaces the results and redraws; the list must not be null, since ItemCount reads its
        /// Count.
        /// </summary>
        public void SetItems(List<Post> items)
        {
            Posts = items;
            NotifyDataSetChanged();
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Position 0 is the header, which takes no data, and returning here keeps the shift
            // below from reading index -1.
            if (position == 0) { return; }

            // Example: with three posts ItemCount is 4, and position 3 binds Posts[2].
            var post = Posts.ElementAt(position - 1);
            switch (holder.ItemViewType)
            {
                case HeaderType:
                    break;
                case SectionHeaderType:
                    var headerHolder = holder as ViewHolders.TimeLineSectionViewHolder;
                    headerHolder.PostItem = post;
                    headerHolder.SetData();
                    break;
                case PrayerType:
                    var prayerHolder = holder as ViewHolders.PrayerTimeLineViewHolder;
                    prayerHolder.PostItem = post;
                    prayerHolder.SetData();
                    break;
                case PostItemType:
                    var contentHolder = holder as ViewHolders.TimeLineViewHolder;
                    contentHolder.PostItem = post;
                    contentHolder.SetData();
                    break;
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            switch (viewType)
            {
                case HeaderType:
                    return GetRecyclerHeader(parent);
                case SectionHeaderType:
                    return GetRecyclerSectionHeader(parent);
                case PrayerType:
                    return GetRecyclerPrayer(parent);
                // PostItemType and any other code get the default timeline cell.
                default:
                    return GetRecyclerDefault(parent);
            }
        }

        private RecyclerView.ViewHolder GetRecyclerHeader(ViewGroup parent)
        {
            var itemView = LayoutInflater.Inflate(Resource.Layout.search_timeline_header_layout, parent, false);
            var holderContent = new ViewHolders.SearchHeaderViewHolder(itemView);
            return holderContent;

        }

        private RecyclerView.ViewHolder GetRecyclerSectionHeader(ViewGroup parent)
        {
            var itemView = LayoutInflater.Inflate(Resource.Layout.timeline_section_layout, parent, false);
            var holderContent = new ViewHolders.TimeLineSectionViewHolder(itemView);
            return holderContent;
        }
        private RecyclerView.ViewHolder GetRecyclerPrayer(ViewGroup parent)
        {
            var itemView = LayoutInflater.Inflate(Resource.Layout.prayer_timeline_cell, parent, false);
            var holderContent = new ViewHolders.PrayerTimeLineViewHolder(itemView);
            holderContent.ItemView.Click += (object sender, System.EventArgs e) =>
            {
                // A holder that has never been bound has no post, so the tap is ignored.
                if (holderContent.PostItem == null) { return; }
                PostTapped?.Invoke(holderContent.PostItem);
            };
            // Prayer and default cells get the tag and type callbacks; section headers and the
            // search header get none.
            holderContent.TypeTapped = TypeTapped;
            holderContent.TagTapped = TagTapped;
            return holderContent;
        }
        private RecyclerView.ViewHolder GetRecyclerDefault(ViewGroup parent)
        {
            var itemView = LayoutInflater.Inflate(Resource.Layout.default_timeline_cell, parent, false);
            var holderContent = new ViewHolders.TimeLineViewHolder(itemView);
            holderContent.ItemView.Click += (object sender, System.EventArgs e) =>
            {
                if (holderContent.PostItem == null) { return; }
                PostTapped?.Invoke(holderContent.PostItem);
            };
            holderContent.TypeTapped = TypeTapped;
            holderContent.TagTapped = TagTapped;
            return holderContent;
        }

        /// <summary>
        /// One more than the post count for the header, so an empty result still shows the header
        /// row.
        /// </summary>
        public override int ItemCount => Posts.Count + 1;
        public override int GetItemViewType(int position)
        {
            // Return header
                if (position == 0) { return HeaderType; }
                
                var post = Posts.ElementAt(position - 1);

                // Header posts become section headers. A Post whose Category equals "prayer"
                // exactly (ordinal, case-sensitive) becomes a prayer cell. Every other case,
                // including the other PostType values, falls through to the default cell.
                switch (post.PostType)
                {
                    case PostType.Header:
                        return SectionHeaderType;
                    case PostType.Post:
                        if (post.Category == "prayer") { return PrayerType; }
                        break;
                }

            return PostItemType;
        }
    }
}
