using System.Management.Automation;

namespace LormeVexServer.Install.Common.Cmdlets
{
    /// <summary>
    /// Cmdlet to return the version currently installed in the GAC
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "LormeVexVersion", SupportsShouldProcess = true)]
    public class GetVersionCmdlet : InstallationCmdlet
    {

        protected override void ProcessRecord()
        {
            // Writes Runtime.Version to the pipeline as a single object.
            base.WriteObject(Runtime.Version);
        }
    }
}
