/*
 * Recycler card for one post. The constructor sets fonts, colors and the add button's click
 * handler once. SetData fills the title, reminder line and content from PostItem and restyles the
 * card and button for drafts. Tapping the add button passes the current PostItem to
 * AddToBlessingsTapped.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Helpers;
using RaltaBex.Droid.Views;
using RaltaBex.Store.Models.Posts;
using System;

namespace RaltaBex.Droid.ViewHolders
{
    public class PrayerItemViewHolder : RecyclerView.ViewHolder
    {
        #region View
        [Com.Lilarcor.Cheeseknife.InjectView(Resource.Id.PrayerTitleTv)] public TextView TitleTextView { get; set; }
        [Com.Lilarcor.Cheeseknife.InjectView(Resource.Id.repeatTextView)] public TextView RepeatTextView { get; set; }
        [Com.Lilarcor.Cheeseknife.InjectView(Resource.Id.prayerDetailsTextView)] public TextView DetailsTextView { get; set; }
        [Com.Lilarcor.Cheeseknife.InjectView(Resource.Id.repeatImageView)] public ImageView RepeatImageView { get; set; }
        [Com.Lilarcor.Cheeseknife.InjectView(Resource.Id.addBtn)] public TextView AddBtn { get; set; }
        [Com.Lilarcor.Cheeseknife.InjectView(Resource.Id.borderView)] public CardWithShadowView BorderView;
        #endregion

        #region Variables
        public Action<MenuItemObject> TypeTapped;
        public Action<Post> AddToBlessingsTapped;
        public Post PostItem;
        private Button SelectedMenuItem;
        #endregion

        public PrayerItemViewHolder(View itemView) : base(itemView)
        {
            Com.Lilarcor.Cheeseknife.Cheeseknife.Inject(this, itemView);

            TitleTextView.Typeface = FontHelper.GetPoppinsSemiBold(BaseActivity.Instance);
            RepeatTextView.Typeface = FontHelper.GetSFTextRegular(BaseActivity.Instance);
            RepeatTextView.Text = "";

            DetailsTextView.Typeface = FontHelper.GetSFTextRegular(BaseActivity.Instance);
            AddBtn.SetTextColor(ColorHelper.GetMainColor());
            AddBtn.SetBackgroundColor(ColorHelper.GetLightPinkColor());
            AddBtn.Typeface = FontHelper.GetPoppinsSemiBold(BaseActivity.Instance);
            // Subscribed in the constructor, which runs once per holder, so rebinding adds no
            // handlers. The handler reads PostItem at tap time, so it always follows the latest
            // bind.
            AddBtn.Click += AddBtn_Click;
        }

        #region Events
        private void AddBtn_Click(object sender, EventArgs e)
        {
            // With no listener assigned, the tap does nothing.
            AddToBlessingsTapped?.Invoke(PostItem);
        }

        #endregion

        public void SetData()
        {
            if (PostItem == null)
                return;

            TitleTextView.Text = PostItem.Title;

            // A RemindEvery of -2 hides the repeat text and icon even when a next reminder exists.
            // Otherwise the text is GetRemindEvery() followed by the 24-hour time, so a reminder
            // at 14:05 gives "... at 14:05".
            if (PostItem.NextReminder != null)
            {
                RepeatTextView.Text = PostItem.RemindEvery != -2 ? $"{PostItem.GetRemindEvery()} at {PostItem.NextReminder.Value.ToString("HH:mm")}" : "";
                RepeatImageView.Visibility = PostItem.RemindEvery != -2 ? ViewStates.Visible : ViewStates.Gone;
            }
            else
            {
                RepeatTextView.Text = "";
                RepeatImageView.Visibility = ViewStates.Gone;
            }

            DetailsTextView.Text = PostItem.Content;

            if (PostItem.IsDraft)
            {
                BorderView.SetBackgroundColor(ColorHelper.GetLightGrayColor());
            }
            else
            {
                BorderView.SetBackgroundColor(Color.Transparent);
            }

            // 20 dp is converted to pixels for this screen's density and reapplied on every bind.
            var padding = AndroidHelper.pxFromDp(BaseActivity.Instance, 20);
            BorderView.SetPadding(padding, padding, padding, padding);


            // This replaces the background color set in the constructor. Drafts pass dark gray for
            // both colors given to GetBorder and other posts pass pink, and the text color
            // switches to match.
            AddBtn.Background = ColorHelper.GetBorder(PostItem.IsDraft ? ColorHelper.GetDarkGrayColor() : ColorHelper.GetPinkColor(), 1, PostItem.IsDraft ? ColorHelper.GetDarkGrayColor() : ColorHelper.GetPinkColor(), 13, BaseActivity.Instance);
            AddBtn.SetTextColor(PostItem.IsDraft ? ColorHelper.GetBackgroundColor() : ColorHelper.GetMainColor());
        }
    }
}
