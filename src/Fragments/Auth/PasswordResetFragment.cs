/*
 * Shows a form that asks the user service to send a password reset for an email address. Email can
 * be set before the view is created to prefill the field, and is overwritten with the field's text
 * when a reset starts. The Send button and the keyboard's Go or Next action both call
 * resetPassword. That method marks the screen as loading and calls IUserService.ResetPassword on a
 * background task. Back on the UI thread it shows a success alert whose Ok closes this fragment,
 * or an error alert when the service returns false.
 */
namespace RaltaBex.Droid.Fragments.Auth
{
    using System;
    using Android.OS;
    using Android.Views;
    using Android.Widget;
    using Com.Lilarcor.Cheeseknife;
    using RaltaBex.Api.Endpoints;
    using RaltaBex.Droid.Fragments.Base;
    using RaltaBex.Droid.Helpers;
    using RaltaBex.Droid.Fragments.Tabs.Menu;
    using System.Threading.Tasks;
    using RaltaBex.Interfaces.Services;
    using static Android.Widget.TextView;
    using Android.Views.InputMethods;

    public class PasswordResetFragment : BaseFragment
    {
        [InjectView(Resource.Id.LogoImageView)]
        public ImageView LogoImageView;

        [InjectView(Resource.Id.backBtn)]
        public ImageButton BackBtn;

        [InjectView(Resource.Id.EmailEditText)]
        public EditText EmailEditText;

        [InjectView(Resource.Id.SendBtn)]
        public Button SendBtn;

        private IUserService userService;

        /// <summary>
        /// Public so a caller can prefill the address; it is read in OnCreateView and reassigned in
        /// resetPassword.
        /// </summary>
        public string Email { get; set; }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.PasswordResetFragment, container, false);
            Cheeseknife.Inject(this, view);
            view.SetBackgroundResource(Resource.Color.test1);
            LogoImageView.SetImageResource(Resource.Drawable.logoWhite);
            userService = DI.Container.GetInstance<IUserService>();

            SendBtn.Background = ColorHelper.GetBorder(ColorHelper.GetBackgroundColor(), 1, ColorHelper.GetBackgroundColor(), 24, BaseActivity.Instance);
            SendBtn.Typeface = FontHelper.GetSFDisplayBold(BaseActivity.Instance);

            BackBtn.SetImageResource(Resource.Drawable.backBtnBackgroundColor);
            BackBtn.Background = ColorHelper.GetBorder(ColorHelper.GetBackgroundColor(), 1, ColorHelper.GetBackgroundColor(), 20, BaseActivity.Instance);

            EmailEditText.Background = ColorHelper.GetBorder(Android.Graphics.Color.Transparent, 1, ColorHelper.GetBackgroundColor(), 24, BaseActivity.Instance);
            EmailEditText.Typeface = FontHelper.GetSFTextRegular(BaseActivity.Instance);

            EmailEditText.SetSingleLine(true);

            // A null or empty Email leaves the field as the layout defines it.
            if (!string.IsNullOrEmpty(this.Email))
            {
                EmailEditText.Text = Email;
            }

            return view;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            View view = this.View;

            if (view == null)
            {
                return;
            }

            EmailEditText.EditorAction += EmailEditText_EditorAction;

            BackBtn.Click += (a, b) =>
            {
                BaseActivity.Instance.HideFragment(this);
            };

            SendBtn.Click += resetPassword;
        }

        private void EmailEditText_EditorAction(object sender, EditorActionEventArgs e)
        {
            if (e.ActionId == ImeAction.Go || e.ActionId == ImeAction.Next)
            {
                // Null sender and args are passed, which resetPassword does not read.
                resetPassword(null, null);
            }
        }

        /// <summary>
        /// Reads the field on the UI thread through RunOnUiThread and runs the service call on a
        /// thread-pool task. It then returns to the UI thread to show the outcome.
        /// </summary>
        private void resetPassword(object sender, EventArgs e)
        {

            RunOnUiThread(() =>
            {
                IsLoading = true;
                Email = EmailEditText.Text;
            });

            Task.Run(async () =>
            {
                bool sent;
                try
                {
                    sent = await DI.Container.GetInstance<IUserService>().ResetPassword(this.Email);
                }
                catch (Exception ex)
                {
                    // After an exception the error is shown and the task returns, so neither alert
                    // below is shown.
                    ShowErrorOfType(ex);
                    return;
                }

                RunOnUiThread(() =>
                {
                    if (sent)
                    {
                        // Only the success alert gets a callback; its Ok hides this fragment
                        // through BaseActivity.
                        AlertHelperClass.ShowCustomView("success", "password_reset", "Ok", (b, args) =>
                        {
                            BaseActivity.Instance.HideFragment(this);
                        });
                    } else
                    {
                        AlertHelperClass.ShowCustomView("oeps", "API_error", "ok");
                    }
                    
                    // Cleared after either alert has been shown.
                    IsLoading = false;
                });
            });
        }
    }
}
