/*
 * Shows the start-up screen with a logo and two buttons that lead to the login and registration
 * flows. OnCreateView inflates the layout, binds the annotated fields with Cheeseknife and styles
 * the buttons. OnActivityCreated then wires the clicks, each pushing a new LoginFragment or
 * RegisterFragment through BaseActivity.Instance.ShowFragment. OnDestroyView resets the bindings
 * once the view is gone.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using Com.Lilarcor.Cheeseknife;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Helpers;

namespace RaltaBex.Droid.Fragments.Auth
{
    public partial class StartUpFragment : BaseFragment
    {
        [InjectView(Resource.Id.logoImageView)]
        public ImageView LogoImageView;
        [InjectView(Resource.Id.loginBtn)]
        public Button LoginBtn;
        [InjectView(Resource.Id.createAccountBtn)]
        public Button CreateAccountBtn;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View v = inflater.Inflate(Resource.Layout.fragment_startup, container, false);
            // The injected fields stay null until this call, so every styling line below must come
            // after it.
            Cheeseknife.Inject(this, v);
            v.SetBackgroundResource(Resource.Drawable.gray_1F1F1F_leva);

            // The same background colour is passed for both colour arguments, with 1 and 24 as the
            // other two values; the create-account button below does the same with the main
            // colour.
            LoginBtn.Background = ColorHelper.GetBorder(ColorHelper.GetBackgroundColor(),1, ColorHelper.GetBackgroundColor(), 24, BaseActivity.Instance);
            CreateAccountBtn.Background = ColorHelper.GetBorder(ColorHelper.GetMainColor(), 1, ColorHelper.GetMainColor(), 24, BaseActivity.Instance);

            // One bold typeface object and one text size are shared by both buttons through
            // chained assignment.
            LoginBtn.Typeface = CreateAccountBtn.Typeface = FontHelper.GetSFDisplayBold(BaseActivity.Instance);
            LoginBtn.TextSize = CreateAccountBtn.TextSize = 14;

            LogoImageView.SetImageResource(Resource.Drawable.devoted_logo_tr);
            return v;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // Clears the injected view references so the fragment does not keep the destroyed
            // view's widgets.
            Cheeseknife.Reset(this);
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            var view = View;
            // Click handlers are attached only when a view exists, since the buttons are injected
            // from that view.
            if (view == null)
            {
                return;
            }

            LoginBtn.Click += (a, b) =>
            {
                LoginFragment loginFragment = new LoginFragment();
                BaseActivity.Instance.ShowFragment(loginFragment);
            };

            CreateAccountBtn.Click += (a, b) =>
            {
                RegisterFragment registerFragment = new RegisterFragment();
                BaseActivity.Instance.ShowFragment(registerFragment);
            };
        }
    }
}
