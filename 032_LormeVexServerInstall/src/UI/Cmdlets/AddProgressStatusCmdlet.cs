/*
 * Two cmdlets pass pipeline input to the InstallationManager inherited from InstallationCmdlet.
 * One adds to the overall percent complete, and the other sets the activity and status text.
 * ProcessRecord runs once per input record, so each piped object with matching property names
 * causes one call.
 */
using System.Management.Automation;
using System.Windows.Forms;
using System.Configuration.Install;

using LormeVexServer.Install.Common.Cmdlets;

namespace LormeVexServer.Install.UI.Cmdlets
{
    /// <summary>
    /// Cmdlet to add progress percent to progress bar
    /// </summary>
    [Cmdlet(VerbsCommon.Add, "LormeVexProgressPercentComplete", SupportsShouldProcess = true)]
    public
    class AddProgressPercentCompleteCmdlet : InstallationCmdlet
    {
        [Parameter(ValueFromPipelineByPropertyName=true)]
        [ValidateNotNullOrEmpty]
        public
        int Percent { get; set; }

        protected override
        void ProcessRecord()
        {
            // Percent is an int, so if it is not bound it reaches this call as 0.
            this.InstallationManager.AddProgressPercentComplete(Percent);
        }
    }

    /// <summary>
    /// Cmdlet to set progress status
    /// </summary>
    [Cmdlet(VerbsCommon.Set, "LormeVexProgressStatus", SupportsShouldProcess = true)]
    public
    class SetProgressStatusCmdlet : InstallationCmdlet
    {
        [Parameter(ValueFromPipelineByPropertyName = true)]
        public
        string Activity { get; set; }

        [Parameter(ValueFromPipelineByPropertyName = true)]
        public
        string Status { get; set; }

        protected override
        void ProcessRecord()
        {
            // Activity or Status is null here if its parameter was not given.
            this.InstallationManager.UpdateProgressStatus(Activity, Status);
        }
    }
}
