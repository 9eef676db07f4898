/*
 * Keeps the site values chosen in SelectSiteWizard, each in a versioned string value, and
 * publishes them as summary items under site settings. The wizard fills SiteName,
 * LormeVexServerVersion and SitePath from the selected application when it reads its site page.
 * SelectedActions is a plain list shown under module settings.
 */
using System.Windows.Forms;
using System.Collections.Generic;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.UI;
using LormeVexServer.Install.MetaData;
using LormeVexServer.Search.Install.Properties;

namespace LormeVexServer.Search.Install.Wizards
{
    [WizardSummary(ResourcesClass = typeof(LormeVexServer.Search.Install.Properties.Resources), TitleResourceId = "SiteSettings")]
    public class SelectSiteWizardHelper
    {
        private WizardBase _wizard;
        /// <summary>
        /// Each property reads and writes the Value of its own versioned holder, so SiteName,
        /// version and path are kept separately.
        /// </summary>
        private VersionedReferenceTypeValue<string> _selectedSite = new VersionedReferenceTypeValue<string>();
        private VersionedReferenceTypeValue<string> _selectedSiteLormeVexServerVersion = new VersionedReferenceTypeValue<string>();
        private VersionedReferenceTypeValue<string> _selectedSitePath = new VersionedReferenceTypeValue<string>();

        public SelectSiteWizardHelper(WizardBase wizard)
        {
            _wizard = wizard;
        }

        [WizardSummaryItem(DescriptionResourceId = "SelectedSiteName", CategoryResourceId = "SiteSettings"),]
        public string SiteName
        {
            get { return _selectedSite.Value; }
            set { _selectedSite.Value = value; }
        }

        /// <summary>
        /// Holds the LormeVexServer.dll version as text, filled in when the wizard reads the site page.
        /// </summary>
        [WizardSummaryItem(DescriptionResourceId = "SelectedSiteNameVersion", CategoryResourceId = "SiteSettings"),]
        public string LormeVexServerVersion
        {
            get { return _selectedSiteLormeVexServerVersion.Value; }
            set { _selectedSiteLormeVexServerVersion.Value = value; }
        }

        [WizardSummaryItem(DescriptionResourceId = "SelectedSitePath", CategoryResourceId = "SiteSettings"),]
        public string SitePath
        {
            get { return _selectedSitePath.Value; }
            set { _selectedSitePath.Value = value; }
        }

        [WizardSummaryItem(DescriptionResourceId = "SelectedModules", CategoryResourceId = "ModuleSettings")]
        public IList<InstallationAction> SelectedActions {get; set;}
    }
}
