/*
 * Implements Remove-LormeVexSqlSvrDB, a PowerShell cmdlet that passes its parameters to
 * SqlServerInstallationManager.RemoveDatabase once the target is confirmed.
 */
using System.Collections.Generic;
using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;
using LormeVexServer.Install.Common;

namespace LormeVexServer.Install.SqlServer.Cmdlets
{
	/// <summary>
	/// SupportsShouldProcess enables -WhatIf and -Confirm, which take effect through the
	/// ShouldProcess check in ProcessRecord.
	/// </summary>
	[Cmdlet(VerbsCommon.Remove, "LormeVexSqlSvrDB", SupportsShouldProcess = true)]
	public class RemoveDatabaseCmdlet : Common.Cmdlets.InstallationCmdlet
	{
		[ValidateNotNullOrEmpty]
		[Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "SQL Server Name")]
		public string SqlServerName
		{
			get;
			set;
		}

		[ValidateNotNullOrEmpty]
		[Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Database Name")]
		public string DatabaseName
		{
			get;
			set;
		}

		[Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "SQL Server Login Name to use when removing the database. If not provided then integrated security is used.")]
		public string LoginName
		{
			get;
			set;
		}

		[Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "SQL Server Login Password to use when removing the database")]
		public string LoginPassword
		{
			get;
			set;
		}

		/// <summary>
		/// When the switch is omitted, ToBool below turns it into false.
		/// </summary>
		[Parameter(Mandatory=false, ValueFromPipelineByPropertyName=true, HelpMessage="Do not generate an error if the database does not exist")]
		[ValidateNotNullOrEmpty]
		public SwitchParameter IgnoreMissingDatabase
		{
			get;
			set;
		}

		protected override void ProcessRecord()
		{
			// With -WhatIf, or when a -Confirm prompt is declined, the database name is only
			// reported and nothing is removed.
			if (!ShouldProcess(this.DatabaseName))
			{
				return;
			}

			// The cast needs the inherited InstallationManager to be the concrete
			// InstallationManager type; any other type raises InvalidCastException.
			SqlServerInstallationManager sqlMgr = new SqlServerInstallationManager((InstallationManager)this.InstallationManager);
            // LoginName and LoginPassword are passed through unchanged, and they are null when
            // omitted.
            sqlMgr.RemoveDatabase(SqlServerName, DatabaseName, LoginName, LoginPassword, IgnoreMissingDatabase.ToBool());
		}
	}
}
