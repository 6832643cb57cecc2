/*
 * Builds the editor screen for creating or editing a post of the selected menu type, such as
 * sermons, books, dreams, prophecy, prayer, proclamation or goals. The constructor settles
 * CurrentType and PostToEdit. OnCreateView binds the layout, and OnActivityCreated calls
 * SetElements, which adds the type-specific fields, each tagged so post() can find it with
 * FindViewWithTag. post() copies the form into PostToEdit and saves it through IPostService on a
 * background task. It then uploads the images held in Images and any recorded audio file,
 * re-fetches the post and navigates on the UI thread. Image, audio and reminder controls change
 * PostToEdit or the pending lists directly, so their state is only sent to the server when post()
 * next runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Provider;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.Bumptech.Glide;
using Com.Bumptech.Glide.Request;
using Com.Lilarcor.Cheeseknife;
using RaltaBex.Droid.Dialogs;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Fragments.Bible;
using RaltaBex.Droid.Fragments.Categories;
using RaltaBex.Droid.Fragments.Type;
using RaltaBex.Droid.Helpers;
using RaltaBex.Droid.Views;
using RaltaBex.Exceptions;
using RaltaBex.Helpers;
using RaltaBex.Interfaces.Services;
using RaltaBex.Store.Enums;
using RaltaBex.Store.Models.Posts;

namespace RaltaBex.Droid.Fragments.Type
{
    public class AddTypeFragment : BaseFragment
    {
        /// <summary>
        /// Request code sent with the camera intent and matched in OnActivityResult, which is how a
        /// captured photo is told apart from a gallery pick.
        /// </summary>
        private const int RequestImage = 666;
        /// <summary>
        /// Resource ids passed to ShowFragment in enter, exit, enter, exit order for each child
        /// screen opened from here.
        /// </summary>
        private const int EnterAnimation = 2130771981;
        private const int ExitAnimation = 2130771980;

        /// <summary>
        /// Repeat choices for prayer and proclamation reminders. The key at the picked row's
        /// position is stored in PostToEdit.RemindEvery, so this relies on enumeration following
        /// the initializer order; picking "Every Monday" (position 2) stores 1.
        /// </summary>
        private Dictionary<int, string> Days = new Dictionary<int, string>()
            {{-1, "Every day"}, {0, "Every Sunday"}, {1, "Every Monday"}, {2, "Every Tuesday"}, {3, "Every Wednesday"}, {4, "Every Thursday"}, {5, "Every Friday"}, {6, "Every Saterday"} };

        /// <summary>
        /// Repeat choices offered when the post's category is "goals". Its keys -1 to 2 sit at the
        /// same positions as the first four Days keys, which is why reading the key from Days still
        /// stores the matching value.
        /// </summary>
        private Dictionary<int, string> Intervals = new Dictionary<int, string>()
            {{-1, "Every week"}, {0, "Every two weeks"}, {1, "Every month"}, {2, "Every year"}};
        /// <summary>
        /// These view fields are filled by Cheeseknife.Inject in OnCreateView and are null until
        /// then, so nothing may touch them from the constructor.
        /// </summary>
        [InjectView(Resource.Id.LLMain)] public LinearLayout LLMain;
        [InjectView(Resource.Id.LLImagesContainer)] public LinearLayout LLImagesContainer;
        [InjectView(Resource.Id.LLAddImage)] public LinearLayout LLAddImage;
        [InjectView(Resource.Id.LLAddAudio)] public LinearLayout LLAddAudio;
        [InjectView(Resource.Id.LLAddReminder)] public RelativeLayout LLAddReminder;
        [InjectView(Resource.Id.LLAddReminder2)] public RelativeLayout LLAddReminder2;

        [InjectView(Resource.Id.ETDate)] public TextView ETDate;
        [InjectView(Resource.Id.ETTitle)] public EditText ETTitle;
        [InjectView(Resource.Id.ETContent)] public EditText ETContent;
        [InjectView(Resource.Id.ETTags)] public EditText ETTags;

        [InjectView(Resource.Id.TVAddImage)] public TextView TVAddImage;
        [InjectView(Resource.Id.TVAddAudio)] public TextView TVAddAudio;
        [InjectView(Resource.Id.TVAddReminder)] public TextView TVAddReminder;
        [InjectView(Resource.Id.TVAddReminder2)] public TextView TVAddReminder2;
        [InjectView(Resource.Id.TVTagsDesc)] public TextView TVTagsDesc;


        [InjectView(Resource.Id.VRemindLine)] public View VReminder;
        [InjectView(Resource.Id.VAudioLine)] public View VAudio;
        [InjectView(Resource.Id.SWHappened)] public Switch SWHappened;
        [InjectView(Resource.Id.IVAddImage)] public ImageView IVAddImage;
        [InjectView(Resource.Id.VRemindLine2)] public View LineReminder2;
        [InjectView(Resource.Id.VRemindLine)] public View LineReminder;
        [InjectView(Resource.Id.IVAddReminder)] public ImageView IVAddReminder;

        [InjectView(Resource.Id.IVDelRemindIcon)] public ImageView IVDeleteReminder;
        [InjectView(Resource.Id.TVDelRemind)] public TextView TVDeleteReminder;


        [InjectView(Resource.Id.IVAddReminder2)] public ImageView IVAddReminder2;
        [InjectView(Resource.Id.IVDelRemindIcon2)] public ImageView IVDeleteReminder2;
        [InjectView(Resource.Id.TVDelRemind2)] public TextView TVDeleteReminder2;

        /// <summary>
        /// Locally picked or captured images that are not yet on the server. post() uploads each
        /// one and removes it only when its upload succeeds, so a later save retries just the
        /// failures.
        /// </summary>
        private List<DeletableImageView> Images = new List<DeletableImageView>();
        private Status Status = Status.Recorded;
        bool shouldUploadAudio;
        /// <summary>
        /// Invoked on the UI thread with the re-fetched post after a successful save, letting the
        /// opener refresh its list.
        /// </summary>
        public Action<Post> PostEdited;
        Post PostToEdit;
        /// <summary>
        /// Path of a locally recorded audio file waiting for upload. When it is non-null, even an
        /// otherwise blank draft counts as having data.
        /// </summary>
        string AudioFilePath;
        readonly CameraHelper CameraHelper;
        AudioPlayerView AudioPlayerView;
        /// <summary>
        /// Builds the reminder moment in two steps: the date picker sets the day and keeps the hour
        /// and minute, then the time picker sets the hour and minute and copies the result into
        /// NextReminder.
        /// </summary>
        DateTime Time = new DateTime(3000, 1, 1, 0, 0, 0);
        /// <summary>
        /// Dream or vision choice from the segmented control. It stays null unless SetToDreams ran,
        /// and post() then falls back to "dreams".
        /// </summary>
        string TempSelectedType = null;
        /// <summary>
        /// Kept in fields because the focus handler must read the book title and write the chapter
        /// after the views are built.
        /// </summary>
        TextView BookChapterEditText;
        TextView BookTitle;
        /// <summary>
        /// All arguments are optional. A null Selected falls back to the activity's selected menu
        /// item, and a null postToEdit starts a new post with Id 0.
        /// </summary>
        public AddTypeFragment(MenuItemObject Selected = null, Post postToEdit = null, string audioFilePath = null, Action<Post> update = null)
        {
            this.PostEdited = update;
            this.CameraHelper = new CameraHelper(BaseActivity.Instance, BaseActivity.Instance);
            this.CurrentType = Selected ?? BaseActivity.Instance.SelectedMenuItem;
            // When editing, the type is taken from the post's category instead, matched
            // case-insensitively against ConfigSettings.MenuItems. First throws if no item
            // matches. Goals and prayer keep the passed type.
            if (postToEdit != null && CurrentType.ItemType != MenuItemType.Goals && CurrentType.ItemType != MenuItemType.Prayer)
            {
                CurrentType = ConfigSettings
                    .MenuItems.First(m => m.Name.ToLower() == postToEdit.Category.ToLower());
            }

            // Prayer always gets a fresh item named "PRAYER", so its lowercased name "prayer"
            // becomes the category written on save.
            if (CurrentType.ItemType == MenuItemType.Prayer)
            {
                this.CurrentType = new MenuItemObject() { ItemType = MenuItemType.Prayer, Name = "PRAYER", Tag = 4444 };
            }
            this.PostToEdit = postToEdit ?? new Post() { Category = CurrentType.Name.ToLower(), Id = 0 };
            this.AudioFilePath = audioFilePath;

            // Media is made non-null so SetMedia and deleteAudio can iterate and search it without
            // checks.
            this.PostToEdit.Media ??= new List<MediaItem>();
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.type_add, container, false);
            view.Clickable = true;
            // Must run before anything reads the injected view fields below.
            Cheeseknife.Inject(this, view);

            SetTitle(CurrentType.ItemType == MenuItemType.Dreams ? "Dreams/Visions" : CurrentType.Name.ToUpper());

            // The toolbar back button saves before leaving: a new post (Id 0) or an existing draft
            // is saved as a draft, a published post is updated as published, and pop is true so
            // the screen closes afterwards.
            ToggleBack(true, (a, b) => { post((this.PostToEdit.Id == 0 || this.PostToEdit.IsDraft), true, false); });

            // The "Post" button always publishes (isDraft false) and does not pop; on success
            // post() shows the "post_added" alert instead.
            this.ShowRightBtn("Post", ClickAction, ColorHelper.GetLightGrayColor(), false);

            BaseActivity.Instance.BackTappedActionInvoke = BackTappedActionInvoke;
            return view;
        }

        /// <summary>
        /// Hooked to the activity's back handling. It saves with the same draft rule as the toolbar
        /// back button, with autoSave set, so a published save leaves the screen where it is.
        /// </summary>
        public void BackTappedActionInvoke(bool obj)
        {
            this.post((this.PostToEdit.Id == 0 || this.PostToEdit.IsDraft), obj, true);
        }

        private void ClickAction(object sender, EventArgs e)
        {
            this.post(false, false, false);
        }

        /// <summary>
        /// Copies every form field into PostToEdit, validates, then saves on a background task.
        /// isDraft decides validation and CreatedAt, pop and autoSave decide navigation afterwards.
        /// Type-specific fields are read by their view tags, so each tag here must match the tag
        /// given when SetElements built that view.
        /// </summary>
        private void post(bool isDraft, bool pop, bool autoSave)
        {
            BaseActivity.Instance.HideKeyboard();
            this.IsLoading = true;
            //Convert To Post

            this.PostToEdit.Title = ETTitle.Text;
            this.PostToEdit.Content = ETContent.Text;
            this.PostToEdit.IsDraft = isDraft;
            // 3000-01-01 marks a draft's CreatedAt. Publishing replaces that value with the
            // current time but keeps any other date, such as one picked in the date dialog; saving
            // as a draft always writes the marker back.
            this.PostToEdit.CreatedAt = !isDraft
                ? this.PostToEdit.CreatedAt == new DateTime(3000, 1, 1) ? this.PostToEdit.CreatedAt = DateTime.Now : this.PostToEdit.CreatedAt
                : new DateTime(3000, 1, 1);


            if (this.CurrentType.ItemType == MenuItemType.Sermons)
            {
                this.PostToEdit.Where = (LLMain.FindViewWithTag("where") as TextView)?.Text ?? "";
                this.PostToEdit.Speaker = (LLMain.FindViewWithTag("teacher") as TextView)?.Text ?? "";

            }

            if (this.CurrentType.ItemType == MenuItemType.Books)
            {
                // For books the visible title field is the "title" label, because SetToBooks hides
                // ETTitle, so this overwrites the value read from ETTitle above.
                this.PostToEdit.Title = (LLMain.FindViewWithTag("title") as TextView)?.Text ?? "";
                this.PostToEdit.Speaker = (LLMain.FindViewWithTag("author") as TextView)?.Text ?? "";
                this.PostToEdit.Chapter = (LLMain.FindViewWithTag("chapter") as TextView)?.Text ?? "";

            }

            if (this.CurrentType.ItemType == MenuItemType.Prophecy)
            {
                this.PostToEdit.Through = (LLMain.FindViewWithTag("through") as TextView)?.Text ?? "";
                this.PostToEdit.For = (LLMain.FindViewWithTag("for") as TextView)?.Text ?? "";
                this.PostToEdit.Where = (LLMain.FindViewWithTag("where") as TextView)?.Text ?? "";
                this.PostToEdit.Finished = SWHappened.Checked;
            }

            if (this.CurrentType.ItemType == MenuItemType.Dreams)
            {
                this.PostToEdit.Type = TempSelectedType ?? "dreams";
                this.PostToEdit.Where = (LLMain.FindViewWithTag("where") as TextView)?.Text ?? "";
                this.PostToEdit.Label = (LLMain.FindViewWithTag("label") as TextView)?.Text ?? "";
                this.PostToEdit.Finished = SWHappened.Checked;
                this.PostToEdit.Explanation = (LLMain.FindViewWithTag("explanation") as TextView)?.Text ?? "";
            }


            // Prayer points are rebuilt from the content on every save, so each point comes back
            // with Done false. Example: "◯ Pray\n◯ Fast" splits into "", " Pray\n" and " Fast";
            // the blank part is dropped and the others become " Pray" and " Fast", keeping their
            // leading space.
            if (CurrentType.ItemType == MenuItemType.Prayer || CurrentType.ItemType == MenuItemType.Goals)
            {
                this.PostToEdit.Label = (LLMain.FindViewWithTag("label") as TextView)?.Text ?? "";
                this.PostToEdit.PrayerPoints = new List<PrayerPoint>();
                var prayerpoints = ETContent.Text.Split("◯");
                foreach (var point in prayerpoints)
                {
                    if (!string.IsNullOrEmpty(point) && !string.IsNullOrWhiteSpace(point))
                    {
                        PostToEdit.PrayerPoints.Add(new PrayerPoint() { Done = false, Point = point.Replace("\n", string.Empty) });
                    }
                }
            }

            var validateList = new List<string>
            {
                this.PostToEdit.Title,
            };

            // A published post needs a title, while drafts may be saved without one.
            if (!Validator.NotEmpty(validateList) && !isDraft)
            {
                this.ShowErrorOfType(new EmptyTitleException());
                return;
            }

            // Tags are whatever sits between '#' signs, trimmed. Example: "#church #bible " gives
            // "", "church", "bible", and the blank entry is removed on the next line.
            this.PostToEdit.Tags = ETTags.Text.Split("#")?.Select(i => i.Trim()).ToList() ?? new List<string>();
            this.PostToEdit.Tags.RemoveAll(i => string.IsNullOrEmpty(i) || string.IsNullOrWhiteSpace(i));
            this.PostToEdit.Category = this.CurrentType.Name.ToLower();

            // Bullet characters are stripped from the content so an untouched prayer or goal body
            // of "◯ " does not count as data.
            var validationValues = new List<string>
            {
                PostToEdit.Title,
                PostToEdit.Content.Replace("◯", ""),
                PostToEdit.Explanation
            };
            var isData = validationValues.AllEmpty() == false || AudioFilePath != null;
            // A draft with nothing worth keeping is not saved at all; the screen just closes if
            // popping was asked for.
            if (isDraft && !isData)
            {
                this.IsLoading = false;
                if (pop)
                {
                    HideFragment(this, true);
                }

                return;
            }

            this.IsLoading = true;
            // Network work runs off the UI thread. Every view or navigation change below is
            // wrapped in RunOnUiThread.
            Task.Run(async () =>
            {
                try
                {
                    // Posts with a real Id are updated and the rest are added. The returned post
                    // replaces PostToEdit, so the media uploads below use the server-assigned Id.
                    this.PostToEdit = PostToEdit.Id != 0 && PostToEdit.Id != null
                        ? await DI.Container.GetInstance<IPostService>().UpdateItem(this.PostToEdit)
                        : await DI.Container.GetInstance<IPostService>().AddItem(this.PostToEdit);

                    if (this.PostToEdit != null)
                    {
                        // Iterates over a copy because successful uploads are removed from Images
                        // inside the loop.
                        foreach (var deletableImageView in Images.ToList())
                        {
                            MemoryStream imageData = await deletableImageView.GetBitmapStream();
                            bool imgAdded = await this.updateImages(imageData);
                            if (imgAdded) Images.Remove(deletableImageView);
                        }

                        // A failed audio upload throws, so the catch below shows the error and the
                        // post is neither re-fetched nor navigated away from.
                        if (!string.IsNullOrEmpty(AudioFilePath))
                        {
                            var r = await this.uploadAudio();
                            if (!r) throw new Exception("Audio is fucked...");
                        }

                        // Re-fetching brings back the Media list, including the items just
                        // uploaded, before the post is handed to PostEdited.
                        this.PostToEdit = await DI.Container.GetInstance<IPostService>().GetItem(this.PostToEdit.Id.Value);
                        RunOnUiThread(() =>
                        {

                            this.PostEdited?.Invoke(this.PostToEdit);
                            this.IsLoading = false;
                            // After a published save, goals close and an auto-save stays put. An
                            // explicit pop closes. The "Post" button shows a success alert whose
                            // button resets to the root and opens the list for this type.
                            if (!isDraft)
                            {
                                if (CurrentType.ItemType == MenuItemType.Goals)
                                {
                                    this.HideFragment(this);
                                }
                                else if (autoSave)
                                {

                                }
                                else if (pop)
                                {
                                    this.HideFragment(this);
                                }
                                else
                                {
                                    AlertHelperClass.ShowCustomView(
                                      "success",
                                         "post_added",
                                        "Ok",
                                        (sender, args) =>
                                        {
                                            BaseActivity.Instance.SelectedMenuItem = this.CurrentType;
                                            BaseActivity.Instance.PopToRoot(false);
                                            var fragment = new TypeFragment();
                                            this.ShowFragment(fragment, new List<int>());
                                        }
                                        );
                                }
                            }
                            else
                            {
                                // A draft save only navigates when popping was asked for; goals
                                // and non-auto-save pops close the screen, and an auto-save stays.
                                if (pop)
                                {
                                    if (CurrentType.ItemType == MenuItemType.Goals)
                                    {
                                        this.HideFragment(this);
                                    }
                                    else if (autoSave)
                                    {

                                    }
                                    else
                                    {
                                        this.HideFragment(this);
                                    }
                                }
                            }
                        });
                    }
                    else
                    {
                        throw new Exception("unknow error");
                    }
                }
                catch (Exception e)
                {
                    // A failed subscription check is recognised by the exception message text. It
                    // shows a choice between closing this screen and opening the purchase screen,
                    // unless that purchase screen is already showing.
                    if (e.Message == "No Valid subscription!")
                    {
                        if (!IsShowingIAP)
                            AlertHelperClass.ShowCustomView("sub_title", "sub_text", LanguageHelper.GetLocalized("sub_remind_me"), (sender, args) =>
                                                              {
                                                                  this.HideFragment(this);
                                                              }, LanguageHelper.GetLocalized("sub_choose_plan"), (sender, args) =>
                                                              {
                                                                  BaseActivity.Instance.ShowIAP();
                                                              });
                    }
                    else
                    {
                        this.ShowErrorOfType(e);
                    }
                }
                finally
                {
                    // Runs whatever the outcome, so the loading state clears even after the early
                    // UI work above.
                    this.IsLoading = false;
                }
            });
        }

        /// <summary>
        /// Uploads one image as "picture" media for the current post. It returns true on success so
        /// post() can drop the image from Images; on failure it alerts and returns false, and both
        /// alert buttons only dismiss.
        /// </summary>
        private async Task<bool> updateImages(MemoryStream imageData)
        {
            // Rewinds the stream so the upload reads it from the start.
            imageData.Position = 0;
            this.IsLoading = true;
            // A null Id is only dereferenced when it is non-zero; a post whose Id is still 0 is
            // passed as 0.
            bool result = await DI.Container.GetInstance<IPostService>().AddMedia(PostToEdit.Id == 0 ? 0 : PostToEdit.Id.Value, "picture", imageData);

            if (result)
            {
                RunOnUiThread(() =>
                {
                    this.IsLoading = false;
                });
                return true;
            }

            RunOnUiThread(() =>
            {
                this.IsLoading = false;
                AlertHelperClass.ShowAlert(BaseActivity.Instance, "Oeps!", "Photo could not be uploaded, try again!",
                    "Cancel",
                    (s, e3) => { },
                    "Try again", (ss, ee) => { });
            });
            return false;
        }

        /// <summary>
        /// Reads the recorded file fully into memory and uploads it as "audio" media. With no file
        /// path there is nothing to send, which counts as success.
        /// </summary>
        private async Task<bool> uploadAudio()
        {
            if (string.IsNullOrEmpty(AudioFilePath)) return true;

            var fileBytes = await File.ReadAllBytesAsync(AudioFilePath);
            var audioData = new MemoryStream(fileBytes);
            audioData.Position = 0;
            this.IsLoading = true;
            bool result = await DI.Container.GetInstance<IPostService>().AddMedia(PostToEdit.Id == 0 ? 0 : PostToEdit.Id.Value, "audio", audioData);

            if (result)
            {
                RunOnUiThread(() =>
                {
                    this.IsLoading = false;
                });
                return true;
            }

            RunOnUiThread(() =>
            {
                this.IsLoading = false;
                AlertHelperClass.ShowAlert(BaseActivity.Instance, "Oeps!", "Audio record could not be uploaded, try again!",
                    "Cancel",
                    (s, e3) => { },
                    "Try again", (ss, ee) => { });
            });
            return false;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            // Without a view the injected fields are null, so setup is skipped.
            if (View == null) return;
            this.SetElements();

            // Unsubscribing first keeps a single PromptPhoto handler if this runs again for the
            // same view.
            LLAddImage.Click -= this.PromptPhoto;
            LLAddImage.Click += this.PromptPhoto;
        }

        private void SetBackgrounds()
        {
            // The border uses the background color for both fill and stroke with zero width, so
            // the three fields lose their default underline look. The same drawable object is
            // assigned to all three.
            var border = ColorHelper.GetBorder(ColorHelper.GetBackgroundColor(), 0, ColorHelper.GetBackgroundColor(), 0, BaseActivity.Instance);
            ETTitle.Background = ETContent.Background = ETTags.Background = border;
        }

        /// <summary>
        /// Fills the form from PostToEdit and adds the type-specific rows. SetAudio runs first for
        /// a local recording; SetMedia near the end can replace that player with server audio.
        /// Because the player's index is counted back from the end of LLMain, its position relative
        /// to the trailing rows stays the same whichever rows were inserted near the top.
        /// </summary>
        private void SetElements()
        {

            this.SetAudio();

            this.TVTagsDesc.SetTextColor(ColorHelper.GetSubTextColor());
            this.TVTagsDesc.Typeface = FontHelper.GetSFTextRegular(BaseActivity.Instance);
            this.TVTagsDesc.SetTextSize(ComplexUnitType.Sp, 14F);
            this.TVTagsDesc.Text = "Use the hashtag symbol (#) before a keyword to categorize and help you show more easily in search.";

            ETTitle.Text = PostToEdit?.Title;
            // Prayer and goal bodies start with one bullet when empty, so the first point already
            // has its marker.
            ETContent.Text = string.IsNullOrEmpty(PostToEdit?.Content) && (CurrentType.ItemType == MenuItemType.Prayer || CurrentType.ItemType == MenuItemType.Goals) ? "◯ " : PostToEdit?.Content;

            if (CurrentType.ItemType == MenuItemType.Prayer || CurrentType.ItemType == MenuItemType.Goals)
            {
                var oldVal = "";
                // Remembers the text before each edit so the after-edit handler can tell what was
                // added.
                ETContent.BeforeTextChanged += (object sender, Android.Text.TextChangedEventArgs args) =>
                {
                    oldVal = ETContent.Text;
                };
                ETContent.AfterTextChanged += (object sender, Android.Text.AfterTextChangedEventArgs args) =>
                {
                    // The added part is found by removing the old text from the new text. Example:
                    // old "◯ Pray", Enter at the end gives "◯ Pray\n"; the remainder "\n" is
                    // turned into "\n◯ ", producing "◯ Pray\n◯ ". Setting Text here fires both
                    // handlers again, but the second remainder is "◯ ", so it stops there.
                    var newVal = oldVal != "" ? ETContent.Text.Replace(oldVal, "") : ETContent.Text;
                    if (newVal == "\n")
                    {
                        ETContent.Text = oldVal + newVal.Replace("\n", "\n◯ ");
                    }
                    if (string.IsNullOrEmpty(ETContent.Text))
                    {
                        ETContent.Text = "◯ ";
                    }

                    // The caret is forced to the end after every change, so new points are always
                    // typed at the bottom.
                    ETContent.SetSelection(ETContent.Text.Length);
                };

            }

            // Builds a hint that looks like three tag chips. The spans cover [0,8) " church ",
            // [9,16) " bible " and [17,30) " holy spirit ", leaving the single spaces at 8 and 16
            // unshaded between them.
            SpannableString spannableString = new SpannableString(" church   bible   holy spirit ...");
            spannableString.SetSpan(new BackgroundColorSpan(ColorHelper.GetLightGrayColor()), 0, " church ".Length, SpanTypes.ExclusiveExclusive);
            spannableString.SetSpan(new BackgroundColorSpan(ColorHelper.GetLightGrayColor()), " church ".Length + 1, " church ".Length + 1 + " bible ".Length, SpanTypes.ExclusiveExclusive);
            spannableString.SetSpan(new BackgroundColorSpan(ColorHelper.GetLightGrayColor()), " church ".Length + " bible ".Length + 2, " church ".Length + " bible ".Length + 2 + " holy spirit ".Length, SpanTypes.ExclusiveExclusive);
            this.ETTags.HintFormatted = spannableString;

            LLAddAudio.Click += LLAddAudioOnClick;
            ETDate.Click += this.ShowDatePicker;
            // Shows the post's CreatedAt in day-month-year form; OnDateSet keeps this text and
            // PostToEdit in step afterwards.
            this.ETDate.Text = this.PostToEdit?.CreatedAt.ToString("dd-MM-yyyy") ?? DateTime.Today.ToString("dd-MM-yyyy");
            TVAddImage.Typeface = TVAddAudio.Typeface = TVAddReminder.Typeface = FontHelper.GetSFTextSemiBold(BaseActivity.Instance);
            TVAddImage.SetTextSize(ComplexUnitType.Sp, 14f);
            TVAddAudio.SetTextSize(ComplexUnitType.Sp, 14f);
            TVAddReminder.SetTextSize(ComplexUnitType.Sp, 14f);

            ETTitle.Typeface = FontHelper.GetSFTextBold(BaseActivity.Instance);
            ETTitle.SetTextColor(ColorHelper.GetPurpleColor());
            ETTitle.SetHintTextColor(ColorHelper.GetPurpleColor());

            if (CurrentType.ItemType == MenuItemType.Sermons)
            {
                this.SetToSermons();
            }

            if (CurrentType.ItemType == MenuItemType.Books)
            {
                this.SetToBooks();
            }

            if (CurrentType.ItemType == MenuItemType.Dreams)
            {
                this.SetToDreams();
            }

            if (CurrentType.ItemType == MenuItemType.Prophecy)
            {
                this.SetToProphecy();
            }

            if (CurrentType.ItemType == MenuItemType.Prayer)
            {
                this.SetToPrayer();
            }

            if (CurrentType.ItemType == MenuItemType.Proclamation)
            {
                this.SetToProclamation();
            }

            if (CurrentType.ItemType == MenuItemType.Goals)
            {
                this.SetToGoals();
            }


            this.SetMedia();

            // Tags are written back in the same "#tag " form that post() splits on, so a round
            // trip keeps them.
            if (PostToEdit.Tags != null)
            {
                foreach (var tag in PostToEdit.Tags)
                {
                    ETTags.Text += $"#{tag} ";
                }
            }
        }

        /// <summary>
        /// Server media becomes either the audio player or a deletable image. Media must carry an
        /// Id, because Value is read unchecked; each non-audio item is shown from its standard
        /// conversion URL.
        /// </summary>
        private void SetMedia()
        {
            if (PostToEdit.Media != null)
            {
                foreach (var media in PostToEdit.Media)
                {
                    if (media.Type == MediaType.Audio)
                    {
                        this.SetAudio(media.Id.Value, media.Url);
                    }
                    else
                    {
                        this.SetImage(media.Conversions.Standard, media.Id.Value);
                    }
                }
            }
        }

        private void SetToGoals()
        {
            ETTitle.Hint = "through the year";
            LLAddReminder.Visibility = VReminder.Visibility = ViewStates.Visible;
            this.SetReminder();
            // Goals get a multi-line "Month" field tagged "label", which post() stores in Label. A
            // height of 0 means wrap content.
            LLMain.AddView(this.AddCustomEditTextFor("Month", "label", PostToEdit?.Label, 0f, true), 2);
        }

        private void SetToProclamation()
        {
            LLAddReminder.Visibility = VReminder.Visibility = ViewStates.Visible;
            this.SetReminder();
        }

        private void SetToPrayer()
        {
            LLAddReminder.Visibility = VReminder.Visibility = ViewStates.Visible;
            LLMain.AddView(this.AddCustomLabelFor("Label", "label", PostToEdit?.Label), 1);
            this.SetReminder();
        }

        /// <summary>
        /// Shows an existing reminder and wires the reminder rows. Step one is the date and time,
        /// and step two is the repeat choice, which is only revealed once step one is set. This is
        /// called once per view setup, and each call adds new click handlers.
        /// </summary>
        private void SetReminder()
        {
            var remindEvery = PostToEdit.GetRemindEvery();
            if (remindEvery != null)
            {
                this.SetReminderStepOne();
                this.SetReminderStepTwo();
            }

            LLAddReminder.Click += (a, b) =>
            {
                // DatePicker months are zero-based, hence the +1 when reading the result and the
                // -1 when seeding it with today.
                var dateDialog = new DatePickerDialog(BaseActivity.Instance, (sender, args) =>
                     {
                         Time = new DateTime(args.Year, args.Month + 1, args.DayOfMonth, Time.Hour, Time.Minute, 0);
                         IVDeleteReminder.Visibility = TVDeleteReminder.Visibility = ViewStates.Visible;
                         this.SetReminderStepOne();
                     }, DateTime.Now.Year, DateTime.Now.Month - 1, DateTime.Now.Day);

                var timePickerDialog = new TimePickerDialog(BaseActivity.Instance, (o, args) =>
                     {
                         Time = new DateTime(Time.Year, Time.Month, Time.Day, args.HourOfDay, args.Minute, 0);
                         PostToEdit.NextReminder = Time;
                         IVDeleteReminder.Visibility = TVDeleteReminder.Visibility = ViewStates.Visible;
                         this.SetReminderStepOne();


                     }, DateTime.Now.Hour, DateTime.Now.Minute, true);

                // Both dialogs open at once. The date dialog is shown last, so it sits on top and
                // is answered first, and the time dialog underneath completes the reminder.
                timePickerDialog.Show();
                dateDialog.Show();
            };

            LLAddReminder2.Click += (a, b) =>
            {
                var optionsDialog = new AlertDialog.Builder(BaseActivity.Instance);
                optionsDialog.SetTitle("Select reminder");
                // Goals offer week, month and year intervals; other types offer days of the week.
                var values = PostToEdit.Category.ToLower() == "goals" ? Intervals : Days;
                optionsDialog.SetItems(values.Values.ToArray(), (sender, args) =>
                     {
                         string[] items = values.Values.ToArray();
                         (sender as AlertDialog)?.Dismiss();
                         TVAddReminder2.Text = items.ElementAt(args.Which);
                         // The stored key is looked up by the picked row's position.
                         PostToEdit.RemindEvery = Days.Keys.ElementAt(args.Which);
                         this.SetReminderStepTwo();

                     });
                optionsDialog.Show();
            };

            TVDeleteReminder.Click += TVDeleteReminderOnClick;
            IVDeleteReminder.Click += TVDeleteReminderOnClick;
            TVDeleteReminder2.Click += TVDeleteReminderOnClick2;
            IVDeleteReminder2.Click += TVDeleteReminderOnClick2;
        }

        /// <summary>
        /// Removing the date and time also hides the repeat row and resets it, because a repeat
        /// without a first reminder is not kept.
        /// </summary>
        private void TVDeleteReminderOnClick(object sender, EventArgs e)
        {
            this.IVAddReminder.SetColorFilter(ColorHelper.GetSubTextColor(), PorterDuff.Mode.SrcAtop);
            this.TVAddReminder.SetTextColor(ColorHelper.GetSubTextColor());
            this.TVAddReminder.Text = "Set reminder";
            IVDeleteReminder.Visibility = TVDeleteReminder.Visibility = ViewStates.Gone;
            LineReminder2.Visibility = LLAddReminder2.Visibility = ViewStates.Gone;
            this.TVDeleteReminderOnClick2(sender, e);
            PostToEdit.NextReminder = null;
        }

        private void TVDeleteReminderOnClick2(object sender, EventArgs e)
        {
            this.TVAddReminder2.SetTextColor(ColorHelper.GetSubTextColor());
            this.IVAddReminder2.SetColorFilter(ColorHelper.GetSubTextColor(), PorterDuff.Mode.SrcAtop);
            this.IVDeleteReminder2.Visibility = TVDeleteReminder2.Visibility = ViewStates.Gone;
            // -2 is not a key in Days or Intervals, so the cleared repeat matches none of the
            // offered choices.
            PostToEdit.RemindEvery = -2;
            TVAddReminder2.Text = CurrentType.ItemType switch
            {
                MenuItemType.Prayer => "Repeat this prayer",
                MenuItemType.Goals => "Repeat this goal",
                _ => "Repeat this proclamation"
            };
        }

        private void SetReminderStepOne()
        {
            // Goals show the full date and time of the reminder, while other types show only the
            // time of day.
            TVAddReminder.Text = PostToEdit?.NextReminder != null
                ? (PostToEdit?.Category.ToLower() == "goals" ? PostToEdit.NextReminder.Value.ToString("dd-MM-yyyy HH:mm") : PostToEdit.NextReminder.Value.ToString("HH:mm"))
                : "Set reminder";
            IVAddReminder.SetColorFilter(ColorHelper.GetMainColor(), PorterDuff.Mode.SrcAtop);
            this.TVAddReminder.SetTextColor(ColorHelper.GetMainColor());

            IVDeleteReminder.Visibility = TVDeleteReminder.Visibility = ViewStates.Visible;
            LineReminder2.Visibility = LLAddReminder2.Visibility = ViewStates.Visible;
        }

        private void SetReminderStepTwo()
        {
            // Falls back to a type-specific prompt while no repeat is set.
            TVAddReminder2.Text = PostToEdit.GetRemindEvery() ?? (CurrentType.ItemType switch
            {
                MenuItemType.Prayer => "Repeat this prayer",
                MenuItemType.Goals => "Repeat this goal",
                _ => "Repeat this proclamation"
            });
            IVDeleteReminder2.Visibility = TVDeleteReminder2.Visibility = ViewStates.Visible;
            IVAddReminder2.SetColorFilter(ColorHelper.GetMainColor(), PorterDuff.Mode.SrcAtop);
            this.TVAddReminder2.SetTextColor(ColorHelper.GetMainColor());
        }

        /// <summary>
        /// Tints the switch track and thumb with the main color when on and light gray when off. It
        /// is also called with null arguments to apply the starting colors.
        /// </summary>
        private void SetSwitchState(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (SWHappened.Checked)
            {
                SWHappened.TrackDrawable.SetColorFilter(ColorHelper.GetMainColor(), PorterDuff.Mode.SrcAtop);
                SWHappened.ThumbDrawable.SetColorFilter(ColorHelper.GetMainColor(), PorterDuff.Mode.SrcAtop);
            }
            else
            {
                SWHappened.TrackDrawable.SetColorFilter(ColorHelper.GetLightGrayColor(), PorterDuff.Mode.SrcAtop);
                SWHappened.ThumbDrawable.SetColorFilter(ColorHelper.GetLightGrayColor(), PorterDuff.Mode.SrcAtop);
            }
        }


        /// <summary>
        /// Rebuilds the audio area. Any existing player is removed and disposed, then either a
        /// player is added for a local recording or server URL, or the "add audio" row is shown
        /// again. The player's last argument is true when there is no server URL, which marks a
        /// local file.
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
                LLAddAudio.Visibility = VAudio.Visibility = ViewStates.Gone;

                AudioPlayerView = new AudioPlayerView(BaseActivity.Instance, itemId, AudioFilePath ?? audioURL, audioURL == null);

                AudioPlayerView.SetView(addMarginTopBottom: true, showDelete: true, delete: this.deleteAudio);

                // The player is placed a fixed number of children before the end of LLMain.
                // Reminder-bearing types (proclamation, prayer, goals) use a larger offset than
                // the others.
                LLMain.AddView(AudioPlayerView, (CurrentType.ItemType == MenuItemType.Proclamation || CurrentType.ItemType == MenuItemType.Prayer || CurrentType.ItemType == MenuItemType.Goals)
                    ? LLMain.ChildCount - 10
                    : LLMain.ChildCount - 6);
            }
            else
            {
                LLAddAudio.Visibility = VAudio.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Called from the player's delete control. Any local recording is deleted from disk first.
        /// An id of 0 means the player was local, so only the UI is rebuilt; otherwise the post's
        /// first audio media is deleted on the server before the UI is rebuilt.
        /// </summary>
        void deleteAudio(int id)
        {
            if (File.Exists(AudioFilePath))
            {
                File.Delete(AudioFilePath);
            }

            AudioFilePath = null;
            if (id == 0) SetAudio();
            else
            {
                if (PostToEdit != null)
                {
                    var audio = PostToEdit.Media.Find(a => a.Type == MediaType.Audio);
                    if (audio != null)
                    {
                        this.IsLoading = true;
                        Task.Run(async () =>
                        {
                            try
                            {
                                var res = await DI.Container.GetInstance<IPostService>().DeleteMedia(PostToEdit.Id.Value, audio.Id.Value);
                                if (!res)
                                {
                                    throw new Exception("WTF");
                                }
                                // The player is only rebuilt after the server confirms the delete;
                                // a failed delete shows the error and keeps it.
                                RunOnUiThread(() => SetAudio());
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
                        RunOnUiThread(() => SetAudio());
                    }
                }
            }

        }

        private void LLAddAudioOnClick(object sender, EventArgs e)
        {
            // The recorder hands back a file path, which becomes the pending upload and replaces
            // any current player.
            var fragment = new AudioRecordFragment((audioFilePath) =>
            {
                this.AudioFilePath = audioFilePath;
                this.SetAudio();
            }, true);
            this.ShowFragment(fragment, new List<int>()
            {
                EnterAnimation,
                ExitAnimation,
                EnterAnimation,
                ExitAnimation,
            });
        }

        /// <summary>
        /// The picker always opens on today's date, not on the post's current date.
        /// </summary>
        private void ShowDatePicker(object sender, EventArgs e)
        {
            DateTime date = DateTime.Today;
            var dpd = new DatePickerDialog(BaseActivity.Instance, OnDateSet, date.Year, date.Month - 1, date.Day);
            dpd.Show();
        }

        /// <summary>
        /// Writes the picked date to both the date field and CreatedAt.
        /// </summary>
        private void OnDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            ETDate.Text = e.Date.ToString("dd-MM-yyyy");
            PostToEdit.CreatedAt = e.Date;
        }

        /// <summary>
        /// Adds the dream/vision selector and the location, label and explanation fields. The
        /// explanation goes in at index 6, after the rows already present in the layout.
        /// </summary>
        private void SetToDreams()
        {
            SWHappened.CheckedChange += SetSwitchState;
            SetSwitchState(null, null);

            // Seeds the selection from the post so saving without touching the control keeps the
            // current type.
            TempSelectedType = PostToEdit.Type.ToLower();
            var segmentedControl = new SegmentedControl(BaseActivity.Instance, str => { TempSelectedType = str; }, PostToEdit.Type.ToLower())
            {
                Items = new List<string>() { "Dream", "Vision" },
            };
            LLMain.AddView(segmentedControl, 1);
            LLMain.AddView(this.AddCustomLabelFor("Location", "where", PostToEdit?.Where), 2);
            LLMain.AddView(this.AddCustomLabelFor("Label", "label", PostToEdit?.Label), 3);
            LLMain.AddView(this.AddCustomEditTextFor("Type explanation ask God for wisdom and insight", "explanation", PostToEdit?.Explanation, 0f, true), 6);
        }

        /// <summary>
        /// Prophecy shows the fulfilled switch and three single-line fields, whose tags match the
        /// ones post() reads.
        /// </summary>
        private void SetToProphecy()
        {
            SWHappened.Visibility = ViewStates.Visible;
            SWHappened.CheckedChange += SetSwitchState;
            SetSwitchState(null, null);
            LLMain.AddView(this.AddCustomEditTextFor("By", "through", PostToEdit?.Through, 40f), 1);
            LLMain.AddView(this.AddCustomEditTextFor("Location", "where", PostToEdit?.Where, 40f), 2);
            LLMain.AddView(this.AddCustomEditTextFor("For", "for", PostToEdit?.For, 40f), 3);
        }

        private void SetToSermons()
        {
            LLMain.AddView(this.AddCustomLabelFor("Teacher", "teacher", PostToEdit?.Speaker), 1);
            LLMain.AddView(this.AddCustomLabelFor("Location", "where", PostToEdit?.Where), 2);
        }

        /// <summary>
        /// Replaces the plain title field with a label tagged "title" and adds author and chapter
        /// rows. The chapter field is only created when the field is still null.
        /// </summary>
        private void SetToBooks()
        {
            ETTitle.Visibility = ViewStates.Gone;
            BookTitle = this.AddCustomLabelFor("Book Title", "title", PostToEdit?.Title);
            LLMain.AddView(BookTitle, 1);
            LLMain.AddView(this.AddCustomLabelFor("Author", "author", PostToEdit?.Speaker), 2);
            if (BookChapterEditText == null)
                BookChapterEditText = this.AddCustomEditTextFor("Chapter/ page number", "chapter", PostToEdit?.Chapter);
            LLMain.AddView(BookChapterEditText, 3);
            BookChapterEditText.FocusableInTouchMode = true;
            BookChapterEditText.FocusChange += BookChapterEditText_FocusChange;
        }

        /// <summary>
        /// Only reacts when focus is gained. If the book title is "bible" (any case), the keyboard
        /// is hidden and focus is cleared so no typing starts, and a chapter picker opens whose
        /// result is written to both PostToEdit and the field.
        /// </summary>
        private void BookChapterEditText_FocusChange(object sender, EventArgs e)
        {
            if (!BookChapterEditText.HasFocus) return;
            var isBible = BookTitle.Text.ToLower() == "bible";
            if (isBible)
            {
                BaseActivity.Instance.HideKeyboard();
                BookChapterEditText.ClearFocus();
                var fragment = new BibleFragment((s) =>
                {
                    this.PostToEdit.Chapter = s;
                    BookChapterEditText.Text = s;
                });
                this.ShowFragment(fragment, new List<int>()
                {
                    EnterAnimation,
                    ExitAnimation,
                    EnterAnimation,
                    ExitAnimation,
                });
            }
        }


        /// <summary>
        /// Creates a 40dp tagged row whose tag lets post() read it back. When clickable, it opens a
        /// label picker for this category and title, and the picked value is saved with SaveLabel
        /// and shown in the row.
        /// </summary>
        private TextView AddCustomLabelFor(string title, string tag, string currentVal, bool addClick = true)
        {
            var tv = new TextView(BaseActivity.Instance);
            tv.Tag = tag;
            tv.SetBackgroundColor(ColorHelper.GetBackgroundColor());
            LinearLayout.LayoutParams lprams = new LinearLayout.LayoutParams(
                LinearLayout.LayoutParams.MatchParent,
                AndroidHelper.pxFromDp(BaseActivity.Instance, 40));
            int margin = AndroidHelper.pxFromDp(BaseActivity.Instance, 10);
            lprams.SetMargins(0, margin, 0, 0);
            tv.LayoutParameters = lprams;
            tv.SetTextSize(ComplexUnitType.Sp, 15);
            tv.Text = currentVal;
            tv.Hint = title;
            if (addClick)
                tv.Click += (a, b) =>
                {
                    var fragment = new LabelCategoryFragment(CurrentType.Name.ToLower(), title) { Tapped = (val) => { SaveLabel(title, val); tv.Text = val; } };
                    this.ShowFragment(fragment, new List<int>()
                    {
                        EnterAnimation,
                        ExitAnimation,
                        EnterAnimation,
                        ExitAnimation,
                    });
                };

            return tv;
        }

        /// <summary>
        /// Creates a tagged editable row. A height of 0 means wrap content, and multi-line rows are
        /// also given a 100dp minimum height.
        /// </summary>
        private TextView AddCustomEditTextFor(string title, string tag, string currentVal, float heightInDp = 40, bool isMultiLine = false)
        {
            var tv = new EditText(BaseActivity.Instance);
            tv.Tag = tag;
            tv.SetBackgroundColor(ColorHelper.GetBackgroundColor());
            LinearLayout.LayoutParams lprams = new LinearLayout.LayoutParams(
                LinearLayout.LayoutParams.MatchParent,
                heightInDp == 0 ? LinearLayout.LayoutParams.WrapContent : AndroidHelper.pxFromDp(BaseActivity.Instance, heightInDp));
            if (isMultiLine)
            {
                tv.SetMinimumHeight(AndroidHelper.pxFromDp(BaseActivity.Instance, 100));
            }

            int margin = AndroidHelper.pxFromDp(BaseActivity.Instance, 15);
            tv.SetPadding(0, 0, 0, 0);
            lprams.SetMargins(0, margin, 0, 0);
            tv.LayoutParameters = lprams;
            tv.SetTextSize(ComplexUnitType.Sp, 15);
            tv.Text = currentVal;
            tv.Hint = title;
            return tv;
        }

        /// <summary>
        /// A new local image goes into Images so post() uploads it. Deleting it before the upload
        /// removes it from both the list and the container, so it is never sent.
        /// </summary>
        private void SetImage(Bitmap image)
        {
            var imageView = new DeletableImageView(BaseActivity.Instance, image,
                (toRemove) =>
                {
                    Images.Remove(toRemove);
                    LLImagesContainer.RemoveView(toRemove);
                });
            imageView.SetView(Resource.Drawable.placeholder);
            Images.Add(imageView);
            this.LLImagesContainer.AddView(imageView);
        }

        /// <summary>
        /// A server image is not added to Images, so it is never uploaded again. Deleting it calls
        /// the server unless its ItemID is 0, and the view is only removed after that succeeds.
        /// </summary>
        private void SetImage(string imageURL, int itemID)
        {
            var imageView = new DeletableImageView(BaseActivity.Instance, imageURL, itemID,
                async (toRemove) =>
                {
                    var success = toRemove.ItemID == 0;
                    // delete image
                    if (!success)
                        success = await DeleteImage(toRemove.ItemID);

                    if (!success) return;
                    LLImagesContainer.RemoveView(toRemove);
                });
            imageView.SetView(Resource.Drawable.placeholder);
            this.LLImagesContainer.AddView(imageView);
        }

        /// <summary>
        /// Deletes one media item from the current post. Errors are shown to the user and reported
        /// as false, so the caller keeps the view on failure.
        /// </summary>
        private async Task<bool> DeleteImage(int itemId)
        {
            this.IsLoading = true;
            try
            {
                var res = await DI.Container.GetInstance<IPostService>().DeleteMedia(this.PostToEdit.Id.Value, itemId);
                if (!res) throw new Exception("WTF");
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

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            if (requestCode == RequestImage)
            {
                // The captured photo is loaded through CameraHelper, bounded to 1024 by 1024
                // pixels.
                var res = CameraHelper.LoadAndResizeBitmap(BaseActivity.Instance, 1024, 1024);
                if (res.image != null)
                {
                    this.SetImage(res.image);
                }
                // Returns early, so the base handler does not run for camera results.
                return;
            }
            else if (requestCode == ImageHelper.REQUEST_PICK_IMAGE)
            {
                try
                {
                    // No returned intent means nothing was picked; this also returns before the
                    // base handler.
                    if (data == null) return;
                    Android.Net.Uri Uri = data.Data;

                    int maxWidthInPX = 900;
                    int maxHeightInPX = 900;
                    // Resolves the picked content URI to a file path, then loads the image bounded
                    // to 900 by 900 pixels and rotates it as its orientation requires.
                    string filePath = global::RaltaBex.Droid.Helpers.ImageFilePath.GetPath(BaseActivity.Instance, Uri);


                    Java.IO.File imgFile = new Java.IO.File(filePath);
                    var image = BitmapHelpers.LoadAndResizeBitmap(imgFile.Path, maxWidthInPX, maxHeightInPX);
                    image = BitmapHelpers.rotateImageIfRequired(this.Activity, image, Uri, filePath);
                    if (image != null)
                    {
                        RunOnUiThread(() =>
                        {
                            this.SetImage(image);
                        });
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while resolving or decoding is logged and shown as an alert
                    // instead of being thrown.
                    Log.Debug(Tag, ex.Message);
                    RunOnUiThread(() =>
                    {
                        AlertHelperClass.ShowAlert(BaseActivity.Instance, "Oeps!", ex.Message, "OK");
                    });
                }
            }



            base.OnActivityResult(requestCode, resultCode, data);
        }

        /// <summary>
        /// Offers camera or gallery. Cancel has no handler, so it only closes the sheet.
        /// </summary>
        void PromptPhoto(object sender, EventArgs e)
        {
            global::RaltaBex.Droid.Dialogs.ActionSheetDialog actionSheet = new ActionSheetDialog(BaseActivity.Instance);
            actionSheet.AddButton("Take a picture", this.CameraButton_TouchUpInside, Color.DodgerBlue);
            actionSheet.AddButton("Choose photo", this.PhotoLibButton_TouchUpInside, Color.DodgerBlue);
            actionSheet.AddButton("Cancel", null, Color.DodgerBlue);
            actionSheet.Show();
        }

        void CameraButton_TouchUpInside(object sender, EventArgs e)
        {
            // Re-subscribing after unsubscribing keeps exactly one CameraPermissionGranted
            // handler, however often the button is tapped.
            BaseActivity.Instance.PermissionGranted -= CameraPermissionGranted;
            BaseActivity.Instance.PermissionGranted += CameraPermissionGranted;

            if (BaseActivity.Instance.hasPermissions(Android.Manifest.Permission.Camera))
            {
                var camera = CameraHelper.GetCameraIntent();
                StartActivityForResult(camera, RequestImage);
            }
            else
            {
                // Without camera access, asks for camera and storage permissions. The callback
                // retries only if camera access was granted.
                BaseActivity.Instance.GetPermissions(new[]
                {
                    Android.Manifest.Permission.Camera,
                    Android.Manifest.Permission.ReadExternalStorage,
                    Android.Manifest.Permission.WriteExternalStorage

                }, (a, b) =>
                {
                    if (BaseActivity.Instance.hasPermissions(Android.Manifest.Permission.Camera)) CameraButton_TouchUpInside(null, null);
                }, 123);
            }
        }

        void CameraPermissionGranted(object a, bool b)
        {
            CameraButton_TouchUpInside(null, null);
        }

        /// <summary>
        /// Same flow as the camera button, but only the two storage permissions are needed, and the
        /// gallery chooser's result comes back with the REQUEST_PICK_IMAGE code.
        /// </summary>
        void PhotoLibButton_TouchUpInside(object sender, EventArgs e)
        {
            BaseActivity.Instance.PermissionGranted -= PhotoLibPermissionGranted;
            BaseActivity.Instance.PermissionGranted += PhotoLibPermissionGranted;

            if (BaseActivity.Instance.hasPermissions(
               Android.Manifest.Permission.ReadExternalStorage,
               Android.Manifest.Permission.WriteExternalStorage))
            {
                Intent imageIntent = new Intent(Intent.ActionPick, MediaStore.Images.Media.ExternalContentUri);
                imageIntent.SetType("image/*");
                StartActivityForResult(Intent.CreateChooser(imageIntent, "Select photo"), ImageHelper.REQUEST_PICK_IMAGE);
            }
            else
            {
                BaseActivity.Instance.GetPermissions(new[]
{
                    Android.Manifest.Permission.ReadExternalStorage,
                    Android.Manifest.Permission.WriteExternalStorage

                }, (a, b) =>
                {
                    // Retries the pick when the request callback reports true.
                    if (b) PhotoLibButton_TouchUpInside(null, null);
                }, 999);
            }
        }

        void PhotoLibPermissionGranted(object a, bool b)
        {
            PhotoLibButton_TouchUpInside(null, null);
        }
    }
}
