/*
 * A wizard page where the user gives the path of a module archive, either typed or picked through
 * a file dialog. The constructor subscribes to the wizard's ValidatingStep event, and the handler
 * checks the path only when this control is the current page, marking the event as failed and
 * attaching an error message to the text box.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using LormeVexServer.Install.CMS.Properties;
using LormeVexServer.Install.UI;

namespace LormeVexServer.Install.CMS.UI.Controls
{
    public class SelectZipModuleControl : UserControl
    {
        private IContainer components;
        private GroupBox moduleGroupBox;
        private Label pathLabel;
        private TextBox pathBox;
        private Button pathDialogButton;
        private OpenFileDialog SelectZipDialog;
        private ErrorProvider errors;

        /// <summary>
        /// The subscription is made on the passed wizard, so a null wizard throws before any
        /// control is built.
        /// </summary>
        public SelectZipModuleControl(WizardBase wizard)
        {
            wizard.ValidatingStep += new EventHandler<StepValidationEventArgs>(wizard_ValidatingStep);
            InitializeComponent();
        }

        /// <summary>
        /// Checks stop at the first failure: empty path, then file existence after expanding
        /// environment variables such as %TEMP%, then the extension, which must be .epimodule or
        /// .zip in any letter case. The extension test uses the raw text, not the expanded path.
        /// Example: an existing "C:\m.ZIP" passes. Any exception from these checks is reported the
        /// same way.
        /// </summary>
        void wizard_ValidatingStep(object sender, StepValidationEventArgs e)
        {
            if (e.CurrentPage == this)
            {
                try
                {
                    if (String.IsNullOrEmpty(SelectedZipPath))
                    {
                        e.Error = true;
                        errors.SetError(pathBox, Resources.SelectedZipRequired);
                    }
                    else if (!File.Exists(System.Environment.ExpandEnvironmentVariables(SelectedZipPath)))
                    {
                        e.Error = true;
                        errors.SetError(pathBox, Resources.SelectedZipNotFound);
                    }
                    else if (!SelectedZipPath.EndsWith(".epimodule", StringComparison.OrdinalIgnoreCase) && !SelectedZipPath.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                    {
                        e.Error = true;
                        errors.SetError(pathBox, Resources.SelectedZipInvalidExtension);
                    }
                }
                catch (Exception exception)
                {
                    e.Error = true;
                    errors.SetError(pathBox, exception.Message);
                }
            }
        }

        public virtual string SelectedZipPath
        {
            get { return pathBox.Text; }
            set { pathBox.Text = value; }
        }

        /// <summary>
        /// Seeds the dialog with the current path so it opens there, and overwrites the path only
        /// when the user confirms with OK.
        /// </summary>
        private void pathDialogButton_Click(object sender, EventArgs e)
        {
            if (!String.IsNullOrEmpty(SelectedZipPath))
            {
                SelectZipDialog.FileName = SelectedZipPath;
            }
            if (SelectZipDialog.ShowDialog() == DialogResult.OK)
            {
                SelectedZipPath = SelectZipDialog.FileName;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The dialog filter offers .epimodule and .zip, matching the extensions that validation
        /// accepts; the error provider is registered with components so Dispose releases it.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            moduleGroupBox = new GroupBox();
            pathDialogButton = new Button();
            pathBox = new TextBox();
            pathLabel = new Label();
            SelectZipDialog = new OpenFileDialog();
            errors = new ErrorProvider(components);
            moduleGroupBox.SuspendLayout();
            ((ISupportInitialize)errors).BeginInit();
            SuspendLayout();

            moduleGroupBox.Controls.Add(pathDialogButton);
            moduleGroupBox.Controls.Add(pathBox);
            moduleGroupBox.Controls.Add(pathLabel);
            moduleGroupBox.Location = new Point(7, 0);
            moduleGroupBox.Margin = new Padding(9, 3, 3, 3);
            moduleGroupBox.Name = "moduleGroupBox";
            moduleGroupBox.Size = new Size(570, 87);
            moduleGroupBox.TabIndex = 0;
            moduleGroupBox.TabStop = false;
            moduleGroupBox.Text = "Select LormeVexServer module file to install";

            pathDialogButton.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            pathDialogButton.Location = new Point(482, 27);
            pathDialogButton.Name = "pathDialogButton";
            pathDialogButton.Size = new Size(71, 23);
            pathDialogButton.TabIndex = 2;
            pathDialogButton.Text = "&Browse...";
            pathDialogButton.UseVisualStyleBackColor = true;
            pathDialogButton.Click += new EventHandler(pathDialogButton_Click);

            pathBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            pathBox.Location = new Point(76, 29);
            pathBox.Name = "pathBox";
            pathBox.Size = new Size(386, 20);
            pathBox.TabIndex = 1;

            pathLabel.AutoSize = true;
            pathLabel.Location = new Point(14, 32);
            pathLabel.Name = "pathLabel";
            pathLabel.Size = new Size(32, 13);
            pathLabel.TabIndex = 0;
            pathLabel.Text = "&Path:";

            SelectZipDialog.Filter = "LormeVexServer Modules|*.epimodule|LormeVexServer Modules (zip)|*.zip";

            errors.ContainerControl = this;

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(moduleGroupBox);
            Name = "SelectZipModuleControl";
            Size = new Size(580, 100);
            moduleGroupBox.ResumeLayout(false);
            moduleGroupBox.PerformLayout();
            ((ISupportInitialize)errors).EndInit();
            ResumeLayout(false);
        }
    }
}
