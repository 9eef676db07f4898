using System.IO;
using System.Reflection;
using System.Windows.Forms;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.UI;
using LormeVexServer.Install.UI.Controls;
using LormeVexServer.Install.UI.Wizards;
using LormeVexServer.Install.WebServer;
using LormeVexServer.Community.Install.Properties;

namespace LormeVexServer.Community.Install.Wizards
{
	/// <summary>
	/// Wizard for installing a community module
	/// </summary>
    public class InstallCommunityModuleWizard : InstallModuleWizard
    {
        private SelectSiteControl _selectSiteControl;
        private WebApplication _selectedApplication;

        public InstallCommunityModuleWizard(string scriptPath)
            : base(scriptPath)
        {
            base.Title = Resources.InstallModuleWizardTitle;
            base.SetWindowTitle(string.Format(Resources.WizardFrameFormTitleFormat, GetType().Assembly.GetName().Version));
            base.SetBannerImage(Resources.wizardTitleBar);
        }

        public VersionRange CommunityVersions
        {
            get;
            set;
        }

        public WebApplication SelectedApplication
        {
            get
            {
                // The page is created only in PreShow, so this is null before the wizard is shown.
                if (_selectedApplication == null && _selectSiteControl != null)
                {
                    return _selectSiteControl.SelectedApplication;
                }
                return _selectedApplication;
            }
        }

        public bool ValidateDatabaseConnection
        {
            get;
            set;
        }

        protected override void PreShow()
        {
            base.PreShow();
            _selectSiteControl = new SelectSiteControl(this);
            _selectSiteControl.ValidateDatabaseConnection = true;
            // The property's value is copied here once, so setting ValidateDatabaseConnection
            // after PreShow has no effect on the page.
            _selectSiteControl.ValidateDatabaseConnection = ValidateDatabaseConnection;
            _selectSiteControl.ProductName = Resources.ProductName;
            // The filter lists only sites whose bin\LormeVexServer.Community.dll falls between the
            // start and end versions of CommunityVersions. CommunityVersions is read when sites
            // are filtered, so it must be set by then or this throws.
            _selectSiteControl.ShouldListApplication = (app) => WebServerTreeView.MatchAssembly(Path.Combine(app.PhysicalPath, @"bin\LormeVexServer.Community.dll"), CommunityVersions.StartVersion, CommunityVersions.EndVersion);
            Pages.Add(_selectSiteControl);
        }

        protected override void PostShow()
        {
            base.PostShow();
            // Kept here, as the other wizards keep their pages' values: once the window is closed
            // the site tree no longer gives its selection.
            _selectedApplication = _selectSiteControl.SelectedApplication;
        }
    }
}
