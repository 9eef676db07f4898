using System.Management.Automation;


namespace LormeVexServer.Install.Common.Cmdlets
{
    [Cmdlet("Begin", "LormeVexBulkInstall", SupportsShouldProcess = false)]
    public class BeginBulkInstallCmdlet : InstallationCmdlet
    {
        protected override void ProcessRecord()
        {
            // This begins a group of installs that later commands add to, until
            // Commit-LormeVexBulkInstall is run.
            this.InstallationManager.BeginBulkInstall();
        }
    }

    [Cmdlet("Commit", "LormeVexBulkInstall", SupportsShouldProcess = false)]
    public class CommitBulkInstallCmdlet : InstallationCmdlet
    {
        protected override void ProcessRecord()
        {
            // This completes the group started by Begin-LormeVexBulkInstall.
            this.InstallationManager.CommitBulkInstall();
        }
    }
}
