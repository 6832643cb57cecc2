/*
 * Drives a screen for creating or editing a day-prayer post with a title, content, category label,
 * reminder day, new or existing images and one audio recording. A constructor either builds a
 * fresh Post or adopts a given one. OnCreateView wires the back arrow, hardware back and the right
 * button into post(). OnActivityCreated fills the views from the post and hooks the click
 * handlers. post() copies the view state into PostToEdit, validates it, then on a background task
 * adds or updates the post through IPostService, uploads queued bitmaps and a recorded audio file,
 * and reloads the post before closing or showing success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Com.Lilarcor.Cheeseknife;
using RaltaBex.Droid.Dialogs;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Fragments.Categories;
using RaltaBex.Droid.Helpers;
using RaltaBex.Exceptions;
using RaltaBex.Helpers;
using RaltaBex.Interfaces.Services;
using RaltaBex.Store.Enums;
using RaltaBex.Store.Models.Posts;
using RaltaBex.Droid.Views;
using SimpleInjector;

namespace RaltaBex.Droid.Fragments.Prayer
{
    /// <summary>
    /// Views come from Cheeseknife injection inside OnCreateView, so every InjectView field stays
    /// null until then and the handlers attached in OnActivityCreated depend on that order.
    /// </summary>
    public class MutateDayPrayerFragment : BaseFragment
    {
        [InjectView(Resource.Id.ll_main)] public LinearLayout LLMain;
        [InjectView(Resource.Id.ll_images_container)] public LinearLayout LLImagesContainer;
        [InjectView(Resource.Id.ll_add_image)] public LinearLayout LLAddImage;
        [InjectView(Resource.Id.ll_add_audio)] public LinearLayout LLAddAudio;
        [InjectView(Resource.Id.ll_category)] public RelativeLayout LLCategory;
        [InjectView(Resource.Id.ll_select_day)] public RelativeLayout LLSelectDay;
        [InjectView(Resource.Id.et_title)] public EditText ETTitle;
        [InjectView(Resource.Id.et_content)] public EditText ETContent;
        [InjectView(Resource.Id.tv_add_image)] public TextView TVAddImage;
        [InjectView(Resource.Id.tv_add_audio)] public TextView TVAddAudio;
        [InjectView(Resource.Id.tv_category)] public TextView TVCategory;
        [InjectView(Resource.Id.tv_select_day)] public TextView TVSelectDay;
        [InjectView(Resource.Id.v_category)] public View VCategory;
        [InjectView(Resource.Id.v_audio)] public View VAudio;
        [InjectView(Resource.Id.iv_add_image)] public ImageView IVAddImage;
        [InjectView(Resource.Id.line_select_day)] public View LineSelectDay;
        [InjectView(Resource.Id.iv_category)] public ImageView IVCategory;
        [InjectView(Resource.Id.iv_delete_category)] public ImageView IVDeleteCategory;
        [InjectView(Resource.Id.tv_delete_category)] public TextView TVDeleteCategory;
        [InjectView(Resource.Id.iv_select_day)] public ImageView IVSelectDay;
        [InjectView(Resource.Id.iv_delete_day)] public ImageView IVDeleteDay;
        [InjectView(Resource.Id.tv_delete_day)] public TextView TVDeleteDay;

        public AudioPlayerView AudioPlayerView;
        /// <summary>
        /// Created by each constructor. Its camera intent and its LoadAndResizeBitmap call are
        /// paired through request code 666 in CameraButton_TouchUpInside and OnActivityResult.
        /// </summary>
        readonly CameraHelper CameraHelper;
        
        private bool shouldUploadAudio;
        public Action<Post> PostEdited;
        private Post PostToEdit;
        private string AudioFilePath;
        private Action Update;

        /// <summary>
        /// Holds only bitmaps picked in this session through SetImage(Bitmap); images loaded from
        /// the server are never added. post() removes each entry once its upload succeeds, so a
        /// later save resends only the ones that failed.
        /// </summary>
        private List<DeletableImageView> Images = new List<DeletableImageView>();

        DateTime Time = new DateTime(3000, 1, 1, 0, 0, 0);
        string TempSelectedType;

        Status Status = Status.Recorded;

        private MenuItemType MenuItemType;
        string SelectedCategory;
        int SelectedCatInt;

        /// <summary>
        /// True when the audio path came from the constructor or from a fresh recording;
        /// deleteAudio clears it, and post() uploads audio only while it is set.
        /// </summary>
        bool UploadAudio;
        /// <summary>
        /// Set when a camera or gallery flow starts and cleared in OnActivityResult. While it is
        /// true, post() returns at once, so back and save are ignored during picking.
        /// </summary>
        bool IsAddingImage;
        
        /// <summary>
        /// Builds a new unsaved post (Id 0) for the given reminder day and prayer label.
        /// ConfigSettings.MenuItems must contain a DayPrayer item; its lowercased name becomes the
        /// post category.
        /// </summary>
        public MutateDayPrayerFragment(int CurrentDay, string prayerCat)
        {
            CameraHelper = new CameraHelper(BaseActivity.Instance, BaseActivity.Instance);
            var MenuItem = ConfigSettings.MenuItems.Find(mi => (mi.ItemType == MenuItemType.DayPrayer));
            SelectedCatInt = MenuItem.Tag;
            SelectedCategory = MenuItem.Name.ToLower();
            MenuItemType = MenuItemType.DayPrayer;
            AudioFilePath = null;
            PostToEdit = new Post()
            {
                Category = SelectedCategory,
                Id = 0,
                RemindEvery = CurrentDay,
                Label = prayerCat
            };

            // Guarantees a non-null Media list, because SetMedia iterates it and deleteAudio calls
            // Find on it.
            if (PostToEdit.Media == null)
            {
                PostToEdit.Media = new List<MediaItem>();
            }
        }
        /// <summary>
        /// Edits the given post, or creates an empty one with Id 0 when toEdit is null. A non-null
        /// audioPath is treated as a local recording and marked for upload on save.
        /// </summary>
        public MutateDayPrayerFragment(Post toEdit, string audioPath = null, int selectedCat = 0)
        {
            CameraHelper = new CameraHelper(BaseActivity.Instance, BaseActivity.Instance);

            var MenuItem = ConfigSettings.MenuItems.Find(mi => (mi.ItemType == MenuItemType.DayPrayer));
            SelectedCatInt = MenuItem.Tag;
            SelectedCategory = MenuItem.Name.ToLower();
            MenuItemType = MenuItemType.DayPrayer;
            AudioFilePath = audioPath;
            UploadAudio = AudioFilePath != null;
            if (toEdit == null)
            {
                PostToEdit = new Post()
                {
                    Category = SelectedCategory,
                    Id = 0
                };
            }
            else
            {
                PostToEdit = toEdit;
            }
            if (PostToEdit.Media == null)
            {
                PostToEdit.Media = new List<MediaItem>();
            }
        }
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
        /// <summary>
        /// The back arrow saves silently as a draft when the post is new (Id 0) or already a draft;
        /// otherwise it does a full save with validation. The right button reads "Post" for new
        /// posts and "Save" for existing ones, and always calls post(false).
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.show_new_gratitude_layout, container, false);
            view.Clickable = true;
            Cheeseknife.Inject(this, view);
            SetTitle("New prayer", null);
            CurrentType =
                ConfigSettings.MenuItems.First(m => m.ItemType == MenuItemType.DayPrayer);

            ToggleBack(true, delegate
            {
                post(PostToEdit.Id == 0 || PostToEdit.IsDraft);
            });

            ShowRightBtn(PostToEdit.Id == 0 ? "Post" : "Save", ClickAction, ColorHelper.GetLightGrayColor(), false);
            // Routes hardware back through the same draft logic; the activity's bool argument
            // becomes post()'s pop flag.
            BaseActivity.Instance.BackTappedActionInvoke = BackTappedActionInvoke;
            return view;
        }

        public void BackTappedActionInvoke(bool obj)
        {
            post(PostToEdit.Id == 0 || PostToEdit.IsDraft, obj);
        }

        private void ClickAction(object sender, EventArgs e)
        {
            post(false);
        }

        /// <summary>
        /// Copies the form into PostToEdit, then either closes for an empty draft or saves on a
        /// background task. pop controls whether a draft save also hides the fragment.
        /// </summary>
        private void post(bool isDraft, bool pop = true)
        {
            if (IsAddingImage) return;

            BaseActivity.Instance.HideKeyboard();

            IsLoading = true;

            PostToEdit.Title = ETTitle.Text;
            PostToEdit.Content = ETContent.Text;
            // The placeholder text set by ResetCategory means no category was chosen, so it is
            // saved as "Others".
            PostToEdit.Label = TVCategory.Text == "Select a category" ? "Others" : TVCategory.Text;
            // -2 is the local marker that ResetDay sets for "no day"; it is stored on the post as
            // -1.
            PostToEdit.RemindEvery = PostToEdit.RemindEvery == -2 ? -1 : PostToEdit.RemindEvery;
            PostToEdit.IsDraft = isDraft;
            // Year 3000 is a sentinel creation date for drafts. For example, saving a draft stores
            // 3000-01-01; publishing it later finds that sentinel and replaces it with
            // DateTime.Now, while an already dated post keeps its date.
            PostToEdit.CreatedAt = isDraft ? new DateTime(3000, 1, 1) : PostToEdit.CreatedAt == new DateTime(3000, 1, 1) ? PostToEdit.CreatedAt = DateTime.Now : PostToEdit.CreatedAt;

            List<string> notEmptyValues = new List<string>()
            {
                PostToEdit.Title,
            };

            // Only the title is required, and only when publishing; drafts may be empty.
            if (!Validator.NotEmpty(notEmptyValues) && !isDraft)
            {
                ShowErrorOfType(new EmptyTitleException());
                return;
            }

            // The "◯" character is stripped so that content holding only that character counts as
            // empty. A draft with an empty title and content and no audio path sends nothing and
            // just closes when pop is true.
            List<string> values = new List<string>()
            {
                PostToEdit.Title,
                PostToEdit.Content.Replace("◯",""),
            };
        
            var IsAnythingChanged = !Validator.AllEmpty(values) || AudioFilePath != null;

            if (isDraft && !IsAnythingChanged)
            {
                IsLoading = false;
                if (pop)
                    HideFragment(this, true);
                return;
            }

            IsLoading = true;

            // A non-null, non-zero Id updates the post; otherwise the post is added. The returned
            // post replaces PostToEdit, so the media uploads below use the new server Id.
            Task.Run(async () =>
            {
                try
                {
                    PostToEdit = PostToEdit.Id != null && PostToEdit.Id != 0 ? await DI.Container.GetInstance<IPostService>().UpdateItem(PostToEdit) : await DI.Container.GetInstance<IPostService>().AddItem(PostToEdit);

                    if (PostToEdit != null)
                    {
                        // Iterates a copy because successful uploads remove entries from Images
                        // during the loop. A failed upload leaves its image queued and the loop
                        // continues.
                        foreach (var image in Images.ToList())
                        {
                            var imageData = await image.GetBitmapStream();
                            if (await updateImages(imageData)) Images.Remove(image);
                        }

                        if (AudioFilePath != null && UploadAudio)
                        {
                            await uploadAudio();
                        }

                        // Reloads the post without the cached copy (false) so PostToEdit reflects
                        // the server's media after the uploads.
                        PostToEdit = await DI.Container.GetInstance<IPostService>().GetItem(PostToEdit.Id.Value, false);
                        RunOnUiThread(() =>
                        {
                            IsLoading = false;
                            if (!isDraft)
                            {
                                // Publishing shows a success alert whose button resets navigation
                                // to root and opens a fresh DayPrayerFragment. A draft only hides
                                // this fragment when pop is true and the current menu item is
                                // DayPrayer.
                                AlertHelperClass.ShowCustomView("success", "post_added", "Ok", delegate (object a, EventArgs b)
                                {
                                    BaseActivity.Instance.SelectedMenuItem = CurrentType;
                                    BaseActivity.Instance.PopToRoot(true);
                                    var fragment = new DayPrayerFragment();
                                    ShowFragment(fragment, new List<int>());
                                });
                            }
                            else
                            {
                                if (pop && CurrentType.ItemType == MenuItemType.DayPrayer)
                                    HideFragment(this, true);
                            }
                        });
                    }
                    else
                    {
                        throw new Exception("unknown error");
                    }

                }
                catch (Exception e)
                {
                    // This exact server message means the user lacks a subscription. The
                    // subscription prompt appears unless the purchase screen is already showing:
                    // "remind me" closes this fragment, and "choose plan" opens the purchase
                    // screen. The finally block still clears IsLoading after this return.
                    if (e.Message == "No Valid subscription!")
                    {
                        if (!BaseFragment.IsShowingIAP)
                            AlertHelperClass.ShowCustomView("sub_title", "sub_text", LanguageHelper.GetLocalized("sub_remind_me"), delegate (object b, EventArgs a)
                            {
                                HideFragment(this, true);
                            }, LanguageHelper.GetLocalized("sub_choose_plan"), delegate (object sender, EventArgs args)
                            {
                                BaseActivity.Instance.ShowIAP(false);
                            });
                        return;
                    }
                    ShowErrorOfType(e);
                }
                finally
                {
                    IsLoading = false;
                }
            });
        }

        /// <summary>
        /// Rewinds the stream so AddMedia reads it from the start, then attaches it to the post as
        /// a "picture". Returns true on success; on failure it shows an alert on the UI thread and
        /// returns false so the image stays queued.
        /// </summary>
        async Task<bool> updateImages(MemoryStream imageData)
        {
            imageData.Position = 0;

            IsLoading = true;
            if (!await DI.Container.GetInstance<IPostService>().AddMedia(PostToEdit.Id == 0 ? 0 : PostToEdit.Id.Value, "picture", imageData))
            {
                RunOnUiThread(() =>
                {
                    IsLoading = false;
                    AlertHelperClass.ShowAlert(BaseActivity.Instance, "Oeps!", "Photo could not be uploaded, try again!", "Cancel", (object s, DialogClickEventArgs e3) => { return; }, "Try again", (object ss, DialogClickEventArgs ee) => { return; });
                });
                return false;
            }

            RunOnUiThread(() =>
            {
                IsLoading = false;
            });
            return true;
        }

        /// <summary>
        /// An empty or null path counts as success with no request. Otherwise the whole file is
        /// read into memory and attached as "audio", and failures are reported the same way as in
        /// updateImages.
        /// </summary>
        async Task<bool> uploadAudio()
        {
            if (string.IsNullOrEmpty(AudioFilePath))
            {
                return true;
            }

            var fileContent = await File.ReadAllBytesAsync(AudioFilePath);
            var audioData = new MemoryStream(fileContent);
            audioData.Position = 0;

            IsLoading = true;
            if (!await DI.Container.GetInstance<IPostService>().AddMedia(PostToEdit.Id == 0 ? 0 : PostToEdit.Id.Value, "audio", audioData))
            {
                RunOnUiThread(() =>
                {
                    IsLoading = false;
                    AlertHelperClass.ShowAlert(BaseActivity.Instance, "Oeps!", "Audio record could not be uploaded, try again!", "Cancel", (object s, DialogClickEventArgs e3) => { return; }, "Try again", (object ss, DialogClickEventArgs ee) => { return; });
                });
                return false;
            }

            RunOnUiThread(() =>
            {
                IsLoading = false;
            });
            return true;
        }

        /// <summary>
        /// Nothing is wired when the view was never created. Most handlers are detached before
        /// being attached, so repeated calls do not register them twice.
        /// </summary>
        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            if (View == null)
            {
                return;
            }

            SetElements();
            LLAddImage.Click -= PromptPhoto;
            LLAddImage.Click += PromptPhoto;

            LLCategory.Click -= LLCategory_Click;
            LLCategory.Click += LLCategory_Click;

            IVDeleteCategory.Click -= ResetCategory;
            TVDeleteCategory.Click -= ResetCategory;
            IVDeleteCategory.Click += ResetCategory;
            TVDeleteCategory.Click += ResetCategory;

            IVDeleteDay.Click -= ResetDay;
            TVDeleteDay.Click -= ResetDay;
            IVDeleteDay.Click += ResetDay;
            TVDeleteDay.Click += ResetDay;

            LLSelectDay.Click += LLSelectDay_Click;
        }

        /// <summary>
        /// Shows the values of ConfigSettings.Days as a list. The tapped index is mapped to the key
        /// at the same position, which relies on Keys and Values enumerating in the same order; the
        /// key goes into RemindEvery and the value is displayed.
        /// </summary>
        private void LLSelectDay_Click(object sender, EventArgs e)
        {
            AlertDialog.Builder alert = new AlertDialog.Builder(BaseActivity.Instance);
            alert.SetTitle("Select a day");

            var source = ConfigSettings.Days;
            alert.SetItems(source.Values.ToArray(), delegate (object a, DialogClickEventArgs args)
            {
                var candidate = source.Values.ToArray();
                (a as AlertDialog)?.Dismiss();
                var val = candidate.ElementAt(args.Which);
                SetDaySelected(val);
                PostToEdit.RemindEvery = source.Keys.ElementAt(args.Which);
            });

            alert.Show();
        }

        /// <summary>
        /// Only updates the visuals and shows the clear controls; the caller is responsible for
        /// setting RemindEvery.
        /// </summary>
        private void SetDaySelected(string val)
        {
            TVSelectDay.Text = val;
            TVSelectDay.SetTextColor(ColorHelper.GetMainColor());
            IVSelectDay.SetColorFilter(ColorHelper.GetMainColor(), Android.Graphics.PorterDuff.Mode.SrcAtop);

            IVDeleteDay.SetColorFilter(ColorHelper.GetMainColor(), Android.Graphics.PorterDuff.Mode.SrcAtop);
            TVDeleteDay.SetTextColor(ColorHelper.GetMainColor());
            IVDeleteDay.Visibility = TVDeleteDay.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Resets only the display. post() later reads the placeholder text and saves the label as
        /// "Others".
        /// </summary>
        private void ResetCategory(object sender, EventArgs e)
        {
            IVCategory.SetColorFilter(ColorHelper.GetSubTextColor(), Android.Graphics.PorterDuff.Mode.SrcAtop);
            TVCategory.Text = "Select a category";
            TVCategory.SetTextColor(ColorHelper.GetSubTextColor());
            IVDeleteCategory.Visibility = TVDeleteCategory.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Sets the -2 "no day" marker, which SetElements skips on display and post() converts to
        /// -1 on save.
        /// </summary>
        private void ResetDay(object sender, EventArgs e)
        {
            IVSelectDay.SetColorFilter(ColorHelper.GetSubTextColor(), Android.Graphics.PorterDuff.Mode.SrcAtop);
            TVSelectDay.Text = "Select a day";
            TVSelectDay.SetTextColor(ColorHelper.GetSubTextColor());
            IVDeleteDay.Visibility = TVDeleteDay.Visibility = ViewStates.Gone;
            PostToEdit.RemindEvery = -2;
        }

        /// <summary>
        /// Opens the label picker for the current menu item. A tapped label is persisted with
        /// SaveLabel under "Prayer category" and written to TVCategory, and post() copies that text
        /// into Label.
        /// </summary>
        private void LLCategory_Click(object sender, EventArgs e)
        {
            var labelCategoryFragment = new LabelCategoryFragment(CurrentType.Name.ToLower(), "Prayer category")
            {
                Tapped = (string val) =>
                {
                    SaveLabel("Prayer category", val);
                    TVCategory.Text = val;
                    IVCategory.SetColorFilter(ColorHelper.GetMainColor(), Android.Graphics.PorterDuff.Mode.SrcAtop);
                    TVCategory.SetTextColor(ColorHelper.GetMainColor());
                    TVDeleteCategory.SetTextColor(ColorHelper.GetMainColor());
                    IVDeleteCategory.SetColorFilter(ColorHelper.GetMainColor(), Android.Graphics.PorterDuff.Mode.SrcAtop);
                    IVDeleteCategory.Visibility = TVDeleteCategory.Visibility = ViewStates.Visible;
                }
            };

            ShowFragment(labelCategoryFragment, new List<int>() { Resource.Animation.slide_in_right, Resource.Animation.slide_out_left, Resource.Animation.slide_in_right, Resource.Animation.slide_out_left });
        }

        /// <summary>
        /// Offers the camera or the gallery; Cancel has no handler and just closes the sheet.
        /// </summary>
        private void PromptPhoto(object sender, EventArgs e)
        {
            ActionSheetDialog actionSheet = new ActionSheetDialog(BaseActivity.Instance);

            actionSheet.AddButton("Take a picture", CameraButton_TouchUpInside, Android.Graphics.Color.DodgerBlue);
            actionSheet.AddButton("Choose photo", PhotoLibButton_TouchUpInside, Android.Graphics.Color.DodgerBlue);
            actionSheet.AddButton("Cancel", null, Android.Graphics.Color.DodgerBlue);

            actionSheet.Show();
        }

        /// <summary>
        /// Marks an image as in progress before checking permissions, and detaches before attaching
        /// to avoid a duplicate PermissionGranted subscription. With camera permission it launches
        /// the capture under code 666. Without it, camera and storage are requested under code 123,
        /// and the callback retries only if camera access is now granted.
        /// </summary>
        private void CameraButton_TouchUpInside(object sender, EventArgs e)
        {
            IsAddingImage = true;
            BaseActivity.Instance.PermissionGranted -= CameraPermissionGranted;
            BaseActivity.Instance.PermissionGranted += CameraPermissionGranted;
            if (BaseActivity.Instance.hasPermissions(new string[] { Android.Manifest.Permission.Camera }))
            {
                var intent = CameraHelper.GetCameraIntent();
                StartActivityForResult(intent, 666);
            }
            else
            {
                BaseActivity.Instance.GetPermissions(new string[] { Android.Manifest.Permission.Camera, Android.Manifest.Permission.ReadExternalStorage, Android.Manifest.Permission.WriteExternalStorage }, delegate (object a, bool b)
                {
                    if (BaseActivity.Instance.hasPermissions(Android.Manifest.Permission.Camera)) CameraButton_TouchUpInside(null, null);
                }, 123);
            }
        }

        private void CameraPermissionGranted(object a, bool b)
        {
            CameraButton_TouchUpInside(null, null);
        }

        private void PhotoLibButton_TouchUpInside(object sender, EventArgs e)
        {
            IsAddingImage = true;
            BaseActivity.Instance.PermissionGranted -= PhotoLibPermissionGranted;
            BaseActivity.Instance.PermissionGranted += PhotoLibPermissionGranted;

            if (BaseActivity.Instance.hasPermissions(new string[] { Android.Manifest.Permission.ReadExternalStorage, Android.Manifest.Permission.WriteExternalStorage }))
            {
                var intent = new Intent(Intent.ActionPick, MediaStore.Images.Media.ExternalContentUri);
                intent.SetType("image/*");
                StartActivityForResult(Intent.CreateChooser(intent, "Select photo"), ImageHelper.REQUEST_PICK_IMAGE);
            }
            else
            {
                BaseActivity.Instance.GetPermissions(new string[] { Android.Manifest.Permission.ReadExternalStorage, Android.Manifest.Permission.WriteExternalStorage }, delegate (object a, bool b)
                {
                    if (b) PhotoLibButton_TouchUpInside(null, null);
                }, 999);
            }
        }

        private void PhotoLibPermissionGranted(object a, bool b)
        {
            PhotoLibButton_TouchUpInside(null, null);
        }
        
        private void SetBackgrounds()
        {
            var borderDrawable = ColorHelper.GetBorder(ColorHelper.GetBackgroundColor(), 0, ColorHelper.GetBackgroundColor(), 0, BaseActivity.Instance);

            ETContent.Background = borderDrawable;

            ETTitle.Background = borderDrawable;
        }

        /// <summary>
        /// SetAudio runs first without arguments, so a constructor-supplied local recording is
        /// shown before the server media. Content and label are applied only when non-empty, so the
        /// hints and placeholder remain otherwise. Any RemindEvery other than -2 must be a key in
        /// ConfigSettings.Days, because First throws when no entry matches.
        /// </summary>
        private void SetElements()
        {
            SetAudio();
            ETTitle.Text = PostToEdit?.Title;
            if (Validator.NotEmpty(PostToEdit.Content))
            {
                ETContent.Text = PostToEdit.Content;
                ETContent.SetTextColor(ColorHelper.GetTextColor());
            }
            if (Validator.NotEmpty(PostToEdit.Label))
            {
                TVCategory.Text = PostToEdit.Label;
                TVCategory.SetTextColor(ColorHelper.GetMainColor());
                IVCategory.SetColorFilter(ColorHelper.GetMainColor());
                IVDeleteCategory.Visibility = TVDeleteCategory.Visibility = ViewStates.Visible;
            }
            if (PostToEdit.RemindEvery != -2)
            {
                SetDaySelected(ConfigSettings.Days.First(d => d.Key == PostToEdit.RemindEvery).Value ?? "canceled");
            }

            LLAddAudio.Click += LLAddAudioOnClick;

            TVCategory.Typeface =
            TVSelectDay.Typeface =
            TVAddAudio.Typeface =
            TVAddImage.Typeface = FontHelper.GetSFTextSemiBold(BaseActivity.Instance);

            TVAddImage.SetTextSize(Android.Util.ComplexUnitType.Sp, 14);
            TVAddAudio.SetTextSize(Android.Util.ComplexUnitType.Sp, 14);
            TVCategory.SetTextSize(Android.Util.ComplexUnitType.Sp, 14);
            TVSelectDay.SetTextSize(Android.Util.ComplexUnitType.Sp, 14);

            ETTitle.Typeface = FontHelper.GetSFTextBold(BaseActivity.Instance);
            ETTitle.SetTextColor(ColorHelper.GetPurpleColor());
            ETTitle.SetHintTextColor(ColorHelper.GetPurpleColor());
            SetMedia();
        }

        /// <summary>
        /// Each audio item rebuilds the single player, so with several audio items the last one
        /// wins. Every other media item is shown from its standard conversion URL.
        /// </summary>
        private void SetMedia()
        {
            if (PostToEdit.Media != null)
            {
                foreach (var file in PostToEdit.Media)
                {
                    if (file.Type == MediaType.Audio)
                    {
                        SetAudio(file.Id.Value, file.Url);
                    }
                    else
                    {
                        SetImage(file.Conversions.Standard, file.Id.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps at most one player by removing and disposing the old one first. A local path takes
        /// precedence over a URL, and the last argument is true only when there is no URL. The
        /// player is inserted before the last three children of LLMain; for example, with 8
        /// children it goes at index 5.
        /// </summary>
        private void SetAudio(int itemId = 0, string audioURL = null)
        {
            if (AudioPlayerView != null)
            {
                LLMain.RemoveView(AudioPlayerView);
                AudioPlayerView.Dispose();
                AudioPlayerView = null;
            }
            if (!string.IsNullOrEmpty(AudioFilePath) || audioURL != null)
            {
                LLAddAudio.Visibility = ViewStates.Gone;
                AudioPlayerView = new AudioPlayerView(BaseActivity.Instance, itemId, AudioFilePath ?? audioURL, audioURL == null);
                AudioPlayerView.SetView(true, true, delegate (int id)
                {
                    deleteAudio(id);
                });

                LLMain.AddView(AudioPlayerView, LLMain.ChildCount - 3);
            }
            else
            {
                LLAddAudio.Visibility = VAudio.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Always deletes the local file and clears the upload flags. Id 0 means a player with no
        /// server item, so the view is simply rebuilt. Otherwise the post's audio media is deleted
        /// on the server, and a false result is raised as an exception and shown as an error.
        /// </summary>
        private void deleteAudio(int id)
        {
            if (File.Exists(AudioFilePath))
            {
                File.Delete(AudioFilePath);
            }
            UploadAudio = false;
            AudioFilePath = null;

            if (id == 0)
            {
                SetAudio();
                return;
            }

            if (PostToEdit != null)
            {
                var audio = PostToEdit.Media.Find(a => a.Type == MediaType.Audio);

                if (audio != null)
                {
                    IsLoading = true;
                    Task.Run(async () =>
                    {
                        try
                        {

                            if (!await DI.Container.GetInstance<IPostService>().DeleteMedia(PostToEdit.Id.Value, audio.Id.Value))
                            {
                                throw new Exception("WTF");
                            }

                            RunOnUiThread(() =>
                            {
                                SetAudio();
                            });
                        }
                        catch (Exception e)
                        {
                            ShowErrorOfType(e);
                        }
                        finally
                        {
                            IsLoading = false;
                        }
                    });
                }
                else
                {
                    RunOnUiThread(() =>
                    {
                        SetAudio();
                    });
                }
            }
        }

        /// <summary>
        /// The recording callback only stores the path and marks it for upload; nothing is sent
        /// until post() runs.
        /// </summary>
        private void LLAddAudioOnClick(object sender, EventArgs e)
        {
            var audioRecordFragment = new AudioRecordFragment((string audioFilePath) =>
            {
                AudioFilePath = audioFilePath;
                UploadAudio = true;
                SetAudio();
            }, true);

            ShowFragment(audioRecordFragment, new List<int>() { Resource.Animation.slide_in_right, Resource.Animation.slide_out_left, Resource.Animation.slide_in_right, Resource.Animation.slide_out_left });
        }

        /// <summary>
        /// Shows a newly picked bitmap and queues it in Images for upload. Deleting it removes it
        /// from both the queue and the container without any server call.
        /// </summary>
        private void SetImage(Bitmap image)
        {
            var deletableImageView = new DeletableImageView(BaseActivity.Instance, image, (toRemove) =>
            {
                Images.Remove(toRemove);
                LLImagesContainer.RemoveView(toRemove);
            });
            deletableImageView.SetView(Resource.Drawable.ic_close_white_8dp);
            Images.Add(deletableImageView);
            LLImagesContainer.AddView(deletableImageView);
        }

        /// <summary>
        /// Shows an image that already exists on the server; it is not queued, so it is never
        /// re-uploaded. Deleting it calls DeleteImage unless ItemID is 0, and the view is removed
        /// only when that call succeeds.
        /// </summary>
        private void SetImage(string imageURL, int itemID)
        {
            var deletableImageView = new DeletableImageView(BaseActivity.Instance, imageURL, itemID, async (toRemove) =>
            {
                if (toRemove.ItemID == 0 || await DeleteImage(toRemove.ItemID))
                {
                    LLImagesContainer.RemoveView(toRemove);
                }
            });
            deletableImageView.SetView(Resource.Drawable.ic_close_white_8dp);
            LLImagesContainer.AddView(deletableImageView);

        }

        /// <summary>
        /// Needs PostToEdit.Id to have a value. A false result from the service becomes an
        /// exception that is shown, and the method returns false so the caller keeps the view.
        /// </summary>
        private async Task<bool> DeleteImage(int itemId)
        {
            IsLoading = true;
            try
            {
                if (!await DI.Container.GetInstance<IPostService>().DeleteMedia(PostToEdit.Id.Value, itemId))
                {
                    throw new Exception("WTF");
                }
                return true;
            }
            catch (Exception e)
            {
                ShowErrorOfType(e);
                return false;
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// For code 666 the bitmap is read back through CameraHelper, scaled to fit within
        /// 1024x1024, and added only when one was produced; this branch returns without reaching
        /// the base call.
        /// </summary>
        public override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            if (requestCode == 666)
            {
                var (image, filePath) = CameraHelper.LoadAndResizeBitmap(BaseActivity.Instance, 1024, 1024);
                if (image != null)
                {
                    SetImage(image);
                }
                IsAddingImage = false;
                
                return;
            }

            // The gallery result is resolved to a file path, scaled to fit within 900x900, rotated
            // according to the source, and then added on the UI thread. Any exception is logged
            // and shown in an alert, and the flag is cleared either way.
            if (requestCode == ImageHelper.REQUEST_PICK_IMAGE)
            {
                try
                {
                    IsAddingImage = false;
                    if (data == null)
                        return;

                    var uri = data.Data;

                    var maxHeightInPX = 900;
                    var maxWidthInPX = 900;

                    var path = ImageFilePath.GetPath(BaseActivity.Instance, uri);
                    Java.IO.File file = new Java.IO.File(path);
                    var image = BitmapHelpers.LoadAndResizeBitmap(file.Path, maxWidthInPX, maxHeightInPX);
                    image = BitmapHelpers.rotateImageIfRequired(Activity, image, uri, path);

                    if (image != null)
                    {
                        RunOnUiThread(() =>
                        {
                            SetImage(image);
                        });
                    }
                }
                catch (Exception ex)
                {
                    IsAddingImage = false;
                    Android.Util.Log.Debug(Tag, ex.Message);
                    RunOnUiThread(() => { AlertHelperClass.ShowAlert(BaseActivity.Instance, "Oeps!", ex.Message, "OK", null, null, null); });
                }
            }
            base.OnActivityResult(requestCode, resultCode, data);
        }
    }
}
