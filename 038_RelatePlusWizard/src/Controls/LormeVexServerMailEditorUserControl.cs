/*
 * Collects SMTP server, authentication and sender settings on one wizard page and exposes them as
 * read-only string properties. The authentication radio buttons record the chosen mode in a
 * private field and enable the account fields unless None is selected. When the wizard validates a
 * step and this control is the current page, failing boxes get an ErrorProvider mark and e.Error
 * is set.
 */
using System;
using System.Windows.Forms;
using LormeVexServer.Install.UI;
using System.Text.RegularExpressions;

namespace RelatePlus.Wizard.Controls
{
    /// <summary>
    /// This control allows the user to enter connection settings for the SMTP account
    /// </summary>
    public partial class LormeVexServerMailEditorUserControl : UserControl
    {
        /// <summary>
        /// Holds "None", "AuthLogin" or "CramMD5"; only the constructor and the three radio button
        /// handlers write it.
        /// </summary>
        private string _smtpServerAuthMode;

        public LormeVexServerMailEditorUserControl(WizardBase wizard)
        {
            InitializeComponent();

            wizard.ValidatingStep += new EventHandler<StepValidationEventArgs>(Wizard_ValidatingStep);

            // The designer checks the None button before attaching its CheckedChanged handler, so
            // no handler runs during InitializeComponent and this line sets the matching starting
            // mode.
            _smtpServerAuthMode = "None";
        }

        /// <summary>
        /// These properties return the current box text unparsed, so SmtpServerPort stays a string
        /// even after it passes validation.
        /// </summary>
        public string SmtpServerAddress
        {
            get { return MailServerAddressTextBox.Text; }
        }

        public string SmtpServerPort
        {
            get { return MailServerPortTextBox.Text; }
        }

        public string SmtpServerAuthMode
        {
            get { return _smtpServerAuthMode; }
        }

        public string SmtpAccount
        {
            get { return MailServerAccountTextBox.Text; }
        }

        public string SmtpPassword
        {
            get { return MailServerPasswordTextBox.Text; }
        }

        public string WebSiteUrl
        {
            get { return WebSiteUrlTextBox.Text; }
        }

        public string MailFromAddress
        {
            get { return EditorFromAddressTextBox.Text; }
        }
        
        public string DefaultFromAddress
        {
            get { return MailingFromEmailTextBox.Text; }
        }
        
        public string DefaultFromName
        {
            get { return MailingFromNameTextBox.Text; }
        }

        /// <summary>
        /// Switching buttons raises CheckedChanged on both the button losing and the one gaining
        /// the check; both refresh the enabled state, but only the newly checked one writes the
        /// mode.
        /// </summary>
        private void MailServerAuthLoginRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            SetAccountFieldsEnabledState();
            if (MailServerAuthLoginRadioButton.Checked) _smtpServerAuthMode = "AuthLogin";
        }

        private void MailServerCramMD5Button_CheckedChanged(object sender, EventArgs e)
        {
            SetAccountFieldsEnabledState();
            if (MailServerCramMD5Button.Checked) _smtpServerAuthMode = "CramMD5";
        }

        private void MailServerNoneRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            SetAccountFieldsEnabledState();
            if (MailServerNoneRadioButton.Checked) _smtpServerAuthMode = "None";
        }

        private void Wizard_ValidatingStep(object sender, StepValidationEventArgs e)
        {
            if (this == e.CurrentPage)
            {
                ErrorProvider.Clear();

                // An empty address also fails the pattern below, and because the ErrorProvider
                // keeps one message per control, the later InvalidMailServer message replaces
                // ValueRequired.
                if (MailServerAddressTextBox.Text.Length < 1)
                {
                    ErrorProvider.SetError(MailServerAddressTextBox, Properties.Resources.ValueRequired);
                    e.Error = true;

                }
                if (!Regex.IsMatch(MailServerAddressTextBox.Text, @"^((?:[\w\-]+\.)*[\w\-]+\.?)$") || MailServerAddressTextBox.Text.Equals("smtp.example.com"))
                {
                    ErrorProvider.SetError(MailServerAddressTextBox, Properties.Resources.InvalidMailServer);
                    e.Error = true;

                }

                // Empty text also fails TryParse below, so the port message replaces
                // ValueRequired.
                if (MailServerPortTextBox.Text.Length < 1)
                {
                    ErrorProvider.SetError(MailServerPortTextBox, Properties.Resources.ValueRequired);
                    e.Error = true;
                }
                int portNumber;

                // Accepts 0 to 65535, so "70000" is marked invalid, and so is text that is no number.
                if (!Int32.TryParse(MailServerPortTextBox.Text, out portNumber) || portNumber < 0 || portNumber > 65535)
                {
                    ErrorProvider.SetError(MailServerPortTextBox, string.Format(Properties.Resources.ValueIsNotAValidPortNumber, MailServerPortTextBox.Text));
                    e.Error = true;
                }

                // The website URL is only checked for being non-empty; its format is not tested.
                if (WebSiteUrlTextBox.Text.Length < 1)
                {
                    ErrorProvider.SetError(WebSiteUrlTextBox, Properties.Resources.ValueRequired);
                    e.Error = true;
                }
                // Needs one or more characters other than '@' and whitespace, then '@', then a
                // host matching the server pattern: "admin@host1" passes, while "admin@" and
                // "a@b@c" fail.
                if (!Regex.IsMatch(EditorFromAddressTextBox.Text, @"^[^@\s]+@((?:[\w\-]+\.)*[\w\-]+\.?)$"))
                {
                    ErrorProvider.SetError(EditorFromAddressTextBox, Properties.Resources.InvalidEmailAddress);
                    e.Error = true;
                }
                // Same rule for the default sender address; the sender name is not validated.
                if (!Regex.IsMatch(MailingFromEmailTextBox.Text, @"^[^@\s]+@((?:[\w\-]+\.)*[\w\-]+\.?)$"))
                {
                    ErrorProvider.SetError(MailingFromEmailTextBox, Properties.Resources.InvalidEmailAddress);
                    e.Error = true;
                }
            }
        }

        private void MailServerAddressTextBox_TextChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The account and password labels and boxes follow the None button: disabled while it is
        /// checked, enabled otherwise.
        /// </summary>
        private void SetAccountFieldsEnabledState()
        {
            MailServerAccountLabel.Enabled = !MailServerNoneRadioButton.Checked;
            MailServerAccountTextBox.Enabled = !MailServerNoneRadioButton.Checked;
            MailServerPasswordLabel.Enabled = !MailServerNoneRadioButton.Checked;
            MailServerPasswordTextBox.Enabled = !MailServerNoneRadioButton.Checked;
        }

        private void MailServerAccountLabel_Click(object sender, EventArgs e)
        {

        }

        private void SmtpUserControl_Load(object sender, EventArgs e)
        {

        }

        private void InstallerLoginGroupBox_Enter(object sender, EventArgs e)
        {

        }

        private void label2_Click(object sender, EventArgs e)
        {

        }

        private void EditorFromAddressTextBox_TextChanged(object sender, EventArgs e)
        {

        }

        private void MailingFromEmailTextBox_TextChanged(object sender, EventArgs e)
        {

        }

        private void WebSiteUrlTextBox_TextChanged(object sender, EventArgs e)
        {

        }

        private void MailingFromNameTextBox_TextChanged(object sender, EventArgs e)
        {

        }

        private void groupBox1_Enter(object sender, EventArgs e)
        {

        }
    }

}
