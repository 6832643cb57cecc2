/*
 * Shows one prayer post: a swipeable pager of its media with dot indicators, its title and body
 * text, an options sheet, and a button that moves the post to the "blessing" category.
 * OnCreateView injects the views and fills the text. OnViewCreated wires the button, builds the
 * media pages and tints the toolbar. Share, edit, delete and save all go through injected
 * services. After a delete or a save, ShouldUpdateList lets the list screen that opened this
 * fragment reload.
 */
using AndroidX.ViewPager.Widget;
using Android.Views;
using Com.Lilarcor.Cheeseknife;
using Android.Widget;
using System.Collections.Generic;
using Android.OS;
using System;
using RaltaBex.Store.Models;
using RaltaBex.Store.Enums;
using RaltaBex.Store.Models.Posts;
using RaltaBex.Interfaces.Services;
using RaltaBex.Droid.Dialogs;
using RaltaBex.Droid.Helpers;
using Android.Graphics;
using AndroidApp = Android.App.Application;
using Android.Content;
using Android.Graphics.Drawables;
using Xamarin.Essentials;
using System.Threading.Tasks;
using System.IO;
using RaltaBex.Interfaces.ApiEndpoints;
using RaltaBex.Droid.Views;
using RaltaBex.Droid.Fragments.ViewPager;
using RaltaBex.Droid.Fragments.Base;
using Android.Graphics.Fonts;

namespace RaltaBex.Droid.Fragments.Prayer
{
    public class DayPrayerItemDetailsFragment : BaseFragment
    {
        [InjectView(Resource.Id.viewPager)] public CustomViewPager viewPager;
        [InjectView(Resource.Id.indicator_container)] public LinearLayout indicator_container;

        [InjectView(Resource.Id.daily_prayer_tv)]
        public TextView ContentTV;

        [InjectView(Resource.Id.list_button_text)]
        public TextView TitleTextView;

        [InjectView(Resource.Id.move_to_blessing)]
        public Button MoveToBlessingBtn;

        /// <summary>
        /// One (media id, standard image URL) pair per image, in display order; the full-screen
        /// viewer receives the whole list plus the tapped image's index in it.
        /// </summary>
        List<ValueTuple<int, string>> imageUrls;

        /// <summary>
        /// Page selected when the pager is built; nothing in this class assigns it, so the pager
        /// starts at page 0.
        /// </summary>
        int currentPage;

        /// <summary>
        /// Views handed to MediaPagerAdapter, one per media item, or a single placeholder when the
        /// post has no media.
        /// </summary>
        List<View> pages = new List<View>();

        Store.Models.Posts.Post Prayer;
        IPostService Service;

        /// <summary>
        /// Set by the opening list screen; invoked after a successful delete and after every save
        /// attempt.
        /// </summary>
        public System.Action ShouldUpdateList;
        AudioPlayerView AudioPlayerView;
        bool hasImages = false;
        bool hasAudio = false;

        /// <summary>
        /// Lets createIndicator mark only the first dot it creates as active.
        /// </summary>
        bool isFirstIndicator = true;

        public DayPrayerItemDetailsFragment(Store.Models.Posts.Post post)
        {
            Prayer = post;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View root = inflater.Inflate(Resource.Layout.view_daily_prayer_details, container, false);
            // A clickable root consumes taps, so they do not fall through to the screen shown
            // underneath this fragment.
            root.Clickable = true;

            Cheeseknife.Inject(this, root);

            ToggleBack(true);
            SetTitle("");
            ShowRightBtn("options", RightBtnTapped, null, true);
            setContents();
            setColorsAndFonts();

            return root;
        }

        private void RightBtnTapped(object sender, EventArgs e)
        {
            BottomSheetDialog bottomSheet = new BottomSheetDialog(BaseActivity.Instance);

            // Each media item is downloaded through the media endpoint and copied into the cache
            // directory under a sanitised file name. The title and content are written to a .txt
            // file, and everything is offered as one multi-file share.
            bottomSheet.AddButton("Share", async (a, b) =>
            {
                try
                {
                    string fullText = Prayer.Title + "\n\n"
                             + Prayer.Content;
                    List<ShareFile> files = new List<ShareFile>();
                    foreach (MediaItem media in Prayer.Media)
                    {
                        var result = await DI.Container.GetInstance<IMediaEndpoint>().DownloadFile((int)media.Id, media.Type == MediaType.Image ? "image" : "audio", ImageResizerHelper.RemoveSpecialCharacters(media.Type == MediaType.Image ? media.Conversions.Standard : media.Url));
                        // An empty download path skips that item; the share still goes ahead with
                        // the remaining files and the text file.
                        if (!String.IsNullOrEmpty(result))
                        {
                            var bytes = await File.ReadAllBytesAsync(result);

                            string file = System.IO.Path.Combine(FileSystem.CacheDirectory, ImageResizerHelper.RemoveSpecialCharacters(media.Type == MediaType.Image ? media.Conversions.Standard : media.Url));
                            await File.WriteAllBytesAsync(file, bytes);

                            files.Add(new ShareFile(file));
                        }
                    }

                    string titleFile = System.IO.Path.Combine(FileSystem.CacheDirectory, ImageResizerHelper.RemoveSpecialCharacters(Prayer.Title) + ".txt");
                    await File.WriteAllTextAsync(titleFile, fullText);
                    files.Add(new ShareFile(titleFile));

                    await Xamarin.Essentials.Share.RequestAsync(new ShareMultipleFilesRequest
                    {
                        Title = "Share",
                        Files = files
                    });

                }
                catch (Android.Content.ActivityNotFoundException)
                {
                    // ActivityNotFoundException means no installed app can take the share, so a
                    // toast is shown instead of the generic error handling.
                    var toast = Toast.MakeText(BaseActivity.Instance.ApplicationContext, "No App Available", ToastLength.Long);
                    toast?.Show();
                }
                catch (Exception ex)
                {
                    ShowErrorOfType(ex);
                }
            }, ColorHelper.GetTextColor());

            bottomSheet.AddButton("Edit", (a, b) =>
            {
                MutateDayPrayerFragment p = new MutateDayPrayerFragment(Prayer);
                // After the edit screen saves, the post is fetched again by id and the text and
                // styling are reapplied on the UI thread. The media pager is not rebuilt.
                p.PostEdited = async (post) =>
                {
                    try
                    {
                        IsLoading = true;
                        Prayer = await DI.Container.GetInstance<IPostService>().GetItem((int)post.Id, true);
                    }
                    catch (Exception ex)
                    {
                        ShowErrorOfType(ex);
                    }
                    finally
                    {
                        RunOnUiThread(() =>
                        {
                            setContents();
                            setColorsAndFonts();
                        });
                        IsLoading = false;
                    }
                };
                BaseActivity.Instance.ShowFragment(p);
            }, ColorHelper.GetTextColor());

            bottomSheet.AddButton("Delete this post", (a, b) =>
            {
                // A confirmation dialog shows the post's title and content; only its delete button
                // calls DeletePost, and cancel does nothing.
                AlertHelperClass.ShowCustomView(Prayer.Title, Prayer.Content, "Cancel", delegate { }, "Delete this post", (s, e3) =>
                {
                    DeletePost(Prayer);
                });
            }, ColorHelper.GetMainColor());

            bottomSheet.Show();
        }

        /// <summary>
        /// Deletes the single post by id. A false service result is converted into an exception so
        /// it shares the error path. On success the list is notified and this screen closes. The
        /// loading flag is cleared in finally on every outcome.
        /// </summary>
        private async Task<bool> DeletePost(Store.Models.Posts.Post post)
        {
            RunOnUiThread(() =>
            {
                IsLoading = true;
            });

            try
            {
                var isSuccess = await DI.Container.GetInstance<IPostService>().DeleteItem((int)post.Id);
                if (!isSuccess)
                    throw new Exception("APIError");

                ShouldUpdateList?.Invoke();
                RunOnUiThread(() =>
                {
                    BaseActivity.Instance.HideFragment(this, true);
                });

                return isSuccess;
            }
            catch (Exception ex)
            {
                ShowErrorOfType(ex);
                return false;
            }
            finally
            {
                RunOnUiThread(() =>
                {
                    IsLoading = false;
                });
            }
        }

        /// <summary>
        /// Each dot is 10 dp square with half that size as left and right margin; for a 10 px size
        /// the margins are 5 px, so neighbouring dots sit 10 px apart.
        /// </summary>
        private ImageView createIndicator()
        {
            ImageView indicator = new ImageView(BaseActivity.Instance);
            var size = AndroidHelper.pxFromDp(BaseActivity.Instance, 10);
            LinearLayout.LayoutParams lp = new LinearLayout.LayoutParams(size, size);
            lp.SetMargins(size / 2, 0, size / 2, 0);
            indicator.LayoutParameters = lp;

            if (isFirstIndicator)
            {
                indicator.SetBackgroundResource(Resource.Drawable.active_dot);
                isFirstIndicator = false;
            }
            else
            {
                indicator.SetBackgroundResource(Resource.Drawable.inactive_dot);
            }

            return indicator;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // Removing the handler before adding it keeps a single subscription if OnViewCreated
            // runs again for the same injected button.
            MoveToBlessingBtn.Click -= MoveToBlessingBtn_Click;
            MoveToBlessingBtn.Click += MoveToBlessingBtn_Click;

            SetMedia();

            var backLayoutTransparent = view.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.detail_back_toolbar);
            // Alpha 100 of 255 gives a translucent black bar over the media; the back button,
            // right button and back text are tinted with the background colour to stand out
            // against it.
            backLayoutTransparent.SetBackgroundColor(Color.Argb(100, Color.Black.R, Color.Black.G, Color.Black.B));

            BackBtn.SetColorFilter(ColorHelper.GetBackgroundColor(), PorterDuff.Mode.SrcAtop);
            RightBtnImage.SetColorFilter(ColorHelper.GetBackgroundColor(), PorterDuff.Mode.SrcAtop);
            BackBtnText.SetTextColor(ColorHelper.GetBackgroundColor());
        }

        /// <summary>
        /// Builds one pager page and one indicator dot per media item. Images become tappable
        /// full-screen previews. Every other media type becomes an audio player docked to the
        /// bottom of a dark panel.
        /// </summary>
        private async void SetMedia()
        {
            imageUrls = new List<(int, string)>();

            foreach (var media in Prayer.Media)
            {
                if (media.Type == MediaType.Image)
                {
                    ImageView image = new ImageView(BaseActivity.Instance);
                    image.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                    image.SetScaleType(ImageView.ScaleType.CenterCrop);
                    ImageResizerHelper.SetImage(BaseActivity.Instance, (int)media.Id, media.Conversions.Standard, image);
                    imageUrls.Add(((int)media.Id, media.Conversions.Standard));
                    image.Click += (object sender, EventArgs args) =>
                    {
                        // The index is found by value, so it points at the first pair equal to
                        // this image's id and URL.
                        FullScreenImagePagerFragment fragment = FullScreenImagePagerFragment.Create(imageUrls, imageUrls.IndexOf(((int)media.Id, media.Conversions.Standard)));
                        ShowFragment(fragment);
                    };
                    pages.Add(image);
                }
                else
                {
                    RelativeLayout rl = new RelativeLayout(BaseActivity.Instance);
                    ViewGroup.LayoutParams rlLayoutParam = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                    rl.LayoutParameters = rlLayoutParam;

                    LinearLayout linLay = new LinearLayout(BaseActivity.Instance);
                    RelativeLayout.LayoutParams linLayLayoutParam = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                    linLayLayoutParam.AddRule(LayoutRules.AlignParentBottom);

                    linLay.LayoutParameters = linLayLayoutParam;
                    rl.AddView(linLay);

                    AudioPlayerView audioPlayerView = new AudioPlayerView(BaseActivity.Instance, (int)media.Id, media.Url);
                    rl.SetBackgroundResource(Resource.Drawable.gray_1F1F1F_leva);
                    audioPlayerView.SetView(true, false);
                    linLay.AddView(audioPlayerView);

                    pages.Add(rl);
                }

                var indicator = createIndicator();
                indicator_container.AddView(indicator);
            }

            // With no media, one placeholder image page is shown and no dots are added.
            if (Prayer.Media.Count == 0)
            {
                ImageView image = new ImageView(BaseActivity.Instance);
                image.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                image.SetScaleType(ImageView.ScaleType.CenterCrop);
                image.SetImageResource(Resource.Drawable.waves_gif);
                
                pages.Add(image);
            }

            if (Prayer.Media != null && Prayer.Media.Count > 0)
            {
                // Marks the first dot active, which createIndicator already did on a first build.
                indicator_container.GetChildAt(0).SetBackgroundResource(Resource.Drawable.active_dot);
            }

            viewPager.Adapter = new MediaPagerAdapter(pages);

            // On each page change every dot is reset to inactive and the dot at the new position
            // is activated; dots and pages share the same order.
            viewPager.PageSelected += (object sender, AndroidX.ViewPager.Widget.ViewPager.PageSelectedEventArgs e) =>
            {


                for (int index = 0; index < indicator_container.ChildCount; index++)
                {
                    indicator_container.GetChildAt(index).SetBackgroundResource(Resource.Drawable.inactive_dot);
                }
                var indicator = indicator_container.GetChildAt(e.Position);
                indicator.SetBackgroundResource(Resource.Drawable.active_dot);

            };

            viewPager.Adapter.NotifyDataSetChanged();
            viewPager.SetCurrentItem(currentPage, false);
        }

        /// <summary>
        /// Changes the post's category locally, then persists it through saveChanges.
        /// </summary>
        private void MoveToBlessingBtn_Click(object sender, EventArgs e)
        {
            Prayer.Category = "blessing";
            saveChanges();
        }

        /// <summary>
        /// Sends the whole Prayer object to UpdateItem on a background task. A null result is
        /// treated as failure. On success the returned post replaces the local one and the screen
        /// closes. The list callback fires in finally, so it runs even after a failed save.
        /// </summary>
        private void saveChanges()
        {
            IsLoading = true;
            Task.Run(async () =>
            {
                try
                {

                    var updatedPrayer = await DI.Container.GetInstance<IPostService>().UpdateItem(Prayer);
                    if (updatedPrayer == null)
                        throw new Exception("Holy crash...");
                    Prayer = updatedPrayer;
                    RunOnUiThread(() =>
                    {
                        HideFragment(this, true);
                    });

                }
                catch (Exception ex)
                {
                    ShowErrorOfType(ex);
                }
                finally
                {
                    RunOnUiThread(() =>
                    {
                        IsLoading = false;
                        ShouldUpdateList?.Invoke();
                    });
                }
            });
        }

        private void setContents()
        {
            MoveToBlessingBtn.Text = "Move to Blessings";
            TitleTextView.Text = Prayer.Title;
            ContentTV.Text = Prayer.Content;
        }

        private void setColorsAndFonts()
        {
            TitleTextView.Typeface = FontHelper.GetPoppinsMedium(BaseActivity.Instance);
            ContentTV.Typeface = FontHelper.GetSFTextRegular(BaseActivity.Instance);
            MoveToBlessingBtn.Background = ColorHelper.GetBorder(ColorHelper.GetLightGrayColor(), 0, ColorHelper.GetLightGrayColor(),
                                24, BaseActivity.Instance);
            MoveToBlessingBtn.Typeface = FontHelper.GetSFDisplayBold(BaseActivity.Instance);
        }

        /// <summary>
        /// Sets RemindEvery to -1 and persists the post through the same save path.
        /// </summary>
        private void RemindEveryDay_Click(object a, EventArgs b)
        {
            Prayer.RemindEvery = -1;
            saveChanges();
        }
    }
}
