/*
 * Shows the signed-in user's email, subscription label and expiry date, and opens the app's store
 * page so the subscription can be managed. OnCreateView inflates and injects the views, styles
 * them and starts a server fetch of the user without awaiting it. The fetched user is stored both
 * on the shared activity and on this fragment, and SetUserInfo then fills the text views on the UI
 * thread. Click handlers are attached later, in OnActivityCreated, once the fragment's view
 * exists.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Com.Lilarcor.Cheeseknife;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Helpers;
using RaltaBex.Helpers;
using RaltaBex.Interfaces.Services;
using RaltaBex.Store.Models;

namespace RaltaBex.Droid.Fragments.Tabs.Menu.Settings
{
    public class AccountFragment : BaseFragment
    {
        /// <summary>
        /// Last user returned by GetUser; SetUserInfo reads only this copy, so nothing is shown
        /// until the fetch completes.
        /// </summary>
        private User CurrentUser;

        [InjectView(Resource.Id.EmailTitle)]
        public TextView EmailTitle;

        [InjectView(Resource.Id.EmailText)]
        public TextView EmailText { get; set; }

        [InjectView(Resource.Id.SubscriptionTitle)]
        public TextView SubscriptionTitle;

        [InjectView(Resource.Id.SubscriptionText)]
        public TextView SubscriptionText { get; set; }

        [InjectView(Resource.Id.ValidTitle)]
        public TextView ValidTitle;

        [InjectView(Resource.Id.ValidText)]
        public TextView ValidText { get; set; }

        [InjectView(Resource.Id.ManageSubscriptionBtn)]
        public Button ManageSubscriptionBtn;

        public AccountFragment()
        { }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        /// <summary>
        /// The Task from GetUser is discarded, so the view is returned at once and the user fields
        /// stay empty until the server call finishes.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_account, container, false);
            // Must run before any injected view is touched, including in SetFontsAndColors below.
            Cheeseknife.Inject(this, view);
            BackBtn.Visibility = ViewStates.Visible;
            PageTitle.Text = "Account";
            PageTitle.Typeface = FontHelper.GetSFTextBold(BaseActivity.Instance);

            SetFontsAndColors();

            GetUser();

            return view;
        }

        /// <summary>
        /// Handlers are attached here rather than in OnCreateView; if the fragment has no view yet,
        /// nothing is wired.
        /// </summary>
        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            var view = View;
            if (view == null)
                return;
            BackBtn.Click += delegate
            {
                BaseActivity.Instance.HideFragment(this, true);
            };
            ManageSubscriptionBtn.Click += this.ManageSubscriptionBtn_Click;
        }

        /// <summary>
        /// Builds a store link from this app's package name, so it always opens this app's listing
        /// rather than a specific subscription.
        /// </summary>
        private void ManageSubscriptionBtn_Click(object sender, EventArgs e)
        {
            string packageName = BaseActivity.Instance.PackageName;
            Intent intent;
            // The market scheme needs the store app; if no activity handles it, the catch retries
            // with the equivalent web address.
            try
            {
                intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=" + packageName));
                intent.AddFlags(ActivityFlags.NewTask);
                StartActivity(intent);
            }
            catch (ActivityNotFoundException)
            {
                intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("http://play.google.com/store/apps/details?id=" + packageName));
                intent.AddFlags(ActivityFlags.NewTask);
                StartActivity(intent);
            }
        }

        /// <summary>
        /// Returns true when a user was fetched and stored and false after any exception, which is
        /// shown through ShowErrorOfType; the loading indicator is cleared in both cases.
        /// </summary>
        private async Task<bool> GetUser()
        {
            IsLoading = true;
            try
            {
                var activity = BaseActivity.Instance;
                var user = await DI.Container.GetInstance<IUserService>().GetUserFromServer();
                // Shares the fetched user with the activity, so other screens that read the
                // activity's CurrentUser see the same object.
                activity.CurrentUser = CurrentUser = user;
                // View updates are posted to the UI thread because the views may only be changed
                // there.
                RunOnUiThread(() => SetUserInfo());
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
        /// A null user leaves every field untouched, and a user without a subscription fills only
        /// the email.
        /// </summary>
        private void SetUserInfo()
        {
            if (CurrentUser == null)
                return;
            EmailText.Text = CurrentUser.Email;
            if (CurrentUser.Subscription != null)
            {
                // A trial subscription shows a fixed label; otherwise the enum member name of the
                // subscription type is shown.
                SubscriptionText.Text = CurrentUser.Subscription.IsTrail ? "Trail" : CurrentUser.Subscription.SubscriptionType.ToString();
                // Formats as two-digit day, two-digit month and four-digit year, separated by
                // hyphens.
                ValidText.Text = CurrentUser.Subscription.ValidUntil.ToString("dd-MM-yyyy");
            }
        }

        private void SetFontsAndColors()
        {
            EmailTitle.Typeface = SubscriptionTitle.Typeface = ValidTitle.Typeface = FontHelper.GetPoppinsSemiBold(BaseActivity.Instance);
            EmailText.Typeface = SubscriptionText.Typeface = ValidText.Typeface = FontHelper.GetPoppinsSemiBold(BaseActivity.Instance);

            // Fills the button and draws its one-unit border in the main color with a corner value
            // of 24, then sets the text in the background color so the button reads as inverted.
            ManageSubscriptionBtn.Background = ColorHelper.GetBorder(ColorHelper.GetMainColor(), 1, ColorHelper.GetMainColor(), 24F, BaseActivity.Instance);
            ManageSubscriptionBtn.Typeface = FontHelper.GetSFDisplayBold(BaseActivity.Instance);
            ManageSubscriptionBtn.SetTextColor(ColorHelper.GetBackgroundColor());
            ManageSubscriptionBtn.Text = "Manage subscription";
        }
    }
}
