/*
 * Builds and shows a modal confirmation dialog from the alert_view layout. The dialog has a title,
 * a subtitle, a date chip, an optional repeat row and one or two buttons. Each Show call inflates
 * a fresh view, binds the public view fields to it through Cheeseknife and styles them from
 * ColorHelper and FontHelper. It then wires the buttons so that either one runs its handler and
 * closes the dialog. Because the fields are rebound on every Show, they always point at the views
 * of the most recently shown dialog.
 */
using System;
using Android.Graphics;
using Android.Widget;
using AndroidX.AppCompat.App;
using Com.Lilarcor.Cheeseknife;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Helpers;

namespace RaltaBex.Droid.Dialogs
{
    public class CustomAlertView
    {
        Android.Content.Context mContext;
        AlertDialog dialog;
        private Button closeButton;
        private Button saveButton;

        [InjectView(Resource.Id.titleTV)]
        public TextView Title;
        [InjectView(Resource.Id.subTitleTV)]
        public TextView SubText;
        [InjectView(Resource.Id.leftBtn)]
        public Button LeftBtn;
        [InjectView(Resource.Id.rightBtn)]
        public Button RightBtn;
        [InjectView(Resource.Id.horizontalView)]
        public Android.Views.View HorizontalView;
        [InjectView(Resource.Id.dateLayout)]
        public LinearLayout DateLayout;
        [InjectView(Resource.Id.dateText)]
        public TextView DateText;
        [InjectView(Resource.Id.repeatImg)]
        public ImageView RepeatImage;
        [InjectView(Resource.Id.repeatText)]
        public TextView RepeatText;

        Android.Views.LayoutInflater inflater;

        /// <summary>
        /// Caches the layout inflater from the given context; the same context is also used to
        /// build every dialog.
        /// </summary>
        public CustomAlertView(Android.Content.Context mContext)
        {
            this.mContext = mContext;
            inflater = (Android.Views.LayoutInflater)mContext.GetSystemService(Android.Content.Context.LayoutInflaterService);
        }

        /// <summary>
        /// leftEvent and rightEvent may be null, in which case that button only closes the dialog.
        /// An empty RightTitle hides the right button and its divider, giving a single-button
        /// dialog. An empty repeatText hides both the repeat icon and its text. Fonts and borders
        /// are resolved through BaseActivity.Instance rather than mContext.
        /// </summary>
        public AlertDialog Show(EventHandler leftEvent, string leftTitle, EventHandler rightEvent, string RightTitle, string title, string secTitle, string dateTitle, string repeatText, Color btnTitleColor)
        {
            AlertDialog.Builder dialogBuilder = new AlertDialog.Builder(mContext);

            Android.Views.View view = inflater.Inflate(Resource.Layout.alert_view, null);
            view.SetBackgroundColor(ColorHelper.GetBackgroundColor());
            // Binding must happen before any field below is used; until then the injected fields
            // are null or still belong to a previous dialog's view.
            Cheeseknife.Inject(this, view);
            Title.Text = title;
            Title.Typeface = FontHelper.GetPoppinsSemiBold(BaseActivity.Instance);
            Title.SetTextColor(ColorHelper.GetPurpleColor());
            SubText.Typeface = FontHelper.GetSFTextRegular(BaseActivity.Instance);
            SubText.SetTextColor(ColorHelper.GetSubTextColor());
            SubText.Text = secTitle;
            DateText.Text = dateTitle;
            DateText.SetTextColor(ColorHelper.GetMainColor());
            DateText.Typeface = FontHelper.GetPoppinsSemiBold(BaseActivity.Instance);
            // Fill and the 1 px stroke share one color, so the chip shows only as a rounded fill
            // with 10 dp corners.
            DateLayout.Background = ColorHelper.GetBorder(ColorHelper.GetLightPinkColor(), 1, ColorHelper.GetLightPinkColor(), 10, BaseActivity.Instance);

            RepeatImage.Visibility = RepeatText.Visibility = string.IsNullOrEmpty(repeatText) ? Android.Views.ViewStates.Gone : Android.Views.ViewStates.Visible;
            RepeatText.Text = repeatText;
            RepeatText.Typeface = FontHelper.GetSFTextRegular(BaseActivity.Instance);

            LeftBtn.Text = leftTitle;
            LeftBtn.SetTextColor(ColorHelper.GetTextColor());
            LeftBtn.Typeface = FontHelper.GetSFTextRegular(BaseActivity.Instance);

            RightBtn.Text = RightTitle;
            RightBtn.Background = ColorHelper.GetBorder(ColorHelper.GetBackgroundColor(), 1, ColorHelper.GetBackgroundColor(), 10, BaseActivity.Instance);
            RightBtn.SetTextColor(btnTitleColor);
            RightBtn.Typeface = FontHelper.GetSFTextSemiBold(BaseActivity.Instance);
            if (string.IsNullOrEmpty(RightTitle))
            {
                RightBtn.Visibility =HorizontalView.Visibility = Android.Views.ViewStates.Gone;
            }
            dialogBuilder.SetView(view);
            AlertDialog dialog = dialogBuilder.Create();
            // Taps outside the dialog do not close it, so it ends through its buttons or the back
            // key.
            dialog.SetCanceledOnTouchOutside(false);
            dialog.Show(); 

            // Handlers run before Dismiss and receive a null sender and null args, so they must
            // not rely on either.
            LeftBtn.Click += (a, b) =>
            {
                leftEvent?.Invoke(null, null);
                dialog.Dismiss();
            };
            RightBtn.Click += (a, b) =>
            {
                rightEvent?.Invoke(null, null);
                dialog.Dismiss();
            };
            // Clears the window's default dialog background so that only the inflated view's own
            // background shows.
            dialog.Window.SetBackgroundDrawableResource(Android.Resource.Color.Transparent);
            return dialog;

        }

    }
}
