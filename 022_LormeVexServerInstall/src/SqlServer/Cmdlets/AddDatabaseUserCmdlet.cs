/*
 * PowerShell cmdlet Add-LormeVexSqlSvrUser that takes a server and database, an optional login to
 * connect with, and the name and password of the user to add. It hands them unchanged to
 * SqlServerInstallationManager.AddDatabaseUser once for each pipeline record.
 */
namespace LormeVexServer.Install.SqlServer.Cmdlets
{
    using System;
    using System.Management.Automation;
    using LormeVexServer.Install.Common.Cmdlets;

    /// <summary>
    /// SupportsShouldProcess gives the cmdlet the common -WhatIf and -Confirm parameters.
    /// </summary>
    [Cmdlet(VerbsCommon.Add, "LormeVexSqlSvrUser", SupportsShouldProcess = true)]
    public class AddDatabaseUserCmdlet : InstallationCmdlet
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

        /// <summary>
        /// Optional; when it is not bound it stays null and is passed on as null, and the help text
        /// says integrated security is then used.
        /// </summary>
        [Parameter(ValueFromPipelineByPropertyName = true, HelpMessage = "SQL Server Login Name to use when creating the user. If not provided then integrated security is used.")]    
        public String LoginName
        {
            get;
            set;
        }

        [Parameter(ValueFromPipelineByPropertyName = true, HelpMessage = "SQL Server Login Password to use when creating the user")]    
        public String LoginPassword
        {
            get;
            set;
        }

        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The new user name to create in the database. A login will be created if one with the same name doesn't already exist")]
        [ValidateNotNullOrEmpty]
        public String UserName
        {
            get;
            set;
        }

        /// <summary>
        /// Optional and not validated, so it can reach AddDatabaseUser as null or empty.
        /// </summary>
        [Parameter(ValueFromPipelineByPropertyName = true, HelpMessage = "Password for new username. This is only required when creating a login")]    
        public String UserPassword
        {
            get;
            set;
        }
        #endregion

        #region Overrides

        protected override void ProcessRecord()
        {
            // A new SqlServerInstallationManager is built for every record, each around the
            // InstallationManager inherited from InstallationCmdlet.
            SqlServerInstallationManager manager = new SqlServerInstallationManager(InstallationManager);
            manager.AddDatabaseUser(this.SqlServerName, this.DatabaseName, this.LoginName, this.LoginPassword, this.UserName, this.UserPassword);
        }
        #endregion
    }
}
