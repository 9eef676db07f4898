/*
 * Adapts the framework's upgrade wizard to mail sites. It lists only applications whose mail core
 * assembly falls in the 7.0 range and whose configuration holds at most one site entry under both
 * the common and mail sections. When the user leaves the site page, a warning appears for an
 * unsupported configuration and the database page is primed with the site's connection string.
 * After the wizard closes, PostShow records the site's external files path when one is set.
 */
using System.Data.SqlClient;
using System.Xml;
using LormeVexServer.Install;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.UI;
using LormeVexServer.Install.UI.Controls;
using LormeVexServer.Install.WebServer;
using System;
using System.IO;
using System.Windows.Forms;
using LormeVexServer.Mail.Install.Properties;

namespace LormeVexServer.Mail.Install.Wizards
{
    /// <summary>
    /// Upgrade a Mail web application during an install operation
    /// </summary>
	public class UpgradeSiteWizard : LormeVexServer.Install.UI.Wizards.UpgradeSiteWizard
    {
        /// <summary>
        /// Creates a new instance of UpgradeSiteWizard.
        /// </summary>
		public UpgradeSiteWizard() : base()
		{
			Title = Resources.UpgradeMailSiteWizardTitle;
            // Accepts any 7.0.x.x mail core assembly, up to the stated upper bound.
            MailVersions = new VersionRange("7.0.0.0", "7.0.65536.65536");
			SetBannerImage(Resources.wizardTitleBar);
		}

		protected override void PreShow()
		{
			base.PreShow();
		    // Assigned after base.PreShow, so these values and the list filter below are the last
		    // ones written before the pages show.
		    SelectSiteControl.ProductName = Resources.ProductName;
		    DbControl.ProductName = Resources.ProductName;
		    
            SelectSiteControl.ShouldListApplication = delegate(WebApplication app)
            {
                // A site is listed only when both tests pass: a mail core in range and a supported
                // site configuration.
                return WebServerTreeView.MatchAssembly(Path.Combine(app.PhysicalPath, @"bin\LormeVexServer.Mail.Core.dll"), MailVersions.StartVersion, MailVersions.EndVersion)
                    && SupportedAppSiteConfiguration(app);
            };
		}

        /// <summary>
        /// Returns true when each sites node is missing or has at most one child node. ChildNodes
        /// counts every child node, comments included. For example, two site elements under
        /// lormeVexServerMail/sites return false.
        /// </summary>
        private bool SupportedAppSiteConfiguration(WebApplication app)
        {
            XmlNode commonFrameworkSitesElement = app.Configuration.SelectSingleNode("configuration/lormeVexServerCommon/sites");
            XmlNode mailFrameworkSitesElement = app.Configuration.SelectSingleNode("configuration/lormeVexServerMail/sites");
            return 
                (commonFrameworkSitesElement == null || commonFrameworkSitesElement.ChildNodes.Count <= 1) && 
                (mailFrameworkSitesElement == null || mailFrameworkSitesElement.ChildNodes.Count <= 1);
        }

        protected override void PostShow()
        {
            base.PostShow();
            if (!string.IsNullOrEmpty(SelectSiteControl.SelectedApplication.AppDataPath))
            {
                Site.ExternalFilesPath = SelectSiteControl.SelectedApplication.RebasePhysicalPath(SelectSiteControl.SelectedApplication.AppDataPath);
            }
        }

        public override void OnStepChanging(UserControl currentStep, int currentStepIndex, UserControl nextStep, int nextStepIndex, ref bool skipNextStep)
        {
            base.OnStepChanging(currentStep, currentStepIndex, nextStep, nextStepIndex, ref skipNextStep);
            if (currentStep == SelectSiteControl)
            {
                // The warning does not cancel the move, so the user can still go on with an
                // unsupported site.
                if (!SupportedAppSiteConfiguration(SelectSiteControl.SelectedApplication))
                {
                    MessageBox.Show(Properties.Resources.MultipleSitesInConfigurationWarning, Properties.Resources.MultipleSitesInConfigurationWarningTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                // Uses the selected site's connection string each time the site page is left.
                DbControl.SetCollectInstallerAuthenticationOnlyMode(SelectSiteControl.SelectedApplication.SiteDbConnectionString);
            }
        }

        private string GetDatabaseName(string connectionString)
        {
            // Reads the catalog from a parsed connection string. A malformed string makes the
            // builder throw ArgumentException.
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connectionString);
            return builder.InitialCatalog;
        }

        public VersionRange MailVersions
        { get; set; }
    }
}
