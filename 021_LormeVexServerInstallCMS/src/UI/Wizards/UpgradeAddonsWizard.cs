/*
 * Restricts site selection to applications whose bin\LormeVexServer.dll falls in the version range
 * set by the constructor. The site page is labelled with the product name, and a summary page is
 * shown at the end. PreShow relies on the base class for the site page and only configures it.
 */
using System.Windows.Forms;
using System.IO;
using LormeVexServer.Install.WebServer;
using LormeVexServer.Install.UI;
using LormeVexServer.Install.UI.Controls;
using LormeVexServer.Install.UI.Wizards;
using System.Xml.XPath;
using LormeVexServer.Install.Common;

namespace LormeVexServer.Install.CMS.UI.Wizards
{
    /// <summary>
    /// Wizard for upgrading add-ons on a site whose LormeVexServer.dll falls in CMSVersions; the summary
    /// page shows the ready-to-upgrade title.
    /// </summary>
    [WizardSummary(ResourcesClass = typeof(LormeVexServer.Install.CMS.Properties.Resources),
                   TitleResourceId = "SummaryTitleReadyToUpgrade")]
    public class UpgradeAddonsWizard : SelectSiteWizard
    {
        public UpgradeAddonsWizard() : base()
        {
            this.Title = Properties.Resources.UpgradeAddOnsWizardTitle;
            this.CMSVersions = new VersionRange("7.5.0.0", "7.5.65535.65535");
            this.SetBannerImage(Properties.Resources.wizardTitleBar);
            this.ShowSummaryPage = true;
        }

        protected override void PreShow()
        {
            // Runs first because the lines below set properties on SelectSiteControl and need it
            // to exist already.
            base.PreShow();
            this.SelectSiteControl.ProductName = Properties.Resources.ProductName;
            this.SelectSiteControl.ShouldListApplication =
                delegate(WebApplication app)
                {
                    // An application without bin\LormeVexServer.dll in the matching range is not
                    // offered.
                    return WebServerTreeView.MatchAssembly(Path.Combine(app.PhysicalPath, @"bin\LormeVexServer.dll"),
                                                      this.CMSVersions.StartVersion, this.CMSVersions.EndVersion);
                };
        }

        /// <summary>
        /// The filter reads this each time it tests an application, so a range assigned after
        /// construction but before the site page lists sites still takes effect.
        /// </summary>
        public VersionRange CMSVersions { get; set; }

        private System.Resources.ResourceManager _resources;

        /// <summary>
        /// Created on first access from the CMS resources type and cached for later calls.
        /// </summary>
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
    }

}
