/*
 * Runs a SQL script file against a database through
 * SqlServerInstallationManager.ExecuteDatabaseScript. Connection details, script path, two
 * switches and an optional parameter dictionary come from the command line or the pipeline. The
 * port follows the same rule as the other SQL cmdlets: 0 (omitted) is sent as null. Switches are
 * converted to plain booleans with ToBool before the call.
 */
using System.Collections;
using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;
using LormeVexServer.Install.SqlServer.Installers;

namespace LormeVexServer.Install.SqlServer.Cmdlets
{
    [Cmdlet("Execute", "LormeVexSqlSvrScript", SupportsShouldProcess = true)]
    public class ExecuteSqlScriptCmdlet : InstallationCmdlet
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
        public string ScriptPath { get; set; }

        /// <summary>
        /// SqlScriptInstaller turns this into its UseTransaction flag by negation. When the switch
        /// is absent, the script's command is created with a transaction.
        /// </summary>
        [Parameter(ValueFromPipelineByPropertyName = true)]
        public SwitchParameter AvoidDbTransaction { get; set; }

        [Parameter(ValueFromPipelineByPropertyName = true)]
        public SwitchParameter LormeVexServerScript { get; set; }

        /// <summary>
        /// In SqlScriptInstaller, an entry whose value is a SqlParameter is added as-is. Any other
        /// entry becomes a SqlParameter named by the key cast to string.
        /// </summary>
        [Parameter(ValueFromPipelineByPropertyName = true)]
        public IDictionary ScriptParameters { get; set; }

        protected override void ProcessRecord()
        {
            // For example, an omitted port (0) becomes null, and 1433 stays 1433.
            int? serverPort = null;
            if (SqlServerPort != 0)
            {
                serverPort = SqlServerPort;
            }

            SqlServerInstallationManager instMgr = new SqlServerInstallationManager(this.InstallationManager);
            // ToBool gives false for an absent switch. So without -AvoidDbTransaction the first
            // flag is false.
            instMgr.ExecuteDatabaseScript(this.SqlServerName, serverPort, this.DatabaseName, this.LoginName, this.LoginPassword, this.ScriptPath, this.AvoidDbTransaction.ToBool(), this.LormeVexServerScript.ToBool(), this.ScriptParameters);
        }
    }
}
