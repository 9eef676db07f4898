/*
 * Checks wizard form input (required fields, allowed character sets, IIS-safe names, host names
 * and password complexity) and reports failures through the ErrorProvider given to the
 * constructor. Each Validate method returns 1 when it flags its control and 0 otherwise, so a
 * caller can add the results to count errors. The password check and its error text test the same
 * four character classes, the same length and the same username rule, so the message names
 * whichever rules failed.
 */
using System;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.Properties;

namespace LormeVexServer.Install.UI
{
    public class InputValidator
    {
        public const int MinimumPasswordLength = 6;
        public const string InvalidIISCharacters = "\\/?;:@&=+$,|\"<>*][";
        /// <summary>
        /// Matches any character that is not a letter, digit, dot or hyphen; it is used with
        /// IgnoreCase, so upper-case letters pass too.
        /// </summary>
        public const string InvalidHostPattern = @"[^a-z0-9.-]";

        private const string Lowercase = "abcdefghijklmnopqrstuvwxyz";
        private const string Uppercase = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private const string Numeric = "0123456789";
        private const string Special = "!@#$%^_-+.{}";
        /// <summary>
        /// Only letters, digits and the Special set are allowed; a space or any other character is
        /// reported as invalid.
        /// </summary>
        private const string SqlValidCharacters = Numeric + Uppercase + Lowercase + Special;

        public InputValidator(ErrorProvider errorProvider)
        {
            ErrorProvider = errorProvider;
        }

        ErrorProvider ErrorProvider { get; set; }

        /// <summary>
        /// On a weak password it sets the message listing the failed rules and returns 1; on
        /// success it returns 0 without changing the ErrorProvider.
        /// </summary>
        public int ValidatePasswordRequiredComplexity(string username, TextBox passwordControl)
        {
            if (!IsPasswordComplexEnough(username, passwordControl.Text))
            {
                string message = GetNotComplexEnoughPasswordErrorText(username, passwordControl.Text);
                ErrorProvider.SetError(passwordControl, message);
                return 1;
            }
            else
            {
                return 0;
            }
        }

        public int ValidateNotEmpty(ComboBox control)
        {
            // Trimming makes a value of only white space count as empty.
            if (control.Text.Trim().Length == 0)
            {
                ErrorProvider.SetError(control, Resources.ValueRequired);
                return 1;
            }
            else
            {
                return 0;
            }
        }

        public int ValidateNotEmpty(TextBox control)
        {
            if (control.Text.Trim().Length == 0)
            {
                ErrorProvider.SetError(control, Resources.ValueRequired);
                return 1;
            }
            else
            {
                return 0;
            }
        }

        public int ValidateOnlyValidCharacters(Control control, string text, string allowedCharacters)
        {
            string invalidCharacters = GetInvalidCharacters(text, allowedCharacters);

            // The result keeps each offending character as often as it occurs, e.g. "a b&c"
            // checked against SqlValidCharacters leaves " &".
            if (invalidCharacters.Length > 0)
            {
                ErrorProvider.SetError(
                    control,
                    string.Format(Resources.InvalidCharactersInField, invalidCharacters));

                return 1;
            }
            else
            {
                return 0;
            }
        }

        public int ValidateSqlValidCharacters(ComboBox control)
        {
            return ValidateOnlyValidCharacters(
                        control,
                        control.Text,
                        SqlValidCharacters);
        }

        public int ValidateSqlValidCharacters(TextBox control)
        {
            return ValidateOnlyValidCharacters(
                        control,
                        control.Text,
                        SqlValidCharacters);
        }

        public int ValidateIisValidCharacters(ComboBox control)
        {
            // Rejects the text if any single character of InvalidIISCharacters appears anywhere in
            // it.
            if (control.Text.IndexOfAny(InvalidIISCharacters.ToCharArray()) >= 0)
            {
                ErrorProvider.SetError(control, Resources.InvalidIISCharacters);
                return 1;
            }
            else
            {
                return 0;
            }
        }

        public bool IsPasswordComplexEnough(string username, string password)
        {
            // Counts how many of the four character sets Generate.Contains reports for the
            // password.
            int complexCharsCount = 0;

            if (Generate.Contains(password, Lowercase))
                complexCharsCount++;
            if (Generate.Contains(password, Special))
                complexCharsCount++;
            if (Generate.Contains(password, Numeric))
                complexCharsCount++;
            if (Generate.Contains(password, Uppercase))
                complexCharsCount++;

            // Needs three of the four classes, at least MinimumPasswordLength characters and no
            // occurrence of the username; e.g. "abc12!" passes with username "admin", while
            // "abcdef" has one class and fails.
            return (complexCharsCount >= 3 && password.Length >= MinimumPasswordLength && !PasswordContainsUsername(username, password));
        }

        public string GetInvalidCharacters(string text, string allowed)
        {
            // Removing every allowed character leaves only the offenders, so empty text always
            // yields an empty result.
            foreach (char c in allowed)
            {
                text = text.Replace(c.ToString(), "");
            }

            return text;
        }

        /// <summary>
        /// Creates an error message for a not complex enough password that matches the IsPasswordComplexEnough test.
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public string GetNotComplexEnoughPasswordErrorText(string username, string password)
        {
            // Adds one line per failed rule, in the same order IsPasswordComplexEnough tests them;
            // a missing class is listed even when the other three are present.
            string message = Resources.PasswordNotComplexEnough;

            if (!Generate.Contains(password, Lowercase))
            {
                message += Environment.NewLine + Resources.PasswordNoLowercaseAlpha;
            }
            if (!Generate.Contains(password, Special))
            {
                message += Environment.NewLine + Resources.PasswordNoNonAlphanumerics;
            }
            if (!Generate.Contains(password, Numeric))
            {
                message += Environment.NewLine + Resources.PasswordNoNumeric;
            }
            if (!Generate.Contains(password, Uppercase))
            {
                message += Environment.NewLine + Resources.PasswordNoUppercaseAlpha;
            }
            if (password.Length < MinimumPasswordLength)
            {
                message += Environment.NewLine + Resources.PasswordTooShort;
            }
            if (PasswordContainsUsername(username, password))
            {
                message += Environment.NewLine + Resources.PasswordContainsUsername;
            }

            return message;
        }

        private static bool PasswordContainsUsername(string username, string password)
        {
            // A null or empty username skips this rule; the match is case-sensitive, so "Admin1!x"
            // does not contain "admin".
            return (!string.IsNullOrEmpty(username) && password.Contains(username));
        }

        public bool HostNameContainsInvalidCharacters(string hostName)
        {
            // A lone asterisk is accepted as the wildcard host; an empty name has nothing to match
            // and also passes.
            if (hostName == "*") return false;

            bool m = Regex.Match(
                hostName,
                InvalidHostPattern,
                RegexOptions.IgnoreCase).Success;

            return m;
        }
    }
}
