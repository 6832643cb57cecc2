/*
 * Shows one post in detail and lets the user share, edit or delete it, or tick off its prayer
 * points. The constructor takes the post and resolves IPostService. OnCreateView binds the
 * injected views and calls setContents, which branches on the post's Category to fill the text,
 * tags and media, and for prayers builds one checkbox row per prayer point. The options button
 * opens a bottom sheet whose actions share files, open an editor and reload the post afterwards,
 * or delete it. Checkbox changes and the blessings button send the post back through saveChanges,
 * which keeps the server's copy in selectedPost and reports it through ShouldUpdateList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using RaltaBex.Droid.Dialogs;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Fragments.Type;
using RaltaBex.Droid.Fragments.ViewPager;
using RaltaBex.Droid.Helpers;
using RaltaBex.Interfaces.ApiEndpoints;
using RaltaBex.Interfaces.Services;
using RaltaBex.Store.Enums;
using RaltaBex.Store.Models.Posts;
using Xamarin.Essentials;
using Com.Lilarcor.Cheeseknife;
using AndroidX.Core.Text;
using static Android.Graphics.Typeface;
using RaltaBex.Droid.Views;
using RaltaBex.Droid.Fragments.TagsFilter;
using Android.Content;
using Android.Database;
using Android.Provider;
using static Xamarin.Essentials.Permissions;

namespace RaltaBex.Droid.Fragments.Prayer
{
    /// <summary>
    /// Everything drawn and saved reads the single selectedPost field. Edits, checkbox changes and
    /// server responses all replace or mutate that one object, and the next render uses it.
    /// </summary>
    public class PrayerDetailFragment : BaseFragment
    {
        /// <summary>
        /// Cheeseknife.Inject in OnCreateView fills these view fields, so anything that touches
        /// them, such as setContents, can only run after injection.
        /// </summary>
        [InjectView(Resource.Id.datelayout)]
        public RelativeLayout DateLayout;

        [InjectView(Resource.Id.reminderlayout)]
        public RelativeLayout ReminderLayout;

        [InjectView(Resource.Id.infotext)]
        public TextView InfoTextView;

        [InjectView(Resource.Id.tags_scrollview)]
        public HorizontalScrollView TagsScrollView;

        [InjectView(Resource.Id.tags_layout)]
        public LinearLayout TagsLayout;

        [InjectView(Resource.Id.prayerlayout)]
        public LinearLayout ContainerLayout;

        [InjectView(Resource.Id.images_scrollview)]
        public HorizontalScrollView ImagesScrollView;

        [InjectView(Resource.Id.images_layout)]
        public LinearLayout ImagesLayout;

        [InjectView(Resource.Id.points_layout)]
        public LinearLayout PrayerPointsLayout;

        [InjectView(Resource.Id.date)]
        public TextView DateText { get; set; }

        [InjectView(Resource.Id.reminder)]
        public TextView ReminderText { get; set; }

        [InjectView(Resource.Id.title)]
        public TextView TitleTextView { get; set; }

        [InjectView(Resource.Id.detailstext)]
        public TextView DetailsTextView { get; set; }

        [InjectView(Resource.Id.photos)]
        public TextView PhotosText { get; set; }

        [InjectView(Resource.Id.audio)]
        public TextView AudioText { get; set; }

        [InjectView(Resource.Id.button)]
        public Button AddToBlessingsBtn { get; set; }

        /// <summary>
        /// Caches whether every prayer point is done. setBlessingsBtn recomputes it, and
        /// AddToBlessingsBtn_Click branches on it.
        /// </summary>
        private bool isChecked = false;

        private Store.Models.Posts.Post selectedPost;
        IPostService Service;
        /// <summary>
        /// Optional callback for the list that opened this screen. It receives the post after a
        /// successful delete and after every save attempt, because saveChanges calls it from its
        /// finally block.
        /// </summary>
        public Action<Store.Models.Posts.Post> ShouldUpdateList;

        /// <summary>
        /// SetMedia sets these to true when it finds image or audio media. SetMedia and
        /// setColorsAndFonts read them to show or hide the Photos and Audio headings.
        /// </summary>
        private bool hasImages = false;
        private bool hasAudio = false;
        /// <summary>
        /// The audio player last added to ContainerLayout. SetMedia removes and disposes it before
        /// rebuilding, so re-rendering does not stack a second player under the first.
        /// </summary>
        AudioPlayerView AudioPlayerView;

        public PrayerDetailFragment(Store.Models.Posts.Post selectedPost)
        {
            Service = DI.Container.GetInstance<IPostService>();
            this.selectedPost = selectedPost;

        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // attachToRoot is false because the caller attaches the returned view to the
            // container.
            var view = inflater.Inflate(Resource.Layout.fragment_prayer_detail, container, false);
            // Binds the InjectView fields. This has to come before setContents, which writes to
            // those views.
            Com.Lilarcor.Cheeseknife.Cheeseknife.Inject(this, view);

            ToggleBack(true, null);
            SetTitle("");
            ShowRightBtn("options", RightBtnTapped, Color.Transparent);
            setContents();

            return view;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
        }

        void RightBtnTapped(object sender, EventArgs e)
        {
            // The bottom sheet offers three actions in order: Share, Edit and Delete, with Delete
            // drawn in the main color.
            var sheet = new BottomSheetDialog(BaseActivity.Instance);
            sheet.AddButton("Share", async (a, b) =>
            {
                try
                {
                    // Builds a hashtag line from the tags. For example, the tags faith and hope
                    // give " #faith #hope", which keeps a leading space.
                    string tags = "";
                    foreach (var t in selectedPost.Tags)
                    {
                        tags = tags + " #" + t;
                    }
                    // The shared text is the title, the date as day-month-year, the body and the
                    // hashtag line, with a blank line between each.
                    var fullText = $"{selectedPost.Title}\n\n{selectedPost.CreatedAt:dd-MM-yyyy}\n\n{selectedPost.Content}\n\n{tags}";
                   
                    List<ShareFile> files = new List<ShareFile>();

                    foreach (var i in selectedPost.Media)
                    {
                        if (i.Type == MediaType.Image)
                        {
                            // Only image media are downloaded. The returned local path is used
                            // only when it is non-empty, so an image with no path is left out of
                            // the share without an error.
                            var target = await DI.Container.GetInstance<IMediaEndpoint>().DownloadFile(i.Id.Value, "image", ImageResizerHelper.RemoveSpecialCharacters(i.Conversions.Standard));
                            if (!String.IsNullOrEmpty(target))
                            {
                                byte[] bytes = await File.ReadAllBytesAsync(target);
                                // The downloaded bytes are copied into the app cache directory
                                // under the cleaned file name, so every shared file comes from the
                                // cache folder.
                                string filenameSending = System.IO.Path.Combine(Xamarin.Essentials.FileSystem.CacheDirectory, ImageResizerHelper.RemoveSpecialCharacters(i.Conversions.Standard));
                                await File.WriteAllBytesAsync(filenameSending, bytes);
                                files.Add(new ShareFile(filenameSending));
                            }

                        }
                    }

                    // The text is also shared as a .txt file named after the cleaned title. It is
                    // added after all the images.
                    string fileNameText = System.IO.Path.Combine(Xamarin.Essentials.FileSystem.CacheDirectory, ImageResizerHelper.RemoveSpecialCharacters(selectedPost.Title) + ".txt");
                    await File.WriteAllTextAsync(fileNameText, fullText);
                    files.Add(new ShareFile(fileNameText));

                    await Xamarin.Essentials.Share.RequestAsync(new ShareMultipleFilesRequest
                    {
                        Title = "Share",
                        Files = files
                    });

           
                }
                catch (ActivityNotFoundException)
                {
                    // When no installed app can take the share, a toast is shown instead of
                    // passing the error to the generic handler below.
                    Toast.MakeText(BaseActivity.Instance.ApplicationContext, "No App Available", ToastLength.Long)?.Show();
                }
                catch (Exception ex)
                {
                    ShowErrorOfType(ex);
                }
            }, ColorHelper.GetTextColor());

            sheet.AddButton("Edit", (a, b) =>
            {
                var fragment = new AddTypeFragment(BaseActivity.Instance.SelectedMenuItem, selectedPost, null, null);
                // After the editor reports a change, the post is fetched again by id rather than
                // reusing the object the editor returned.
                fragment.PostEdited = async (post) =>
                {
                    try
                    {
                        IsLoading = true;
                        selectedPost = await DI.Container.GetInstance<IPostService>().GetItem(post.Id.Value, true);
                    }
                    catch (Exception ex)
                    {
                        ShowErrorOfType(ex);
                    }
                    finally
                    {
                        // Redrawing runs in finally on the UI thread. If the refetch fails, the
                        // screen is redrawn from the previous selectedPost.
                        RunOnUiThread(() =>
                        {
                            setContents();
                            setColorsAndFonts();
                        });
                        IsLoading = false;
                    }

                };
                BaseActivity.Instance.ShowFragment(fragment, new List<int>());
            }, ColorHelper.GetTextColor());

            sheet.AddButton("Delete this post", (a, b) =>
            {
                // A confirmation dialog shows the title and content. Cancel only closes it, and
                // the second button deletes.
                AlertHelperClass.ShowCustomView(selectedPost.Title, selectedPost.Content, "Cancel", (s, e3) =>
                {
                    return;
                }, "Delete this post", (s, e3) =>
                {
                   DeletePost(selectedPost);
                }, null);
            }, ColorHelper.GetMainColor());

            sheet.Show();
        }

        /// <summary>
        /// Turns on the loading state and deletes by id. A false result is turned into an exception
        /// so it follows the same error path and returns false. On success it notifies
        /// ShouldUpdateList and then hides this fragment. The finally block turns loading off on
        /// the UI thread in every case.
        /// </summary>
        private async Task<bool> DeletePost(Store.Models.Posts.Post post)
        {
            RunOnUiThread(() => { IsLoading = true; });

            try
            {
                var isSuccess = await DI.Container.GetInstance<IPostService>().DeleteItem(post.Id.Value);
                if (!isSuccess)
                {
                    throw new Exception("APIError");
                }

                ShouldUpdateList?.Invoke(selectedPost);

                RunOnUiThread(() =>
                {
                    BaseActivity.Instance.HideFragment(this, true);
                });

                return isSuccess;
            }
            catch (Exception e)
            {
                ShowErrorOfType(e);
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
        /// Rebuilds the tag strip from scratch, so calling it again after an edit does not
        /// duplicate tags. Null Tags are treated as an empty list.
        /// </summary>
        private void SetTags()
        {
            TagsLayout.RemoveAllViews();

            if (selectedPost == null) { return; }

            // set tags
            foreach (var tag in selectedPost.Tags ?? new List<string>())
            {
                var tagView = new TextView(BaseActivity.Instance)
                {
                    LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent)
                    {
                        MarginEnd = AndroidHelper.pxFromDp(BaseActivity.Instance, 5)
                    },
                    Text = "#" + tag,
                };
                tagView.SetTextColor(ColorHelper.GetTagsColor());
                tagView.SetBackgroundColor(ColorHelper.GetBackgroundColor());
                tagView.Typeface = FontHelper.GetSFTextRegular(BaseActivity.Instance);
                tagView.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);
                // Each tag view captures its own tag, because the foreach variable is a new
                // variable on each pass, so tapping a tag opens TagFragment for that tag.
                tagView.Click += (a, b) =>
                {
                    var f = new TagFragment(tag);
                    BaseActivity.Instance.ShowFragment(f, null);
                };
                TagsLayout.AddView(tagView);
            }
            TagsLayout.RequestLayout();

        }

        /// <summary>
        /// Rebuilds the image strip and the audio player from the current post. Images go into
        /// ImagesLayout, and each audio item is appended to ContainerLayout through SetAudio.
        /// </summary>
        private void SetMedia()
        {
            ImagesLayout.RemoveAllViews();
            if (AudioPlayerView != null)
            {
                ContainerLayout.RemoveView(AudioPlayerView);
                AudioPlayerView.Dispose();
                AudioPlayerView = null;
            }

            if (selectedPost.Media != null)
            {
                foreach (var mediaitem in selectedPost.Media)
                {
                    if (mediaitem.Type == MediaType.Image)
                    {
                        hasImages = true;
                        var i = new DeletableImageView(BaseActivity.Instance, mediaitem.Url, mediaitem.Id.Value, (toOpen) =>
                        {
                            // The image list is rebuilt when an image is tapped, so the pager gets
                            // every image in the current post, in order. For example, with images
                            // 4, 9 and 12, tapping 9 opens the pager at index 1. IndexOf compares
                            // both the id and the Standard name by tuple value equality.
                            List<(int, string)> mediaIds = new List<(int, string)>();
                            foreach (var j in selectedPost.Media)
                            {
                                if (j.Type == MediaType.Image)
                                {
                                    mediaIds.Add((j.Id.Value, j.Conversions.Standard));
                                }
                            }
                            var fragment = FullScreenImagePagerFragment.Create(mediaIds, mediaIds.IndexOf((mediaitem.Id.Value, mediaitem.Conversions.Standard)));
                            ShowFragment(fragment, new List<int>());
                        });
                        // Each image starts with the placeholder drawable.
                        i.SetView(Resource.Drawable.placeholder);
                        ImagesLayout.AddView(i);
                    }
                    if (mediaitem.Type == MediaType.Audio)
                    {
                        hasAudio = true;
                        SetAudio(mediaitem.Id.Value, mediaitem.Url);
                    }
                }
            }

            // Only the strip and the Audio heading are toggled here. setColorsAndFonts sets both
            // headings again afterwards.
            ImagesLayout.Visibility = hasImages ? ViewStates.Visible : ViewStates.Gone;
            AudioText.Visibility = hasAudio ? ViewStates.Visible : ViewStates.Gone;
        }

        void SetAudio(int itemId, string Url)
        {
            AudioPlayerView = new AudioPlayerView(BaseActivity.Instance, itemId, Url, false);
            AudioPlayerView.SetView(true, false, null);
            // The player is added at the end of ContainerLayout, after the views that are already
            // there.
            ContainerLayout.AddView(AudioPlayerView);
        }

        /// <summary>
        /// Fills the views only for the "prayer" and "proclamation" categories. A post in any other
        /// category keeps the views as inflated, but it still gets the fonts and colors at the end.
        /// </summary>
        private void setContents()
        {
            if (selectedPost.Category == "prayer")
            {
      

                DateText.Text = selectedPost.CreatedAt.ToString("dd-MM-yyyy");
                TitleTextView.Text = selectedPost.Title;
                InfoTextView.Text = selectedPost.Label;
                // A RemindEvery of -2 shows "-". Any other value joins the GetRemindEvery text
                // with the NextReminder time in 24-hour form, such as "… at 07:30", so it reads
                // NextReminder.Value.
                ReminderText.Text = selectedPost.RemindEvery == -2 ? "-" : $"{selectedPost.GetRemindEvery()} at {selectedPost.NextReminder.Value:HH:mm}";

                // The whole reminder row is hidden when the post has no next reminder, whatever
                // the text above says.
                ReminderLayout.Visibility = !selectedPost.NextReminder.HasValue ? ViewStates.Gone : ViewStates.Visible;
                DetailsTextView.Text = selectedPost.PrayerPointsString;
                AddToBlessingsBtn.Visibility = ViewStates.Visible;
                // Removing the handler before adding it keeps exactly one subscription.
                // setContents runs again after edits and after the blessings button is clicked.
                AddToBlessingsBtn.Click -= AddToBlessingsBtn_Click;
                AddToBlessingsBtn.Click += AddToBlessingsBtn_Click;
                setBlessingsBtn();

                SetTags();
                SetMedia();

                // Prayer point rows are cleared and rebuilt on every render, so they always
                // reflect the current Done flags.
                PrayerPointsLayout.RemoveAllViews();
                if (selectedPost.PrayerPoints != null)
                {
                    foreach (var point in selectedPost.PrayerPoints)
                    {
                        var PrayerPointLayout = new RelativeLayout(BaseActivity.Instance);
                        PrayerPointLayout.SetBackgroundColor(ColorHelper.GetBackgroundColor());
                        var vparams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                        vparams.Gravity = GravityFlags.CenterVertical;
                        PrayerPointLayout.SetMinimumHeight(AndroidHelper.pxFromDp(BaseActivity.Instance, 60));
                        PrayerPointLayout.LayoutParameters = vparams;
                        // The row and the checkbox are both 60dp. Scaling the checkbox by 0.4
                        // draws its icon at about 24dp (60 × 0.4).
                        var imgSize = AndroidHelper.pxFromDp(BaseActivity.Instance, 60);
                        var checkbox = new CheckBox(BaseActivity.Instance)
                        {
                            LayoutParameters = new RelativeLayout.LayoutParams(imgSize, imgSize),
                        };
                        checkbox.SetButtonDrawable(point.Done ? Resource.Drawable.iconcheckchecked : Resource.Drawable.iconcheckbox);
                        checkbox.ScaleX = 0.4f;
                        checkbox.ScaleY = 0.4f;
                        checkbox.Checked = point.Done;
                        // The position is captured once, so the handler updates the same list
                        // entry that this row shows.
                        var index = selectedPost.PrayerPoints.IndexOf(point);
                        // Each toggle updates the model and the icon, recomputes the blessings
                        // button and saves without closing the screen.
                        checkbox.CheckedChange += (a, b) =>
                        {
                            point.Done = checkbox.Checked;
                            selectedPost.PrayerPoints[index].Done = point.Done;
                            checkbox.SetButtonDrawable(point.Done ? Resource.Drawable.iconcheckchecked : Resource.Drawable.iconcheckbox);
                            setBlessingsBtn();
                            saveChanges(false);
                        };
                        PrayerPointLayout.AddView(checkbox);

                        var pointView = new TextView(BaseActivity.Instance);
                        pointView.SetBackgroundColor(ColorHelper.GetBackgroundColor());

                        pointView.Typeface = FontHelper.GetSFTextRegular(BaseActivity.Instance);
                        pointView.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);
                        pointView.SetTextColor(ColorHelper.GetTextColor());

                        pointView.Text = point.Point ?? "";

                        // The point text starts 65dp from the left, which clears the 60dp checkbox
                        // with a 5dp gap, and it is centred vertically in the row.
                        var pointParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent)
                        {
                            LeftMargin = AndroidHelper.pxFromDp(BaseActivity.Instance, 65),
                        };
                        pointParams.AddRule(LayoutRules.CenterVertical);
                        pointView.LayoutParameters = pointParams;
                        PrayerPointLayout.AddView(pointView);


                        PrayerPointsLayout.AddView(PrayerPointLayout);
                    }
                }
                // For prayers the details text is hidden after being set, because the points
                // appear as checkbox rows instead.
                DetailsTextView.Visibility = ViewStates.Gone;
            }
            else if (selectedPost.Category == "proclamation")
            {
                // Proclamations show their Content as details, hide the info line and the
                // blessings button, and build no checkbox rows.
                SetTags();
                SetMedia();

                DateText.Text = selectedPost.CreatedAt.ToString("dd-MM-yyyy");
                TitleTextView.Text = selectedPost.Title;
                ReminderText.Text = selectedPost.RemindEvery == -2 ?  "-" : $"{selectedPost.GetRemindEvery()} at {selectedPost.NextReminder.Value:HH:mm}";
                DetailsTextView.Text = selectedPost.Content;
                InfoTextView.Visibility = ViewStates.Gone;
                ReminderLayout.Visibility = !selectedPost.NextReminder.HasValue ? ViewStates.Gone : ViewStates.Visible;
                AddToBlessingsBtn.Visibility = ViewStates.Gone;
            }


            // Fonts, colors and heading visibility are applied for every category.
            setColorsAndFonts();
        }

        void setBlessingsBtn()
        {
            // True when the number of done points equals the total. For example, 2 done out of 3
            // gives false. An empty list gives 0 == 0 and a null list gives null == null, so both
            // give true.
            isChecked = (selectedPost.PrayerPoints?.Where(pp => pp.Done)?.Count() == selectedPost.PrayerPoints?.Count);
            if (isChecked)
            {
                AddToBlessingsBtn.Text = "ADD TO BLESSINGS";
                AddToBlessingsBtn.SetTextColor(ColorHelper.GetMainColor());
                AddToBlessingsBtn.Background = ColorHelper.GetBorder(ColorHelper.GetLightPinkColor(), 1, ColorHelper.GetLightPinkColor(), 24,BaseActivity.Instance);
            }
            else
            {
                AddToBlessingsBtn.Text = "CHECK EVERYTHING OFF";
                AddToBlessingsBtn.SetTextColor(ColorHelper.GetTextColor());
                AddToBlessingsBtn.Background = ColorHelper.GetBorder(ColorHelper.GetLightGrayColor(), 1, ColorHelper.GetLightGrayColor(), 24, BaseActivity.Instance);
            }
        }

        /// <summary>
        /// The button works in two stages. While some points are open, it marks them all done and
        /// saves while staying on the screen. Once all are done, it turns the post into a blessing
        /// and saves and closes.
        /// </summary>
        void AddToBlessingsBtn_Click(object sender, EventArgs e)
        {
            if (!isChecked)
            {
                isChecked = !isChecked;
                foreach (var p in selectedPost.PrayerPoints)
                {
                    p.Done = isChecked;
                }
                setBlessingsBtn();
                // setContents rebuilds the rows so every checkbox shows as ticked.
                setContents();
                saveChanges(false);
            }
            else
            {
                // The points are joined into Content, each followed by a newline. For example, the
                // points A and B become "A\nB\n".
                selectedPost.Category = "blessing";
                var pointsString = "";
                foreach (var p in selectedPost.PrayerPoints ?? new List<PrayerPoint>())
                {
                    pointsString = pointsString + p.Point + "\n";
                }
                selectedPost.Content = pointsString;
                saveChanges(true);
            }
        }

        /// <summary>
        /// Sets loading on the calling thread, then runs the update on a background task and
        /// returns at once. A null result counts as a failure. On success selectedPost is replaced
        /// with the server's copy, and when hideThis is set the fragment closes. The finally block
        /// clears loading and passes selectedPost to ShouldUpdateList on the UI thread. That is the
        /// server copy on success, or the locally changed post on failure.
        /// </summary>
        void saveChanges(bool hideThis)
        {
            IsLoading = true;
            Task.Run(async () =>
            {
                try
                {
                    var editedPost = await DI.Container.GetInstance<IPostService>().UpdateItem(selectedPost);

                    if (editedPost == null)
                    {
                        throw new Exception("Holy crash...");
                    }
                    selectedPost = editedPost;

                    if (hideThis)
                    {
                        RunOnUiThread(() => { HideFragment(this, true); });
                    }

                }
                catch (Exception e)
                {
                    ShowErrorOfType(e);
                }
                finally
                {

                    RunOnUiThread(() =>
                    {
                        IsLoading = false;
                        ShouldUpdateList?.Invoke(selectedPost);
                    });
                }
            });
        }

        /// <summary>
        /// Applies typefaces and heading colors, and sets the Photos and Audio headings from
        /// hasImages and hasAudio. setContents ends with this call, and the edit callback calls it
        /// again.
        /// </summary>
        private void setColorsAndFonts()
        {
            TitleTextView.Typeface = FontHelper.GetPoppinsMedium(BaseActivity.Instance);
            DateText.Typeface = FontHelper.GetPoppinsMedium(BaseActivity.Instance);
            ReminderText.Typeface = FontHelper.GetSFTextSemiBold(BaseActivity.Instance);

            DetailsTextView.Typeface = FontHelper.GetSFTextRegular(BaseActivity.Instance);
            AudioText.Visibility = !hasAudio ? ViewStates.Gone : ViewStates.Visible;
            PhotosText.Visibility = !hasImages ? ViewStates.Gone : ViewStates.Visible;
            PhotosText.SetTextColor(ColorHelper.GetPurpleColor());
            AudioText.SetTextColor(ColorHelper.GetPurpleColor());

            // A chained assignment gives both headings the same typeface.
            PhotosText.Typeface = AudioText.Typeface = FontHelper.GetPoppinsSemiBold(BaseActivity.Instance);

            InfoTextView.Typeface = FontHelper.GetSFTextRegular(BaseActivity.Instance);
            AddToBlessingsBtn.Typeface = FontHelper.GetSFDisplayBold(BaseActivity.Instance);
        }
    }
}
