using System.Management.Automation;

namespace LormeVexServer.Install.Common.Cmdlets
{
    /// <summary>
    /// Cmdlet to return the file path for the assembly containing the currently installed version in the GAC
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "LormeVexVersionPath", SupportsShouldProcess = true)]
    public class GetVersionPathCmdlet : InstallationCmdlet
    {
        protected override void ProcessRecord()
        {
            // Writes Runtime.Path to the pipeline as a single object.
            base.WriteObject(Runtime.Path);
        }
    }
}
