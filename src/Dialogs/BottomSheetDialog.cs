/*
 * Shows a list of tappable rows plus a separate close row in an AppCompat alert dialog. AddButton
 * inflates and queues the rows. Show inflates the sheet layout, finds the close row and the list
 * container by id, colours both, and appends the queued rows, hiding the last row's divider. A row
 * tap runs its handler and dismisses the dialog. The close row raises onDismiss before dismissing.
 */
using System;
using Android.Content;
using Android.Runtime;
using AndroidX.AppCompat.App;
using Android.Views;
using Android.Widget;
using Com.Lilarcor.Cheeseknife;
using RaltaBex.Droid;
using System.Collections.Generic;
using RaltaBex.Droid.Helpers;
using Android.Graphics;
using RaltaBex.Droid.Fragments.Base;

namespace RaltaBex.Droid.Dialogs
{
    public class BottomSheetDialog
    {
        readonly Context mContext;
        /// <summary>
        /// Set by Show and read later by the row click handlers added in AddButton.
        /// </summary>
        AlertDialog _mainDialog;

        /// <summary>
        /// Both views are looked up in Show and are null until it runs.
        /// </summary>
        LinearLayout ll_close;
        LinearLayout ll_container;

        readonly LayoutInflater inflater;
        readonly List<View> buttons = new List<View>();

        /// <summary>
        /// Raised only by the close row, with a null sender and null args. Tapping outside the
        /// dialog or tapping a button row dismisses without raising it.
        /// </summary>
        public EventHandler onDismiss;

        public BottomSheetDialog(Context mContext)
        {
            this.mContext = mContext;
            inflater = (LayoutInflater)mContext.GetSystemService(Context.LayoutInflaterService);
        }

        public AlertDialog Show()
        {
            var builder = new AlertDialog.Builder(mContext);
            var view = inflater.Inflate(Resource.Layout.bottom_sheet_dialog, null);
            view.SetBackgroundColor(Color.Transparent);

            ll_close = view.FindViewById<LinearLayout>(Resource.Id.ll_close);
            ll_container = view.FindViewById<LinearLayout>(Resource.Id.ll_container);

            ll_close.SetBackgroundColor(ColorHelper.GetBackgroundColor());
            ll_container.SetBackgroundColor(ColorHelper.GetBackgroundColor());

            foreach (var item in buttons)
            {
                ll_container.AddView(item);

                // This reference comparison hides only the final row's divider. For example, with
                // two rows the first keeps its divider.
                if (item == buttons[buttons.Count - 1])
                {
                    item.FindViewById<View>(Resource.Id.v_divider).Visibility = ViewStates.Gone;
                }
            }

            builder.SetView(view);
            var dialog = builder.Create();
            dialog.SetCanceledOnTouchOutside(true);
            dialog.Show();

            // The handler is attached after the dialog exists, so it can dismiss the local dialog
            // directly instead of using _mainDialog.
            ll_close.Click += (a, b) =>
            {
                onDismiss?.Invoke(null, null);
                dialog.Dismiss();
            };

            _mainDialog = dialog;

            dialog.Window.SetBackgroundDrawableResource(Android.Resource.Color.Transparent);

            return dialog;
        }

        public void AddButton(string title, EventHandler buttonClicked, Color? color)
        {
            var view = inflater.Inflate(Resource.Layout.button_item, null);
            // This local shadows the field of the same name. It is the row's own clickable
            // container, not the sheet's list.
            var ll_container = view.FindViewById<LinearLayout>(Resource.Id.ll_container);
            var tv_title = view.FindViewById<TextView>(Resource.Id.tv_title);
            tv_title.Typeface = FontHelper.GetSFTextBold(BaseActivity.Instance);
            if(color != null)
            {
                tv_title.SetTextColor((Color)color);
            }
            
            tv_title.Text = title;

            ll_container.Click += (a, b) =>
            {
                buttonClicked?.Invoke(this, null);
                // The row closes the dialog without raising onDismiss.
                _mainDialog.Dismiss();
            };

            buttons.Add(view);
        }
    }
}
