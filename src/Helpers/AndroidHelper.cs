/*
 * Static Android utilities: reading a media file's duration as text, converting between dp and
 * pixels, reading the theme's action bar height, capitalising a string, and attaching a date
 * picker dialog to an EditText. The two SetDatePicker overloads differ in where the starting date
 * comes from and in whether future dates are allowed. Both write the chosen date back into the
 * field in the caller's format.
 */
using System;
using System.Globalization;
using Android.App;
using Android.Content;
using Android.Media;
using Android.Views;
using Android.Widget;
using Java.Util;

namespace RaltaBex.Droid.Helpers
{
	public static class AndroidHelper
	{
        /// <summary>
        /// Reads the duration metadata, which is in milliseconds; a missing or unparsable value
        /// stays 0 and yields "00:00:00". The hh part holds only hours within a day, so 3723000 ms
        /// gives "01:02:03" and whole days are dropped.
        /// </summary>
        public static string GetDuration(string file)
        {
            MediaMetadataRetriever mediaMetadataRetriever = new MediaMetadataRetriever();
            mediaMetadataRetriever.SetDataSource(file);
            string durationStr = mediaMetadataRetriever.ExtractMetadata(MetadataKey.Duration);
            double millSecond = 0;
            double.TryParse(durationStr, out millSecond);
            return string.Format("{0:hh\\:mm\\:ss}",TimeSpan.FromMilliseconds(millSecond));
        }
        /// <summary>
        /// Rounds down: 10 dp at density 2.75 is 27.5 px, returned as 27.
        /// </summary>
        public static int pxFromDp(Context context, float dp)
        {
            float densityMultiplier = context.Resources.DisplayMetrics.Density;
            float px = dp * densityMultiplier;
            return (int)System.Math.Floor(px);
        }

        /// <summary>
        /// Also rounds down: 100 px at density 3 is 33.3 dp, returned as 33.
        /// </summary>
        public static int dpFromPx(Context context, float px)
        {
            float densityMultiplier = context.Resources.DisplayMetrics.Density;
            float dp = px / densityMultiplier;
            return (int)System.Math.Floor(dp);
        }

        public static int GetActionBarSize(Context context)
        {
            int[] actionBarSizeAttr = new int[] { Android.Resource.Attribute.ActionBarSize };
            var indexOfActionBarSize = 0;
            // The attribute sits at index 0 of the requested array, and a theme without it yields
            // the default 0. Recycle releases the typed array, so it has to come after the read.
            var styledAttributes = context.Theme.ObtainStyledAttributes(actionBarSizeAttr);
            var actionBarSize = (int)styledAttributes.GetDimension(indexOfActionBarSize, 0);
            styledAttributes.Recycle();
            return actionBarSize;
        }

        /// <summary>
        /// Null input, like empty input, returns an empty string; the upper-casing uses the current
        /// culture.
        /// </summary>
        public static string FirstCharToUpper(string s)
        {
            // Check for empty string.  
            if (string.IsNullOrEmpty(s))
            {
                return string.Empty;
            }
            // Return char and concat substring.  
            return char.ToUpper(s[0]) + s.Substring(1);
        }

        /// <summary>
        /// initialValue must match format exactly or ParseExact throws; an empty value starts at
        /// today. The start date is fixed when this method runs. The field is made non-focusable so
        /// that a tap opens the picker instead of the keyboard.
        /// </summary>
        public static void SetDatePicker(Context mContext,EditText editText,string initialValue,string format)
        {
            Locale.Default = mContext.Resources.Configuration.Locale;
            DateTime date;

            if (string.IsNullOrEmpty(initialValue))
            {
                date = DateTime.Today;
            }
            else
            {               
                date = DateTime.ParseExact(initialValue, format, CultureInfo.InvariantCulture);              
            }
            editText.SetFocusable(ViewFocusability.NotFocusable);
            editText.Click += delegate {

                // DatePickerDialog counts months from zero, hence date.Month - 1: March (3) is
                // passed as 2.
                DatePickerDialog datePicker = new DatePickerDialog(mContext, (sender, e) =>
                {
                    editText.Text = e.Date.ToString(format);
                }, date.Year, date.Month - 1, date.Day);
                datePicker.Show();
            };
        }

        public static void SetDatePicker(Context mContext, EditText editText, string format)
        {
            // Sets the Java default locale, which is process-wide, to the locale of the context's
            // configuration.
            Locale.Default = mContext.Resources.Configuration.Locale;
            DateTime date;
            // The start date comes from the field's current text; any parse failure, including an
            // empty field, falls back to today.
            try
            {
                date = DateTime.ParseExact(editText.Text, format, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                date = DateTime.Today;
            }

            editText.Click += delegate
            {

                DatePickerDialog datePicker = new DatePickerDialog(mContext, (sender, e) =>
                {
                    editText.Text = e.Date.ToString(format);
                }, date.Year, date.Month - 1, date.Day);
                // Caps the picker at the current moment so that future dates cannot be selected.
                datePicker.DatePicker.MaxDate = DateHelper.DateTimeToMilliseconds(DateTime.Now);
                datePicker.Show();
            };
        }

    }
}
