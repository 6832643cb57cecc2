/*
 * Static checks for form input: blank strings, lists of strings, email addresses and password
 * strength. IsValidPassword relies on CheckStrength, which scores a password by counting features
 * and rejects the Blank, VeryWeak and Weak results.
 */
using Android.Content.Res;
using Android.Graphics;
using Android.Views.Animations;
using RaltaBex.Helpers;
using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Text.RegularExpressions;

namespace RaltaBex
{
    public static class Validator
    {
		public static bool NotEmpty(string toValidateString)
		{
			// IsNullOrWhiteSpace already covers null and empty, so null, "" and "  " all fail.
			if (String.IsNullOrEmpty(toValidateString) || String.IsNullOrWhiteSpace(toValidateString))
				return false;
			return true;
		}

        /// <summary>
        /// Any blank entry fails the list, and an empty list passes; a null list throws when it is
        /// iterated.
        /// </summary>
        public static bool NotEmpty(List<string> toValidateStrings)
		{
			foreach (var value in toValidateStrings)
			{
                if (String.IsNullOrEmpty(value) || String.IsNullOrWhiteSpace(value))
					return false;
			}
			return true;
		}

        /// <summary>
        /// Returns true only when no entry has non-whitespace content; an empty list also returns
        /// true.
        /// </summary>
        public static bool AllEmpty(this List<string> toValidateStrings)
		{
			var output = true;

			foreach (var value in toValidateStrings)
			{
                if (!String.IsNullOrEmpty(value) && !String.IsNullOrWhiteSpace(value))
					output = false;
			}
			return output;
		}

        public static bool ValidEmail(string email)
        {
            try
            {
                // MailAddress throws on null or unparsable input, which the catch turns into
                // false.
                var addr = new System.Net.Mail.MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }

        public static bool IsValidPassword(string password)
        {
            var result = CheckStrength(password);
            if (result == PasswordScore.Blank || result == PasswordScore.VeryWeak || result == PasswordScore.Weak)
                return false;

            return true;
        }

        /// <summary>
        /// A null password throws at Length and is not caught.
        /// </summary>
        public static PasswordScore CheckStrength(string password)
        {
            int score = 0;

            // Lengths 0 and 1–3 return before any points are counted.
            if (password.Length < 1)
                return PasswordScore.Blank;
            if (password.Length < 4)
                return PasswordScore.VeryWeak;

            // Each feature adds one point, up to 5: length of at least 8, length of at least 12, a
            // digit, both letter cases, and a listed symbol. For example, "Password1" (9
            // characters) scores 1+1+1 = 3.
            if (password.Length >= 8)
                score++;
            if (password.Length >= 12)
                score++;
            if (Regex.Match(password, @"\d+", RegexOptions.ECMAScript).Success)
                score++;
            if (Regex.Match(password, @"[a-z]", RegexOptions.ECMAScript).Success &&
              Regex.Match(password, @"[A-Z]", RegexOptions.ECMAScript).Success)
                score++;
            // Any character in this class earns the point, including the comma.
            if (Regex.Match(password, @"[!,@,#,$,%,^,&,*,?,_,~,-,£,(,)]", RegexOptions.ECMAScript).Success)
                score++;

            // The point total is cast straight to PasswordScore, so the enum values must match
            // these counts.
            return (PasswordScore)score;
        }



	}
}
