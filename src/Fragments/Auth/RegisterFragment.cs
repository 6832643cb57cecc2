/*
 * Builds the sign-up screen. OnCreateView inflates and styles a form with email, password and
 * repeated-password fields plus terms and privacy switches, and OnActivityCreated attaches the
 * handlers. Tapping a switch loads a text asset and opens a PrivacyFragment, whose callback sets
 * that switch to checked. The Register button reads the fields, combines both switches into one
 * flag and passes everything to register. register calls IUserService.Register; on success it
 * shows an alert whose Ok closes this fragment, and a false result is turned into an exception so
 * it reaches the same ShowErrorOfType path as any other failure.
 */
namespace RaltaBex.Droid.Fragments.Auth
{
    using System;
    using Android.OS;
    using Android.Text.Method;
    using Android.Views;
    using Android.Widget;
    using Com.Lilarcor.Cheeseknife;
    using RaltaBex.Api.Endpoints;
    using RaltaBex.Droid.Fragments.Base;
    using RaltaBex.Droid.Helpers;
    using RaltaBex.Droid.Fragments.Tabs.Menu;
    using RaltaBex.Interfaces.Services;
    using RaltaBex.Helpers;
    using RaltaBex.Droid.Fragments.Settings;

    public class RegisterFragment : BaseFragment
    {
        [InjectView(Resource.Id.LogoImageView)]
        public ImageView LogoImageView;

        [InjectView(Resource.Id.backBtn)]
        public ImageButton BackBtn;

        [InjectView(Resource.Id.EmailEditText)]
        public EditText EmailEditText;

        [InjectView(Resource.Id.PasswordEditText)]
        public EditText PasswordEditText;

        [InjectView(Resource.Id.PasswordRepEditText)]
        public EditText PasswordRepEditText;

        [InjectView(Resource.Id.PasswordTextView)]
        public TextView PasswordTextView;

        [InjectView(Resource.Id.TermsSwitch)]
        public Switch TermsSwitch;

        [InjectView(Resource.Id.PrivacySwitch)]
        public Switch PrivacySwitch;

        [InjectView(Resource.Id.RegisterBtn)]
        public Button RegisterBtn;

        private IUserService userService;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.RegisterFragment, container, false);
            Cheeseknife.Inject(this, view);
            view.SetBackgroundResource(Resource.Color.test1);
            LogoImageView.SetImageResource(Resource.Drawable.logoWhite);
            BackBtn.SetImageResource(Resource.Drawable.backBtnBackgroundColor);
            userService = DI.Container.GetInstance<IUserService>();

            EmailEditText.SetSingleLine(true);
            PasswordEditText.SetSingleLine(true);
            PasswordRepEditText.SetSingleLine(true);

            // The label text comes from LanguageHelper under the passwordShort key, while the
            // switch texts below are fixed English strings.
            PasswordTextView.Text = LanguageHelper.GetLocalized("passwordShort"); 

            EmailEditText.NextFocusDownId = EmailEditText.NextFocusForwardId = Resource.Id.EmailEditText;
            // With this assignment, focus moves from email to password and then to the repeated
            // password.
            EmailEditText.NextFocusDownId = EmailEditText.NextFocusForwardId = Resource.Id.PasswordEditText;
            PasswordEditText.NextFocusDownId = PasswordEditText.NextFocusForwardId = Resource.Id.PasswordRepEditText;

            // A single PasswordTransformationMethod instance masks both password fields.
            PasswordEditText.TransformationMethod = PasswordRepEditText.TransformationMethod = new PasswordTransformationMethod();

            TermsSwitch.Text = "Terms & Conditions";
            PrivacySwitch.Text = "Privacy policy";

            setColorsAndFonts();

            return view;
        }

        /// <summary>
        /// Touches injected fields, so it must run after Cheeseknife.Inject, as OnCreateView does.
        /// </summary>
        private void setColorsAndFonts()
        {
            RegisterBtn.Background = ColorHelper.GetBorder(ColorHelper.GetBackgroundColor(), 1, ColorHelper.GetBackgroundColor(), 24, BaseActivity.Instance);
            RegisterBtn.Typeface = FontHelper.GetSFDisplayBold(BaseActivity.Instance);

            BackBtn.Background = ColorHelper.GetBorder(ColorHelper.GetBackgroundColor(), 1, ColorHelper.GetBackgroundColor(), 20, BaseActivity.Instance);
            // The chained assignment gives all five views the one drawable returned by a single
            // GetBorder call.
            TermsSwitch.Background = PrivacySwitch.Background = PasswordRepEditText.Background = PasswordEditText.Background = EmailEditText.Background = ColorHelper.GetBorder(Android.Graphics.Color.Transparent, 1, ColorHelper.GetBackgroundColor(), 24, BaseActivity.Instance);
            PasswordEditText.Typeface = PasswordRepEditText.Typeface = EmailEditText.Typeface = FontHelper.GetSFTextRegular(BaseActivity.Instance);
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            View view = this.View;

            if (view == null)
            {
                return;
            }

            BackBtn.Click += (a, b) =>
            {
                BaseActivity.Instance.HideFragment(this);
            };

            RegisterBtn.Click += RegisterBtn_Click;

            // Removing before adding keeps exactly one subscription per switch, even if
            // OnActivityCreated runs more than once.
            TermsSwitch.Click -= TermsSwitch_Click;
            TermsSwitch.Click += TermsSwitch_Click;

            PrivacySwitch.Click -= PrivacySwitch_Click;
            PrivacySwitch.Click += PrivacySwitch_Click;
        }

        /// <summary>
        /// Loads privacy.txt from the app assets and opens it in a PrivacyFragment. The callback
        /// passed in is what sets the privacy switch to checked.
        /// </summary>
        private void PrivacySwitch_Click(object sender, EventArgs e)
        {
            string txt = ResourceHelper.GetAssetText(BaseActivity.Instance, "privacy.txt");
            PrivacyFragment fragment = new PrivacyFragment(txt, "Privacy policy", true, () =>
            {
                PrivacySwitch.Checked = true;
            }, false);
            BaseActivity.Instance.ShowFragment(fragment);
        }

        /// <summary>
        /// Same flow as PrivacySwitch_Click, using term.txt and the terms switch.
        /// </summary>
        private void TermsSwitch_Click(object sender, EventArgs e)
        {
            string txt = ResourceHelper.GetAssetText(BaseActivity.Instance, "term.txt");
            PrivacyFragment fragment = new PrivacyFragment(txt, "Terms & Conditions", true, () => {
                TermsSwitch.Checked = true;
            }, false);
            BaseActivity.Instance.ShowFragment(fragment);
        }

        private void RegisterBtn_Click(object sender, EventArgs e)
        {
            string email = EmailEditText.Text;

            string password = PasswordEditText.Text;
            string passwordRep = PasswordRepEditText.Text;
            // Registration receives a single flag, which is true only when both switches are
            // checked.
            bool terms = TermsSwitch.Checked && PrivacySwitch.Checked;
            register(email, password, passwordRep, terms);
        }

        /// <summary>
        /// async void, so every exception is handled here. IsLoading is cleared in finally on
        /// success, on a false result and on an exception; this can happen before the user taps Ok.
        /// </summary>
        private async void register(string email, string password, string passwordRep, bool terms)
        {
            IsLoading = true;

            try
            {
                // The email value is passed as both of the first two arguments.
                var done = await DI.Container.GetInstance<IUserService>().Register(email, email, password, passwordRep, terms);

                if (done)
                {
                    RunOnUiThread(() =>
                    {
                        AlertHelperClass.ShowCustomView("success", "registered", "Ok", (sender, args) =>
                        {
                            BaseActivity.Instance.HideFragment(this, false);
                        });
                    });
                }
                else
                {
                    // Converts a false result into an exception so ShowErrorOfType reports it the
                    // same way as a service failure.
                    throw new Exception("unknown error");
                }



            }
            catch (Exception e)
            {
                ShowErrorOfType(e);
            }
            finally
            {
                IsLoading = false;
            }
        }
    }
}
