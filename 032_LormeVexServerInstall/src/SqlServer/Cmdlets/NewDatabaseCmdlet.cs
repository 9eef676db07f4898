/*
 * Creates a database through SqlServerInstallationManager.CreateDatabase. It passes connection
 * details, an optional script path, three switches converted to booleans, and a progress
 * percentage. An omitted port (0) is sent as null. LoginName and LoginPassword are optional.
 * Everything else the call does, including which schemas get installed, is decided by the manager
 * from the flags given here.
 */
using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;
using LormeVexServer.Install.SqlServer.Installers;

namespace LormeVexServer.Install.SqlServer.Cmdlets
{
    [Cmdlet(VerbsCommon.New, "LormeVexSqlSvrDB", SupportsShouldProcess = true)]
    public class NewDatabaseCmdlet : InstallationCmdlet
    {
        /// <summary>
        /// A public field rather than a property, with PowerShell binding it like the other
        /// parameters. When it is not supplied, 0 is passed to CreateDatabase.
        /// </summary>
        [Parameter(ValueFromPipelineByPropertyName = true)]
        public int ProgressPercent = 0;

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
        /// Optional, but if it is given, ValidateNotNullOrEmpty rejects an empty string. Omitting
        /// it passes null.
        /// </summary>
        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true), ValidateNotNullOrEmpty]
        public string LormeVexScriptPath { get; set; }

        [Parameter(ValueFromPipelineByPropertyName = true)]
        public SwitchParameter LormeVexServerScript { get; set; }

        [Parameter(ValueFromPipelineByPropertyName = true)]
        public SwitchParameter InstallAspNetSchema { get; set; }

        [Parameter(ValueFromPipelineByPropertyName = true)]
        public SwitchParameter InstallWFSchema { get; set; }

        protected override void ProcessRecord()
        {
            // For example, omitting -SqlServerPort yields 0 and sends null, and 1433 is sent as
            // 1433.
            int? serverPort = null;
            if (SqlServerPort != 0)
            {
                serverPort = SqlServerPort;
            }

            SqlServerInstallationManager instMgr = new SqlServerInstallationManager(this.InstallationManager);
            instMgr.CreateDatabase(this.SqlServerName, serverPort, this.DatabaseName, this.LoginName, this.LoginPassword, this.LormeVexScriptPath, this.LormeVexServerScript.ToBool(), this.InstallAspNetSchema.ToBool(), this.InstallWFSchema.ToBool(), this.ProgressPercent);
        }
    }
}
