/*
 * Drops a database through SqlServerInstallationManager.RemoveDatabase, after asking ShouldProcess
 * with the database name as the target. The port is normalised first, with 0 becoming null. If
 * ShouldProcess declines, no manager is created and nothing runs. -IgnoreMissingDatabase is passed
 * through as a boolean so the manager can decide how to treat a database that does not exist.
 */
using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;
using LormeVexServer.Install.SqlServer.Installers;

namespace LormeVexServer.Install.SqlServer.Cmdlets
{
    [Cmdlet(VerbsCommon.Remove, "LormeVexSqlSvrDB", SupportsShouldProcess = true)]
    public class RemoveDatabaseCmdlet : InstallationCmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true), ValidateNotNullOrEmpty]
        public string SqlServerName { get; set; }

        [Parameter(ValueFromPipelineByPropertyName = true, HelpMessage = "SQL Server Port")]
        public int SqlServerPort { get; set; }

        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true), ValidateNotNullOrEmpty]
        public string DatabaseName { get; set; }

        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true)]
        public string LoginName { get; set; }

        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true)]
        public string LoginPassword { get; set; }

        /// <summary>
        /// A switch that is not supplied converts to false through ToBool.
        /// </summary>
        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true), ValidateNotNullOrEmpty]
        public SwitchParameter IgnoreMissingDatabase { get; set; }

        protected override void ProcessRecord()
        {
            int? serverPort = null;
            if (SqlServerPort != 0)
            {
                serverPort = SqlServerPort;
            }

            // SupportsShouldProcess makes -WhatIf and -Confirm available. Returning here, before
            // the manager is created, ensures a declined or what-if run touches nothing on the
            // server.
            if (!ShouldProcess(this.DatabaseName))
            {
                return;
            }

            SqlServerInstallationManager instMgr = new SqlServerInstallationManager(this.InstallationManager);
            instMgr.RemoveDatabase(this.SqlServerName, serverPort, this.DatabaseName, this.LoginName, this.LoginPassword, this.IgnoreMissingDatabase.ToBool());
        }
    }
}
