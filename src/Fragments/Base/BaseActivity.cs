/*
 * Hosts the app's fragments in one activity and gives them shared services: a progress spinner
 * with a dimming overlay, runtime permission requests answered through one stored callback,
 * mapping of exceptions to alert dialogs, logout, a side drawer menu, push-token upload and a
 * prayer reminder alert. ShowFragment stacks fragments with Add onto the mainFragment container.
 * HideFragment and PopToRoot take them off again and then tell the new top BaseFragment it has
 * appeared, while OnBackPressed chooses between closing the drawer, finishing and popping. Methods
 * share state through the spinner and overlay pair, the pending permission code and callback,
 * BackTappedActionInvoke, SelectedMenuItem and CurrentUser. OnCreate must run before any
 * keyboard-hiding path because it sets inputManager, and SetupMenu must run before ToggleDrawer
 * because it creates the menu adapter.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Gms.Extensions;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.Content;
using AndroidX.Core.View;
using AndroidX.DrawerLayout.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Com.Lilarcor.Cheeseknife;
using RaltaBex.Exceptions;
using RaltaBex.Droid.Adapters;
using RaltaBex.Droid.Fragments;
using RaltaBex.Droid.Fragments.Prayer;
using RaltaBex.Droid.Fragments.Tabs;
using RaltaBex.Droid.Fragments.Tabs.Menu;
using RaltaBex.Droid.Fragments.Tabs.Menu.Profile;
using RaltaBex.Droid.Fragments.Tabs.Menu.Settings;
using RaltaBex.Droid.Fragments.Type;
using RaltaBex.Droid.Helpers;
using RaltaBex.Helpers;
using RaltaBex.Interfaces.Repositories;
using RaltaBex.Interfaces.Services;
using RaltaBex.Store.Models;
using RaltaBex.Store.Models.Posts;
using Firebase.Iid;
using Plugin.XFInAppBilling;
using Sentry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Authentication;
using System.Threading.Tasks;
using Xamarin.Essentials;
using ListFragment = global::AndroidX.Fragment.App.ListFragment;

namespace RaltaBex.Droid.Fragments.Base
{
    /// <summary>
    /// Declaring Orientation and ScreenSize as handled configuration changes keeps Android from
    /// recreating the activity on rotation, so fields such as CurrentUser, the drawer state and the
    /// fragment stack stay in place.
    /// </summary>
    [Activity(Label = "Devoted", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class BaseActivity : AppCompatActivity
    {
        // Helpers
        protected bool InvokedForBack;
        /// <summary>
        /// the back tapped action invoke.
        /// </summary>
        public Action<bool> BackTappedActionInvoke;
        /// <summary>
        /// the instance.
        /// </summary>
        public static BaseActivity Instance;
        /// <summary>
        /// selected menu item.
        /// </summary>
        public MenuItemObject SelectedMenuItem;
        /// <summary>
        /// the current user.
        /// </summary>
        public User CurrentUser;
        /// <summary>
        /// the progress bar object.
        /// </summary>
        public ProgressBar progressBarObject;
        /// <summary>
        /// the input manager.
        /// </summary>
        public InputMethodManager inputManager;
        /// <summary>
        /// Request code of the one outstanding permission request; OnRequestPermissionsResult fires
        /// PermissionGranted only when the incoming code matches, then resets this to 0.
        /// </summary>
        private int lastRequestCode;
        /// <summary>
        /// the permission granted.
        /// </summary>
        public EventHandler<bool> PermissionGranted;
        // Views
        public LinearLayout overlay;
        /// <summary>
        /// the main fragment.
        /// </summary>
        [InjectView(Resource.Id.mainFragment)]
        public FrameLayout mainFragment;
        /// <summary>
        /// the main container.
        /// </summary>
        [InjectView(Resource.Id.mainContainer)] 
        public RelativeLayout mainContainer;
        /// <summary>
        /// the drawer.
        /// </summary>
        [InjectView(Resource.Id.drawer)]
        public DrawerLayout Drawer;
        /// <summary>
        /// the side menu list.
        /// </summary>
        [InjectView(Resource.Id.lv_menu)]
        public RecyclerView LVMenu;
        /// <summary>
        /// the profile layout.
        /// </summary>
        [InjectView(Resource.Id.profileLayout)]
        public RelativeLayout ProfileLayout;
        /// <summary>
        /// the user image view.
        /// </summary>
        [InjectView(Resource.Id.userImageView)]
        public ImageView UserImageView;
        /// <summary>
        /// the settings layout.
        /// </summary>
        [InjectView(Resource.Id.settingsLayout)]
        public RelativeLayout SettingsLayout;
        /// <summary>
        /// the setting image view.
        /// </summary>
        [InjectView(Resource.Id.settingImageView)]
        public ImageView SettingImageView;
        /// <summary>
        /// the setting text view.
        /// </summary>
        [InjectView(Resource.Id.settingTextView)]
        public TextView SettingTextView;
        /// <summary>
        /// whether the subscription screen is showing.
        /// </summary>
        public static bool IsShowingIAP;
        /// <summary>
        /// Created once by SetupMenu and reused afterwards; ToggleDrawer calls NotifyDataSetChanged
        /// on it without a null check, so SetupMenu has to have run first.
        /// </summary>
        private MenuAdapter Adapter;
        /// <summary>
        /// the in-app purchase manager.
        /// </summary>
        public IAPManager IAPManager;

        /// <summary>
        /// the progress text view.
        /// </summary>
        TextView ProgressTextView;

        /// <summary>
        /// Write-only switch for the spinner: there is no getter, so callers cannot ask whether it
        /// is showing.
        /// </summary>
        public bool IsLoading
        {
            set
            {
                // True uses ShowProgressDialog's defaults, so touches stay enabled and the spinner
                // gets the default tint.
                if (value)
                {
                    ShowProgressDialog();
                } 
                else
                {
                    // False clears the NotTouchable flag as well, even when a caller set it
                    // through ShowProgressDialog(true).
                    HideProgressDialog();
                }
            }
        }

        /// <summary>
        /// the on create.
        /// </summary>
        /// <param name="savedInstanceState">The savedInstanceState.</param>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The base call comes first so the AppCompat window and theme exist before Window is
            // configured below.
            base.OnCreate(savedInstanceState);
            // Registers this activity with Xamarin.Essentials; its permission requests only
            // complete because OnRequestPermissionsResult forwards results back to it.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            IAPManager = new IAPManager();

            // First() throws when ConfigSettings.MenuItems is empty; the chosen item is what the
            // drawer click handler compares against to ignore reselection.
            SelectedMenuItem = ConfigSettings.MenuItems.First();
            // Every keyboard-hiding path dereferences inputManager, so those paths fail if called
            // before this line has run.
            inputManager = (InputMethodManager)GetSystemService(Context.InputMethodService);
            // AdjustPan shifts the window to keep the focused field visible when the soft keyboard
            // opens, instead of resizing the layout.
            Window.SetSoftInputMode(SoftInput.AdjustPan);
            Window.SetStatusBarColor(ColorHelper.GetTextColor());

            // Started without awaiting, so OnCreate returns before the categories are saved.
            CheckDayPrayersCategories();
            
        }

        /// <summary>
        /// Seeds the default day-prayer categories once, guarded by a stored preference flag; as an
        /// async void method, any exception is swallowed by the empty catch.
        /// </summary>
        async void CheckDayPrayersCategories()
        {
            try
            {
                var hasCategories = Preferences.Get("added_categories_prayers", false);

                // The flag is read before and written after the loop, so if one save throws the
                // flag stays false and the next launch saves every category again.
                if (!hasCategories)
                {
                    foreach (var category in ConfigSettings.DefaultDayCategories)
                    {
                        // Saves run one after another; each category is stored under the label
                        // "Prayer category" with the key "dayprayer".
                        await DI.Container.GetInstance<IHistoryLabelRepository>().SaveForLabel("Prayer category", "dayprayer", category);
                    }

                    Preferences.Set("added_categories_prayers", true);
                }

                
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Creates a centered text label over the content and returns it so the caller can set its
        /// text; any label from an earlier call is removed first.
        /// </summary>
        public TextView AddProgressTV()
        {
            // Keeps at most one label in mainContainer by removing and disposing the previous one.
            RemoveProgressView();

            ProgressTextView = new TextView(this);

            var layoutParamsFragment = new RelativeLayout.LayoutParams(
                    ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            layoutParamsFragment.AddRule(LayoutRules.CenterInParent);

            // Both values pass through AndroidHelper.pxFromDp before they are used as pixel
            // margins.
            int topPadding = AndroidHelper.pxFromDp(this, 110);
            int sidePadding = AndroidHelper.pxFromDp(this, 20);
            layoutParamsFragment.SetMargins(sidePadding, topPadding, sidePadding, sidePadding);

            // Only RemoveProgressView takes this label off again; HideProgressDialog does not
            // touch it.
            mainContainer.AddView(ProgressTextView, layoutParamsFragment);

            ProgressTextView.Typeface = FontHelper.GetPoppinsSemiBold(this);
            ProgressTextView.SetTextSize(ComplexUnitType.Sp, 16);
            ProgressTextView.SetTextColor(ColorHelper.GetBackgroundColor());
            ProgressTextView.Gravity = GravityFlags.Center;
            return ProgressTextView;
        }

        /// <summary>
        /// the remove progress view.
        /// </summary>
        public void RemoveProgressView()
        {
            // With no label present this returns at once, so repeated calls do nothing.
            if (ProgressTextView == null)
            {
                return;
            }
            mainContainer.RemoveView(ProgressTextView);
            ProgressTextView.Dispose();
            // Clearing the reference lets the null guard above and the next AddProgressTV work
            // from a clean state.
            ProgressTextView = null;
        }
        /// <summary>
        /// the show progress dialog.
        /// </summary>
        /// <param name="shouldDisableView">The shouldDisableView.</param>   
        /// <param name="indicatorColor">The indicatorColor.</param>
        public void ShowProgressDialog(bool shouldDisableView = false, Color? indicatorColor = null)
        {
            // While a spinner exists further calls return immediately, so their shouldDisableView
            // and indicatorColor arguments are ignored.
            if (progressBarObject != null)
            {
                return;
            }

            // The views are built inside RunOnUiThread, so this can be called from background
            // tasks.
            RunOnUiThread(() =>
            {
                if (CurrentFocus != null)
                {
                    inputManager.HideSoftInputFromWindow(CurrentFocus.WindowToken, HideSoftInputFlags.NotAlways);
                }

                if (shouldDisableView)
                {
                    // NotTouchable makes the whole window ignore touches until HideProgressDialog
                    // clears the flag.
                    Window.SetFlags(WindowManagerFlags.NotTouchable, WindowManagerFlags.NotTouchable);
                }

                progressBarObject = new ProgressBar(this, null, Android.Resource.Attribute.ProgressBarStyleLarge);
                progressBarObject.Indeterminate = true;
                // Multiply tints the spinner drawable with indicatorColor, or with
                // ColorHelper.GetBackgroundColor() when none is given.
                progressBarObject.IndeterminateDrawable.SetColorFilter(indicatorColor ?? ColorHelper.GetBackgroundColor(), PorterDuff.Mode.Multiply);
                progressBarObject.Visibility = ViewStates.Visible;

                // 100 by 100 here is raw pixels, not dp, so the spinner's physical size varies
                // with screen density.
                RelativeLayout.LayoutParams layoutParamsFragment = new RelativeLayout.LayoutParams(100, 100);

                overlay = new LinearLayout(this);
                overlay.LayoutParameters = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);

                // Alpha 125 of 255 gives a black scrim at about 49 percent opacity over the
                // content.
                overlay.SetBackgroundColor(new Color(0, 0, 0, 125));

                // The overlay is added before the spinner so the later-added spinner draws on top
                // of it.
                mainContainer.AddView(overlay);
                
                layoutParamsFragment.AddRule(LayoutRules.CenterInParent);

                mainContainer.AddView(progressBarObject, layoutParamsFragment);
            });
        }

        /// <summary>
        /// the hide progress dialog.
        /// </summary>
        public void HideProgressDialog()
        {
            // Runs on the UI thread and checks the spinner and overlay separately, so it does
            // nothing harmful when nothing is showing.
            RunOnUiThread(() =>
            {
                if (CurrentFocus != null)
                {
                    inputManager.HideSoftInputFromWindow(CurrentFocus.WindowToken,
                        HideSoftInputFlags.NotAlways);
                }

                if (progressBarObject != null)
                {
                    // The views are set to Gone and disposed, and the references are cleared so
                    // ShowProgressDialog's guard allows a new spinner.
                    progressBarObject.Visibility = ViewStates.Gone;
                    progressBarObject.Dispose();
                    progressBarObject = null;
                }
                if (overlay != null)
                {
                    overlay.Visibility = ViewStates.Gone;
                    overlay.Dispose();
                    overlay = null;
                }
                // Cleared on every call, whether or not ShowProgressDialog disabled touches.
                Window.ClearFlags(WindowManagerFlags.NotTouchable);
            });
        }

        /// <summary>
        /// the show fragment.
        /// </summary>
        /// <param name="fragment">The fragment.</param>
        /// <param name="animationResources">The animationResources.</param>
        public void ShowFragment(BaseFragment fragment, List<int> animationResources = null)
        {
            // Runs as a UI-thread action, so callers on background threads can push fragments.
            RunOnUiThread(() =>
            {
                HideKeyboard();
                FragmentTransaction transaction = SupportFragmentManager.BeginTransaction();

                // Custom animations apply only with exactly four resource ids; null, an empty list
                // (as GetPrayer passes) or any other count gives the default transition.
                if (animationResources != null && animationResources.Count == 4)
                {
                    // FragmentTransaction takes these as enter, exit, pop-enter and pop-exit
                    // animations, in that order.
                    transaction.SetCustomAnimations(
                        animationResources.ElementAt(0),
                        animationResources.ElementAt(1),
                        animationResources.ElementAt(2),
                        animationResources.ElementAt(3)
                    );
                }

                // Add places the new fragment over the current one instead of replacing it, so
                // earlier fragments remain attached underneath.
                transaction.Add(Resource.Id.mainFragment, fragment);
                // Each entry is named after the fragment's Java class name.
                transaction.AddToBackStack(fragment.Class.ToString());
                // Allowing state loss lets the commit go through after the activity state is saved
                // instead of throwing, but such a transaction may be lost if the activity is
                // restored.
                transaction.CommitAllowingStateLoss();
            });
        }

        /// <summary>
        /// the hide keyboard.
        /// </summary>
        public void HideKeyboard()
        {
            if (CurrentFocus != null)
            {
                inputManager.HideSoftInputFromWindow(CurrentFocus.WindowToken,
                    HideSoftInputFlags.NotAlways);
            }
        }

        /// <summary>
        /// the get permission.
        /// </summary>
        /// <param name="permission">The permission.</param>
        /// <param name="callback">The callback.</param>
        /// <param name="code">The code.</param>
        public void GetPermission(string permission, EventHandler<bool> callback, int code)
        {
            // Wraps the single permission in an array and shares the multi-permission path.
            GetPermissions(new string[] { permission }, callback, code);
        }

        /// <summary>
        /// the get permissions.
        /// </summary>
        /// <param name="permissions">The permissions.</param>
        /// <param name="callback">The callback.</param>
        /// <param name="code">The code.</param>
        public void GetPermissions(string[] permissions, EventHandler<bool> callback, int code)
        {
            // Storing the callback here replaces any callback still waiting from an earlier
            // request.
            this.PermissionGranted = callback;

            List<string> permissionsToRequest = new List<string>();
            // Only permissions not yet granted are collected for the system dialog.
            foreach (string perm in permissions) {
                if (ContextCompat.CheckSelfPermission(this, perm) != (int)Permission.Granted)
                {
                    permissionsToRequest.Add(perm);
                }
            }

            if (permissionsToRequest.Count > 0)
            {
                // The code is stored before the request so the result handler can match it; a
                // second request before the first answers overwrites it.
                this.lastRequestCode = code;
                this.PermissionGranted = callback;
                AndroidX.Core.App.ActivityCompat.RequestPermissions(this, permissionsToRequest.ToArray(), code);
            } else if (callback != null)
            {
                // When everything is already granted the callback fires synchronously with this
                // activity as sender; results from the system dialog use a null sender instead.
                callback.Invoke(this, true);
            }
        }

        /// <summary>
        /// the has permissions.
        /// </summary>
        /// <param name="permissions">The permissions.</param>
        /// <returns></returns>
        public bool hasPermissions(params string[] permissions)
        {
            // Starts at true, so an empty argument list returns true; any single denied permission
            // makes the result false.
            bool granted = true;
            foreach (string perm in permissions)
            {
                if (ContextCompat.CheckSelfPermission(this, perm) != (int)Permission.Granted)
                {
                    granted = false;
                }
            }
            return granted;
        }

        /// <summary>
        /// the on request permissions result.
        /// </summary>
        /// <param name="requestCode">The requestCode.</param>
        /// <param name="permissions">The permissions.</param>
        /// <param name="grantResults">The grantResults.</param>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Results for other request codes skip the callback and are only forwarded below.
            if (requestCode == this.lastRequestCode)
            {
                // An empty grantResults array is treated as denied; otherwise every entry must be
                // Granted for true.
                if (grantResults.Count() > 0 && grantResults.All(g => g == Permission.Granted))
                {
                    // permission granted, return true.
                    PermissionGranted?.Invoke(null, true);
                }
                else
                {
                    PermissionGranted?.Invoke(null, false);
                }
                // Resetting code and callback stops a later result with the same code from
                // invoking a stale handler.
                this.lastRequestCode = 0;
                this.PermissionGranted = null;
            }

            // Forwarded so permission requests made through Xamarin.Essentials also complete.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// the show error of type.
        /// </summary>
        /// <param name="ex">The ex.</param>
        public void ShowErrorOfType(Exception ex)
        {
            // Turns an exception into a localized alert on the UI thread after hiding the spinner;
            // branches are tested in order with is, so the first matching type wins and subclasses
            // match their base type's branch.
            RunOnUiThread(() =>
            {
                HideProgressDialog();

                IsLoading = false;

                // Billing failures are checked first and return early, before any other type test.
                if (ex is Plugin.XFInAppBilling.InAppBillingPurchaseException)
                {
                    AlertHelperClass.ShowCustomView("oeps", "IAPFailed", "Ok");
                    return;
                }

                if (ex is EmailIsTakenException)
                {
                    AlertHelperClass.ShowCustomView("oeps", "usedEmail", "Ok");
                }
                else if (ex is IncorrectLogin || ex is InvalidCredentialException)
                {
                    AlertHelperClass.ShowCustomView("oeps", "wrongLogin", "Ok");
                }
                else if (ex is AccountNotVerifiedException)
                {
                    AlertHelperClass.ShowCustomView("oeps", "not_activated", "Ok");
                }
                else if (ex is EmptyInputException)
                {
                    AlertHelperClass.ShowCustomView("oeps", "incompleteIfno", "Ok");
                }
                else if (ex is EmptyTitleException)
                {
                    AlertHelperClass.ShowCustomView("oeps", "emptyTitle", "Ok");
                }
                else if (ex is TermsException)
                {
                    AlertHelperClass.ShowCustomView("oeps", "terms_error", "Ok");
                }
                else if (ex is EmptyInputException)
                {
                    AlertHelperClass.ShowCustomView("oeps", "incompleteIfno", "Ok");
                }
                else if (ex is InvalidEmailAddressException)
                {
                    AlertHelperClass.ShowCustomView("oeps", "emptyEmail", "Ok");
                }
                else if (ex is PasswordsDontMatchException)
                {
                    AlertHelperClass.ShowCustomView("oeps", "passwordNotTheSame", "Ok");
                }
                else if (ex is PasswordNotOkException)
                {
                    AlertHelperClass.ShowCustomView("oeps", "passwordShort", "Ok");
                }
                else if (ex is TermsNotAcceptedException)
                {
                    AlertHelperClass.ShowCustomView("oeps", "terms_error", "Ok");
                }
                else if (ex is UserAlreadyExists)
                {
                    AlertHelperClass.ShowCustomView("oeps", "taken", "Ok");
                }
                else if (ex is UnableToRefreshToken || ex is TokenNotProvidedException)
                {
                    // Token failures show a session alert whose button runs Logout; the returned
                    // Task is not awaited.
                    AlertHelperClass.ShowCustomView("session_title", "session", "login", (s, e) => Logout());
                }
                else if (ex is NoInternetConnectionException)
                {
                    AlertHelperClass.ShowCustomView("oeps", "noInternet", "Ok");
                } 
                else if(ex.Message == "No Valid subscription!")
                {
                    // While IsShowingIAP is true the reminder is skipped; ShowIAP sets it to true
                    // and nothing in this class sets it back.
                    if(!IsShowingIAP)
                    {
                        AlertHelperClass.ShowCustomView("sub_title", "sub_text",  LanguageHelper.GetLocalized("sub_remind_me"), null, LanguageHelper.GetLocalized("sub_choose_plan"), (sender, args) => {
                            ShowIAP(false);
                        });
                    }

                }
                else
                {
                    // Only exceptions that fall through every branch are reported to Sentry before
                    // the generic alert.
                    SentrySdk.CaptureException(ex);
                    AlertHelperClass.ShowCustomView("oeps", "API_error", "Ok");
                }
            });
        }

        /// <summary>
        /// the logout.
        /// </summary>
        public async Task Logout()
        {
            // A failing service logout is reported to Sentry, but the finally block still resets
            // the UI, so the user always lands on the login screen.
            try
            {
                await DI.Container.GetInstance<IUserService>().Logout();
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
            }
            finally
            {
                RunOnUiThread(() =>
                {
                    IsLoading = false;

                    // removeAll true clears the whole back stack, leaving no fragment below the
                    // auth screens.
                    PopToRoot(true);

                    // StartUpFragment is added first and LoginFragment on top of it, so going back
                    // from login reaches the start-up screen.
                    ShowFragment(new RaltaBex.Droid.Fragments.Auth.StartUpFragment());
                    ShowFragment(new RaltaBex.Droid.Fragments.Auth.LoginFragment());
                });
            }

        }

        /// <summary>
        /// the pop to root.
        /// </summary>
        /// <param name="removeAll">The removeAll.</param>
        public void PopToRoot(bool removeAll = false)
        {
            // Keeps one entry when removeAll is false, none when true; each HideFragment call pops
            // one back-stack entry, so the count falls by one per loop. Example: 3 entries,
            // removeAll false removes Fragments[2], then Fragments[1], and stops at 1.
            while (SupportFragmentManager.BackStackEntryCount > (removeAll ? 0 : 1))
            {
                // Fragments.ElementAt yields the AndroidX Fragment type, so this calls the
                // Fragment overload of HideFragment, not the BaseFragment one.
                HideFragment(SupportFragmentManager.Fragments.ElementAt(SupportFragmentManager.BackStackEntryCount - 1));
            }
            // Clears the back handler so none from a removed fragment stays active.
            BackTappedActionInvoke = null;
        }

        /// <summary>
        /// shows the subscription screen.
        /// </summary>
        /// <param name="afterLogin">The afterLogin.</param>
        public void ShowIAP(bool afterLogin = false)
        {
            // IsShowingIAP is static, so it suppresses the subscription reminder in
            // ShowErrorOfType for every instance of this activity.
            IsShowingIAP = true;
            this.ShowFragment(new RaltaBex.Droid.Fragments.Tabs.Menu.Settings.SubscriptionFragment());
        }

        /// <summary>
        /// the hide fragment.
        /// </summary>
        /// <param name="fragment">The fragment.</param>
        /// <param name="animated">The animated.</param>
        public void HideFragment(BaseFragment fragment, bool animated = false)
        {
            // The keyboard is hidden even when fragment is null, before the early return.
            HideKeyboard();

            if (fragment == null)
            {
                return;
            }

            FragmentTransaction transaction = SupportFragmentManager.BeginTransaction();
            if (animated)
            {
                // Slide animations are set on the removal transaction when animated is true.
                transaction.SetCustomAnimations(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left, Resource.Animation.slide_in_left, Resource.Animation.slide_out_right);
            }
                // The removal is only queued here; it takes effect at Commit below.
                transaction.Remove(fragment);

            try
            {
                // Pops the top back-stack entry synchronously before the removal commits; any
                // exception from the pop is swallowed.
                SupportFragmentManager.PopBackStackImmediate();
            }
            catch (Exception)
            {
            }
            BackTappedActionInvoke = null;
            // Commit runs after the back handler is cleared, and the new top fragment is informed
            // afterwards.
            transaction.Commit();
            InformCurrentFragmentOfBeingActive();

        }

        /// <summary>
        /// the hide fragment.
        /// </summary>
        /// <param name="fragment">The fragment.</param>
        /// <param name="animated">The animated.</param>
        public void HideFragment(AndroidX.Fragment.App.Fragment fragment, bool animated = false)
        {
            // Same steps as the BaseFragment overload but without a null check; PopToRoot reaches
            // this overload.
            HideKeyboard();
            FragmentTransaction transaction = SupportFragmentManager.BeginTransaction();
            if (animated)
            {
                transaction.SetCustomAnimations(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left, Resource.Animation.slide_in_left, Resource.Animation.slide_out_right);
            }
            transaction.Remove(fragment);

            try
            {
                SupportFragmentManager.PopBackStackImmediate();
            }
            catch (Exception)
            {
            }
            BackTappedActionInvoke = null;
            transaction.Commit();
            InformCurrentFragmentOfBeingActive();

        }

        /// <summary>
        /// the get topmost fragment.
        /// </summary>
        /// <returns></returns>
        protected AndroidX.Fragment.App.Fragment GetTopmostFragment()
        {
            // Returns null when the manager has no fragment list or it is empty.
            if (SupportFragmentManager.Fragments == null || SupportFragmentManager.Fragments.Count == 0)
            {
                return null;
            }

            // The last entry of SupportFragmentManager.Fragments is taken as the visible fragment.
            return SupportFragmentManager.Fragments.Last();
        }

        /// <summary>
        /// the inform current fragment of being active.
        /// </summary>
        private void InformCurrentFragmentOfBeingActive()
        {
            var topmost = GetTopmostFragment();

            // Only BaseFragment subclasses receive FragmentAppeared; other fragment types at the
            // top get no notification.
            if (topmost is BaseFragment)
            {
                ((BaseFragment)topmost).FragmentAppeared();
            }
        }

        /// <summary>
        /// the vibrate.
        /// </summary>
        /// <param name="duration">The duration.</param>
        /// <param name="amplitude">The amplitude.</param>
        public void Vibrate(int duration, int amplitude = 10)
        {
            // On API 26 and later amplitude must lie in 1 to 255 for
            // VibrationEffect.CreateOneShot; the default of 10 gives a faint pulse. Older versions
            // use only the duration in milliseconds.
            Vibrator vibrator = (Vibrator)GetSystemService(Context.VibratorService);

            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                vibrator.Vibrate(VibrationEffect.CreateOneShot(duration, amplitude));
            }
            else
            {
                vibrator.Vibrate(duration);
            }
        }

        /// <summary>
        /// the on back pressed.
        /// </summary>
        public override void OnBackPressed()
        {
            // Reset on every press; only the single-entry branch sets it back to true.
            InvokedForBack = false;
            // An open drawer takes priority: the press only closes it.
            if (Drawer.IsDrawerOpen(GravityCompat.Start))
            {
                Drawer.CloseDrawer(GravityCompat.Start);
            }
            else if (SupportFragmentManager.BackStackEntryCount == 1)
            {
                // With one entry left the back handler is told and the activity finishes, instead
                // of popping to an empty container.
                BackTappedActionInvoke?.Invoke(true);
                InvokedForBack = true;
                Finish();
            }
            else if (SupportFragmentManager.BackStackEntryCount == 0)
            {
                // With no entries the platform default handles the press.
                base.OnBackPressed();
            }
            else if (SupportFragmentManager.Fragments.Last() is AddTypeFragment)
            {
                ((AddTypeFragment)SupportFragmentManager.Fragments.Last()).BackTappedActionInvoke(true);
            }
            else
            {
                // Otherwise the default pops the top back-stack entry.
                base.OnBackPressed();
            }
        }

        /// <summary>
        /// the toggle drawer.
        /// </summary>
        public void ToggleDrawer()
        {
            // A no-op when Drawer was never bound.
            if (Drawer == null)
            {
                return;
            }
            if (Drawer.IsDrawerOpen(GravityCompat.Start))
            {
                Drawer.CloseDrawer(GravityCompat.Start);
            }
            else
            {
                // The avatar is reloaded each time the drawer opens, so a changed CurrentUser
                // shows up.
                if (CurrentUser?.AvatarURL != null)
                {
                    ImageResizerHelper.SetImage(BaseActivity.Instance, CurrentUser.AvatarId, CurrentUser.AvatarURL, UserImageView, true);
                }
                // Refreshes the list so the highlighted item follows SelectedMenuItem.
                Adapter.NotifyDataSetChanged();
                Drawer.OpenDrawer(GravityCompat.Start);

                HideKeyboard();
            }
        }

        /// <summary>
        /// the lock drawer.
        /// </summary>
        public void LockDrawer()
        {
            // Locked closed means swipe gestures can no longer open the drawer.
            Drawer.SetDrawerLockMode(DrawerLayout.LockModeLockedClosed);
        }

        /// <summary>
        /// the unlock drawer.
        /// </summary>
        void UnlockDrawer()
        {
            Drawer.SetDrawerLockMode(DrawerLayout.LockModeUnlocked);
        }

        /// <summary>
        /// the setup menu.
        /// </summary>
        public void SetupMenu()
        {
            // Returns early when Drawer is null, so layouts without a drawer skip menu setup.
            if (Drawer == null)
            {
                return;
            }
            LVMenu.SetBackgroundColor(Color.Transparent);
            LVMenu.SetLayoutManager(new LinearLayoutManager(this));
            // The adapter and its click handler are created only on the first call; later calls
            // reuse them.
            if (Adapter == null)
            {
                Adapter = new MenuAdapter(this, (item) =>
                {
                    // The drawer is closed first, and the menu action runs 300 ms later through a
                    // Handler.
                    ToggleDrawer();

                    new Handler().PostDelayed(() => 
                    {
                        // Tapping the already selected item type only closes the drawer.
                        if (SelectedMenuItem.ItemType == item.ItemType)
                        {
                            return;
                        }
                        SelectedMenuItem = item;
                        Adapter.NotifyDataSetChanged();

                        // Timeline clears the whole stack before showing itself; day prayer and
                        // other types are stacked on top of the current fragment.
                        if (item.ItemType == MenuItemType.Timeline)
                        {
                            TimeLineFragment timelineFragment = new TimeLineFragment();
                            PopToRoot(true);
                            ShowFragment(timelineFragment);
                        }
                        else if (item.ItemType == MenuItemType.DayPrayer)
                        {
                                DayPrayerFragment prayerFragment = new DayPrayerFragment();
                                ShowFragment(prayerFragment);

                        }
                        else
                        {
                            TypeFragment typeFragment = new TypeFragment();
                            ShowFragment(typeFragment);
                        }
                    }, 300);
                });
            }

            LVMenu.SetAdapter(Adapter);
            // The slide handler shifts the content as the drawer moves.
            Drawer.DrawerSlide += DrawerOnDrawerSlide;

            Adapter.NotifyDataSetChanged();

            UserImageView.Background = ColorHelper.GetBorder(Color.Transparent, 3, ColorHelper.GetBackgroundColor(), 35, this);
            ProfileLayout.SetBackgroundColor(Color.Transparent);

            // Removing before adding keeps exactly one click handler, however often SetupMenu
            // runs.
            ProfileLayout.Click -= ProfileLayout_Click;
            ProfileLayout.Click += ProfileLayout_Click;

            if (CurrentUser?.AvatarURL != null)
            {
                ImageResizerHelper.SetImage(BaseActivity.Instance, CurrentUser.AvatarId, CurrentUser.AvatarURL, UserImageView, true);
            }

            SettingsLayout.SetBackgroundColor(Color.Transparent);
            SettingImageView.SetImageResource(Resource.Drawable.ico_settings);

            SettingTextView.Text = "Settings";
            SettingTextView.SetTextColor(ColorHelper.GetBackgroundColor());
            SettingTextView.SetTextSize(ComplexUnitType.Sp, 12);

            SettingsLayout.Click -= SettingsLayout_Click;
            SettingsLayout.Click += SettingsLayout_Click;

        }

        /// <summary>
        /// Moves the content by drawer width times slide offset (0 closed, 1 open); for an 800 px
        /// drawer at offset 0.5 the content shifts 400 px.
        /// </summary>
        void DrawerOnDrawerSlide(object sender, DrawerLayout.DrawerSlideEventArgs e)
        {
            //move fragment
            mainFragment.TranslationX = e.DrawerView.Width * e.SlideOffset;
        }

        /// <summary>
        /// Settings and profile push their fragment immediately after closing the drawer, without
        /// the 300 ms delay the menu items use.
        /// </summary>
        private void SettingsLayout_Click(object sender, EventArgs e)
        {
            ToggleDrawer();
            SettingsFragment fragment = new SettingsFragment();
            ShowFragment(fragment);
        }

        private void ProfileLayout_Click(object sender, EventArgs e)
        {
            ToggleDrawer();
            ProfileFragment fragment = new ProfileFragment();
            ShowFragment(fragment);
        }

        /// <summary>
        /// Fetches the Firebase instance ID token on a background task and uploads it through
        /// IUserService; an empty token is skipped and any failure is swallowed.
        /// </summary>
        void SendFirebaseToken()
        {
            Task.Run(async () =>
            {
                try
                {
                    var result = await FirebaseInstanceId.Instance.GetInstanceId().AsAsync<IInstanceIdResult>();

                    var deviceToken = result.Token;

                    if (!string.IsNullOrEmpty(deviceToken))
                    {
                        await DI.Container.GetInstance<IUserService>().SaveNotificationToken(deviceToken);
                    }
                }
                catch (Exception)
                {

                }
            });
        }

        /// <summary>
        /// Public entry point that starts the token upload without waiting for it.
        /// </summary>
        public void HandleFireBaseInitialisation()
        {
            SendFirebaseToken();
        }

        /// <summary>
        /// Ids of zero or below are ignored; otherwise the prayer is fetched on a background task,
        /// unread counters are updated, and a reminder alert is shown.
        /// </summary>
        public void GetPrayer(int id)
        {
            if (id <= 0)
            {
                return;
            }

            Task.Run(async () =>
            {
                try
                {
                    var prayer = await DI.Container.GetInstance<IPostService>().GetItem(id, false);
                    // Categories are compared by exact string; any other category leaves the
                    // counters unchanged but still shows the alert.
                    if (prayer?.Category == "proclamation" && CurrentUser != null)
                    {
                        // The counters are changed on the background task, not on the UI thread.
                        CurrentUser.UnreadProclamation += 1;
                        CurrentUser.UnreadTotal += 1;
                    }
                    else if (prayer?.Category == "prayer" && CurrentUser != null)
                    {
                        CurrentUser.UnreadPrayer += 1;
                        CurrentUser.UnreadTotal += 1;
                    }

                    if(prayer != null)
                    {
                        RunOnUiThread(() =>
                        {
                            // NextReminder is shown as HH:mm, or "-" when absent; "Not now" has an
                            // empty handler and only dismisses.
                            AlertHelperClass.ShowCustomError(prayer.Title, prayer.Content, prayer.NextReminder == null ? "-" : prayer.NextReminder.Value.ToString("HH:mm"), prayer.GetRemindEvery(), LanguageHelper.GetLocalizedTitle("Not now", "Niet nu"), LanguageHelper.GetLocalizedTitle("Go to prayer", "Ga naar gebed"), (o, s) => { }, (oo, ss) => 
                            {
                                PrayerDetailFragment prayerDetailFragment = new PrayerDetailFragment(prayer);
                                // The empty animation list has fewer than four entries, so
                                // ShowFragment uses the default transition.
                                ShowFragment(prayerDetailFragment, new List<int>());
                            }, ColorHelper.GetMainColor());
                        });
                    }
                }
                catch (Exception)
                {

                }

            });

        }


    }
}
