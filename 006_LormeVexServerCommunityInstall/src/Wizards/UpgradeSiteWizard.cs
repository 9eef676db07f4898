/*
 * Upgrades an existing community site. It narrows the base upgrade wizard's site list to
 * applications whose community and core assemblies fall within configurable version ranges and
 * whose configuration defines at most one site per product section. When the user leaves the site
 * page, a multi-site configuration triggers a warning, and the database page is set to collect
 * only installer authentication for that site's connection string. After the base PostShow, the
 * external files path is taken from the application's data folder when it has one.
 */
using System.Data.SqlClient;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using LormeVexServer.Community.Install.Properties;
using LormeVexServer.Install;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.UI.Controls;
using LormeVexServer.Install.UI.Wizards;
using LormeVexServer.Install.WebServer;

namespace LormeVexServer.Community.Install.Wizards
{
    /// <summary>
    /// Wizard for upgrading a Community site.
    /// </summary>
    public class UpgradeSiteWizard : LormeVexServer.Install.UI.Wizards.UpgradeSiteWizard
    {
        #region Properties

        /// <summary>
        /// Together with CmsVersions, this range is read when the site list filter runs, so changes
        /// made before PreShow affect which sites are offered.
        /// </summary>
        public VersionRange CommunityVersions { get; set; }

        public VersionRange CmsVersions { get; set; }

        #endregion

        private FolderPathControl _vppControl;

        /// <summary>
        /// This class provides a wizard for upgrading the database and files for a
        /// database and a web site (and/or application).
        /// </summary>
        public UpgradeSiteWizard()
        {
            Title = Resources.UpgradeCommunitySiteWizardTitle;
            CmsVersions = new VersionRange("7.0.0.0", "7.65536.65536.65536");
            // The Community range keeps the minor part at 0, so a 7.1 community build is not
            // offered. The CMS range allows any 7.x minor version.
            CommunityVersions = new VersionRange("7.0.0.0", "7.0.65536.65536");
            SetBannerImage(Resources.wizardTitleBar);
        }

        public override void OnStepChanging(System.Windows.Forms.UserControl currentStep, int currentStepIndex, System.Windows.Forms.UserControl nextStep, int nextStepIndex, ref bool skipNextStep)
        {
            base.OnStepChanging(currentStep, currentStepIndex, nextStep, nextStepIndex, ref skipNextStep);
            if (ReferenceEquals(currentStep, SelectSiteControl))
            {
                // The warning is informational only: navigation continues and the database page is
                // still configured.
                if (!SupportedAppSiteConfiguration(SelectSiteControl.SelectedApplication))
                {
                    MessageBox.Show(Resources.MultipleSitesInConfigurationWarning, Resources.MultipleSitesInConfigurationWarningTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                DbControl.SetCollectInstallerAuthenticationOnlyMode(SelectSiteControl.SelectedApplication.SiteDbConnectionString);
            }
        }

        private string GetDatabaseName(string connectionString)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connectionString);
            // SqlConnectionStringBuilder throws ArgumentException on a malformed connection
            // string.
            return builder.InitialCatalog;
        }

        protected override void PreShow()
        {
            // The base creates the pages first. The names and the filter are set on them
            // afterwards.
            base.PreShow();
            SelectSiteControl.ProductName = Resources.ProductName;
            DbControl.ProductName = Resources.ProductName;
            // Replaces any filter the base set. An application must pass both version checks and
            // the single-site check to be listed.
            SelectSiteControl.ShouldListApplication = (app) =>
                WebServerTreeView.MatchAssembly(Path.Combine(app.PhysicalPath, @"bin\LormeVexServer.Community.dll"), CommunityVersions.StartVersion, CommunityVersions.EndVersion)
                && WebServerTreeView.MatchAssembly(Path.Combine(app.PhysicalPath, @"bin\LormeVexServer.dll"), CmsVersions.StartVersion, CmsVersions.EndVersion)
                && SupportedAppSiteConfiguration(app);
        }

        private bool SupportedAppSiteConfiguration(WebApplication app)
        {
            XmlNode cmsSites = app.Configuration.SelectSingleNode("configuration/lormeVexServerCommon/sites");
            XmlNode communitySites = app.Configuration.SelectSingleNode("configuration/lormeVexServerCommunity/sites");
            // A missing sites section counts as supported. For example, two child elements under
            // lormeVexServerCommunity/sites make this return false.
            return (cmsSites == null || cmsSites.ChildNodes.Count <= 1) && (communitySites == null || communitySites.ChildNodes.Count <= 1);
        }

        protected override void PostShow()
        {
            base.PostShow();
            
            WebApplication app = SelectSiteControl.SelectedApplication;
            // With no data path, the value base.PostShow left in Site.ExternalFilesPath is kept.
            if (!string.IsNullOrEmpty(app.AppDataPath))
            {
                // The data path is rebased against the application's physical location before it
                // is stored as the external files path.
                Site.ExternalFilesPath = app.RebasePhysicalPath(app.AppDataPath);
            }
        }
    }
}
