/*
 * Lets the user pick a license file for the wizard and checks it when the wizard validates the
 * step while this page is current. The path is typed or browsed into the text box. Validation
 * confirms the file exists and loads it with the embedded RSA public key. It then strips version
 * restrictions, validates the license and flags a rename when the file name is not one of the two
 * expected names. Failures are shown through the ErrorProvider and block the step by setting
 * e.Error.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Security.Cryptography;
using ElektroPost.Licensing;
using LormeVexServer.Install.Wizard.Properties;

namespace LormeVexServer.Install.Wizard.Controls
{
	/// <summary>
	/// Lets the user select and validate a license file.
	/// </summary>
	public class SelectLicenseControl : UserControl
	{
		// This public key corresponds to the private key used to sign our licenses.
		private static readonly string PUBLICKEY = "<KeyInfo><KeyValue xmlns=\"http://www.w3.org/2000/09/xmldsig#\"><RSAKeyValue><Modulus>l8slyw1cbtPccvCM/sgrErnNXJMMYwxsuV74so72eENdDwyV1g4Z1WvVre2Dn6q02bSDlneNhV/625RRD4EG1L9cu8WFWvE/6vCsHy/zA+loVaXnvsJiBmK4j7JDTwRtvE51aoBpiJOkNfrSh3HVD12uxsHW0dMXpMgNSlyoEns=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue></KeyValue></KeyInfo>";
		
		// indicates whether the user elected to rename the provided license file(s) to
		// license.config or <computername>license.config
		bool _renameLicenseFile = false;
		
		// indicates that we told the user the license file path will change.
		bool _acknowledgedLicenseNameChange = false;


		public SelectLicenseControl(WizardBase wizard)
		{
			InitializeComponent();
			// The wizard raises this event for every page, which is why the handler first checks
			// that this control is the current page.
			wizard.ValidatingStep += new EventHandler<StepValidationEventArgs>(Wizard_ValidatingStep);
		}


		#region Public interface
		/// <summary>
		/// Gets or sets the license file path.
		/// </summary>
		public string LicenseFilePath
		{
			// Returns the raw text, which may be empty or unvalidated until the step is validated.
			get { return LicenseFilePathTextBox.Text; }
			set { LicenseFilePathTextBox.Text = value; }
		}

		/// <summary>
		/// Gets a value indicating whether the license file should be renamed to license.config or <computername>license.config
		/// </summary>
		public bool RenameLicenseFile
		{
			// Only meaningful after a validation pass; it stays false until then and when the path
			// is empty.
			get { return this._renameLicenseFile; }
		}
		#endregion


		#region Methods
		/// <summary>
		/// Invoked when the browse button is clicked.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void BrowseButton_Click(object sender, EventArgs e)
		{
			if (OpenFileDialog.ShowDialog() == DialogResult.OK)
			{
				// Only fills the text box; the file is checked later, when the step is validated.
				LicenseFilePathTextBox.Text = OpenFileDialog.FileName;
			}
		}

		/// <summary>
		/// Validates the license file.
		/// </summary>
		/// <param name="e"></param>
		void Wizard_ValidatingStep(object sender, StepValidationEventArgs e)
		{
			if (this == e.CurrentPage)
			{
				ErrorProvider.Clear();

				// reset our indicator for renaming the license file.
				_renameLicenseFile = false;

				// An empty path leaves no error, so the step passes without a license.
				if (LicenseFilePathTextBox.Text.Length > 0)
				{
					FileInfo fi = new FileInfo(LicenseFilePathTextBox.Text);

					if (!fi.Exists)
					{
						ErrorProvider.SetError(LicenseFilePathTextBox, Resources.FileDoesNotExist);
						e.Error = true;
					}
					else
					{
						try
						{
							RSA rsa = RSA.Create();
							rsa.FromXmlString(PUBLICKEY);
							LicenseData ld = LicenseData.Load(LicenseFilePathTextBox.Text, "LormeVexServer", rsa);
							// Runs before Validate, so version entries are gone before validation
							// runs.
							CleanVersionRestrictions(ld);
							ld.Validate();
							// The comparison ignores case. On machine SRV1, "LICENSE.config" and
							// "srv1license.config" pass, while "my.lic" sets the rename flag.
							if (String.Compare(fi.Name, "license.config", true) != 0 && String.Compare(fi.Name, Environment.MachineName + "license.config", true) != 0)
							{
								_renameLicenseFile = true;
								// The flag is never reset, so the warning appears at most once per
								// control instance even when validation runs again.
								if (!_acknowledgedLicenseNameChange)
								{
									MessageBox.Show(Resources.LicenseFileRenameWarning, Resources.WarningCaption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
									_acknowledgedLicenseNameChange = true;
								}
							}
						}
						catch (Exception ex)
						{
							// Any exception from loading, cleaning or validating is reported with
							// its message and blocks the step.
							ErrorProvider.SetError(LicenseFilePathTextBox, String.Format(Resources.InvalidLicenseFileFormat, ex.Message));
							e.Error = true;
						}
					}
				}
			}
		}
		#endregion

		// removes old version restriction entries "valid only for version xx of the cms" from the license.
		static void CleanVersionRestrictions(LicenseData lic)
		{
			for (int i = 0; i < lic.Restrictions.Count; i++)
			{
				for (int j = 0; j < lic.Restrictions[i].Entries.Count; j++)
				{
					if (lic.Restrictions[i].Entries[j] is ElektroPost.Licensing.RestrictionTypes.VersionRestriction)
					{
						// The index steps back so that the entry shifted into slot j is not
						// skipped. For entries [V, V, X], both V entries are removed and X is
						// kept.
						lic.Restrictions[i].Entries.RemoveAt(j);
						j--;
					}
				}
				// This also drops a restriction that had no entries to begin with. The i-- keeps
				// the following restriction from being skipped.
				if(lic.Restrictions[i].Entries.Count == 0)
				{
					lic.Restrictions.RemoveAt(i);
					i--;
				}
			}
		}

		#region Component Designer generated code
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.GroupBox LicenseFileGroupBox;
		private System.Windows.Forms.Button BrowseButton;
		private System.Windows.Forms.TextBox LicenseFilePathTextBox;
		private System.Windows.Forms.Label PathLabel;
		private System.Windows.Forms.OpenFileDialog OpenFileDialog;
		private System.Windows.Forms.Label InfoLabel;
		private System.Windows.Forms.ErrorProvider ErrorProvider;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.LicenseFileGroupBox = new System.Windows.Forms.GroupBox();
			this.BrowseButton = new System.Windows.Forms.Button();
			this.LicenseFilePathTextBox = new System.Windows.Forms.TextBox();
			this.PathLabel = new System.Windows.Forms.Label();
			this.OpenFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.InfoLabel = new System.Windows.Forms.Label();
			this.ErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.LicenseFileGroupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.ErrorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// LicenseFileGroupBox
			// 
			this.LicenseFileGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.LicenseFileGroupBox.Controls.Add(this.InfoLabel);
			this.LicenseFileGroupBox.Controls.Add(this.BrowseButton);
			this.LicenseFileGroupBox.Controls.Add(this.LicenseFilePathTextBox);
			this.LicenseFileGroupBox.Controls.Add(this.PathLabel);
			this.LicenseFileGroupBox.Location = new System.Drawing.Point(3, 8);
			this.LicenseFileGroupBox.Name = "LicenseFileGroupBox";
			this.LicenseFileGroupBox.Size = new System.Drawing.Size(440, 134);
			this.LicenseFileGroupBox.TabIndex = 1;
			this.LicenseFileGroupBox.TabStop = false;
			this.LicenseFileGroupBox.Text = "Select the LormeVexServer License file";
			// 
			// BrowseButton
			// 
			this.BrowseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.BrowseButton.CausesValidation = false;
			this.BrowseButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.BrowseButton.Location = new System.Drawing.Point(334, 25);
			this.BrowseButton.Name = "BrowseButton";
			this.BrowseButton.Size = new System.Drawing.Size(75, 23);
			this.BrowseButton.TabIndex = 9;
			this.BrowseButton.Text = "&Browse";
			this.BrowseButton.UseVisualStyleBackColor = true;
			this.BrowseButton.Click += new System.EventHandler(this.BrowseButton_Click);
			// 
			// LicenseFilePathTextBox
			// 
			this.LicenseFilePathTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.LicenseFilePathTextBox.Location = new System.Drawing.Point(73, 27);
			this.LicenseFilePathTextBox.Name = "LicenseFilePathTextBox";
			this.LicenseFilePathTextBox.Size = new System.Drawing.Size(242, 20);
			this.LicenseFilePathTextBox.TabIndex = 8;
			// 
			// PathLabel
			// 
			this.PathLabel.AutoSize = true;
			this.PathLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.PathLabel.Location = new System.Drawing.Point(10, 30);
			this.PathLabel.Name = "PathLabel";
			this.PathLabel.Size = new System.Drawing.Size(32, 13);
			this.PathLabel.TabIndex = 10;
			this.PathLabel.Text = "Path:";
			// 
			// OpenFileDialog
			// 
			this.OpenFileDialog.FileName = "License.config";
			// 
			// InfoLabel
			// 
			this.InfoLabel.AutoSize = true;
			this.InfoLabel.Location = new System.Drawing.Point(70, 70);
			this.InfoLabel.Name = "InfoLabel";
			this.InfoLabel.Size = new System.Drawing.Size(235, 13);
			this.InfoLabel.TabIndex = 11;
			this.InfoLabel.Text = "* Selecting the LormeVexServer License file is optional.";
			// 
			// ErrorProvider
			// 
			this.ErrorProvider.ContainerControl = this;
			// 
			// SelectLicenseControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.LicenseFileGroupBox);
			this.Name = "SelectLicenseControl";
			this.Size = new System.Drawing.Size(447, 150);
			this.LicenseFileGroupBox.ResumeLayout(false);
			this.LicenseFileGroupBox.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.ErrorProvider)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion
	}
}
