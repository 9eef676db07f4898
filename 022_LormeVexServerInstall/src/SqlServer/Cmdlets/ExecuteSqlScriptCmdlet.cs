/*
 * PowerShell cmdlet Execute-LormeVexSqlSvrScript that takes a server, a database, an optional
 * connection login, a script file path and two switches, and passes them to
 * SqlServerInstallationManager.ExecuteDatabaseScript once per pipeline record. Its connection
 * parameters have the same names as those of Add-LormeVexSqlSvrUser and also bind by property
 * name, so one pipeline object can supply both cmdlets.
 */
namespace LormeVexServer.Install.SqlServer.Cmdlets
{
    using System;
    using System.Management.Automation;
    using LormeVexServer.Install.Common.Cmdlets;

    /// <summary>
    /// The verb is a plain string, not a VerbsCommon constant. SupportsShouldProcess adds the
    /// -WhatIf and -Confirm parameters.
    /// </summary>
    [Cmdlet("Execute", "LormeVexSqlSvrScript", SupportsShouldProcess=true)]
    public class ExecuteSqlScriptCmdlet : InstallationCmdlet
    {
        #region Parameters

        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "SQL Server Name")]
        [ValidateNotNullOrEmpty]
        public String SqlServerName
        {
            get;
            set;
        }

        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Database Name")]
        [ValidateNotNullOrEmpty]
        public String DatabaseName
        {
            get;
            set;
        }

        [Parameter(ValueFromPipelineByPropertyName = true, HelpMessage = "SQL Server Login Name to use when executing the script. If not provided then integrated security is used.")]    
        public String LoginName
        {
            get;
            set;
        }

        [Parameter(ValueFromPipelineByPropertyName = true, HelpMessage = "SQL Server Login Password to use when executing the script")]    
        public String LoginPassword
        {
            get;
            set;
        }

        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "SQL Script File Path")]
        [ValidateNotNullOrEmpty]
        public String ScriptPath
        {
            get;
            set;
        }

        /// <summary>
        /// A SwitchParameter is true when present and false when absent; ToBool in ProcessRecord
        /// turns it into the Boolean the manager takes.
        /// </summary>
        [Parameter(ValueFromPipelineByPropertyName = true, HelpMessage = "If true the script is not run under a database transaction and therefore cannot be rolled back in a bulk installation")]    
        public SwitchParameter AvoidDbTransaction
        {
            get;
            set;
        }

        /// <summary>
        /// Passed on the same way; the help text says to set it only for files that carry the
        /// LormeVexServer heading.
        /// </summary>
        [Parameter(ValueFromPipelineByPropertyName = true, HelpMessage = "The script file has the special LormeVexServer heading which will be analysed before the script is executed")]    
        public SwitchParameter LormeVexServerScript
        {
            get;
            set;
        }

        #endregion

        #region Overrides

        protected override void ProcessRecord()
        {
            // The InstallationManager comes from the InstallationCmdlet base class, and the
            // wrapper is rebuilt for every record.
            SqlServerInstallationManager manager = new SqlServerInstallationManager(InstallationManager);
            manager.ExecuteDatabaseScript(this.SqlServerName, this.DatabaseName, this.LoginName, this.LoginPassword, this.ScriptPath, this.AvoidDbTransaction.ToBool(), this.LormeVexServerScript.ToBool());
        }
        #endregion
    }
}
