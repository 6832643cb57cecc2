/*
 * Binds a reminder-style post to a timeline card with a title, a reminder schedule line and a
 * category button. The caller assigns PostItem and then calls SetData. SetData restyles the card
 * for drafts on every bind because the holder is reused across posts. Tapping the category button
 * looks the category up by name in ConfigSettings and reports it through TypeTapped.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Com.Lilarcor.Cheeseknife;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Helpers;
using RaltaBex.Droid.Views;
using RaltaBex.Store.Models.Posts;
using Xamarin.Essentials;

namespace RaltaBex.Droid.ViewHolders
{
    public class PrayerTimeLineViewHolder : RecyclerView.ViewHolder
    {
        [InjectView(Resource.Id.BorderView)] public CardWithShadowView BorderView;
        [InjectView(Resource.Id.TitleTextView)] public TextView TitleTextView { get; set; }
        [InjectView(Resource.Id.DateTextView)] public TextView DateTextView { get; set; }
        [InjectView(Resource.Id.TypeBtn)] public TextView TypeBtn { get; set; }
        /// <summary>
        /// Raised from the category button with the matched category, or with null when no category
        /// name matches.
        /// </summary>
        public Action<MenuItemObject> TypeTapped;
        public Action<string> TagTapped;

        public Post PostItem;
        private Button SelectedMenuItem;

        public PrayerTimeLineViewHolder(View itemView) : base(itemView)
        {
            Cheeseknife.Inject(this, itemView);

            TitleTextView.Typeface = FontHelper.GetPoppinsSemiBold(BaseActivity.Instance);
            DateTextView.Typeface = FontHelper.GetSFTextSemiBold(BaseActivity.Instance);

            TypeBtn.SetTextColor(ColorHelper.GetMainColor());
            TypeBtn.SetBackgroundColor(ColorHelper.GetPinkColor());
            TypeBtn.Typeface = FontHelper.GetPoppinsSemiBold(BaseActivity.Instance);
            TypeBtn.Click += TypeBtn_Click;
        }

        public void SetData()
        {
            if (PostItem == null)
                return;

            TitleTextView.Text = PostItem.Title;

            // A RemindEvery of -2 shows "-". Any other value reads NextReminder.Value, so that
            // value must be present, and gives text like "<GetRemindEvery text> at 07:30" in
            // 24-hour time.
            DateTextView.Text = PostItem.RemindEvery != -2 ? $"{PostItem.GetRemindEvery()} at {PostItem.NextReminder.Value:HH:mm}" : "-";

            TypeBtn.Text = PostItem.Category.ToUpper();

            // Both branches set the background, so a reused holder never keeps the draft gray of a
            // previous post.
            if (PostItem.IsDraft)
            {
                BorderView.SetBackgroundColor(ColorHelper.GetLightGrayColor());
            }
            else
            {
                BorderView.SetBackgroundColor(Color.Transparent);
            }
            TypeBtn.Background = ColorHelper.GetBorder(PostItem.IsDraft ? ColorHelper.GetDarkGrayColor() : ColorHelper.GetPinkColor(), 1, PostItem.IsDraft ? ColorHelper.GetDarkGrayColor() : ColorHelper.GetPinkColor(), 13, BaseActivity.Instance);
            TypeBtn.SetTextColor(PostItem.IsDraft ? ColorHelper.GetBackgroundColor() : ColorHelper.GetMainColor());

            var padding = AndroidHelper.pxFromDp(BaseActivity.Instance, 20);
            BorderView.SetPadding(padding, padding, padding, padding);
        }
        
        private void TypeBtn_Click(object sender, EventArgs e)
        {
            // The match ignores case in the current culture, so a post category "sermons" finds a
            // category named "Sermons". Find yields null when nothing matches.
            var category = ConfigSettings.Categories.Find(c => string.Equals(c.Name, PostItem.Category, StringComparison.CurrentCultureIgnoreCase));

            TypeTapped?.Invoke(category);
        }
    }
}
