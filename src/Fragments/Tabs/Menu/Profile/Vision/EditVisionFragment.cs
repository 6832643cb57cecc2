/*
 * Edits the user's vision texts in eight sections and builds a label and an EditText for each at
 * runtime inside LLContainer. OnResume calls GetUser, which fetches the user from the server only
 * when CurrentUser is null and then rebuilds the fields on the UI thread. Save finds each field by
 * its tag, writes the texts onto CurrentUser and sends the profile without an image. It then
 * reloads the user and, on success, runs the update callback and hides the fragment.
 */
using System.Threading.Tasks;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Com.Lilarcor.Cheeseknife;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Fragments.Tabs;
using RaltaBex.Droid.Helpers;
using RaltaBex.Helpers;
using RaltaBex.Interfaces.Services;

namespace RaltaBex.Droid.Fragments.Tabs.Menu.Profile.Vision
{
    public class EditVisionFragment : BaseFragment
    {

        [InjectView(Resource.Id.backBtn)]
        public ImageButton BackBtn;
        [InjectView(Resource.Id.saveBtn)]
        public ImageButton SaveBtn;
        [InjectView(Resource.Id.title)]
        public TextView Title;
        /// <summary>
        /// This text button is the visible save control. The image SaveBtn is hidden in
        /// OnCreateView and has no handler.
        /// </summary>
        [InjectView(Resource.Id.save_btn_b)]
        public Button SaveBtnB;
        /// <summary>
        /// The first child comes from the layout and is kept. Every later child is generated by
        /// SetUserInfo.
        /// </summary>
        [InjectView(Resource.Id.LL_container)]
        public LinearLayout LLContainer;

        /// <summary>
        /// Invoked only after a successful save. It is null when the parameterless constructor was
        /// used.
        /// </summary>
        private System.Action Update;

        public override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public EditVisionFragment() { }

        public EditVisionFragment(System.Action update)
        {
            Update = update;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            View rootView = inflater.Inflate(Resource.Layout.vision_edit_fragment, container, false);
            // You can now reference items in XML layout by referencing to its ID.
            Cheeseknife.Inject(this, rootView);
            SetColorsAndFonts();

            Title.Text = "Vision";
            SaveBtn.Visibility = ViewStates.Gone;
            SaveBtnB.Visibility = ViewStates.Visible;

            return rootView;
        }

        public override void OnResume()
        {
            base.OnResume();
            // GetUser is not awaited. Because it runs on every resume, the fields are rebuilt from
            // CurrentUser each time, which replaces text that was typed but not saved.
            GetUser();
        }


        public override void OnActivityCreated(Android.OS.Bundle savedInstanceState)
        {

            base.OnActivityCreated(savedInstanceState);
            if (View == null) return;

            BackBtn.Click += (a, b) => BaseActivity.Instance.HideFragment(this, true);


            SaveBtnB.Click += Save;
        }



        private async Task<bool> GetUser()
        {
            IsLoading = true;
            try
            {
                // The server is queried only when no user is cached, so a user that is already set
                // is reused as is.
                CurrentUser = CurrentUser ?? await DI.Container.GetInstance<IUserService>().GetUserFromServer();
                // SetUserInfo touches views, so it is posted to the UI thread.
                RunOnUiThread(() => { SetUserInfo(); });
                return true;
            }
            catch (System.Exception ex)
            {
                ShowErrorOfType(ex);
                // The caller receives false after the error has been shown.
                return false;
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Builds a 30dp high, full-width heading with a 10dp top margin in 14sp purple semi-bold
        /// text.
        /// </summary>
        private TextView AddLabel(string labelTitle)
        {
            TextView label = new TextView(BaseActivity.Instance);

            var lbParams = new LinearLayout.LayoutParams(
                 LinearLayout.LayoutParams.MatchParent,
                 AndroidHelper.pxFromDp(BaseActivity.Instance, 30)
             );
            int labelMargin = AndroidHelper.pxFromDp(BaseActivity.Instance, 10);
            lbParams.SetMargins(0, labelMargin, 0, 0);
            label.LayoutParameters = lbParams;
            label.Typeface = FontHelper.GetPoppinsSemiBold(BaseActivity.Instance);
            label.SetTextSize(Android.Util.ComplexUnitType.Sp, 14);
            label.SetTextColor(ColorHelper.GetPurpleColor());
            label.Text =  labelTitle;
            return label;
        }

        /// <summary>
        /// Returns an EditText typed as TextView. Its tag is the key Save uses to find it again. A
        /// heightInDp of 0 gives WrapContent, and the default of 40 gives a fixed 40dp converted to
        /// pixels.
        /// </summary>
        private TextView AddCustomEditTextFor(string title, string tag, string currentVal,float heightInDp = 40f,bool isMultiLine = false)
        {

            EditText etext = new EditText(BaseActivity.Instance);
            etext.Tag = tag;
            etext.SetBackgroundColor(ColorHelper.GetBackgroundColor());

            var etextParams = new LinearLayout.LayoutParams(
                LinearLayout.LayoutParams.MatchParent,
                heightInDp == 0 ? LinearLayout.LayoutParams.WrapContent : AndroidHelper.pxFromDp(BaseActivity.Instance,heightInDp)
            );

            if (isMultiLine)
            {
                // Every caller here passes 0 and true, so each field wraps its content but is at
                // least 100dp tall.
                etext.SetMinimumHeight(AndroidHelper.pxFromDp(BaseActivity.Instance, 100));
            }

            int topMargin = AndroidHelper.pxFromDp(BaseActivity.Instance, 2);
            etextParams.SetMargins(0, topMargin, 0, 0);
            etext.SetPadding(0, 0, 0, 0);
            etext.LayoutParameters = etextParams;
            etext.SetTextSize(Android.Util.ComplexUnitType.Sp, 15);
            etext.Gravity = GravityFlags.Left;
            etext.Text = currentVal;
            etext.Hint = title;

            return etext;
        }


        private void SetUserInfo()
        {
            if (BaseActivity.Instance.CurrentUser == null) return;


            // This removes everything after the first child. For example, after one earlier build
            // there are 17 children, so 16 are removed and 16 are added again, eight label and
            // field pairs, without duplicating sections.
            if (LLContainer.ChildCount > 1)
            {
                LLContainer.RemoveViews(1, LLContainer.ChildCount - 1);
            }

            
            // Each tag passed here must match the FindViewWithTag string in Save, or that section
            // is read back as null.
            LLContainer.AddView(AddLabel("Personal"));
            LLContainer.AddView(AddCustomEditTextFor("Personal","personal",  CurrentUser.Personal, 0, true));
            LLContainer.AddView(AddLabel("Marriage/Relationship"));
            LLContainer.AddView(AddCustomEditTextFor("Marriage/Relationship", "marriage", CurrentUser.Marriage, 0, true));
            LLContainer.AddView(AddLabel("Family"));
            LLContainer.AddView(AddCustomEditTextFor("Family","family", CurrentUser.Family, 0, true));
            LLContainer.AddView(AddLabel("Church"));
            LLContainer.AddView(AddCustomEditTextFor("Church", "church",  CurrentUser.Church, 0, true));
            LLContainer.AddView(AddLabel("Your city"));
            LLContainer.AddView(AddCustomEditTextFor("Your city","yourcity", CurrentUser.YourCity, 0, true));
            LLContainer.AddView(AddLabel("Your country"));
            LLContainer.AddView(AddCustomEditTextFor("Your country","yourcountry", CurrentUser.YourCountry, 0, true));
            LLContainer.AddView(AddLabel("Israel"));
            LLContainer.AddView(AddCustomEditTextFor("Israel","israel", CurrentUser.Israel, 0, true));
            LLContainer.AddView(AddLabel("For the world"));
            LLContainer.AddView(AddCustomEditTextFor("For the world", "world", CurrentUser.World, 0, true));
        }


        private async void Save(object sender, System.EventArgs e)
        {
            // The keyboard is hidden before the views are read and the loading state is shown.
            BaseActivity.Instance.HideKeyboard();
            try
            {
                IsLoading = true;

                // When no view with the tag exists or it is not a TextView, the cast yields null
                // and the property is set to null.
                var marriage = LLContainer.FindViewWithTag("marriage") as TextView;
                CurrentUser.Marriage = marriage?.Text;
                var personal = LLContainer.FindViewWithTag("personal") as TextView;
                CurrentUser.Personal = personal?.Text;
                var family = LLContainer.FindViewWithTag("family") as TextView;
                CurrentUser.Family = family?.Text;
                var church = LLContainer.FindViewWithTag("church") as TextView;
                CurrentUser.Church = church?.Text;
                var yourcity = LLContainer.FindViewWithTag("yourcity") as TextView;
                CurrentUser.YourCity = yourcity?.Text;
                var yourcountry = LLContainer.FindViewWithTag("yourcountry") as TextView;
                CurrentUser.YourCountry = yourcountry?.Text;
                var israel = LLContainer.FindViewWithTag("israel") as TextView;
                CurrentUser.Israel= israel?.Text;
                var world = LLContainer.FindViewWithTag("world") as TextView;
                CurrentUser.World = world?.Text;
               

                // Passing null image bytes means only the text fields are sent.
                bool res = await DI.Container.GetInstance<IUserService>().UpdateProfile(CurrentUser, null);
                
                // The user is reloaded whether or not the update succeeded, so the in-memory edits
                // are replaced by the server's copy.
                CurrentUser = await DI.Container.GetInstance<IUserService>().GetUserFromServer();
                if (res)
                {
                    Update?.Invoke();
                    HideFragment(this, true);

                }
                else
                {
                    AlertHelperClass.ShowCustomView("oeps", "profile_error", "ok", (o, s) => { });
                    
                }
            }
            catch (System.Exception ex)
            {
                ShowErrorOfType(ex);
            }
            finally
            {
                IsLoading = false;
            }
        }

        private void SetColorsAndFonts()
        {
            // Only the title and the text save button are restyled. The generated fields are
            // styled in AddLabel and AddCustomEditTextFor.
            SaveBtnB.SetTextColor(ColorHelper.GetTextColor());
            SaveBtnB.Background = ColorHelper.GetBorder(ColorHelper.GetBackgroundColor(), 1, ColorHelper.GetBackgroundColor(), 15, BaseActivity.Instance);
            Title.Typeface = FontHelper.GetSFTextBold(BaseActivity.Instance);
        }


    }
}
