    /*
     * A base class for the app's AndroidX fragments: it wires up the shared tab bar and toolbar
     * views and forwards navigation, progress, error and vibration calls to the single
     * BaseActivity.Instance. The current user, the selected menu item and the in-app-purchase flag
     * all live on the activity, so every fragment reads and writes the same values. Tab bar taps
     * either toggle the drawer, open a search screen, or pick a creation screen from the fragment
     * type and the selected menu item. Subscription validation calls the profile endpoint, reloads
     * the user, then runs a subclass callback on the UI thread.
     */
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Android.App;
    using Android.Content;
    using Android.Content.Res;
    using Android.Graphics;
    using Android.Graphics.Drawables;
    using Android.OS;
    using Android.Runtime;
    using Android.Util;
    using Android.Views;
    using Android.Views.InputMethods;
    using Android.Widget;
    using Com.Lilarcor.Cheeseknife;
    using RaltaBex.Droid.Dialogs;
    using RaltaBex.Droid.Fragments.Categories;
    using RaltaBex.Droid.Fragments.Prayer;
    using RaltaBex.Droid.Fragments.Tabs.Menu;
    using RaltaBex.Droid.Fragments.Tabs.Search;
    using RaltaBex.Droid.Fragments.Type;
    using RaltaBex.Droid.Helpers;
    using RaltaBex.Interfaces.Repositories;
    using RaltaBex.Store.Models;
    using RaltaBex.Store.Models.Posts;
    using Java.Lang;
    using Java.Interop;
    using SimpleInjector;
    using static Android.App.ActivityManager;
    using AndroidX.Fragment.App;
	using RaltaBex.Interfaces.ApiEndpoints;
	using RaltaBex.Interfaces.Services;

	namespace RaltaBex.Droid.Fragments.Base
{
    public class BaseFragment : AndroidX.Fragment.App.Fragment
    {
        /// <summary>
        /// Cheeseknife fills these fields from the ids in the attributes; the methods below test
        /// TabbarLayout, BackBtn, RightBtn and RightBtnImage for null before using the related
        /// views.
        /// </summary>
        [InjectView(Resource.Id.TabbarLayout)]
        public RelativeLayout TabbarLayout;
        [InjectView(Resource.Id.MenuLayout)]
        public RelativeLayout MenuLayout;
        [InjectView(Resource.Id.AddLayout)]
        public RelativeLayout AddLayout;
        [InjectView(Resource.Id.SearchLayout)]
        public RelativeLayout SearchLayout;
        [InjectView(Resource.Id.MenuImageView)]
        public ImageView MenuImageView;
        [InjectView(Resource.Id.MenuTextView)]
        public TextView MenuTextView;
        [InjectView(Resource.Id.UnreadCountTextView)]
        public TextView UnreadCountTextView;
        [InjectView(Resource.Id.AddImageView)]
        public ImageView AddImageView;
        [InjectView(Resource.Id.SearchImageView)]
        public ImageView SearchImageView;
        [InjectView(Resource.Id.SearchTextView)]
        public TextView SearchTextView;

        [InjectView(Resource.Id.toolbar)]
        public AndroidX.AppCompat.Widget.Toolbar Toolbar;
        [InjectView(Resource.Id.PageTitle)]
        public TextView PageTitle;
        [InjectView(Resource.Id.BackBtn)]
        public ImageButton BackBtn;
        [InjectView(Resource.Id.BackBtnText)]
        public Button BackBtnText;
        [InjectView(Resource.Id.RightBtn)]
        public Button RightBtn;
        [InjectView(Resource.Id.RightBtnImage)]
        public ImageButton RightBtnImage;

        /// <summary>
        /// Set by subclasses to refresh their views; invoked on the UI thread only after
        /// ValidateSubscription succeeds, and skipped when null.
        /// </summary>
        protected System.Action ShouldUpdateViewAfterIAP;

        /// <summary>
        /// Stored on the activity rather than the fragment, so an assignment here is seen by every
        /// other fragment.
        /// </summary>
        protected Store.Models.User CurrentUser 
        { 
            get { return BaseActivity.Instance.CurrentUser; } 
            set { BaseActivity.Instance.CurrentUser = value; } 
        }
        protected MenuItemObject CurrentType
        { 
            get { return BaseActivity.Instance.SelectedMenuItem; } 
            set { BaseActivity.Instance.SelectedMenuItem = value; } 
        }

        /// <summary>
        /// Static, backed by a static on BaseActivity, so the flag is shared across all fragments
        /// and instances.
        /// </summary>
        protected static bool IsShowingIAP
        {
            get => BaseActivity.IsShowingIAP;
            set => BaseActivity.IsShowingIAP = value;
        }

        /// <summary>
        /// Used by the Xamarin runtime when it wraps an existing Java fragment object.
        /// </summary>
        protected BaseFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public BaseFragment()
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        /// <summary>
        /// Write-only: true shows the activity's progress dialog, false hides it, and both are
        /// ignored while no activity instance exists.
        /// </summary>
        public bool IsLoading
        {
            set
            {
                if (BaseActivity.Instance == null)
                    return;

                if (!value)
                    BaseActivity.Instance.HideProgressDialog();
                else if (value == true)
                    BaseActivity.Instance.ShowProgressDialog(false);
            }
        }

        /// <summary>
        /// Handlers are attached only when the layout has a tab bar; each call adds them again, so
        /// calling this twice makes a tap fire twice.
        /// </summary>
        public void SetTabbar(bool setAdd = true)
        {
            if (TabbarLayout != null)
            {
                MenuLayout.Click += MenuLayout_Click;
                if (setAdd) AddLayout.Click += AddLayout_Click;
                SearchLayout.Click += SearchLayout_Click;
            }
        }

        /// <summary>
        /// Removing before adding means repeated calls with the same handler leave it attached
        /// once; with no handler given, the back views close this fragment.
        /// </summary>
        protected void ToggleBack(bool show, EventHandler clickAction = null)
        {
            if (BackBtn == null) return;

            BackBtn.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
            BackBtnText.Visibility = show ? ViewStates.Visible : ViewStates.Gone;

            BackBtn.Click -= clickAction ?? BackTapped;
            BackBtn.Click += clickAction ?? BackTapped;

            BackBtnText.Click -= clickAction ?? BackTapped;
            BackBtnText.Click += clickAction ?? BackTapped;
        }

        protected void SetTitle(string title, Typeface typeface = null)
        {
            // The font falls back to the bold SF text face, and size (20sp) and colour are reset
            // on every call.
            PageTitle.Text = title;
            PageTitle.Typeface = typeface ?? FontHelper.GetSFTextBold(BaseActivity.Instance);
            PageTitle.SetTextSize(ComplexUnitType.Sp, 20);
            PageTitle.SetTextColor(ColorHelper.GetTextColor());
        }

        /// <summary>
        /// With isIcon, text is treated as a drawable resource name rather than a label; a null
        /// bgColor uses the theme background for both fill and border, drawn with no border width
        /// and a corner radius of 20.
        /// </summary>
        protected void ShowRightBtn(string text, EventHandler clickAction, Color? bgColor, bool isIcon = false)
        {
            // In icon mode a missing image button ends the call here, so the text button is never
            // used as a substitute.
            if (isIcon && RightBtnImage == null) return;

            if (isIcon)
            {
                RightBtnImage.SetImageResource(ImageResizerHelper.GetImageResourceIdFromName(BaseActivity.Instance, text));
                RightBtnImage.Visibility = ViewStates.Visible;
                RightBtnImage.Click -= clickAction;
                RightBtnImage.Click += clickAction;
                RightBtnImage.Background = ColorHelper.GetBorder(bgColor.HasValue ? bgColor.Value : ColorHelper.GetBackgroundColor(), borderWidth: 0, borderColor: bgColor.HasValue ? bgColor.Value : ColorHelper.GetBackgroundColor(), cornerRadius: 20, BaseActivity.Instance);
                return;
            }

            if (RightBtn == null)
                return;

            RightBtn.Text = text;
            RightBtn.Visibility = ViewStates.Visible;
            // Removed first so calling again with the same handler does not stack it.
            RightBtn.Click -= clickAction;
            RightBtn.Click += clickAction;
            RightBtn.Background = ColorHelper.GetBorder(bgColor.HasValue ? bgColor.Value : ColorHelper.GetBackgroundColor(), borderWidth: 0, borderColor: bgColor.HasValue ? bgColor.Value : ColorHelper.GetBackgroundColor(), cornerRadius: 20, BaseActivity.Instance);
            RightBtn.Typeface = FontHelper.GetSFTextBold(BaseActivity.Instance);
        }

        /// <summary>
        /// Default back action: hides this fragment through the activity.
        /// </summary>
        private void BackTapped(object sender, EventArgs e) {
            BaseActivity.Instance.HideFragment(this);
        }

        private void MenuLayout_Click(object sender, EventArgs e)
        {
            BaseActivity.Instance.ToggleDrawer();
        }

        /// <summary>
        /// Public so subclasses or views can reuse it; a timeline fragment gets a bottom sheet with
        /// three choices, other fragments branch on the selected menu item's type.
        /// </summary>
        public void AddLayout_Click(object sender, EventArgs e)
        {
            if (this is TimeLineFragment)
            {
                var bottomSheetDialog = new BottomSheetDialog(BaseActivity.Instance);
                bottomSheetDialog.AddButton("Writing", (a, b) =>
                {
                    var fragment = new RaltaBex.Droid.Fragments.Categories.CategoryFragment(null);
                    BaseActivity.Instance.ShowFragment(fragment);
                }, ColorHelper.GetTextColor());
                bottomSheetDialog.AddButton("Audio", (a, b) =>
                {
                    var fragment = new AudioRecordFragment(null, false);
                    BaseActivity.Instance.ShowFragment(fragment);
                }, ColorHelper.GetTextColor());
                bottomSheetDialog.AddButton("Photo", (a, b) =>
                {
                    var fragment = new RaltaBex.Droid.Fragments.Categories.CategoryFragment(null);
                    BaseActivity.Instance.ShowFragment(fragment);
                }, ColorHelper.GetTextColor());
                bottomSheetDialog.Show();
            }
            else if (BaseActivity.Instance.SelectedMenuItem.ItemType == MenuItemType.Voice)
            {
                var fragment = new AudioRecordFragment(null, false);
                BaseActivity.Instance.ShowFragment(fragment);
            }
            else if (BaseActivity.Instance.SelectedMenuItem.ItemType == MenuItemType.DayPrayer)
            {
                var fragment = new MutateDayPrayerFragment(null, null, 0);
                BaseActivity.Instance.ShowFragment(fragment);
            }
            else
            {
                // Any other menu item type falls through to the generic add screen.
                var fragment = new AddTypeFragment(null, null, null, null);
                BaseActivity.Instance.ShowFragment(fragment);
            }
        }

        private void SearchLayout_Click(object sender, EventArgs e)
        {
            var fragment = new SearchFragment();
            // Passing null keeps animations null; only an empty list is swapped for the defaults.
            this.ShowFragment(fragment, null);
        }

        /// <summary>
        /// Hides the keyboard on the calling thread, then saves on a thread pool thread without
        /// awaiting, so the caller returns before the save finishes and any save error is not seen
        /// here.
        /// </summary>
        protected void SaveLabel(string title, string sel)
        {
            BaseActivity.Instance.HideKeyboard();
            Task.Run(async () =>
            {
                // Empty or whitespace-only selections are not saved; the label is keyed by the
                // current type's name in lower case, for example "Voice" becomes "voice".
                if (!string.IsNullOrEmpty(sel) && !string.IsNullOrWhiteSpace(sel))
                    await DI.Container.GetInstance<IHistoryLabelRepository>().SaveForLabel(title, this.CurrentType.Name.ToLower(), sel);
            });
            return;
        }

        public void ShowErrorOfType(System.Exception ex)
        {
            BaseActivity.Instance.ShowErrorOfType(ex);
        }

        /// <summary>
        /// Marshals through the activity, so it works even when this fragment is detached from its
        /// own activity.
        /// </summary>
        public void RunOnUiThread(Action action)
        {
            BaseActivity.Instance.RunOnUiThread(action);
        }

        protected void Vibrate()
        {
            BaseActivity.Instance.Vibrate(100, 10);
        }

        /// <summary>
        /// An empty list becomes DefaultAnimations(), a null list stays null, and a non-empty list
        /// is passed unchanged; for example new List&lt;int&gt;() yields four slide animations.
        /// </summary>
        protected void ShowFragment(BaseFragment fragment, List<int> animationResources = null)
        {
            animationResources = (animationResources != null && animationResources.Count == 0) ? DefaultAnimations() : animationResources;
            BaseActivity.Instance.ShowFragment(fragment, animationResources);
        }

        protected void HideFragment(BaseFragment fragment, bool animated = true)
        {
            BaseActivity.Instance.HideFragment(fragment, animated: animated);
        }

        /// <summary>
        /// Holds four entries: the slide-in-right and slide-out-left pair, repeated twice.
        /// </summary>
        protected List<int> DefaultAnimations()
        {
            var animList = new List<int>();

            animList.Add(Resource.Animation.slide_in_right);
            animList.Add(Resource.Animation.slide_out_left);
            animList.Add(Resource.Animation.slide_in_right);
            animList.Add(Resource.Animation.slide_out_left);

            return animList;
        }

        /// <summary>
        /// A missing token throws before the progress dialog is shown; otherwise the dialog stays
        /// up until the finally block.
        /// </summary>
        protected async Task ValidateSubscription(string purchaseToken, string productId)
        {
            if (string.IsNullOrEmpty(purchaseToken))
                throw new System.Exception("Purchase token not provided!!!");

            IsLoading = true;

            try
            {
                // The store name is sent as the fixed string "google".
                await DI.Container.GetInstance<IProfileEndpoint>().ValidateSubsciption(purchaseToken, "google", productId);

                // The user is fetched again so CurrentUser holds the server state after
                // validation.
                this.CurrentUser = await DI.Container.GetInstance<IUserService>().GetUserFromServer();

                RunOnUiThread(() =>
                {
                    this.ShouldUpdateViewAfterIAP?.Invoke();
                });
            }
            catch (System.Exception ex)
            {
                // A message containing "canceled" in any case restarts validation with the same
                // token and product; each nested call runs its own finally, so the flag and dialog
                // are reset more than once.
                if (ex.Message.ToLower().Contains("canceled"))
                {
                    await ValidateSubscription(purchaseToken, productId);
                    return;
                }
                // Any other failure is shown through the activity's error display and not
                // rethrown, so awaiting callers see the task complete normally.
                this.ShowErrorOfType(ex);
            }
            finally {
                // Runs after success and after failure, clearing the purchase flag and hiding the
                // dialog.
                IsShowingIAP = false;
                IsLoading = false;
            }
        }

        /// <summary>
        /// Does nothing here; subclasses override it to react when they become visible.
        /// </summary>
        public virtual void FragmentAppeared()
        {
            //  Implemented in Child
        }
    }
}
