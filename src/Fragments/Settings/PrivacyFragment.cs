/*
 * Shows a titled text in which segments wrapped in asterisks are drawn in bold, plus one action
 * button. During registration the button invokes the Agreed callback and closes the screen.
 * Otherwise it opens a confirmation view whose handler deletes the account through IUserService
 * and restarts MainActivity. Text, title and both flags are also stored in Arguments so OnCreate
 * can restore them; the Agreed callback is kept only in its field.
 */
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Telephony;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using Com.Lilarcor.Cheeseknife;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Helpers;
using RaltaBex.Helpers;
using RaltaBex.Interfaces.Services;
using RaltaBex.Store.Models;
using System;
using System.Collections.Generic;

namespace RaltaBex.Droid.Fragments.Settings
{
    public partial class PrivacyFragment : BaseFragment
    {
        [InjectView(Resource.Id.contentText)]
        public TextView ContentText;
        [InjectView(Resource.Id.agreeBtn)]
        public Button AgreeBtn;


        private string Text, Title;
        private bool IsRegistering;
        private Action Agreed;
        private bool HideAgree;
        /// <summary>
        /// Used when the system recreates the fragment; the fields are then filled from Arguments
        /// in OnCreate.
        /// </summary>
        public PrivacyFragment() { }
        public PrivacyFragment(string text, string title, bool isRegistering = false, Action agreed = null, bool hideAgree = false) 
        {
            HideAgree = hideAgree;
            Title = title;
            Text = text;
            IsRegistering = isRegistering;
            Agreed = agreed;
            Arguments = new Bundle();
            Arguments.PutString("text", text);
            Arguments.PutString("title", title);
            Arguments.PutBoolean("isRegistering", isRegistering);
            Arguments.PutBoolean("hideAgree", hideAgree);
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Overwrites the fields from Arguments, so the values survive recreation through the
            // parameterless constructor.
            Text = Arguments.GetString("text");
            Title = Arguments.GetString("title");
            IsRegistering = Arguments.GetBoolean("isRegistering");
            HideAgree = Arguments.GetBoolean("hideAgree");
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View v = inflater.Inflate(Resource.Layout.fragment_privacy, container, false);
            Cheeseknife.Inject(this, v);
            BackBtn.Visibility = ViewStates.Visible;
            PageTitle.Text = Title;
            PageTitle.Typeface = FontHelper.GetSFTextBold(BaseActivity.Instance);

            SetColorsAndFonts();


            // Records the position of every asterisk in the raw text.
            List<int> index = new List<int>();
            List<(int, int)> tuples = new List<(int, int)>();
            int i = 0;
            foreach (char c in Text)
            {
                if (c.Equals('*')) index.Add(i);
                i++;
            }

            // Takes asterisks in pairs as the start and end of a bold segment; an odd count makes
            // index[k + 1] throw ArgumentOutOfRangeException.
            for (int k = 0; k < index.Count; k += 2) 
            {
                // Subtracting k shifts the start past the k asterisks removed before it; for
                // "ab*cd*e*fg*h" the positions are 2, 5, 7, 10, giving spans (2,4) and (5,7),
                // which are "cd" and "fg" in "abcdefgh".
                int start = index[k] == 0 ? index[k] : index[k] - k;
                int len = index[k + 1] - index[k] - 1;
                tuples.Add((start, start+ len));
            }

            // All asterisks are removed so the computed offsets match the displayed string.
            Text = Text.Replace("*", string.Empty);

            SpannableString ss = new SpannableString(Text);

            // Below this API level the text keeps the plain typeface from SetColorsAndFonts,
            // without bold spans or the 30dp line height.
            if(Build.VERSION.SdkInt > BuildVersionCodes.M)
            {
                ss.SetSpan(new TypefaceSpan(FontHelper.GetSFTextRegular(BaseActivity.Instance)), 0, Text.Length, SpanTypes.ExclusiveExclusive);
                foreach (var item in tuples)
                {
                    ss.SetSpan(new TypefaceSpan(FontHelper.GetSFTextBold(BaseActivity.Instance)), item.Item1, item.Item2, SpanTypes.ExclusiveExclusive);
                }
                ContentText.LineHeight = AndroidHelper.pxFromDp(BaseActivity.Instance, 30);
            }
            ContentText.TextFormatted = ss;

            AgreeBtn.Visibility = HideAgree ? ViewStates.Gone : ViewStates.Visible;

            return v;
        }

        void SetColorsAndFonts()
        {
            ContentText.Typeface = FontHelper.GetSFTextRegular(BaseActivity.Instance);
            ContentText.TextSize = 16;
            ContentText.SetTextColor(ColorHelper.GetTextColor());

            AgreeBtn.Background = ColorHelper.GetBorder(ColorHelper.GetLightGrayColor(),1, ColorHelper.GetLightGrayColor(), 24, BaseActivity.Instance);
            // The button either confirms the terms during registration or offers account deletion.
            AgreeBtn.Text = IsRegistering ? "I AGREE" : "I DISAGREE, DELETE MY ACCOUNT";
            AgreeBtn.Typeface = FontHelper.GetSFDisplayBold(BaseActivity.Instance);
            AgreeBtn.TextSize = 16;
            AgreeBtn.SetTextColor(ColorHelper.GetTextColor());

        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            var view = View;
            if (view == null)
            {
                return;
            }

            BackBtn.Click += (a, b) => {
                BaseActivity.Instance.HideFragment(this, true);
            };

            AgreeBtn.Click += AgreeBtn_Click;
        }

        private void AgreeBtn_Click(object sender, EventArgs e)
        {
            if (IsRegistering) 
            {
                Agreed?.Invoke();
                BaseActivity.Instance.HideFragment(this, true);
            }
            else
            {
                AlertHelperClass.ShowCustomView("terms", "terms_warning", LanguageHelper.GetLocalized("deleteAccount"),  async (o, s) =>
                {
                    IsLoading = true;
                    try
                    {
                        
                        var success = await DI.Container.GetInstance<IUserService>().Delete();
                        // A false result is turned into an exception so it is reported through
                        // ShowErrorOfType like any other failure.
                        if (!success) throw new Exception("Account not deleted");
                        RunOnUiThread(() =>
                        {
                            IsLoading = false;
                            // Clears the fragment stack, starts MainActivity and finishes the
                            // current activity, so the deleted account's screens are not kept.
                            BaseActivity.Instance.PopToRoot(false);
                            BaseActivity.Instance.StartActivity(typeof(MainActivity));
                            BaseActivity.Instance.Finish();
                        });
                    }
                    catch (Exception ex)
                    {
                        ShowErrorOfType(ex);
                    }
                    finally
                    {
                        IsLoading = false;
                    }

                }, LanguageHelper.GetLocalized("cancel"));
            }
            
        }
    }
}
