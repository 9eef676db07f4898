/*
 * Wizard page that collects a database user name and a password typed twice. It hooks the wizard's
 * ValidatingStep event in its constructor and, when it is the page being validated, flags each
 * empty or mismatched field with the ErrorProvider and marks the step as failed.
 */
using System;
using System.Windows.Forms;
using LormeVexServer.Install.UI;

namespace LormeVexServer.Community.Install.Controls
{
	public partial class DatabaseUserControl : UserControl
	{
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="DatabaseUserControl"/> class for use on the specified wizard object.
		/// </summary>
		/// <param name="wizard">The wizard object that shows this user control.</param>
		public DatabaseUserControl(WizardBase wizard)
		{
			InitializeComponent();

			// The subscription lives as long as the wizard keeps its event list, and it is what
			// makes the validation below run at all.
			wizard.ValidatingStep += Wizard_ValidatingStep;			
		}

		#endregion
		#region Public properties

		public string DisplayInstructions
		{
			get { return gbDboUser.Text; }
			set { gbDboUser.Text = value; }
		}

		public string UserInformation
		{
			get { return lblDatabaseUserInfo.Text; }
			// Setting any text also makes the label visible, since it starts hidden.
			set
			{
				lblDatabaseUserInfo.Text = value;
				lblDatabaseUserInfo.Visible = true;
			}
		}

		public string DatabaseUserName
		{
			// The getters trim surrounding whitespace, so "  sa " is returned as "sa".
			get { return txtDatabaseUserName.Text.Trim(); }
			set { txtDatabaseUserName.Text = value; }
		}

		public string DatabaseUserPassword
		{
			get { return txtDatabaseUserPassword.Text.Trim(); }
			set { txtDatabaseUserPassword.Text = value; }
		}
		#endregion


		private void Wizard_ValidatingStep(object sender, StepValidationEventArgs e)
		{
			// The wizard raises this event for every step, so the checks run only when this
			// control is the current page.
			if (this == e.CurrentPage)
			{
				// Validate user credentials             
				ErrorProvider.Clear();
				// All three checks always run, so several fields can show errors at once; e.Error
				// is only ever set to true here, never reset.
				if (txtDatabaseUserName.Text.Length < 1)
				{
						this.ErrorProvider.SetError(this.txtDatabaseUserName, Properties.Resources.ValueRequired);
						e.Error = true;
				}

				if (txtDatabaseUserPassword.Text.Length < 1)
				{					
                    this.ErrorProvider.SetError(this.txtDatabaseUserPassword, Properties.Resources.ValueRequired);
                    e.Error = true;
				}

                // The comparison is exact and case-sensitive on the untrimmed text.
                if (txtDatabaseUserPassword.Text != txtDatabaseUserPasswordValidate.Text)
                {
                    this.ErrorProvider.SetError(this.txtDatabaseUserPasswordValidate, Properties.Resources.PasswordNotSame);
                    e.Error = true;
                }

				
			}
		}
	}
}
