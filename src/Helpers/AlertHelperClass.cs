/*
 * Shows the app's dialogs in three ways. ShowCustomView and ShowCustomError open custom dialog
 * classes on BaseActivity.Instance, and ShowAlert builds a platform AlertDialog on the context it
 * is given. ShowCustomView and ShowAlert pass every text through LanguageHelper.GetLocalized
 * before display, while ShowCustomError passes its texts on exactly as given.
 */
using System;
using Android.App;
using Android.Content;
using RaltaBex.Droid.Dialogs;
using RaltaBex.Droid.Fragments.Base;
using RaltaBex.Helpers;
using Color = Android.Graphics.Color;

namespace RaltaBex.Droid.Helpers
{
    /// <summary>
    /// The app's alerts: titles, texts and button captions may be keys of the language strings.
    /// </summary>
    public static class AlertHelperClass
    {
        /// <summary>
        /// When button2Color is null, the second button takes the color from
        /// ColorHelper.GetMainColor().
        /// </summary>
        public static void ShowCustomView(string titleKey, string messageKey, string button1Text, EventHandler button1Click = null, string button2Text = null, EventHandler button2Click = null, Color? button2Color = null)
        {
            new CustomDeleteView(BaseActivity.Instance).Show(button1Click, LanguageHelper.GetLocalized(button1Text), button2Click, LanguageHelper.GetLocalized(button2Text),
                LanguageHelper.GetLocalized(titleKey), LanguageHelper.GetLocalized(messageKey), button2Color ?? ColorHelper.GetMainColor());
        }

        public static void ShowAlert(Context context, string title, string message, string button1Text, EventHandler<DialogClickEventArgs> button1Click = null, string button2Text = null, EventHandler<DialogClickEventArgs> button2Click = null)
        {
            var alert = new AlertDialog.Builder(context);
            alert.SetTitle(LanguageHelper.GetLocalized(title))
                 .SetMessage(LanguageHelper.GetLocalized(message))
                 .SetPositiveButton(LanguageHelper.GetLocalized(button1Text), button1Click ?? ((s, e) => { }));
            // The negative button is added only when button2Text is non-null; a button2Click given
            // without a text is dropped.
            if (button2Text != null)
            {
                alert.SetNegativeButton(LanguageHelper.GetLocalized(button2Text), button2Click ?? ((s, e) => { }));
            }
            alert.Create().Show();
        }

        /// <summary>
        /// Unlike the other two methods, none of these texts is localized here, so callers must
        /// pass display-ready strings.
        /// </summary>
        public static void ShowCustomError(string title, string message, string dateText, string repeatText, string leftButtonText, string rightButtonText, EventHandler leftClick, EventHandler rightClick, Color buttonTitleColor)
        {
            new CustomAlertView(BaseActivity.Instance).Show(leftClick, leftButtonText, rightClick, rightButtonText, title, message, dateText, repeatText, buttonTitleColor);
        }
    }
}
