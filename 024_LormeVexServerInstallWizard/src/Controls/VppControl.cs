/*
 * Wizard page that collects a folder path and checks it when the wizard validates the step. The
 * path is rejected if it is empty or is the web site folder chosen on the site page (or matched by
 * that folder's Contains check). It is also rejected if it matches the physical path of any IIS
 * site or application. A non-empty existing folder needs the user's confirmation. A confirmation
 * is remembered until the text changes, and any exception during the checks is shown as the error
 * text beside the box.
 */
using System;
using System.IO;
using System.Windows.Forms;
using LormeVexServer.Install.Extensions;
using LormeVexServer.Install.UI;
using LormeVexServer.Install.UI.Controls;
using LormeVexServer.Install.WebServer;
using LormeVexServer.Install.Wizard.Properties;

namespace LormeVexServer.Install.Wizard.Controls
{
    public partial class VppControl : UserControl
    {
        /// <summary>
        /// True once the user has agreed to use the current non-empty folder. Editing the text
        /// resets it, so a new path asks again.
        /// </summary>
        private bool _acknowledgedVppPathNotEmpty;

        /// <summary>
        /// Wraps VppPathTextBox; VppPath reads and writes through this container rather than the
        /// text box directly.
        /// </summary>
        private WriteProtectedControlContainer _vppPathContainer;
        /// <summary>
        /// Supplies SitePath for the nested-folder check. It may be null, in which case that check
        /// is skipped.
        /// </summary>
        private CreateWebSiteControl _siteControl;
        
        public VppControl(WizardBase wizard, CreateWebSiteControl siteControl)
        {
            InitializeComponent();

            _vppPathContainer = new WriteProtectedTextBoxContainer(VppPathTextBox);
            _siteControl = siteControl;


            wizard.ValidatingStep += new EventHandler<StepValidationEventArgs>(Wizard_ValidatingStep);
        }

        /// <summary>
        /// Gets and sets string of the virtual path provider path
        /// </summary>
        public string VppPath
        {
            // The getter trims the text, while the setter stores the value as given.
            get { return (_vppPathContainer.Text).Trim(); }
            set { _vppPathContainer.Text = value; }
        }

        /// <summary>
        /// Checks run in order, and a failing check stops the later folder checks. Site-path
        /// overlap comes first, then IIS sites, then the non-empty prompt. The first error found is
        /// the one left on the text box.
        /// </summary>
        private void Wizard_ValidatingStep(object sender, StepValidationEventArgs e)
        {
            // Only validate if it's this page
            if (this == e.CurrentPage)
            {
                // Reset the errors
                ErrorProvider.Clear();

                // Trim all spaces 
                string trimmedPath = VppPathTextBox.Text.TrimAll();

                if (VppPathTextBox.Text.Length == 0)
                {
                    ErrorProvider.SetError(VppPathTextBox, Resources.ValueRequired);
                    e.Error = true;
                    return;
                }

                try
                {
                    bool okToPerformFolderChecks = true;
                    
                    // Later checks only run while this stays true, so a path already rejected
                    // neither triggers an IIS query nor shows a not-empty prompt.
                    DirectoryInfo vppDir = new DirectoryInfo(VppPathTextBox.Text);

                    // Validate if pointing to just below create web site handler CMS folder, which will prevent users from entering the VPP folder within their already selected CMS folder
                    if (_siteControl != null)
                    {
                        DirectoryInfo cmsDir = new DirectoryInfo(_siteControl.SitePath);
                        DirectoryInfo dirInfo = new DirectoryInfo(VppPathTextBox.Text);
                        // Full paths are compared ignoring case, so "C:\Web" and "c:\web" count as
                        // the same folder.
                        if (String.Compare(cmsDir.FullName, dirInfo.FullName, true) == 0 || cmsDir.Contains(dirInfo))
                        {
                            ErrorProvider.SetError(VppPathTextBox, Resources.VppPathUnderSitePath);
                            e.Error = true;
                            okToPerformFolderChecks = false;
                        }
                    }


                    // Validate that its no pointing to an existing folder under a given website and application
                    if (okToPerformFolderChecks &&
                         !ValidatePathNotUnderWebSite())
                    {
                        e.Error = true;
                        okToPerformFolderChecks = false;
                    }
                    

                    // Validate if pointing to an existing destination folder

                    if (okToPerformFolderChecks && vppDir.Exists)
                    {
                        // Only an existing folder with at least one file or subfolder triggers the
                        // prompt. A missing or empty folder passes silently.
                        if ((vppDir.GetDirectories().Length > 0) ||
                            (vppDir.GetFiles().Length > 0))
                        {
                            if (_acknowledgedVppPathNotEmpty == false)
                            {
                                // Button1 makes Yes the default. Yes records the acknowledgement
                                // so later validations of the same text pass without asking; No
                                // sets a field error and fails the step.
                                if (MessageBox.Show(String.Format(Resources.FolderNotEmptyWarningFormat, vppDir.FullName),
                                                    Resources.WarningCaption,
                                                    MessageBoxButtons.YesNo,
                                                    MessageBoxIcon.Exclamation,
                                                    MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                                {
                                    _acknowledgedVppPathNotEmpty = true;
                                }
                                else
                                {
                                    ErrorProvider.SetError(VppPathTextBox, Resources.FolderNotEmpty);
                                    e.Error = true;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Covers errors from parsing the path, listing the folder or querying IIS. The
                    // exception message becomes the field error.
                    ErrorProvider.SetError(VppPathTextBox, ex.Message);
                    e.Error = true;
                }
            }
        }

        private void BrowseButton_Click(object sender, EventArgs e)
        {
            // Only an OK result replaces the text. Doing so fires TextChanged, which clears any
            // earlier acknowledgement.
            if (FolderBrowserDialog.ShowDialog(this) == DialogResult.OK)
            {
                VppPathTextBox.Text = FolderBrowserDialog.SelectedPath;
            }
        }

        private void VppPathTextBox_TextChanged(object sender, EventArgs e)
        {
            _acknowledgedVppPathNotEmpty = false;
        }

        /// <summary>
        /// Checks that selected directory is not pointing to existing folder within a exiting web site folder
        /// </summary>
        private bool ValidatePathNotUnderWebSite()
        {
            // Stops at the first conflicting entry in IIS's sites, and the error shown
            // names that site.
            foreach (WebApplication app in new IIS().Sites)
            {
                // The per-application overload has already set the error text naming the site, so
                // this only passes the failure up.
                if (!ValidatePathNotUnderWebSite(app))
                    return false;
            }

            // Also reached when IIS reports no sites, so an empty site list never blocks the path.
            return true;
        }

        private bool ValidatePathNotUnderWebSite(WebApplication app)
        {
            // Physical paths may contain environment variables such as %SystemDrive%, so they are
            // expanded before being compared with the chosen folder.
            DirectoryInfo webSitePhysicalpath = new DirectoryInfo(Environment.ExpandEnvironmentVariables(app.PhysicalPath));
                    
            DirectoryInfo selectedPath = new DirectoryInfo(VppPathTextBox.Text);
            if (String.Compare(webSitePhysicalpath.FullName, selectedPath.FullName, true) == 0 ||
                webSitePhysicalpath.Contains(selectedPath))
            {
                // The error names the site, plus "\" and the application when one is set, for
                // example "Default Web Site\shop".
                string siteAndAppName = app.SiteName;
                if (String.IsNullOrEmpty(app.ApplicationName) == false)
                {
                    siteAndAppName += "\\";
                    siteAndAppName += app.ApplicationName;
                }

                ErrorProvider.SetError(VppPathTextBox, String.Format(Resources.VppPathUnderSitePathFormat, siteAndAppName));
                return false;
            }

            return true;
        }
    }
}
