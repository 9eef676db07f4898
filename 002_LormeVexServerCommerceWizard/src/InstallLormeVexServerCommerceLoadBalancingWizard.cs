using LormeVexServer.Install.UI.Controls;
using LormeVexServer.Install.UI.Wizards;

namespace LormeVexServer.Commerce.Wizard
{
    /// <summary>
    /// The settings of a Commerce installation shared by the servers of a load-balanced site; an
    /// InstallLormeVexServerCommerceWizard made from it installs one server with them.
    /// </summary>
    public class InstallLormeVexServerCommerceLoadBalancingWizard : CommerceWizardBase
    {
        public InstallLormeVexServerCommerceLoadBalancingWizard(string scriptPath)
            : base(scriptPath)
        {
        }

        public SqlServerWizardHelper Database { get; set; }

        public WebSiteWizardHelper Site { get; set; }

        public SqlServerWizardHelper<CommerceSqlServerControl> CommerceDatabase { get; set; }

        public WebSiteWizardHelper<CreateWebSiteControl> CommerceManagerSite { get; set; }

        public string LicenseFilePath { get; set; }
    }
}
