using System;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.Common.Cmdlets;
using LormeVexServer.Install.Properties;

namespace LormeVexServer.Install.UI.Cmdlets
{
    /// <summary>
    /// Adds to the percent complete and Writes progress through the LormeVexServer Installation Manager's Write Progress method.
    /// </summary>
    /// <example>
    /// 1. The following example adds to the Percent Complete and writes progress through LormeVexServer's write progress instead of PowerShell's.
    ///     <code>PS C:\> Add-LormeVexProgressPercentComplete -Percent 40</code>
    /// </example>

    [CmdletAttribute(VerbsCommon.Add, "LormeVexProgressPercentComplete", SupportsShouldProcess = true)]
    public class AddProgressPercentCompleteCmdlet : InstallationCmdlet
    {
        /// <summary>
        /// <para>
        /// Specifies the parameter that takes the specified value and adds it to the
        /// Percent Complete.
        /// </para>
        /// </summary>
        [ValidateNotNullOrEmpty]
        [Parameter(ValueFromPipelineByPropertyName = true, HelpMessage = "The amount to add to the percent complete")]
        public int Percent { get; set; }

        /// <summary>
        /// <para>
        /// Specifies the parameter that takes the Percent complete and writes progress immediately
        /// </para>
        /// </summary>
        [Parameter(ValueFromPipelineByPropertyName = true, HelpMessage = "True if the progress should be written to the UI immediately")]
        [ValidateNotNullOrEmpty]
        public SwitchParameter Immediate { get; set; }

        /// <summary>
        /// Without -Immediate the amount is queued rather than written at once.
        /// </summary>
        protected override void ProcessRecord()
        {
            InstallationManager.AddProgressPercentComplete(Percent, Immediate ? WriteMode.Immediate : WriteMode.Queue);
        }

    }

}
