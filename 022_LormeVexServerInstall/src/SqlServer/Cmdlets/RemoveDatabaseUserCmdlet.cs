/*
 * Implements Remove-LormeVexSqlSvrUser, which passes its server, database, credentials, user name
 * and two switches to SqlServerInstallationManager.RemoveDatabaseUser after a ShouldProcess check.
 */
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;
using LormeVexServer.Install.Common;

namespace LormeVexServer.Install.SqlServer.Cmdlets
{
	[Cmdlet(VerbsCommon.Remove, "LormeVexSqlSvrUser", SupportsShouldProcess = true)]
	public class RemoveDatabaseUserCmdlet : Common.Cmdlets.InstallationCmdlet
	{
		[Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "SQL Server Name")]
		[ValidateNotNullOrEmpty]
		public string SqlServerName { get; set; }

		[Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Database Name")]
		[ValidateNotNullOrEmpty]
		public string DatabaseName { get; set; }

		/// <summary>
		/// Optional; it stays null when omitted and is passed on as it is, together with
		/// LoginPassword.
		/// </summary>
		[Parameter(ValueFromPipelineByPropertyName = true, HelpMessage="SQL Server Login Name to use when removing the user. If not provided then integrated security is used.")]
		public string LoginName { get; set; }

		[Parameter(ValueFromPipelineByPropertyName = true, HelpMessage = "SQL Server Login Password to use when removing the user")]
		public string LoginPassword { get; set; }

		[Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The user name to remove from the database")]
		[ValidateNotNullOrEmpty]
		public string UserName { get; set; }

		/// <summary>
		/// Converted with ToBool below, so an omitted switch is passed as false.
		/// </summary>
		[Parameter(ValueFromPipelineByPropertyName=true, HelpMessage="Remove the SQL Server Login for the user")]
		public SwitchParameter RemoveLogin { get; set; }

		[Parameter(Mandatory=false, ValueFromPipelineByPropertyName=true, HelpMessage="Do not generate an error if the database user does not exist")]
		[ValidateNotNullOrEmpty]
		public SwitchParameter IgnoreMissingDatabaseUser { get; set; }

		protected override void ProcessRecord()
		{
			// The prompt names the user, not the database, and uses the action text "Remove
			// database user"; with -WhatIf, processing stops here.
			if (!ShouldProcess(this.UserName, "Remove database user"))
			{
				return;
			}

			// The cast needs the inherited InstallationManager to be the concrete
			// InstallationManager type, or it throws.
			SqlServerInstallationManager sqlMgr = new SqlServerInstallationManager((InstallationManager)this.InstallationManager);
			// Both switches become plain booleans, and each is false when omitted.
			sqlMgr.RemoveDatabaseUser(SqlServerName, DatabaseName, LoginName, LoginPassword, UserName, RemoveLogin.ToBool(), IgnoreMissingDatabaseUser.ToBool());
		}
	}
}
