/*
 * Collects error messages and shows them together in one alert dialog. The dialog's title and
 * intro line are public fields that can be replaced before display.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;

namespace RaltaBex.Droid.Helpers
{
    public class ErrorMessageBag
    {
        List<string> Errors = new List<string>();

        public string Title = "Oeps!";
        public string Message = "Het volgende ging fout:";

        public ErrorMessageBag()
        {
        }

        public void Add(string msg)
        {
            this.Errors.Add(msg);
        }

        public bool HasErrors()
        {
            return Errors.Any();
        }

        /// <summary>
        /// With errors "A" and "B", the text is Message, then a blank line, then "A" and "B" each
        /// on its own line.
        /// </summary>
        private string BuildMessage()
        {
            var msg = this.Message+"\n";
            foreach (var err in Errors)
            {
                msg += "\n" + err;
            }
            return msg;
        }

        /// <summary>
        /// Shows the dialog whatever the list holds, so checking HasErrors is left to the caller.
        /// With a null callback, the OK button only closes the dialog.
        /// </summary>
        public void DisplayErrors(Context context, IDialogInterfaceOnClickListener callback)
        {
            var alert = new AlertDialog.Builder(context);
            alert.SetTitle(Title)
                 .SetMessage(BuildMessage())
                 .SetPositiveButton("OK", callback);
            alert.Create().Show();
        }

        public void DisplayErrors(Context context)
        {
            DisplayErrors(context, null);
        }
    }
}
