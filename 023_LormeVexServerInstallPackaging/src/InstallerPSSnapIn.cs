/*
 * Registers this assembly's cmdlets as a PowerShell snap-in. RunInstaller lets the .NET installer
 * tooling register it.
 */
using System.ComponentModel;
using System.Management.Automation;
using System.Reflection;

namespace LormeVexServer.Install.Packaging
{
    [RunInstaller(true)]
    public class InstallerPSSnapIn : PSSnapIn
    {
        public override string Name
        {
            // The assembly version is part of the name, so side-by-side builds register as
            // distinct snap-ins, e.g. "LormeVexServer.Install.Packaging.1.2.0.0".
            get { return "LormeVexServer.Install.Packaging." + Assembly.GetExecutingAssembly().GetName().Version; }
        }

        public override string Vendor
        {
            get { return "LormeVexServer"; }
        }

        /// <summary>
        /// Both resource properties join Name and a plain string with a comma, giving the
        /// base-name,resource-name shape PowerShell reads for snap-in resources.
        /// </summary>
        public override string VendorResource
        {
            get { return Name + "," + Vendor; }
        }

        public override string Description
        {
            get { return "PowerShell snap-in for managing LormeVexServer Add-Ons"; }
        }

        public override string DescriptionResource
        {
            get { return Name + "," + Description; }
        }
    }
}
