/*
 * Shows a confirmation dialog with a title, a message and one or two buttons. Show inflates the
 * layout and binds the annotated views through Cheeseknife.Inject. It applies fonts and theme
 * colours, then hides the right button and its separator when no right title is given. The dialog
 * cannot be cancelled, so it closes only when one of the buttons runs its handler and then
 * dismisses it.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using Com.Lilarcor.Cheeseknife;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Droid.Helpers;
using RaltaBex.Droid;

namespace RaltaBex.Droid.Dialogs
{
    public class CustomDeleteView
    {
        readonly Context mContext;
        AlertDialog dialog;

        Button closeButton;
        Button saveButton;

        /// <summary>
        /// These views are injected inside Show, so they are null until Show has run.
        /// </summary>
        [InjectView(Resource.Id.title)]
        public TextView Title;

        [InjectView(Resource.Id.text)]
        public TextView Text;

        [InjectView(Resource.Id.left_btn)]
        public Button LeftBtn;

        [InjectView(Resource.Id.right_btn)]
        public Button RightBtn;

        [InjectView(Resource.Id.horizontalView)]
        public View HorizontalView;

        readonly LayoutInflater inflater;

        public CustomDeleteView(Context mContext)
        {
            this.mContext = mContext;
            inflater = (LayoutInflater)mContext.GetSystemService(Context.LayoutInflaterService);
        }

        public AlertDialog Show(EventHandler leftEvent, string leftTitle, EventHandler rightEvent, string RightTitle, string title, string secTitle, Color btnTitleColor)
        {
            var builder = new AlertDialog.Builder(this.mContext);
            var view = inflater.Inflate(Resource.Layout.custom_delete, null);
            view.SetBackgroundColor(ColorHelper.GetBackgroundColor());
            // Injection must come before the lines below, because every one of them uses the bound
            // views.
            Cheeseknife.Inject(this, view);

            this.Title.Text = title;
            this.Title.Typeface = FontHelper.GetPoppinsSemiBold(BaseActivity.Instance);
            this.Title.SetTextColor(ColorHelper.GetPurpleColor());

            this.Text.Typeface = FontHelper.GetSFTextRegular(BaseActivity.Instance);
            this.Text.SetTextColor(ColorHelper.GetTextColor());

            this.Text.Text = secTitle;

            this.LeftBtn.Text = leftTitle;
            this.LeftBtn.SetTextColor(ColorHelper.GetTextColor());
            this.LeftBtn.Typeface = FontHelper.GetSFTextRegular(BaseActivity.Instance);

            this.RightBtn.Text = RightTitle;
            // Only the right button uses the caller's colour; the left button always takes the
            // theme text colour.
            this.RightBtn.SetTextColor(btnTitleColor);
            this.RightBtn.Typeface = FontHelper.GetSFTextSemiBold(BaseActivity.Instance);

            // With RightTitle null or empty, the right button and the separator are both set to
            // Gone, leaving one button. A handler is still attached to the hidden button, but a
            // gone view receives no taps.
            if (string.IsNullOrEmpty(RightTitle))
                RightBtn.Visibility = HorizontalView.Visibility = ViewStates.Gone;

            builder.SetView(view);
            var dialog = builder.Create();
            dialog.SetCanceledOnTouchOutside(false);
            // Outside taps and the back key are both blocked, so the two buttons below are the
            // only ways to close the dialog.
            dialog.SetCancelable(false);
            dialog.Show();

            // The handlers are attached after Show; the dialog cannot be closed before that. Each
            // handler gets a null sender and null args; a null handler is skipped and the dialog
            // still closes.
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

            dialog.Window.SetBackgroundDrawableResource(Android.Resource.Color.Transparent);

            return dialog;
        }
    }
}
