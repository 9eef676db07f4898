using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;

namespace LormeVexServer.Install.CMS.Common.Cmdlets
{
    /// <summary>
    /// Gets the path of a CMS version for a specified version
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "LormeVexCMSVersionPath", SupportsShouldProcess = true)]
    public class GetCMSVersionPathCmdlet : InstallationCmdlet
    {
        /// <summary>
        /// Writes the installation path of the product version that matches this assembly's
        /// version.
        /// </summary>
        protected override void ProcessRecord()
        {
            WriteObject(Runtime.Path);
        }
    }
}
