/*
 * Collects the administration account username and password on one wizard page and checks them
 * when the wizard validates a step. The constructor labels the fields from resources and hooks
 * ValidatingStep. The handler acts only when this control is the current page, and the two
 * properties read and write the text boxes live.
 */
using System;
using System.Windows.Forms;
using LormeVexServer.Install.UI;
using RelatePlus.Wizard.Properties;

namespace RelatePlus.Wizard.Controls
{
    /// <summary>
    /// This control allows the user to enter credentials for the administration account.
    /// </summary>
    public partial class CommunityAdminCredentialsControl : UserControl
    {
        public CommunityAdminCredentialsControl(WizardBase wizard)
        {
            // InitializeComponent must run first, since it creates the controls whose text is set
            // below; the verify-password label keeps its designer text.
            InitializeComponent();

            gbAdminAccount.Text = Resources.AdminAccountTitle;
            lblDatabaseUserName.Text = Resources.AdminAccountUserName + ":";
            lblDatabaseUserPassword.Text = Resources.AdminAccountPassword + ":";

            wizard.ValidatingStep += new EventHandler<StepValidationEventArgs>(Wizard_ValidatingStep);
        }

        /// <summary>
        /// Once the control is inside a form, any title change that does not start with the format
        /// resource is replaced by that format filled with this assembly's version.
        /// </summary>
        protected override void OnParentChanged(EventArgs e)
        {
            this.ParentForm.TextChanged += (sender, e2) => {
                if (!this.ParentForm.Text.StartsWith(Resources.WizardFrameFormTitleFormat))
                {
                    this.ParentForm.Text = string.Format(
                        Resources.WizardFrameFormTitleFormat,
                        this.GetType().Assembly.GetName().Version);
                }
            };
            base.OnParentChanged(e);
        }

        public string DatabaseUserName
        {
            get { return txtDatabaseUserName.Text; }
            set { txtDatabaseUserName.Text = value; }
        }

        public string DatabaseUserPassword
        {
            get { return txtDatabaseUserPassword.Text; }
            set { txtDatabaseUserPassword.Text = value; }
        }


        #region Eventhandlers

        private void Wizard_ValidatingStep(object sender, StepValidationEventArgs e)
        {
            if (this == e.CurrentPage)
            {
                // Clears marks from an earlier attempt. The three checks then run independently,
                // so every failing field is flagged at once, and e.Error is only ever set to true
                // here.
                errorProvider.Clear();

                if (DatabaseUserName.Length < 1)
                {
                    e.Error = true;
                    errorProvider.SetError(txtDatabaseUserName, Resources.ValueRequired);
                }
                if (DatabaseUserPassword.Length < 1)
                {
                    e.Error = true;
                    errorProvider.SetError(txtDatabaseUserPassword, Resources.ValueRequired);
                }

                // Compares the raw text, so two empty boxes pass this check and only the
                // empty-password check above flags them.
                if (txtDatabaseUserPassword.Text != txtDatabaseUserPasswordValidate.Text)
                {
                    e.Error = true;
                    errorProvider.SetError(txtDatabaseUserPasswordValidate, Resources.PasswordNotSame);
                }
            }
        }
        #endregion
    }
}
