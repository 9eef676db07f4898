/*
 * Collects a user name, a password with its confirmation, and an optional domain as one page of a
 * setup wizard. The constructors that take a WizardBase hook its ValidatingStep event. When this
 * control is the current page, the handler trims every field, marks an empty user name, a short
 * password or a mismatched confirmation with the ErrorProvider, and sets the event's Error flag to
 * report the failure to the wizard. Callers read the results through Username, Password and
 * Domain, and adjust the page through ControlTitle, UseDomain and MinimumPasswordLength.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using LormeVexServer.Install.Properties;

namespace LormeVexServer.Install.UI.Controls
{
    public class CredentialControl : UserControl
    {
        private bool _useDomain;
        private int _minimumPasswordLength;
        private IContainer components;
        private GroupBox CredentialGroupBox;
        private TextBox UsernameTextBox;
        private Label UserNameLabel;
        private OpenFileDialog OpenFileDialog;
        private ErrorProvider ErrorProvider;
        private Label PasswordLabel;
        private TextBox PasswordTextBox;
        private TextBox VerifyPasswordTextBox;
        private Label VerifyPasswordLabel;
        private TextBox DomainTextBox;
        private Label DomainLabel;

        /// <summary>
        /// Builds the controls and sets the defaults: the domain is shown and the minimum password
        /// length is 1, the same rule as the user name's one-character minimum.
        /// </summary>
        private CredentialControl()
        {
            InitializeComponent();
            _useDomain = true;
            _minimumPasswordLength = 1;
        }

        public CredentialControl(WizardBase wizard)
            : this()
        {
            // The handler receives the event for every step, so it filters to its own page itself.
            wizard.ValidatingStep += new EventHandler<StepValidationEventArgs>(Wizard_ValidatingStep);
        }

        public CredentialControl(WizardBase wizard, string controlTitle)
            : this(wizard)
        {
            ControlTitle = controlTitle;
        }

        public string ControlTitle
        {
            get { return CredentialGroupBox.Text; }
            set { CredentialGroupBox.Text = value; }
        }

        public bool UseDomain
        {
            get { return _useDomain; }
            // Setting false hides the domain box and its label; setting true leaves their
            // visibility as it is.
            set
            {
                _useDomain = value;
                if (!_useDomain)
                {
                    DomainTextBox.Visible = false;
                    DomainLabel.Visible = false;
                }
            }
        }

        public int MinimumPasswordLength
        {
            get { return _minimumPasswordLength; }
            set { _minimumPasswordLength = value; }
        }

        public string Username
        {
            get { return UsernameTextBox.Text; }
            set { UsernameTextBox.Text = value; }
        }

        public string Password
        {
            get { return PasswordTextBox.Text; }
            set { PasswordTextBox.Text = value; }
        }

        public string Domain
        {
            get { return DomainTextBox.Text; }
            set { DomainTextBox.Text = value; }
        }

        private void Wizard_ValidatingStep(object sender, StepValidationEventArgs e)
        {
            if (this == e.CurrentPage)
            {
                ErrorProvider.Clear();
                // Trimming writes back into the boxes, so Username, Password and Domain return
                // trimmed text afterwards; Domain is trimmed but never checked.
                UsernameTextBox.Text = UsernameTextBox.Text.Trim();
                VerifyPasswordTextBox.Text = VerifyPasswordTextBox.Text.Trim();
                PasswordTextBox.Text = PasswordTextBox.Text.Trim();
                DomainTextBox.Text = DomainTextBox.Text.Trim();

                if (UsernameTextBox.Text.Length < 1)
                {
                    ErrorProvider.SetError(UsernameTextBox, Resources.ValueRequired);
                    e.Error = true;
                }

                // With a minimum of 8, "  abc  " trims to "abc", which has length 3, so this error
                // is set.
                if (PasswordTextBox.Text.Length < _minimumPasswordLength)
                {
                    ErrorProvider.SetError(PasswordTextBox, Resources.LengthToShort);
                    e.Error = true;
                }

                // Both password checks mark PasswordTextBox, so a mismatch message replaces a
                // too-short one; e.Error is only ever set to true here.
                if (PasswordTextBox.Text != VerifyPasswordTextBox.Text)
                {
                    ErrorProvider.SetError(PasswordTextBox, Resources.PasswordNotVerified);
                    e.Error = true;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // components holds the ErrorProvider created in InitializeComponent.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            CredentialGroupBox = new GroupBox();
            DomainTextBox = new TextBox();
            DomainLabel = new Label();
            VerifyPasswordTextBox = new TextBox();
            VerifyPasswordLabel = new Label();
            PasswordTextBox = new TextBox();
            PasswordLabel = new Label();
            UsernameTextBox = new TextBox();
            UserNameLabel = new Label();
            OpenFileDialog = new OpenFileDialog();
            ErrorProvider = new ErrorProvider(components);
            CredentialGroupBox.SuspendLayout();
            ((ISupportInitialize)ErrorProvider).BeginInit();
            SuspendLayout();
            //
            // CredentialGroupBox
            //
            CredentialGroupBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            CredentialGroupBox.Controls.Add(DomainTextBox);
            CredentialGroupBox.Controls.Add(DomainLabel);
            CredentialGroupBox.Controls.Add(VerifyPasswordTextBox);
            CredentialGroupBox.Controls.Add(VerifyPasswordLabel);
            CredentialGroupBox.Controls.Add(PasswordTextBox);
            CredentialGroupBox.Controls.Add(PasswordLabel);
            CredentialGroupBox.Controls.Add(UsernameTextBox);
            CredentialGroupBox.Controls.Add(UserNameLabel);
            CredentialGroupBox.Location = new Point(3, 8);
            CredentialGroupBox.Name = "CredentialGroupBox";
            CredentialGroupBox.Size = new Size(440, 150);
            CredentialGroupBox.TabIndex = 1;
            CredentialGroupBox.TabStop = false;
            CredentialGroupBox.Text = "Credentials";
            //
            // DomainTextBox
            //
            DomainTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            DomainTextBox.Location = new Point(102, 109);
            DomainTextBox.Name = "DomainTextBox";
            DomainTextBox.Size = new Size(180, 20);
            DomainTextBox.TabIndex = 16;
            //
            // DomainLabel
            //
            DomainLabel.AutoSize = true;
            DomainLabel.ImeMode = ImeMode.NoControl;
            DomainLabel.Location = new Point(10, 112);
            DomainLabel.Name = "DomainLabel";
            DomainLabel.Size = new Size(46, 13);
            DomainLabel.TabIndex = 15;
            DomainLabel.Text = "Domain:";
            //
            // VerifyPasswordTextBox
            //
            VerifyPasswordTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            VerifyPasswordTextBox.Location = new Point(102, 83);
            VerifyPasswordTextBox.Name = "VerifyPasswordTextBox";
            VerifyPasswordTextBox.PasswordChar = '*';
            VerifyPasswordTextBox.Size = new Size(180, 20);
            VerifyPasswordTextBox.TabIndex = 14;
            //
            // VerifyPasswordLabel
            //
            VerifyPasswordLabel.AutoSize = true;
            VerifyPasswordLabel.ImeMode = ImeMode.NoControl;
            VerifyPasswordLabel.Location = new Point(10, 86);
            VerifyPasswordLabel.Name = "VerifyPasswordLabel";
            VerifyPasswordLabel.Size = new Size(85, 13);
            VerifyPasswordLabel.TabIndex = 13;
            VerifyPasswordLabel.Text = "Verify Password:";
            //
            // PasswordTextBox
            //
            PasswordTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            PasswordTextBox.Location = new Point(102, 57);
            PasswordTextBox.Name = "PasswordTextBox";
            PasswordTextBox.PasswordChar = '*';
            PasswordTextBox.Size = new Size(180, 20);
            PasswordTextBox.TabIndex = 12;
            //
            // PasswordLabel
            //
            PasswordLabel.AutoSize = true;
            PasswordLabel.ImeMode = ImeMode.NoControl;
            PasswordLabel.Location = new Point(10, 60);
            PasswordLabel.Name = "PasswordLabel";
            PasswordLabel.Size = new Size(56, 13);
            PasswordLabel.TabIndex = 11;
            PasswordLabel.Text = "Password:";
            //
            // UsernameTextBox
            //
            UsernameTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            UsernameTextBox.Location = new Point(102, 27);
            UsernameTextBox.Name = "UsernameTextBox";
            UsernameTextBox.Size = new Size(180, 20);
            UsernameTextBox.TabIndex = 8;
            //
            // UserNameLabel
            //
            UserNameLabel.AutoSize = true;
            UserNameLabel.ImeMode = ImeMode.NoControl;
            UserNameLabel.Location = new Point(10, 30);
            UserNameLabel.Name = "UserNameLabel";
            UserNameLabel.Size = new Size(61, 13);
            UserNameLabel.TabIndex = 10;
            UserNameLabel.Text = "User name:";
            //
            // OpenFileDialog
            //
            OpenFileDialog.FileName = "License.config";
            //
            // ErrorProvider
            //
            ErrorProvider.ContainerControl = this;
            //
            // CredentialControl
            //
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(CredentialGroupBox);
            Name = "CredentialControl";
            Size = new Size(447, 161);
            CredentialGroupBox.ResumeLayout(false);
            CredentialGroupBox.PerformLayout();
            ((ISupportInitialize)ErrorProvider).EndInit();
            ResumeLayout(false);
        }
    }
}
