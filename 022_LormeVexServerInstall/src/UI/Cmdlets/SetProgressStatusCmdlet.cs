using LormeVexServer.Install.Common.Cmdlets;
using System.Management.Automation;
using LormeVexServer.Install.Common;

namespace LormeVexServer.Install.UI.Cmdlets
{
	/// <summary>
	/// Sets the progress status within the UI of the application
	/// </summary>
	[Cmdlet(VerbsCommon.Set, "LormeVexProgressStatus", SupportsShouldProcess = true)]
	public class SetProgressStatusCmdlet : Common.Cmdlets.InstallationCmdlet
	{

		/// <summary>
		/// Gets the name of the parent operation whose progress is being reported.
		/// </summary>
        [Parameter(ValueFromPipelineByPropertyName = true, HelpMessage="The name of the activity the progress is for")]
		public string Activity
		{
			get;
			set;
		}

		/// <summary>
		/// Gets the description of the current operation.
		/// </summary>
        [Parameter(ValueFromPipelineByPropertyName = true, HelpMessage="The current status of the activity")]
		public string Status
		{
			get;
			set;
		}

		/// <summary>
		/// Indicates if the progress should be updated as soon as the operation is called rather than waiting for a percentage change.
		/// </summary>
        [Parameter(ValueFromPipelineByPropertyName = true, HelpMessage="True if the progress should be written to the UI immediately")]
		[ValidateNotNullOrEmpty]
		public SwitchParameter Immediate
		{
			get;
			set;
		}

		#region Cmdlet overrides

		protected override void ProcessRecord()
		{
            // Without the switch, the update waits until the percentage changes.
            InstallationManager.UpdateProgressStatus(Activity, Status, Immediate ? WriteMode.Immediate : WriteMode.OnPercentageChange);
		}

		#endregion Cmdlet overrides
	}
}
