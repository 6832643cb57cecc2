/*
 * Binds a full timeline post card: title, content, clickable hashtags, a book or sermon subtitle,
 * a horizontal strip of images and an audio section. The caller assigns PostItem and then calls
 * SetData. SetData rebuilds the tag and image views and resets every visibility and draft color,
 * because the holder is reused for other posts. Taps on the play button, a release on the seek bar
 * and a tap on the image strip that does not scroll are all forwarded to ItemView's click handler.
 * Audio durations are read on a background task and written back only while the holder still shows
 * the same post.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Hardware.Camera2;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Com.Lilarcor.Cheeseknife;
using RaltaBex.Droid.Enums;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Helpers;
using RaltaBex.Droid.Views;
using RaltaBex.Store.Models.Posts;
using Xamarin.Essentials;

namespace RaltaBex.Droid.ViewHolders
{
    public class TimeLineViewHolder : RecyclerView.ViewHolder
    {
        [InjectView(Resource.Id.BorderView)] public CardWithShadowView BorderView;
        [InjectView(Resource.Id.TitleTextView)] public TextView TitleTextView { get; set; }
        [InjectView(Resource.Id.TagsScrollView)]  public HorizontalScrollView TagsScrollView;
        [InjectView(Resource.Id.TagsLayout)] public LinearLayout TagsLayout;
        [InjectView(Resource.Id.BookChapterTextView)] public TextView BookChapterTextView { get; set; }
        [InjectView(Resource.Id.ImagesScrollView)] public HorizontalScrollView ImagesScrollView;
        [InjectView(Resource.Id.ImagesLayout)] public LinearLayout ImagesLayout;
        [InjectView(Resource.Id.DescriptionTextView)] public TextView DescriptionTextView{ get; set; }
        [InjectView(Resource.Id.TypeBtn)] public TextView TypeBtn { get; set; }
        /// <summary>
        /// TypeTapped receives the category matched from ConfigSettings, or null when none matches.
        /// TagTapped receives the raw tag text without its leading #.
        /// </summary>
        public Action<MenuItemObject> TypeTapped;
        public Action<string> TagTapped;

        [InjectView(Resource.Id.AudioSectionLayout)] public RelativeLayout AudioSectionLayout;
        [InjectView(Resource.Id.PlayBtn)] public ImageButton PlayBtn;
        [InjectView(Resource.Id.SeekBar)] public SeekBar SeekBar;
        [InjectView(Resource.Id.DurationTextView)] public TextView DurationTextView { get; set; }

        public Post PostItem;
        private AudioPlayerView AudioPlayerView;
        /// <summary>
        /// Set on a touch-down on the image strip and cleared by any move, so only a tap without
        /// dragging opens the post.
        /// </summary>
        private bool PerformOnClick;

        public TimeLineViewHolder(View itemView) : base(itemView)
        {
            Cheeseknife.Inject(this, itemView);

            TitleTextView.Typeface = FontHelper.GetPoppinsSemiBold(BaseActivity.Instance);
            DescriptionTextView.Typeface = FontHelper.GetSFTextRegular(BaseActivity.Instance);

            TypeBtn.SetTextColor(ColorHelper.GetMainColor());
            TypeBtn.Typeface = FontHelper.GetPoppinsSemiBold(BaseActivity.Instance);
            TypeBtn.SetBackgroundColor(ColorHelper.GetLightPinkColor());
            TypeBtn.Click += TypeBtnOnClick;

            PlayBtn.SetImageResource(Resource.Drawable.PlayBlueIcon);
            SeekBar.Touch += (sender, args) =>
            {
                // Only the finger-up event forwards a click to the row, so one press and release
                // on the seek bar opens the post once.
                if (args.Event.Action == MotionEventActions.Up)
                {
                    ItemView.CallOnClick();
                }               
            };
            
            PlayBtn.Click += (a, b) =>
            {
                ItemView.CallOnClick();
            };
        }

        private void TypeBtnOnClick(object sender, EventArgs e)
        {
            // Only the configured name is lower-cased before the exact comparison with
            // PostItem.Category. A match therefore needs the post's category stored in lower case,
            // and no match passes null to TypeTapped.
            var category = ConfigSettings.Categories.Find(c => c.Name.ToLower() == PostItem.Category);

            TypeTapped?.Invoke(category);
        }

        public void SetData()
        {
            // Tags are cleared before the null check, so a holder rebound with no post shows no
            // stale tags from its previous post.
            TagsLayout.RemoveAllViews();
            if (PostItem == null)
                return;

            // A null Tags list is treated as empty, which produces no tag views.
            foreach (var item in PostItem.Tags ?? new System.Collections.Generic.List<string>())
            {
                TextView tagTextView = new TextView(BaseActivity.Instance);
                tagTextView.LayoutParameters = new LinearLayout.LayoutParams(
                    ViewGroup.LayoutParams.WrapContent,
                    ViewGroup.LayoutParams.MatchParent);
                ((LinearLayout.LayoutParams)tagTextView.LayoutParameters).MarginEnd = AndroidHelper.pxFromDp(BaseActivity.Instance, 5);
                // Each tag becomes a 10sp bold TextView with a 5dp end margin. A tag "faith" is
                // shown as "#faith", and its click passes "faith" to TagTapped.
                tagTextView.Text = $"#{item}";
                tagTextView.SetTextColor(ColorHelper.GetTagsColor());
                tagTextView.SetBackgroundColor(Color.Transparent);
                tagTextView.Typeface = FontHelper.GetSFTextBold(BaseActivity.Instance);
                tagTextView.SetTextSize(Android.Util.ComplexUnitType.Sp, 10);
                tagTextView.Click += (a, b) =>
                {
                    // Each foreach iteration gets its own copy of item, so every tag's handler
                    // reports its own tag.
                    TagTapped?.Invoke(item);
                };
                TagsLayout.AddView(tagTextView);
            }
            TagsLayout.RequestLayout();

            // The image strip is rebuilt from scratch on every bind, just like the tags.
            ImagesLayout.RemoveAllViews();

            var hasImages = false;
            var hasAudio = false;
            // When Media is null both flags stay false, and the image and audio sections are
            // hidden further down.
            if (PostItem.Media != null)
            {
                foreach (var item in PostItem.Media)
                {
                    if (item.Type == Store.Enums.MediaType.Image)
                    {
                        hasImages = true;
                        // item.Id.Value requires every image media entry to carry an Id.
                        DeletableImageView imageView = new DeletableImageView(BaseActivity.Instance, item.Url, item.Id.Value, (toOpen) =>
                        {
                           
                        });
                        imageView.SetView((int)ImageViewType.Timeline);
                        
                        ImagesLayout.AddView(imageView);
                    }
                    else if (item.Type == Store.Enums.MediaType.Audio)
                    {
                        hasAudio = true;
                        // Captures the post bound at this moment, so the later main-thread
                        // callback can tell whether the holder was rebound in the meantime.
                        var post = PostItem;
                        // The download and the duration read run off the UI thread. The text is
                        // set back through MainThread because Android views may only be changed on
                        // the main thread.
                        Task.Run(async () =>
                        {
                            var outputFilePath = await MediaService.DownloadAudio(item.Url, item.Id.Value);

                            // Fallback in hours:minutes:seconds form, shown when the download
                            // returns no path.
                            var duration = "00:00:00";

                            if (!string.IsNullOrEmpty(outputFilePath))
                            {
                                duration = AndroidHelper.GetDuration(outputFilePath);
                            }

                            // The reference comparison skips the update when this reused holder
                            // now shows a different post. With several audio items, whichever task
                            // finishes last sets the text.
                            MainThread.BeginInvokeOnMainThread(() => { if (PostItem == post) DurationTextView.Text = duration; });
                        });

                    }
                }
            }

            TitleTextView.Text = PostItem.Title;
            DescriptionTextView.Text = PostItem.Content;

            // Removing the handler before adding it keeps exactly one subscription, however many
            // times SetData runs on this holder.
            ImagesScrollView.Touch -= ImagesScrollViewOnTouch;
            ImagesScrollView.Touch += ImagesScrollViewOnTouch;

            // Category must be non-null here. A dreams post whose Type is vision in any case shows
            // "VISIONS". For example, Category "Dreams" with Type "Vision" shows VISIONS, and with
            // Type null shows DREAMS.
            if (PostItem.Category.ToLower() == "dreams" && PostItem.Type != null && PostItem.Type.ToLower() == "vision")
                TypeBtn.Text = "visions".ToUpper();
            else
                TypeBtn.Text = PostItem.Category.ToUpper();

            if (PostItem.Category.ToLower() == "books")
            {
                BookChapterTextView.Visibility = ViewStates.Visible;
                // For example, a null Speaker and Chapter 3 give "Unknown - Chapter: 3".
                BookChapterTextView.Text = (PostItem.Speaker ?? "Unknown") + " - Chapter: " + PostItem.Chapter;
            }
            else if (PostItem.Category.ToLower() == "sermons")
            {
                BookChapterTextView.Visibility = ViewStates.Visible;
                // An empty Where gives "<speaker> - Location: -". A filled Where is shown as it
                // is, without a label.
                var where = Validator.NotEmpty(PostItem.Where) ? PostItem.Where : "Location: -";
                BookChapterTextView.Text = (PostItem.Speaker ?? "Unknown") + " - " + where;
            }
            else
            {
                BookChapterTextView.Visibility = ViewStates.Gone;
            }

            ImagesScrollView.Visibility = hasImages ? ViewStates.Visible : ViewStates.Gone;

            AudioSectionLayout.Visibility = hasAudio ? ViewStates.Visible : ViewStates.Gone;
            // The chained assignment gives the play button, the duration text and the seek bar the
            // same visibility as the audio section.
            PlayBtn.Visibility = DurationTextView.Visibility = SeekBar.Visibility = hasAudio ? ViewStates.Visible : ViewStates.Gone;
            TagsLayout.Visibility = ViewStates.Visible;

            if (PostItem.IsDraft)
            {
                BorderView.SetBackgroundColor(ColorHelper.GetLightGrayColor());
            }
            else
            {
                BorderView.SetBackgroundColor(Color.Transparent);
            }

            BookChapterTextView.SetTextColor(ColorHelper.GetDarkGrayColor());
            BookChapterTextView.Typeface = Typeface.DefaultFromStyle(TypefaceStyle.Italic);

            TypeBtn.Background = ColorHelper.GetBorder(PostItem.IsDraft ? ColorHelper.GetDarkGrayColor() : ColorHelper.GetPinkColor(), 1, PostItem.IsDraft ? ColorHelper.GetDarkGrayColor() : ColorHelper.GetPinkColor(), 13, BaseActivity.Instance);
            TypeBtn.SetTextColor(PostItem.IsDraft ? ColorHelper.GetBackgroundColor() : ColorHelper.GetMainColor());

            // 20dp is converted to pixels for the current screen density and applied to all four
            // sides.
            var padding = AndroidHelper.pxFromDp(BaseActivity.Instance, 20);
            BorderView.SetPadding(padding, padding, padding, padding);
        }

       

        /// <summary>
        /// Tells a tap on the image strip from a scroll by tracking Down, Move and Up events in
        /// PerformOnClick.
        /// </summary>
        private void ImagesScrollViewOnTouch(object sender, View.TouchEventArgs e)
        {
            // let the scroll view scroll as well.
            e.Handled = false;

            if (e.Event.Action == MotionEventActions.Down)
            {
                PerformOnClick = true;
            }

            if (e.Event.Action == MotionEventActions.Move)
            {
                PerformOnClick = false;
            }

            if (e.Event.Action == MotionEventActions.Up)
            {
                if (PerformOnClick)
                {
                    // The flag is reset before forwarding, so a later Up without a new Down does
                    // not click again.
                    PerformOnClick = false;
                    ItemView.CallOnClick();
                }
            }
        }
    }
}
