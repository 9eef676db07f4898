/*
 * Validates wizard input controls and reports failures through one shared ErrorProvider. Each
 * Validate method puts a resource message on the failing control and returns 1, or returns 0 when
 * the value passes, so results for several fields can be added into an error count. The password
 * complexity check and its error text both test the same four character classes and the same
 * minimum length.
 */
using System.Windows.Forms;

namespace LormeVexServer.Install.Wizard.Controls
{
    public class InputValidator
    {
        public const int MinimumPasswordLength = 7;
        /// <summary>
        /// A value fails ValidateIisValidCharacters if it holds any one of these characters.
        /// </summary>
        public const string InvalidIISCharacters = "\\/?;:@&=+$,|\"<>*][";

        private ErrorProvider ErrorProvider { get; set; }

        public InputValidator(ErrorProvider errorProvider)
        {
            ErrorProvider = errorProvider;
        }

        /// <summary>
        /// On failure the message lists each unmet rule, not just a general complaint.
        /// </summary>
        public int ValidateRequiredComplexity(TextBox control)
        {
            if (!IsComplexEnough(control.Text))
            {
                var errorText = GetNotComplexEnoughErrorText(control.Text);
                ErrorProvider.SetError(control, errorText);
                return 1;
            }
            return 0;
        }

        public int ValidateNotEmpty(ComboBox control)
        {
            if (control.Text.Length == 0)
            {
                ErrorProvider.SetError(control, Properties.Resources.ValueRequired);
                return 1;
            }
            return 0;
        }

        public int ValidateNotEmpty(TextBox control)
        {
            if (control.Text.Length == 0)
            {
                ErrorProvider.SetError(control, Properties.Resources.ValueRequired);
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Whatever is left after every allowed character is removed counts as invalid and goes
        /// into the message; for example "ab c" with only letters allowed leaves " ", so the field
        /// fails.
        /// </summary>
        public int ValidateOnlyValidCharacters(Control control, string text, string allowedCharacters)
        {
            var invalidCharacters = GetInvalidCharacters(text, allowedCharacters);
            if (invalidCharacters.Length > 0)
            {
                ErrorProvider.SetError(control, string.Format(Properties.Resources.InvalidCharactersInField, invalidCharacters));
                return 1;
            }
            return 0; 
        }

        public int ValidateSqlValidCharacters(ComboBox control)
        {
            // The symbols allowed here are the same set that IsComplexEnough requires one of.
            return ValidateOnlyValidCharacters(control, control.Text, "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz!@#$%^*_-+:|/?.");
        }

        public int ValidateSqlValidCharacters(TextBox control)
        {
            return ValidateOnlyValidCharacters(control, control.Text, "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz!@#$%^*_-+:|/?.");
        }

        public int ValidateIisValidCharacters(ComboBox control)
        {
            // IndexOfAny returns -1 when none of the characters occur, so any result of 0 or more
            // means a hit.
            if (control.Text.IndexOfAny(InvalidIISCharacters.ToCharArray()) >= 0)
            {
                ErrorProvider.SetError(control, Properties.Resources.InvalidIISCharacters);
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// All five conditions must hold, so a value of seven or more characters still fails if it
        /// lacks any one class.
        /// </summary>
        public bool IsComplexEnough(string password)
        {
            return Generate.Contains(password, "abcdefghijklmnopqrstuvwxyz") &&
                   Generate.Contains(password, "!@#$%^*_-+:|/?.") &&
                   Generate.Contains(password, "0123456789") &&
                   Generate.Contains(password, "ABCDEFGHIJKLMNOPQRSTUVWXYZ") &&
                   password.Length >= MinimumPasswordLength;
        }

        /// <summary>
        /// Each allowed character is stripped in turn, so the result keeps the disallowed ones in
        /// their first order, duplicates included; "a&amp;b&amp;" with "ab" allowed gives
        /// "&amp;&amp;", and an empty input gives an empty result.
        /// </summary>
        public string GetInvalidCharacters(string password, string allowed)
        {
            foreach (char letter in allowed)
            {
                password = password.Replace(letter.ToString(), "");
            }
            return password;
        }

        public string GetNotComplexEnoughErrorText(string password)
        {
            // One line is added per failed rule, in the same order as the checks in
            // IsComplexEnough.
            var errorText = Properties.Resources.PasswordNotComplexEnough;

            if (!Generate.Contains(password, "abcdefghijklmnopqrstuvwxyz"))
                errorText += System.Environment.NewLine + Properties.Resources.PasswordNoLowercaseAlpha;

            if (!Generate.Contains(password, "!@#$%^*_-+:|/?."))
                errorText += System.Environment.NewLine + Properties.Resources.PasswordNoNonAlphanumerics;

            if (!Generate.Contains(password, "0123456789"))
                errorText += System.Environment.NewLine + Properties.Resources.PasswordNoNumeric;

            if (!Generate.Contains(password, "ABCDEFGHIJKLMNOPQRSTUVWXYZ"))
                errorText += System.Environment.NewLine + Properties.Resources.PasswordNoUppercaseAlpha;

            if(password.Length < MinimumPasswordLength)
                errorText += System.Environment.NewLine + Properties.Resources.PasswordTooShort;

            return errorText;
        }
    }
}
