/*
 * Shows the signed-in user's profile screen. OnCreateView inflates the Profile layout, binds the
 * views with Cheeseknife and styles them. OnActivityCreated wires the header buttons, and every
 * OnResume reloads the user through GetUser and fills the fields in SetUserInfo. The save button
 * opens a bottom sheet whose Edit profile, Vision and Goals actions each open another fragment.
 * Edit profile receives OnResume as its callback, so the screen refreshes after editing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using Com.Lilarcor.Cheeseknife;
using RaltaBex.Droid.Dialogs;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Fragments.Tabs.Menu.Profile.Goals;
using RaltaBex.Droid.Fragments.Tabs.Menu.Profile.Vision;
using RaltaBex.Droid.Fragments.Type;
using RaltaBex.Droid.Helpers;
using RaltaBex.Interfaces.Services;
using RaltaBex.Store.Models.Posts;
using Xamarin.Essentials;

namespace RaltaBex.Droid.Fragments.Tabs.Menu.Profile
{
    public class ProfileFragment : BaseFragment
    {
        public ProfileFragment()
        {
        }

        /// <summary>
        /// Cheeseknife.Inject in OnCreateView fills these view fields from the layout. They stay
        /// null until that call, so no code may touch them before OnCreateView has run.
        /// </summary>
        [InjectView(Resource.Id.profileImage)]
        public ImageView ProfileImage;
        [InjectView(Resource.Id.iBtnBack)]
        public ImageButton BackBtn;
        [InjectView(Resource.Id.iBtnSave)]
        public ImageButton SaveBtn;
        [InjectView(Resource.Id.Title)]
        public TextView Title;
        [InjectView(Resource.Id.nameTitle)]
        public TextView NameTitle;
        [InjectView(Resource.Id.nameText)]
        public TextView NameText;
        [InjectView(Resource.Id.meaningTitle)]
        public TextView MeaningTitle;
        [InjectView(Resource.Id.meaningText)]
        public TextView MeaningText;
        [InjectView(Resource.Id.birthTitle)]
        public TextView BirthTitle;
        [InjectView(Resource.Id.birthText)]
        public TextView BirthText;
        [InjectView(Resource.Id.confessionTitle)]
        public TextView ConfessionTitle;
        [InjectView(Resource.Id.confessionText)]
        public TextView ConfessionText;
        [InjectView(Resource.Id.baptismTitle)]
        public TextView BaptismTitle;
        [InjectView(Resource.Id.baptismText)]
        public TextView BaptismText;
        [InjectView(Resource.Id.weddingTitle)]
        public TextView WeddingTitle;
        [InjectView(Resource.Id.weddingText)]
        public TextView WeddingText;
        [InjectView(Resource.Id.otherTitle)]
        public TextView OtherTitle;
        [InjectView(Resource.Id.otherText)]
        public TextView OtherText;
        [InjectView(Resource.Id.llBtnCont)]
        public LinearLayout LLBtnCont;
        [InjectView(Resource.Id.visionBtn)]
        public Button VisionBtn;
        [InjectView(Resource.Id.goalsBtn)]
        public Button GoalsBtn;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.Profile, container, false);

            // Injection must come before SetColorsAndFonts and the Title assignment, because both
            // dereference the injected fields.
            Cheeseknife.Inject(this, view);
            SetColorsAndFonts();

            Title.Text = "Me";

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            // GetUser is not awaited, so OnResume returns while loading continues. Failures are
            // caught and shown inside GetUser, so they never reach the lifecycle callback.
            GetUser();
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            // The click handlers below need the injected buttons, which exist only once a view has
            // been created, so wiring is skipped when there is none.
            if (View == null)
            {
                return;
            }

            BackBtn.Click += (a, b) =>
            {
                BaseActivity.Instance.HideFragment(this, true);
            };
            SaveBtn.Click += (a, b) =>
            {
                // The sheet is built anew on each tap, so the Vision and Goals choices read
                // CurrentUser as it is at that moment.
                BottomSheetDialog bottomSheetDialog = new BottomSheetDialog(BaseActivity.Instance);
                bottomSheetDialog.AddButton("Edit profile", (s, e) =>
                {
                    // Passing OnResume lets the edit screen trigger GetUser and SetUserInfo again,
                    // so the changed values appear here afterwards.
                    EditProfileFragment fragment = new EditProfileFragment(BaseActivity.Instance.CurrentUser, OnResume);
                    BaseActivity.Instance.ShowFragment(fragment, null);
                }, Color.DodgerBlue);
                bottomSheetDialog.AddButton("Vision", (s, e) =>
                {
                    // Collects the eight vision texts. If Validator.AllEmpty reports them all
                    // empty, the editor opens with no existing data; otherwise the read-only
                    // VisionFragment opens.
                    List<string> items = new List<string>();

                    items.Add(CurrentUser.Church);
                    items.Add(CurrentUser.Family);
                    items.Add(CurrentUser.Israel);
                    items.Add(CurrentUser.World);
                    items.Add(CurrentUser.YourCity);
                    items.Add(CurrentUser.YourCountry);
                    items.Add(CurrentUser.Personal);
                    items.Add(CurrentUser.Marriage);

                    var allEmpty = Validator.AllEmpty(items);

                    BaseFragment fragment;
                    if (allEmpty)
                    {
                        fragment = new EditVisionFragment(null);
                    } else
                    {
                        fragment = new VisionFragment();
                    }
                    ShowFragment(fragment, new List<int>());
                }, Color.DodgerBlue);

                bottomSheetDialog.AddButton("Goals", (s, e) =>
                {
                    if (CurrentUser.Goals == null)
                    {
                        // With no goals yet, the generic add screen opens for the Goals type. Its
                        // callback stores the created post in CurrentUser.Goals, so the next tap
                        // on Goals opens GoalsFragment instead.
                        ShowFragment(new AddTypeFragment(new MenuItemObject { Name = "Goals", ItemType = MenuItemType.Goals }, null, null, post => CurrentUser.Goals = post), new List<int>());
                    } else
                    {
                        ShowFragment(new GoalsFragment(), new List<int>());
                    }
                }, Color.DodgerBlue);

                bottomSheetDialog.Show();
            };
        }

        /// <summary>
        /// Returns true after the fields are scheduled for display and false after the error has
        /// been shown. IsLoading is reset in finally on both paths.
        /// </summary>
        async Task<bool> GetUser()
        {
            IsLoading = true;
            try
            {
                // The ??= asks the server only while CurrentUser is null. Once it is set, later
                // resumes reuse the held object without another request.
                CurrentUser ??= await DI.Container.GetInstance<IUserService>().GetUserFromServer();
                // SetUserInfo writes to views, so it is posted to the UI thread whatever thread
                // the await continued on.
                RunOnUiThread(SetUserInfo);
                return true;
            }
            catch (Exception ex)
            {
                ShowErrorOfType(ex);
                return false;
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Does nothing when there is no user, leaving the views as they were. Each field pair
        /// shows the value or "-" and hides both title and text when the value is null or empty.
        /// For example, a Name of "" sets NameText to "-", but NameTitle and NameText both become
        /// Gone.
        /// </summary>
        void SetUserInfo()
        {
            if (BaseActivity.Instance.CurrentUser == null)
            {
                return;
            }

            NameText.Text = !string.IsNullOrEmpty(BaseActivity.Instance.CurrentUser.Name) ? BaseActivity.Instance.CurrentUser.Name : "-";
            NameTitle.Visibility = NameText.Visibility = string.IsNullOrEmpty(BaseActivity.Instance.CurrentUser.Name) ? ViewStates.Gone : ViewStates.Visible;
            MeaningText.Text = !string.IsNullOrEmpty(BaseActivity.Instance.CurrentUser.NameMeaning) ? BaseActivity.Instance.CurrentUser.NameMeaning : "-";
            MeaningTitle.Visibility = MeaningText.Visibility = string.IsNullOrEmpty(BaseActivity.Instance.CurrentUser.NameMeaning) ? ViewStates.Gone : ViewStates.Visible;
            BirthText.Text = !string.IsNullOrEmpty(BaseActivity.Instance.CurrentUser.BirthText) ? BaseActivity.Instance.CurrentUser.BirthText : "-";
            BirthTitle.Visibility = BirthText.Visibility = string.IsNullOrEmpty(BaseActivity.Instance.CurrentUser.BirthText) ? ViewStates.Gone : ViewStates.Visible;
            ConfessionText.Text = !string.IsNullOrEmpty(BaseActivity.Instance.CurrentUser.ConfessionText) ? BaseActivity.Instance.CurrentUser.ConfessionText : "-";
            ConfessionTitle.Visibility = ConfessionText.Visibility = string.IsNullOrEmpty(BaseActivity.Instance.CurrentUser.ConfessionText) ? ViewStates.Gone : ViewStates.Visible;
            BaptismText.Text = !string.IsNullOrEmpty(BaseActivity.Instance.CurrentUser.BaptismLong) ? BaseActivity.Instance.CurrentUser.BaptismLong : "-";
            BaptismTitle.Visibility = BaptismText.Visibility = string.IsNullOrEmpty(BaseActivity.Instance.CurrentUser.BaptismLong) ? ViewStates.Gone : ViewStates.Visible;
            WeddingText.Text = !string.IsNullOrEmpty(BaseActivity.Instance.CurrentUser.WeddingText) ? BaseActivity.Instance.CurrentUser.WeddingText : "-";
            WeddingTitle.Visibility = WeddingText.Visibility = string.IsNullOrEmpty(BaseActivity.Instance.CurrentUser.WeddingText) ? ViewStates.Gone : ViewStates.Visible;
            OtherText.Text = !string.IsNullOrEmpty(BaseActivity.Instance.CurrentUser.OtherText) ? BaseActivity.Instance.CurrentUser.OtherText : "-";
            OtherTitle.Visibility = OtherText.Visibility = string.IsNullOrEmpty(BaseActivity.Instance.CurrentUser.OtherText) ? ViewStates.Gone : ViewStates.Visible;

            // The placeholder is set first, so a user without an AvatarURL always shows the
            // default image. With a URL, ImageResizerHelper loads the avatar into the same view
            // using CurrentUser's AvatarId and AvatarURL.
            ProfileImage.SetImageResource(Resource.Drawable.profileTmp);
            if (BaseActivity.Instance.CurrentUser.AvatarURL != null)
            {
                ImageResizerHelper.SetImage(BaseActivity.Instance, CurrentUser.AvatarId, CurrentUser.AvatarURL, ProfileImage, true);
            }
        }

        /// <summary>
        /// Gives all seven section titles the semibold font and all seven values the regular text
        /// font, each with one shared assignment chain. Only fonts, borders and colors are set
        /// here, so this must run after injection but does not depend on user data.
        /// </summary>
        private void SetColorsAndFonts()
        {
            NameTitle.Typeface = MeaningTitle.Typeface = BirthTitle.Typeface = ConfessionTitle.Typeface = BaptismTitle.Typeface =
                WeddingTitle.Typeface = OtherTitle.Typeface = FontHelper.GetPoppinsSemiBold(BaseActivity.Instance);
            NameText.Typeface = MeaningText.Typeface = BirthText.Typeface = ConfessionText.Typeface = BaptismText.Typeface =
                WeddingText.Typeface = OtherText.Typeface = FontHelper.GetSFTextRegular(BaseActivity.Instance);

            // The profile image gets a bordered background built from a light pink color and the
            // background color.
            ProfileImage.Background = ColorHelper.GetBorder(ColorHelper.GetLightPinkColor(), 2, ColorHelper.GetBackgroundColor(), 45, BaseActivity.Instance);

            Title.Typeface = FontHelper.GetSFTextBold(BaseActivity.Instance);
            // Both action buttons get the same border drawable built from the main color, with
            // text in the background color.
            VisionBtn.Background = ColorHelper.GetBorder(ColorHelper.GetMainColor(), 0, ColorHelper.GetMainColor(), 20, BaseActivity.Instance);
            GoalsBtn.Background = ColorHelper.GetBorder(ColorHelper.GetMainColor(), 0, ColorHelper.GetMainColor(), 20, BaseActivity.Instance);
            VisionBtn.Typeface = GoalsBtn.Typeface = FontHelper.GetPoppinsSemiBold(BaseActivity.Instance);
            VisionBtn.SetTextColor(ColorHelper.GetBackgroundColor());
            GoalsBtn.SetTextColor(ColorHelper.GetBackgroundColor());
        }
    }
}
