/*
 * Shows the current user's vision answers as a list of heading and text label pairs inside a
 * container. Each resume loads the user, fetching from the server only when none is cached, and
 * then rebuilds the list on the UI thread. The save button opens an edit fragment and hands it
 * SetUserInfo, while the back button hides this fragment.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.Lilarcor.Cheeseknife;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Helpers;
using RaltaBex.Interfaces.Services;
using RaltaBex.Store.Models;
using SimpleInjector;

namespace RaltaBex.Droid.Fragments.Tabs.Menu.Profile.Vision
{
    public class VisionFragment : BaseFragment
    {
        /// <summary>
        /// These view fields are bound by Cheeseknife.Inject in OnCreateView and stay null until
        /// then.
        /// </summary>
        [InjectView(Resource.Id.ProfileImage)] public ImageView ProfileImage;
        [InjectView(Resource.Id.BackBtn)] public ImageButton BackBtn;
        [InjectView(Resource.Id.SaveBtn)] public ImageButton SaveBtn;
        [InjectView(Resource.Id.Title)] public TextView Title;
        [InjectView(Resource.Id.LLContainer)] public LinearLayout LLContainer;

        #region Init

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.VisionFragment, container, false);
            // Binding must happen before SetColorsAndFonts and the Title assignment, since both
            // use the injected fields.
            Cheeseknife.Inject(this, view);
            SetColorsAndFonts();
            Title.Text = "Vision";
            return view;
        }


        public override void OnResume()
        {
            base.OnResume();
            // GetUser is not awaited, so OnResume returns at its first await and the list is
            // filled in later.
            GetUser();
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            // Without a created view the buttons were never injected, so wiring them here would
            // fail.
            if (View == null)
                return;
            BackBtn.Click += (a, b) => { BaseActivity.Instance.HideFragment(this, true); };
            SaveBtn.Click += (a, b) =>
            {
                // SetUserInfo is passed to the edit fragment as a delegate.
                EditVisionFragment fragment = new EditVisionFragment(SetUserInfo);
                ShowFragment(fragment, new List<int>());
            };
        }

        #endregion

        #region Helpers

        private async Task<bool> GetUser()
        {
            // IsLoading is reset in the finally block, whether the load succeeds or throws.
            IsLoading = true;
            try
            {
                // The server is called only while CurrentUser is null, so later resumes reuse the
                // cached user instead of fetching again.
                CurrentUser ??= await DI.Container.GetInstance<IUserService>().GetUserFromServer();
                // Building the labels changes views, so it is posted to the UI thread after the
                // await.
                RunOnUiThread(SetUserInfo);
                return true;
            }
            catch (Exception ex)
            {
                // On failure the error is shown and false is returned, and no labels are built.
                ShowErrorOfType(ex);
                return false;
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Appends two TextViews to LLContainer per call: a purple semi-bold heading 30dp high with
        /// a 10dp top margin, then the value in regular type and the text colour. For example,
        /// three filled fields add six children.
        /// </summary>
        private void AddLabels(string labelTitle, string labelText)
        {
            TextView tvTitle = new TextView(BaseActivity.Instance);
            // pxFromDp turns the 30dp height into pixels for the device's density.
            LinearLayout.LayoutParams tvLayoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, AndroidHelper.pxFromDp(BaseActivity.Instance, 30));
            int margin = AndroidHelper.pxFromDp(BaseActivity.Instance, 10);
            tvLayoutParams.SetMargins(0, margin, 0, 0);
            tvTitle.LayoutParameters = tvLayoutParams;
            tvTitle.Typeface = FontHelper.GetPoppinsSemiBold(BaseActivity.Instance);
            tvTitle.SetTextSize(ComplexUnitType.Sp,14);
            tvTitle.SetTextColor(ColorHelper.GetPurpleColor());
            tvTitle.Text = labelTitle;
            LLContainer.AddView(tvTitle);

            TextView tvText = new TextView(BaseActivity.Instance);
            LinearLayout.LayoutParams tvTextLayoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, AndroidHelper.pxFromDp(BaseActivity.Instance, 30));
            int marginText = AndroidHelper.pxFromDp(BaseActivity.Instance, 5);
            tvLayoutParams.SetMargins(0, margin, 0, 0);
            tvTitle.LayoutParameters = tvLayoutParams;
            tvText.Typeface = FontHelper.GetPoppinsRegular(BaseActivity.Instance);
            tvText.SetTextSize(ComplexUnitType.Sp,14);
            tvText.SetTextColor(ColorHelper.GetTextColor());
            tvText.Text = labelText;
            LLContainer.AddView(tvText);
        }
        /// <summary>
        /// Rebuilds the list from the user's vision fields, in a fixed order from Personal to For
        /// the world.
        /// </summary>
        private void SetUserInfo()
        {
            if(BaseActivity.Instance.CurrentUser==null)return;
            // Clearing first keeps repeated calls, from resume or from the edit fragment, from
            // stacking duplicate labels.
            if (LLContainer.ChildCount > 1)
            {
                LLContainer.RemoveAllViews();
            }
            // Null or empty fields are skipped, so only answered sections appear.
            if (!string.IsNullOrEmpty(CurrentUser.Personal))
            {
                AddLabels("Personal", CurrentUser.Personal);
            }
            if (!string.IsNullOrEmpty(CurrentUser.Marriage))
            {
                AddLabels("Marriage/Relationship", CurrentUser.Marriage);
            }
            if (!string.IsNullOrEmpty(CurrentUser.Family))
            {
                AddLabels("Family", CurrentUser.Family);
            }
            if (!string.IsNullOrEmpty(CurrentUser.Church))
            {
                AddLabels("Church", CurrentUser.Church);
            }
            if (!string.IsNullOrEmpty(CurrentUser.YourCity))
            {
                AddLabels("Your city", CurrentUser.YourCity);
            }
            if (!string.IsNullOrEmpty(CurrentUser.YourCountry))
            {
                AddLabels("Your country", CurrentUser.YourCountry);
            }
            if (!string.IsNullOrEmpty(CurrentUser.Israel))
            {
                AddLabels("Israel", CurrentUser.Israel);
            }
            if (!string.IsNullOrEmpty(CurrentUser.World))
            {
                AddLabels("For the world", CurrentUser.World);
            }
            // When no field produced labels, a single heading with empty text tells the user the
            // vision is unfilled.
            if (LLContainer.ChildCount == 0)
            {
                AddLabels("You have not filled your vision yet!","");
            }
        }
        
        #endregion

        #region Layout

        /// <summary>
        /// Only the title's font is set here.
        /// </summary>
        private void SetColorsAndFonts()
        {
            Title.Typeface = FontHelper.GetSFTextBold(BaseActivity.Instance);
        }

        #endregion
    }
}
