/*
 * Removes a database user through SqlServerInstallationManager.RemoveDatabaseUser. It first asks
 * ShouldProcess, with the user name as the target and "Remove database user" as the action text.
 * An omitted port (0) is sent as null. -RemoveLogin and -IgnoreMissingDatabaseUser are converted
 * to booleans and passed to the manager, which decides whether to also drop the login and how to
 * treat a missing user. If ShouldProcess declines, nothing is created or executed.
 */
using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;
using LormeVexServer.Install.SqlServer.Installers;

namespace LormeVexServer.Install.SqlServer.Cmdlets
{
    [Cmdlet(VerbsCommon.Remove, "LormeVexSqlSvrUser", SupportsShouldProcess = true)]
    public class RemoveDatabaseUserCmdlet : InstallationCmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true), ValidateNotNullOrEmpty]
        public string SqlServerName { get; set; }

        [Parameter(ValueFromPipelineByPropertyName = true, HelpMessage = "SQL Server Port")]
        public int SqlServerPort { get; set; }

        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true), ValidateNotNullOrEmpty]
        public string DatabaseName { get; set; }

        [Parameter(ValueFromPipelineByPropertyName = true)]
        public string LoginName { get; set; }

        [Parameter(ValueFromPipelineByPropertyName = true)]
        public string LoginPassword { get; set; }

        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true), ValidateNotNullOrEmpty]
        public string UserName { get; set; }

        /// <summary>
        /// An absent switch converts to false, so by default only the user is passed for removal
        /// and the login is not.
        /// </summary>
        [Parameter(ValueFromPipelineByPropertyName = true)]
        public SwitchParameter RemoveLogin { get; set; }

        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true), ValidateNotNullOrEmpty]
        public SwitchParameter IgnoreMissingDatabaseUser { get; set; }

        protected override void ProcessRecord()
        {
            int? serverPort = null;
            if (SqlServerPort != 0)
            {
                serverPort = SqlServerPort;
            }

            // Under -WhatIf, or when -Confirm is refused, ShouldProcess returns false and the
            // method exits before any connection work.
            if (!ShouldProcess(this.UserName, "Remove database user"))
            {
                return;
            }

            SqlServerInstallationManager instMgr = new SqlServerInstallationManager(this.InstallationManager);
            instMgr.RemoveDatabaseUser(this.SqlServerName, serverPort, this.DatabaseName, this.LoginName, this.LoginPassword, this.UserName, this.RemoveLogin.ToBool(), this.IgnoreMissingDatabaseUser.ToBool());
        }
    }
}
