using System.Windows.Forms;
using System.IO;
using LormeVexServer.Install.WebServer;
using LormeVexServer.Install.UI;
using LormeVexServer.Install.UI.Controls;
using LormeVexServer.Install.UI.Wizards;
using System.Xml.XPath;
using LormeVexServer.Install.Common;
using System.Data.SqlClient;

namespace LormeVexServer.Install.CMS.UI.Wizards
{
    /// <summary>
    /// Wizard that lists and upgrades applications hosting the mirroring service instead of CMS
    /// sites.
    /// </summary>
    public class UpgradeMirroringServiceWizard : UpgradeSiteWizard
    {
        public UpgradeMirroringServiceWizard()
            : base()
        {
            this.Title = Properties.Resources.UpgradeMirroringWizardTitle;
            // The range is built from one version only; its end bound is set by VersionRange.
            this.MirroringServiceVersions = new VersionRange("6.1.379.0");
            this.SetBannerImage(Properties.Resources.wizardTitleBar);
        }

        protected override void PreShow()
        {
            // base.PreShow is not called, so the selection page is the only page this wizard adds.
            this.SelectSiteControl = new SelectSiteControl(this);
            this.SelectSiteControl.ProductName = "Mirroring Service";
            this.SelectSiteControl.ShouldListApplication = delegate(WebApplication app) 
            {
                return WebServerTreeView.MatchAssembly(Path.Combine(app.PhysicalPath, @"bin\LormeVexServer.MirroringService.dll"), 
                       this.MirroringServiceVersions.StartVersion, this.MirroringServiceVersions.EndVersion);
            };
            this.Pages.Add(this.SelectSiteControl);
        }

        /// <summary>
        /// Overridden so the base post-show steps are not run for this wizard. Only the site picked
        /// is kept, read while the window is open: the site tree does not keep its selection after
        /// it closes on every runtime.
        /// </summary>
        protected override void PostShow()
        {
            _selectedApplication = SelectSiteControl.SelectedApplication;
        }

        private WebApplication _selectedApplication;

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

        public VersionRange MirroringServiceVersions { get; set; }

        /// <summary>
        /// Read from the selection control until the wizard is finished, with no setter.
        /// </summary>
        public override WebApplication SelectedApplication
        {
            get
            {
                return _selectedApplication ?? SelectSiteControl.SelectedApplication;
            }
        }

        /// <summary>
        /// No database connection is supplied for the mirroring service upgrade.
        /// </summary>
        public override SqlConnectionStringBuilder DatabaseConnection
        {
            get
            {
                return null;
            }
        }
    }

}
