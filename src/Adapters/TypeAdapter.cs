/*
 * Shows a flat list of posts, choosing a row layout per post. Headers get a section row, posts in
 * the "prayer" category get a compact prayer row, and all others get the full timeline row.
 * GetItemViewType picks the type, and OnCreateViewHolder builds the matching holder and wires its
 * callbacks. OnBindViewHolder then gives the holder the post at that position. An empty list shows
 * one no-results row. MoreItems is raised near the end of the list so the owner can load more.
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
    public class TypeAdapter : RecyclerView.Adapter
    {
        Context Context;
        LayoutInflater LayoutInflater;

        Action<Post> PostTapped;
        Action<string> TagTapped;
        Action<MenuItemObject> TypeTapped;
        Action<Post> AddToBlessingsTapped;

        public Action MoreItems;

        /// <summary>
        /// SetItems replaces this reference, and every count and lookup reads it at the time of the
        /// call.
        /// </summary>
        List<Post> Posts = new List<Post>();
        public TypeAdapter(Context context, Action<Post> postTapped, Action<string> tagTapped, Action<MenuItemObject> typeTapped, Action<Post> addToBlessingsTapped = null)
        {
            Context = context;
            LayoutInflater = context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
            PostTapped = postTapped;
            TagTapped = tagTapped;
            TypeTapped = typeTapped;
            AddToBlessingsTapped = addToBlessingsTapped;
        }

        public void SetItems(List<Post> items)
        {
            Posts = items;
            NotifyDataSetChanged();
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The no-results row is handled before the list lookup, because in that state Posts is
            // empty and position 0 has no post.
            if (holder.ItemViewType == (int)ViewTypes.NoResults)
            {
                var noItemsHolder = holder as TimeLineNoItemsViewHolder;
                noItemsHolder.SetData();
                return;
            }

            // Positions index Posts directly, since this adapter adds no header offset; headers
            // are posts of their own.
            var item = Posts.ElementAt(position);

            switch (holder.ItemViewType)
            {
                case (int)ViewTypes.SectionHeader:
                    var sectionHolder = holder as TimeLineSectionViewHolder;
                    sectionHolder.PostItem = item;
                    sectionHolder.SetData();
                    break;
                case (int)ViewTypes.SimplePostBlock:
                    var prayerItem = holder as PrayerItemViewHolder;
                    prayerItem.PostItem = item;
                    prayerItem.SetData();
                    break;
                case (int)ViewTypes.PostBlock:
                    var postHolder = holder as TimeLineViewHolder;
                    postHolder.PostItem = item;
                    postHolder.SetData();
                    break;
            }
            // Fires when the fourth-to-last post binds, e.g. position 16 of 20. With fewer than
            // four posts the target is negative and never matches. Rebinding the same position
            // raises it again.
            if (position == this.Posts.Count - 4)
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
                case (int)ViewTypes.SimplePostBlock:
                    return getRecyclerPrayer(parent);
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
                // A tap before the holder is bound carries no post and is dropped. After binding,
                // the handler sends the post the holder was last bound to.
                if (holderContent.PostItem == null) return;
                PostTapped?.Invoke(holderContent.PostItem);
            };
            holderContent.AddToBlessingsTapped = AddToBlessingsTapped;
            return holderContent;
        }

        RecyclerView.ViewHolder getRecyclerDefault(ViewGroup parent)
        {
            var itemView = LayoutInflater.Inflate(Resource.Layout.new_timeline_item, parent, false);
            var holderContent = new TimeLineViewHolder(itemView);

            holderContent.ItemView.Click += (a, b) =>
            {
                if (holderContent.PostItem == null) return;
                PostTapped?.Invoke(holderContent.PostItem);
            };
            // The tag and type callbacks are handed to the holder, which raises them itself; the
            // adapter never calls them.
            holderContent.TagTapped = TagTapped;
            holderContent.TypeTapped = TypeTapped;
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
                // The single item shown when the list is empty is the no-results row chosen by
                // GetItemViewType.
                if (Posts.Count > 0)
                    return Posts.Count;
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
            var item = Posts.ElementAt(position);
            switch (item.PostType)
            {
                case PostType.Header:
                    return (int)ViewTypes.SectionHeader;
                case PostType.Post:
                    {
                        // Category is matched exactly, so "Prayer" with a capital falls through to
                        // the full timeline row. Any PostType other than Header or Post does the
                        // same.
                        switch (item.Category)
                        {
                            case "prayer":
                                return (int)ViewTypes.SimplePostBlock;
                        }
                        break;
                    }
            }
            return (int)ViewTypes.PostBlock;
        }
    }

}
