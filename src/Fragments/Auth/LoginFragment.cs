/*
 * Builds the sign-in screen. OnCreateView inflates the layout, binds the injected views through
 * Cheeseknife and styles them, then starts a background wipe of the cached Post and PostSummary
 * repositories. OnActivityCreated later wires the button and keyboard handlers. The Login button
 * and the password field's Go or Next key both call LoginUser. LoginUser marks the shared
 * BaseActivity as loading, signs in through an IUserService from the DI container and stores the
 * result as the activity's current user; a non-null user resets the fragment stack to a new
 * TimeLineFragment.
 */
namespace RaltaBex.Droid.Fragments.Auth
{
    using System;
    using Android.OS;
    using Android.Text.Method;
    using Android.Views;
    using Android.Views.InputMethods;
    using Android.Widget;
    using Com.Lilarcor.Cheeseknife;
    using RaltaBex.Api.Endpoints;
    using RaltaBex.Droid.Fragments.Base;
    using RaltaBex.Droid.Fragments.Tabs.Menu;
    using RaltaBex.Droid.Helpers;
    using RaltaBex.Interfaces.Services;
    using RaltaBex.Store.Models.Posts;
    using RaltaBex.Store.Repositories;
    using Newtonsoft.Json;
    using static Android.Widget.TextView;

    public class LoginFragment : BaseFragment
    {
        /// <summary>
        /// Cheeseknife.Inject in OnCreateView fills these fields from the view ids in their
        /// attributes, so they are null until then. This is why event handlers are attached later,
        /// in OnActivityCreated.
        /// </summary>
        [InjectView(Resource.Id.LogoImageView)]
        public ImageView LogoImageView;

        [InjectView(Resource.Id.backBtn)]
        public ImageButton BackBtn;

        [InjectView(Resource.Id.EmailEditText)]
        public EditText EmailEditText;

        [InjectView(Resource.Id.PasswordEditText)]
        public EditText PasswordEditText;

        [InjectView(Resource.Id.eyeBtn)]
        public ImageButton EyeBtn;

        [InjectView(Resource.Id.LoginBtn)]
        public Button LoginBtn;

        [InjectView(Resource.Id.ForgetPasswordBtn)]
        public Button ForgetPasswordBtn;

        private IUserService userService;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.LoginFragment, container, false);
            // Must run before any injected field below is used, because this call is what assigns
            // them.
            Cheeseknife.Inject(this, view);
            view.SetBackgroundResource(Resource.Color.test1);
            LogoImageView.SetImageResource(Resource.Drawable.logoWhite);
            userService = DI.Container.GetInstance<IUserService>();

            LoginBtn.Background = ColorHelper.GetBorder(ColorHelper.GetBackgroundColor(), 1, ColorHelper.GetBackgroundColor(), 24, BaseActivity.Instance);
            ForgetPasswordBtn.SetBackgroundColor(Android.Graphics.Color.Transparent);
            LoginBtn.Typeface = ForgetPasswordBtn.Typeface = FontHelper.GetSFDisplayBold(BaseActivity.Instance);
            LoginBtn.TextSize = ForgetPasswordBtn.TextSize = 14;

            BackBtn.SetImageResource(Resource.Drawable.backBtnBackgroundColor);
            BackBtn.Background = ColorHelper.GetBorder(ColorHelper.GetBackgroundColor(), 1, ColorHelper.GetBackgroundColor(), 20, BaseActivity.Instance);

            // The edit fields pass Transparent as the first GetBorder argument, where the buttons
            // pass the background color.
            EmailEditText.Background = ColorHelper.GetBorder(Android.Graphics.Color.Transparent, 1, ColorHelper.GetBackgroundColor(), 24, BaseActivity.Instance);
            PasswordEditText.Background = ColorHelper.GetBorder(Android.Graphics.Color.Transparent, 1, ColorHelper.GetBackgroundColor(), 24, BaseActivity.Instance);

            // Keyboard next and down navigation moves focus from the email field to the password
            // field.
            EmailEditText.NextFocusDownId = EmailEditText.NextFocusForwardId = Resource.Id.PasswordEditText;
            EmailEditText.SetSingleLine(true);

            EyeBtn.SetImageResource(Resource.Drawable.eye);
            EyeBtn.SetColorFilter(ColorHelper.GetBackgroundColor());
            PasswordEditText.SetSingleLine(true);
            // The field starts masked; the eye handler treats a non-null TransformationMethod as
            // meaning masked.
            PasswordEditText.TransformationMethod = new PasswordTransformationMethod();

            // Not awaited, so the view is returned while the cache wipe may still be running; it
            // runs again on every view creation.
            ClearLocalCache();

            return view;
        }

        /// <summary>
        /// Truncates the Post store first, then the PostSummary store, on a thread-pool task. An
        /// exception, including one from the first Truncate, ends the task without surfacing and
        /// skips the remaining truncation.
        /// </summary>
        private void ClearLocalCache()
        {
            System.Threading.Tasks.Task.Run(async () =>
            {
                try
                {
                    CachedRepository<BaseRepository<Post>, RaltaBex.Api.Endpoints.GenericAuthenticatedAPIClient<Post>, Post> rep = new CachedRepository<BaseRepository<Post>, GenericAuthenticatedAPIClient<Post>, Post>();
                    await rep.Truncate();

                    CachedRepository<BaseRepository<PostSummary>, RaltaBex.Api.Endpoints.GenericAuthenticatedAPIClient<PostSummary>, PostSummary> rep_sum = new CachedRepository<BaseRepository<PostSummary>, GenericAuthenticatedAPIClient<PostSummary>, PostSummary>();
                    await rep_sum.Truncate();
                }
                catch (Exception)
                {
                }
            });
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            View view = this.View;

            // If OnCreateView produced no view, none of the handlers are attached.
            if (view == null)
            {
                return;
            }

            BackBtn.Click += (a, b) =>
            {
                BaseActivity.Instance.HideFragment(this);
            };

            EyeBtn.Click += (a, b) =>
            {
                // A null TransformationMethod means the password is visible. The icon is tinted
                // with the main color while visible and with the background color while masked.
                if (PasswordEditText.TransformationMethod != null)
                {
                    PasswordEditText.TransformationMethod = null;
                    EyeBtn.SetColorFilter(ColorHelper.GetMainColor());
                }
                else
                {
                    PasswordEditText.TransformationMethod = new PasswordTransformationMethod();
                    EyeBtn.SetColorFilter(ColorHelper.GetBackgroundColor());
                }
            };

            ForgetPasswordBtn.Click += (a, b) =>
            {
                PasswordResetFragment fragment = new PasswordResetFragment();
                BaseActivity.Instance.ShowFragment(fragment);
            };

            // Go is set so the keyboard shows it; the editor handler also accepts Next.
            PasswordEditText.ImeOptions = ImeAction.Go;
            PasswordEditText.EditorAction += PasswordEditText_EditorAction;

            LoginBtn.Click += (a, b) =>
            {
                LoginUser(EmailEditText.Text, PasswordEditText.Text);
            };
        }

        private void PasswordEditText_EditorAction(object sender, EditorActionEventArgs e)
        {
            if (e.ActionId == ImeAction.Go || e.ActionId == ImeAction.Next)
            {
                LoginUser(EmailEditText.Text, PasswordEditText.Text);
            }
        }

        /// <summary>
        /// Being async void, callers cannot await it, so every exception is handled here. IsLoading
        /// is reset in finally whether the login succeeds, returns null or throws. A null user
        /// leaves the screen unchanged.
        /// </summary>
        private async void LoginUser(string email, string password)
        {
            BaseActivity.Instance.IsLoading = true;

            try
            {
                BaseActivity.Instance.CurrentUser = await DI.Container.GetInstance<IUserService>().Login(email, password);

                if (BaseActivity.Instance.CurrentUser != null)
                {
                    // PopToRoot runs before the TimeLineFragment is shown, so the timeline is
                    // placed directly above the root.
                    BaseActivity.Instance.RunOnUiThread(() =>
                    {
                        BaseActivity.Instance.PopToRoot();
                        TimeLineFragment frag = new TimeLineFragment(true);
                        BaseActivity.Instance.ShowFragment(frag);
                    });
                }
            }
            catch (Exception e)
            {
                // Any exception from the login call or from posting the navigation is passed to
                // ShowErrorOfType.
                BaseActivity.Instance.ShowErrorOfType(e);
            }
            finally
            {
                BaseActivity.Instance.IsLoading = false;
            }

        }
    }
}
