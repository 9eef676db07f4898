/*
 * Adapts the shared upgrade wizard for Search by supplying a single site page and no database
 * connection. The site page lists only applications whose indexing service assembly has a version
 * inside SearchVersions. When the user leaves that page with an application chosen, the wizard
 * looks up the application's pool; if the pool runs runtime v2.0 and the site also carries
 * LormeVexServer.dll or LormeVexServer.Community.dll in the legacy range, the step is flagged with
 * an error and a warning names each such product. PostShow then initializes the web site helper.
 */
using System;
using LormeVexServer.Install.UI;
using LormeVexServer.Install.UI.Controls;
using LormeVexServer.Install.WebServer;
using System.Windows.Forms;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Data.SqlClient;
using System.IO;
using LormeVexServer.Install.Common;
using LormeVexServer.Search.Install.Properties;

namespace LormeVexServer.Search.Install.Wizards
{
    /// <summary>
    /// Provides useful functionality to upgrade packages.
    /// </summary>
    public class UpgradeSiteWizard : LormeVexServer.Install.UI.Wizards.UpgradeSiteWizard
    {
        /// <summary>
        /// Retrieves or sets the valid Search versions for the selected site.
        /// </summary>
        public VersionRange SearchVersions { get; set; }

        /// <summary>
        /// Initialize the upgrade wizard instance.
        /// </summary>
        public UpgradeSiteWizard()
            : base()
        {
            Title = Resources.UpgradeSearchSiteWizardTitle;

            // These bounds are read by the listing filter each time it runs, so a later change to
            // SearchVersions changes which sites appear.
            SearchVersions = new VersionRange("1.0.517.262", "7.0.65536.65536");

            SetBannerImage(Resources.wizardTitleBar);

            // Hooked once here so the legacy check runs on each step validation for the wizard's
            // whole lifetime.
            ValidatingStep += new EventHandler<StepValidationEventArgs>(UpgradeSiteWizard_ValidatingStep);
        }

        /// <summary>
        /// Gets the selected application for the upgrade.
        /// </summary>
        /// <remarks>
        /// Returns <c>SelectSiteControl.SelectedApplication</c>.
        /// </remarks>
        public override WebApplication SelectedApplication
        {
            get
            {
                return SelectSiteControl.SelectedApplication;
            }
        }

        public override SqlConnectionStringBuilder DatabaseConnection
        {
            get
            {
                // Search upgrades take no database connection, so this always returns null.
                return null;
            }
        }

        /// <summary>
        /// Adds the site selection page to the wizard.
        /// </summary>
        protected override void PreShow()
        {
            // The page is stored in the inherited SelectSiteControl before anything else, because
            // SelectedApplication and the validation handler both read it.
            SelectSiteControl = new SelectSiteControl(this);
            Pages.Add(SelectSiteControl);

            SelectSiteControl.ProductName = Resources.ProductName;
            SelectSiteControl.ShouldListApplication = delegate(WebApplication app)
            {
                return WebServerTreeView.MatchAssembly(Path.Combine(app.PhysicalPath, @"bin\LormeVexServer.Search.IndexingService.dll"), SearchVersions.StartVersion, SearchVersions.EndVersion);
            };      
        }

        protected override void PostShow()
        {
            // Runs after the page closes, so the helper is built from the application chosen
            // there.
            InitializeWebSiteHelper();
        }

        void UpgradeSiteWizard_ValidatingStep(object sender, StepValidationEventArgs e)
        {
            // The check runs only when leaving the site page with an application selected; without
            // one, the site page itself asks for it.
            if (e.CurrentPage == SelectSiteControl && SelectSiteControl.SelectedApplication != null)
            {
                var appPools = LormeVexServer.Install.IIS7.WebApplicationPool.GetApplicationPools();
                // FirstOrDefault gives null when no pool has the application's pool name, and the
                // as-cast gives null for any other pool type; either way the test below fails and
                // no check runs.
                LormeVexServer.Install.IIS7.WebApplicationPool wap = appPools.Where(p => p.Name == SelectSiteControl.SelectedApplication.AppPoolName).FirstOrDefault() as LormeVexServer.Install.IIS7.WebApplicationPool;

                // Only pools on the v2.0 runtime are checked for legacy products.
                if (wap is LormeVexServer.Install.IIS7.WebApplicationPool && wap.RuntimeVersion == "v2.0")
                {
                    StringBuilder sb = new StringBuilder();
                    VersionRange legacyVersions = new VersionRange("1.0.0.0", "6.99999.99999.99999");
                    if (WebServerTreeView.MatchAssembly(Path.Combine(SelectSiteControl.SelectedApplication.PhysicalPath, @"bin\LormeVexServer.dll"), legacyVersions.StartVersion, legacyVersions.EndVersion))
                    {
                        // Both checks always run, so when both legacy assemblies are present the
                        // message lists both products, each on its own line.
                        e.Error = true;
                        sb.Append(Environment.NewLine);
                        sb.Append(Resources.CMSProduct);
                    }
                    if (WebServerTreeView.MatchAssembly(Path.Combine(SelectSiteControl.SelectedApplication.PhysicalPath, @"bin\LormeVexServer.Community.dll"), legacyVersions.StartVersion, legacyVersions.EndVersion))
                    {
                        e.Error = true;
                        sb.Append(Environment.NewLine);
                        sb.Append(Resources.CommunityProduct);
                    }

                    // The warning appears only when at least one legacy product was found, with
                    // the collected names inserted into the UpgradeProducts text.
                    if (e.Error)
                    {
                        MessageBox.Show(string.Format(CultureInfo.CurrentUICulture, Resources.UpgradeProducts, sb.ToString()), Resources.WarningCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
        }
    }
}
