/*
 * Lets the user type a subject and a body and send them as a single feedback message. OnCreateView
 * inflates and injects the views, configures the shared header with a back control and a Send
 * action, and styles the inputs. Sending reads both fields on the UI thread, posts the message
 * from a background task through the user service, and on success shows a thank-you dialog whose
 * confirm closes the fragment. Any failure, including a false reply from the service, is reported
 * through ShowErrorOfType.
 */
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Com.Lilarcor.Cheeseknife;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Helpers;
using RaltaBex.Helpers;
using RaltaBex.Interfaces.Services;
using System;
using System.Threading.Tasks;

namespace RaltaBex.Droid.Fragments.Tabs.Menu.Settings
{
    public class FeedbackFragment : BaseFragment
    {
        [InjectView(Resource.Id.TitleEditeText)]
        public EditText TitleEditeText;

        [InjectView(Resource.Id.TextEditText)]
        public EditText TextEditText;

        public FeedbackFragment()
        {

        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_send_feedback, container, false);
            Cheeseknife.Inject(this, view);
            ToggleBack(true);
            SetTitle("Feedback");
            // The header's right button is the only way to send; it calls RightBtn_Click.
            ShowRightBtn("Send", RightBtn_Click, Color.Transparent, false);

            TitleEditeText.SetSingleLine(true);

            TitleEditeText.NextFocusDownId = TitleEditeText.NextFocusForwardId = Resource.Id.TitleEditeText;

            // Moving focus down or forward from the subject lands in the body field.
            TitleEditeText.NextFocusDownId = TitleEditeText.NextFocusForwardId = Resource.Id.TextEditText;

            setInitTexts();

            setColorsAndFonts();

            return view;
        }

        /// <summary>
        /// Wired here once the view exists; with no view the back handler is not attached.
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
        }

        /// <summary>
        /// Both fields are read before Task.Run, so the background work never touches the views.
        /// For example, a subject "Hi" and a body "Thanks" give "Hi \nThanks".
        /// </summary>
        private void RightBtn_Click(object sender, EventArgs e)
        {
            IsLoading = true;
            var message = TitleEditeText.Text + " \n" + TextEditText.Text;
            Task.Run(async () =>
            {
                try
                {
                    var result = await DI.Container.GetInstance<IUserService>().SendFeedback(message);
                    // A false reply is turned into an exception so it reaches the same error path
                    // as a network failure.
                    if (result == false)
                        throw new Exception("WTF");
                    // The dialog is posted to the UI thread, and its confirm callback closes this
                    // fragment.
                    RunOnUiThread(() =>
                    {
                        AlertHelperClass.ShowCustomView("feedback_thnx_title", "feedback_thnx_text",
                            LanguageHelper.GetLocalized("thnx"), (o, s) =>
                            {
                                BaseActivity.Instance.HideFragment(this, true);
                            });
                    });
                }
                catch (Exception sx)
                {
                    ShowErrorOfType(sx);
                }
                finally
                {
                    // Runs after either outcome; it can run before the posted dialog actually
                    // appears.
                    IsLoading = false;
                }
            });
        }

        private void setInitTexts()
        {
            TitleEditeText.Hint = "Subject";
            TextEditText.Hint = "Type your feedback";
        }

        private void setColorsAndFonts()
        {
            TitleEditeText.Typeface = FontHelper.GetPoppinsSemiBold(BaseActivity.Instance);
            TextEditText.Typeface = FontHelper.GetSFTextRegular(BaseActivity.Instance);
        }
    }
}
