/*
 * Provides a wizard page where the user may pick an optional Relate+ license file and checks it
 * when the wizard validates a step. The wizard's ValidatingStep event reaches
 * wizard_ValidatingStep, which calls ValidateLicensefile for this page's path and, if a
 * SelectCMSLicenseControl is found, for that control's path too. ValidateLicensefile checks that
 * the file exists; the two ValidateLicense overloads then parse the XML, load it with a fixed RSA
 * key, strip version restrictions and validate it. A successful Community or Relate+ check sets
 * RelatePlusLicenseName, which the wizard can read afterwards.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Security.Cryptography;
using System.IO;
using LormeVexServer.Install.UI;
using LormeVexServer.Install.UI.Controls;
using LormeVexServer.Licensing;

namespace RelatePlus.Wizard.Controls
{
    public class SelectRelateLicenseControl : UserControl
    {
        /// <summary>
        /// Each of these element names is matched against attribute values in the license XML; the
        /// Community and Relate+ names also map to the license file name stored on success.
        /// </summary>
        private const string LormeVexServerCommunityElement = "LormeVexServerCommunity";
        private const string LormeVexServerCommunityLicenseName = "LormeVexServerCommunityLicense";
        private const string LormeVexServerRelateElement = "LormeVexServerRelate+";
        private const string LormeVexServerRelateLicenseName = "LormeVexServerRelateLicense";
        private const string LormeVexServerCMSElement = "LormeVexServer";

        /// <summary>
        /// RSA public key in the XML RSAKeyValue form that FromXmlString reads; it is given to
        /// LicenseData.Load for every license checked here.
        /// </summary>
        private static readonly string PUBLICKEY = "<KeyInfo><KeyValue xmlns=\"http://www.w3.org/2000/09/xmldsig#\"><RSAKeyValue><Modulus>l8slyw1cbtPccvCM/sgrErnNXJMMYwxsuV74so72eENdDwyV1g4Z1WvVre2Dn6q02bSDlneNhV/625RRD4EG1L9cu8WFWvE/6vCsHy/zA+loVaXnvsJiBmK4j7JDTwRtvE51aoBpiJOkNfrSh3HVD12uxsHW0dMXpMgNSlyoEns=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue></KeyValue></KeyInfo>";

        private IContainer components;
        private ErrorProvider ErrorProvider;
        private OpenFileDialog OpenFileDialog;
        private FlowLayoutPanel FileSelectionFlowControl;
        private GroupBox LicenseFileGroupBox;
        private Button BrowseButton;
        private TextBox LicenseFilePathTextBox;
        private Label PathLabel;
        private Label InfoLabel;

        public SelectRelateLicenseControl(WizardBase wizard)
        {
            InitializeComponent();
            LicenseFileGroupBox.Text = Properties.Resources.SelectRelatePlusLicenseFile;
            InfoLabel.Text = Properties.Resources.SelectingRelatePlusLicenseOptional;
            BrowseButton.Text = Properties.Resources.BrowseButtonText;

            // The wizard raises this event for every page, so the handler returns early unless
            // this control is the current page.
            wizard.ValidatingStep += wizard_ValidatingStep;
        }

        public string LicenseFilePath
        {
            get { return LicenseFilePathTextBox.Text; }
            set { LicenseFilePathTextBox.Text = value; }
        }

        /// <summary>
        /// Set only when a Community or Relate+ license validates, to the license name plus
        /// ".config", for example "LormeVexServerRelateLicense.config"; a failed check leaves any
        /// earlier value in place.
        /// </summary>
        public string RelatePlusLicenseName { get; private set; }

        private void wizard_ValidatingStep(object sender, StepValidationEventArgs e)
        {
            if (e.CurrentPage != this)
            {
                return;
            }

            // Clearing first removes error icons left by an earlier attempt before the checks
            // below set new ones.
            ErrorProvider.Clear();

            var communityRelateLicenses = new[]
                                              {
                                                  LormeVexServerCommunityElement,
                                                  LormeVexServerRelateElement
                                              };
            // Any failure sets e.Error, and the error icon is attached to the group box.
            ValidateLicensefile(e, LicenseFilePathTextBox.Text, LicenseFileGroupBox, communityRelateLicenses);

            // Also check if the CMS license passed to block unnecessary installation
            var wizardFlowControl = Controls.Find("SelectCMSLicenseControl", true);
            if (wizardFlowControl != null && wizardFlowControl.Count() > 0)
            {
                // Errors for the CMS license are shown on the parent of that control.
                var cmsLicenseControl = (SelectLicenseControl)wizardFlowControl[0];
                var cmsLicenses = new[]
                                      {
                                          LormeVexServerCMSElement
                                      };
                ValidateLicensefile(e, cmsLicenseControl.LicenseFilePath, cmsLicenseControl.Parent, cmsLicenses);
            }
        }

        /// <summary>
        /// An empty path means no license was chosen and passes without checks; a path that does
        /// not exist fails with LicenseNotFound.
        /// </summary>
        private void ValidateLicensefile(StepValidationEventArgs e, string licenseFile, Control LicenseControl, string[] licenseNames)
        {
            if (licenseFile.Length > 0 && !File.Exists(licenseFile))
            {
                ErrorProvider.SetError(LicenseControl, Properties.Resources.LicenseNotFound);
                e.Error = true;
                return;
            }

            // File.Exists returns false for an empty string, so the license is only read when a
            // real file is present.
            if (File.Exists(licenseFile))
            {
                string errorMessage;
                FileInfo licenseFileInfo = new FileInfo(licenseFile);
                if (!ValidateLicense(licenseFileInfo, licenseNames, out errorMessage))
                {
                    ErrorProvider.SetError(LicenseControl, errorMessage);
                    e.Error = true;
                }
            }
        }

        /// <summary>
        /// Succeeds if at least one attribute value in the file names one of licenseNames and the
        /// license loads and validates under that name. Names are tried in document order and the
        /// first valid one decides the result.
        /// </summary>
        private bool ValidateLicense(FileInfo licenseFile, string[] licenseNames, out string errorMessage)
        {
            errorMessage = string.Empty;
            try
            {
                XDocument xLicense;
                // DTDs are refused and no resolver is set, so a file with a DTD throws while
                // loading and ends in the catch below.
                var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                using (var reader = XmlReader.Create(licenseFile.FullName, readerSettings))
                {
                    xLicense = XDocument.Load(reader);
                }
                // Attributes on every element are searched, so a matching value may sit anywhere
                // in the document.
                var lNames = xLicense.Descendants().Attributes().Where(n => licenseNames.Contains((string)n)).ToList();

                // A file with no matching name fails with InvalidLicenseFileFormat.
                if (lNames.Count < 1)
                {
                    errorMessage = string.Format(Wizard.Properties.Resources.InvalidLicenseFileFormat, new object[0]);
                    return false;
                }

                foreach (var name in lNames)
                {
                    // When every candidate fails, errorMessage keeps the message from the last
                    // inner check.
                    if (ValidateLicense(licenseFile, out errorMessage, name.Value))
                    {
                        switch (name.Value)
                        {
                            case LormeVexServerCommunityElement:
                                RelatePlusLicenseName = LormeVexServerCommunityLicenseName + ".config";
                                return true;
                            case LormeVexServerRelateElement:
                                RelatePlusLicenseName = LormeVexServerRelateLicenseName + ".config";
                                return true;
                            case LormeVexServerCMSElement: // We should also approve of this license element
                                return true;
                        }
                    }
                }
            }
            catch
            {
                // Any parse or read error is reported as RelatePlusLicenseNotFound and the method
                // returns false.
                errorMessage = Wizard.Properties.Resources.RelatePlusLicenseNotFound;
            }
            return false;
        }

        /// <summary>
        /// Any exception from creating the key, loading, cleaning or validating the license is
        /// reported as InvalidLicenseFileFormat.
        /// </summary>
        private bool ValidateLicense(FileInfo licenseFile, out string errorMessage, string licenseName)
        {
            errorMessage = null;
            try
            {
                var key = RSA.Create();
                key.FromXmlString(PUBLICKEY);
                LicenseData license = LicenseData.Load(licenseFile.FullName, licenseName, key);
                // Validate runs on the license only after its version restriction entries are
                // removed.
                CleanVersionRestrictions(license);
                license.Validate();
                return true;
            }
            catch
            {
                errorMessage = Wizard.Properties.Resources.InvalidLicenseFileFormat;
            }
            return false;
        }

        /// <summary>
        /// Removes version restrictions, and restrictions left without entries, from the license.
        /// </summary>
        private static void CleanVersionRestrictions(LicenseData lic)
        {
            // Both loops step their index back after RemoveAt so the item that moves into the
            // freed slot is not skipped. For example, with entries [Version, Version, Other], j=0
            // removes one, j returns to 0, the next Version is removed, and Other stays. A
            // restriction left with no entries is then removed the same way.
            for (int i = 0; i < lic.Restrictions.Count; i++)
            {
                for (int j = 0; j < lic.Restrictions[i].Entries.Count; j++)
                {
                    if (lic.Restrictions[i].Entries[j] is LormeVexServer.Licensing.RestrictionTypes.VersionRestriction)
                    {
                        lic.Restrictions[i].Entries.RemoveAt(j);
                        j--;
                    }
                }
                if (lic.Restrictions[i].Entries.Count == 0)
                {
                    lic.Restrictions.RemoveAt(i);
                    i--;
                }
            }
        }

        private void BrowseButton_Click(object sender, EventArgs e)
        {
            // The path changes only when the dialog is confirmed; cancelling keeps the current
            // text.
            if (OpenFileDialog.ShowDialog() == DialogResult.OK)
            {
                LicenseFilePathTextBox.Text = OpenFileDialog.FileName;
            }
        }

        /// <summary>
        /// Wraps the given control in a borderless panel 8 pixels larger than the group box, 588 by
        /// 142 for the 580 by 134 box, and adds it to the flow panel after the box so it fills that
        /// panel.
        /// </summary>
        public virtual void AddToFlow(UserControl contained)
        {
            var panel = new Panel();
            panel.Height = LicenseFileGroupBox.Height + 8;
            panel.Width = LicenseFileGroupBox.Width + 8;
            panel.Margin = new Padding(0);
            panel.Padding = new Padding(0);

            FileSelectionFlowControl.Controls.Add(panel);

            contained.Dock = System.Windows.Forms.DockStyle.Fill;
            panel.Controls.Add(contained);
        }

        private void downloadLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Opens the license download page with the system's default handler.
            System.Diagnostics.Process.Start("http://license.example/public/");
        }

        /// <summary>
        /// Disposes the container that owns the error provider, then the control's own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the child controls and their layout; the constructor replaces the group box, info
        /// label and button text with resource strings after this method runs.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            ErrorProvider = new ErrorProvider(components);
            OpenFileDialog = new OpenFileDialog();
            FileSelectionFlowControl = new FlowLayoutPanel();
            LicenseFileGroupBox = new GroupBox();
            InfoLabel = new Label();
            BrowseButton = new Button();
            LicenseFilePathTextBox = new TextBox();
            PathLabel = new Label();
            ((ISupportInitialize)ErrorProvider).BeginInit();
            FileSelectionFlowControl.SuspendLayout();
            LicenseFileGroupBox.SuspendLayout();
            SuspendLayout();

            // ErrorProvider
            ErrorProvider.ContainerControl = this;

            // FileSelectionFlowControl
            FileSelectionFlowControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            FileSelectionFlowControl.Controls.Add(LicenseFileGroupBox);
            FileSelectionFlowControl.Location = new Point(0, 0);
            FileSelectionFlowControl.Name = "FileSelectionFlowControl";
            FileSelectionFlowControl.Size = new Size(590, 311);
            FileSelectionFlowControl.TabIndex = 3;

            // LicenseFileGroupBox
            LicenseFileGroupBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            LicenseFileGroupBox.Controls.Add(InfoLabel);
            LicenseFileGroupBox.Controls.Add(BrowseButton);
            LicenseFileGroupBox.Controls.Add(LicenseFilePathTextBox);
            LicenseFileGroupBox.Controls.Add(PathLabel);
            LicenseFileGroupBox.Location = new Point(3, 3);
            LicenseFileGroupBox.Name = "LicenseFileGroupBox";
            LicenseFileGroupBox.Size = new Size(580, 134);
            LicenseFileGroupBox.TabIndex = 2;
            LicenseFileGroupBox.TabStop = false;
            LicenseFileGroupBox.Text = "SelectRelatePlusLicenseFile";

            // InfoLabel
            InfoLabel.AutoSize = true;
            InfoLabel.Location = new Point(70, 70);
            InfoLabel.Name = "InfoLabel";
            InfoLabel.Size = new Size(178, 13);
            InfoLabel.TabIndex = 11;
            InfoLabel.Text = "SelectingRelatePlusLicenseOptional";

            // BrowseButton
            BrowseButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            BrowseButton.CausesValidation = false;
            BrowseButton.ImeMode = ImeMode.NoControl;
            BrowseButton.Location = new Point(479, 25);
            BrowseButton.Name = "BrowseButton";
            BrowseButton.Size = new Size(75, 23);
            BrowseButton.TabIndex = 9;
            BrowseButton.Text = "&Browse...";
            BrowseButton.UseVisualStyleBackColor = true;
            BrowseButton.Click += BrowseButton_Click;

            // LicenseFilePathTextBox
            LicenseFilePathTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            LicenseFilePathTextBox.Location = new Point(73, 27);
            LicenseFilePathTextBox.Name = "LicenseFilePathTextBox";
            LicenseFilePathTextBox.Size = new Size(382, 20);
            LicenseFilePathTextBox.TabIndex = 8;

            // PathLabel
            PathLabel.AutoSize = true;
            PathLabel.ImeMode = ImeMode.NoControl;
            PathLabel.Location = new Point(10, 30);
            PathLabel.Name = "PathLabel";
            PathLabel.Size = new Size(32, 13);
            PathLabel.TabIndex = 10;
            PathLabel.Text = "Path:";

            // SelectRelateLicenseControl
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(FileSelectionFlowControl);
            Name = "SelectRelateLicenseControl";
            Size = new Size(593, 314);
            ((ISupportInitialize)ErrorProvider).EndInit();
            FileSelectionFlowControl.ResumeLayout(false);
            LicenseFileGroupBox.ResumeLayout(false);
            LicenseFileGroupBox.PerformLayout();
            ResumeLayout(false);
        }
    }
}
