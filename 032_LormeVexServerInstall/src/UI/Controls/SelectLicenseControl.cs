/*
 * Lets the user pick a license file for the product and checks the choice when the wizard
 * validates its current step. The public constructor subscribes to the wizard's ValidatingStep
 * event, and the handler acts only when this control is the current page. A non-empty trimmed path
 * must form a valid FileInfo, point at an existing file and pass ValidateLicense, which accepts
 * any file in this class and can be overridden. An empty path fails only when selection is
 * mandatory. Each failure puts an error on the path text box and sets Error on the event args so
 * the step does not pass.
 */
using System;
using System.IO;
using System.Windows.Forms;
using LormeVexServer.Install.Properties;

namespace LormeVexServer.Install.UI.Controls
{
    public class SelectLicenseControl : UserControl
    {
        /// <summary>
        /// Backing field for ProductName, whose setter also rewrites the group box caption and the
        /// optional-license note.
        /// </summary>
        private string _productName;

        /// <summary>
        /// Private, so an instance made outside this class comes from the wizard constructor and is
        /// hooked to step validation.
        /// </summary>
        private SelectLicenseControl()
        {
            InitializeComponent();
            // Going through the property setter fills the caption and note with the default name.
            this.ProductName = "LormeVexServer";
        }
        public SelectLicenseControl(WizardBase wizard) : this()
        {
            wizard.ValidatingStep += new EventHandler<StepValidationEventArgs>(Wizard_ValidatingStep);
        }

        #region Properties

        public string LicenseFilePath
        {
            get { return LicenseFilePathTextBox.Text; }
            set { LicenseFilePathTextBox.Text = value; }
        }

        /// <summary>
        /// Stored as the visibility of the optional-license note: setting true hides the note and
        /// makes an empty path fail validation.
        /// </summary>
        public bool LicenseSelectionIsMandatory
        {
            get { return !this.OptionalLicenseInfoLabel.Visible; }
            set { this.OptionalLicenseInfoLabel.Visible = !value; }
        }

        /// <summary>
        /// When not null or empty, preloads the file dialog's name on Browse; otherwise the dialog
        /// keeps whatever name it already holds.
        /// </summary>
        public string DefaultLicenseFileName { get; set; }

        public string ProductName
        {
            get
            {
                return _productName;
            }
            set
            {
                _productName = value;
                this.LicenseFileGroupBox.Text = string.Format("Select the {0} License file", _productName);
                this.OptionalLicenseInfoLabel.Text = string.Format("* Selecting the {0} License file is optional.", _productName);
            }
        }

        #endregion


        #region Methods

        /// <summary>
        /// Hook for subclasses; this version accepts every file with no message, and a false result
        /// makes the handler show errorMessage on the path box.
        /// </summary>
        protected virtual bool ValidateLicense(FileInfo licenseFile, out string errorMessage)
        {
            errorMessage = null;
            return true;
        }


        #endregion

        #region Event Handlers

        private void BrowseButton_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(DefaultLicenseFileName))
            {
                OpenFileDialog.FileName = DefaultLicenseFileName;
            }

            // Only an OK result replaces the path; cancelling keeps the current text.
            if (OpenFileDialog.ShowDialog() == DialogResult.OK)
            {
                LicenseFilePathTextBox.Text = OpenFileDialog.FileName;
            }
        }

        private void Wizard_ValidatingStep(object sender, StepValidationEventArgs e)
        {
            // The wizard raises this event for every step, so this check keeps the handler from
            // failing other pages.
            if (this == e.CurrentPage)
            {
                // Clears any error left from an earlier attempt before checking again.
                this.ErrorProvider.Clear();
                // Writing the trimmed text back makes a path of only spaces count as empty.
                this.LicenseFilePathTextBox.Text = this.LicenseFilePathTextBox.Text.Trim();
                if (this.LicenseFilePathTextBox.Text.Length > 0)
                {
                    FileInfo licenseFile = null;
                    try
                    {
                        // FileInfo throws for malformed paths, and that exception's message
                        // becomes the error text.
                        licenseFile = new FileInfo(LicenseFilePathTextBox.Text);
                    }
                    catch (Exception ex)
                    {
                        this.ErrorProvider.SetError(this.LicenseFilePathTextBox, ex.Message);
                        e.Error = true;
                        return;
                    }

                    if (!licenseFile.Exists)
                    {
                        this.ErrorProvider.SetError(this.LicenseFilePathTextBox, Resources.FileDoesNotExist);
                        e.Error = true;
                        return;
                    }

                    string validationErrorMessage = null;
                    if (!ValidateLicense(licenseFile, out validationErrorMessage))
                    {
                        this.ErrorProvider.SetError(this.LicenseFilePathTextBox, validationErrorMessage);
                        e.Error = true;
                        return;
                    }
                }
                else if (this.LicenseSelectionIsMandatory)
                {
                    this.ErrorProvider.SetError(this.LicenseFilePathTextBox, Resources.ValueRequired);
                    e.Error = true;
                }
            }
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.LicenseFileGroupBox = new System.Windows.Forms.GroupBox();
            this.OptionalLicenseInfoLabel = new System.Windows.Forms.Label();
            this.BrowseButton = new System.Windows.Forms.Button();
            this.LicenseFilePathTextBox = new System.Windows.Forms.TextBox();
            this.PathLabel = new System.Windows.Forms.Label();
            this.OpenFileDialog = new System.Windows.Forms.OpenFileDialog();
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
            this.LicenseFileGroupBox.Controls.Add(this.OptionalLicenseInfoLabel);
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
            // OptionalLicenseInfoLabel
            // 
            this.OptionalLicenseInfoLabel.AutoSize = true;
            this.OptionalLicenseInfoLabel.Location = new System.Drawing.Point(70, 70);
            this.OptionalLicenseInfoLabel.Name = "OptionalLicenseInfoLabel";
            this.OptionalLicenseInfoLabel.Size = new System.Drawing.Size(235, 13);
            this.OptionalLicenseInfoLabel.TabIndex = 11;
            this.OptionalLicenseInfoLabel.Text = "* Selecting the LormeVexServer License file is optional.";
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

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox LicenseFileGroupBox;
        private System.Windows.Forms.Button BrowseButton;
        private System.Windows.Forms.TextBox LicenseFilePathTextBox;
        private System.Windows.Forms.Label PathLabel;
        private System.Windows.Forms.OpenFileDialog OpenFileDialog;
        private System.Windows.Forms.Label OptionalLicenseInfoLabel;
        private System.Windows.Forms.ErrorProvider ErrorProvider;
    }
}
