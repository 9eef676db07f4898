/*
 * Lets the user pick a web application to install a module into, listing only applications whose
 * bin\LormeVexServer.dll matches the CMSVersions range and for which
 * bin\LormeVexServer.MirroringService.dll does not match. PreShow builds the site-selection page
 * and appends it to Pages. PostShow copies the page's choice into a backing field, so
 * SelectedApplication keeps returning it after the window closes. CMSVersions must be assigned
 * before the page filters applications.
 */
using System.Windows.Forms;
using LormeVexServer.Install.UI.Controls;
using LormeVexServer.Install.WebServer;
using System.IO;
using LormeVexServer.Install.UI.Wizards;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.UI;

namespace LormeVexServer.Install.CMS.UI.Wizards
{
    /// <summary>
    /// Shares its name with its base class in LormeVexServer.Install.UI.Wizards, so a bare
    /// InstallModuleWizard inside this namespace means this subclass.
    /// </summary>
    public class InstallModuleWizard : LormeVexServer.Install.UI.Wizards.InstallModuleWizard
    {
        public InstallModuleWizard(string scriptPath) : base(scriptPath)
        {
            this.Title = Properties.Resources.InstallModuleWizardTitle;
            this.SetBannerImage(Properties.Resources.wizardTitleBar);
        }

        /// <summary>
        /// The filter in PreShow reads StartVersion and EndVersion from this each time it tests an
        /// application, so it must be set before the site page lists sites.
        /// </summary>
        public VersionRange CMSVersions { get; set; }

        private SelectSiteControl _selectSiteControl;

        private WebApplication _selectedApplication;

        /// <summary>
        /// Falls back to the control's selection only while nothing was assigned; once a value is
        /// set, later changes in the control are not picked up.
        /// </summary>
        public WebApplication SelectedApplication
        {
            get
            {
                if (_selectedApplication == null &&
                    _selectSiteControl != null)
                {
                    return this._selectSiteControl.SelectedApplication;
                }


                return _selectedApplication;
            }
            set
            {
                _selectedApplication = value;
            }
        }

        /// <summary>
        /// Only copied onto the site page in PreShow, so changing it after the wizard is shown has
        /// no effect.
        /// </summary>
        public bool ValidateDatabaseConnection { get; set; }

        private System.Resources.ResourceManager _resources;

        public System.Resources.ResourceManager Resources
        {
            get
            {
                if (_resources == null)
                {
                    _resources = new System.Resources.ResourceManager(typeof(Properties.Resources));
                }
                return _resources;
            }
        }

        protected override void PreShow()
        {
            base.PreShow();

            // A new page is built on each PreShow call and replaces any earlier reference held in
            // this field.
            this._selectSiteControl = new SelectSiteControl(this);
            this._selectSiteControl.ValidateDatabaseConnection = true;
            this._selectSiteControl.ValidateDatabaseConnection = this.ValidateDatabaseConnection;
            this._selectSiteControl.ProductName = Properties.Resources.ProductName;
            // An application is listed only if both checks hold, so a site that also carries the
            // mirroring assembly is left out even when its main assembly is in range.
            this._selectSiteControl.ShouldListApplication =
                delegate(WebApplication app)
                {
                    return WebServerTreeView.MatchAssembly(Path.Combine(app.PhysicalPath, @"bin\LormeVexServer.dll"),
                                                      this.CMSVersions.StartVersion, this.CMSVersions.EndVersion)
                           &&
                            !WebServerTreeView.MatchAssembly(Path.Combine(app.PhysicalPath, @"bin\LormeVexServer.MirroringService.dll"));
                };

            // Appended after any pages that base.PreShow added.
            this.Pages.Add(this._selectSiteControl);
        }

        protected override void PostShow()
        {
            base.PostShow();
            // Read while the window is open: the site tree does not keep its selection after it
            // closes on every runtime.
            this._selectedApplication = this.SelectedApplication;
        }
    }
}
