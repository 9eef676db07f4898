using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;

namespace LormeVexServer.Install.SqlServer.Cmdlets
{
    /// <summary>
    /// Creates a new database.
    /// </summary>
    [Cmdlet(VerbsCommon.New,"LormeVexSqlSvrDB", SupportsShouldProcess=true)]
    public class NewDatabaseCmdlet : InstallationCmdlet
    {
        /// <summary>
        /// The name of the Sql Server that should hold the new database.
        /// </summary>
        [ValidateNotNullOrEmpty]
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName=true, HelpMessage="SQL Server Name")]
        public string SqlServerName{ get; set; }
        /// <summary>
        /// The name of the database to create.
        /// </summary>
        [ValidateNotNullOrEmpty]
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Database Name")]
        public string DatabaseName { get; set; }
        /// <summary>
        /// A SQL Server user that has permission to create the database. If null or empty string is supplied then integrated security will be used.
        /// </summary>
        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "SQL Server Login Name to use when creating the database. If not provided then integrated security is used.")]
        public string LoginName { get; set; }
        /// <summary>
        /// The password to use when creating the database.
        /// </summary>
        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "SQL Server Login Password to use when creating the database")]
        public string LoginPassword { get; set; }
        /// <summary>
        /// The path of the LormeVexServer Setup SQL Script
        /// </summary>
        [Parameter(Mandatory=true, ValueFromPipelineByPropertyName = true, HelpMessage = "LormeVexServer Setup SQL Script File Path")]
        [ValidateNotNullOrEmpty]
        public string LormeVexScriptPath { get; set; }
        /// <summary>
        /// The amount of progress percent that should be reported when creating the database
        /// </summary>
        [Parameter(ValueFromPipelineByPropertyName = true, HelpMessage = "The amount of progress percent that should be reported when creating the database")]
        public int ProgressPercent=0;

        /// <summary>
        /// All of the work, including the progress split, is done by the SQL Server installation
        /// manager.
        /// </summary>
        protected override void ProcessRecord()
        {
            SqlServerInstallationManager m = new SqlServerInstallationManager(this.InstallationManager);
            // A ProgressPercent of zero or less reports no progress steps. A positive value is
            // split into fifths across the five install steps.
            m.CreateDatabase(this.SqlServerName, this.DatabaseName, this.LoginName, this.LoginPassword, this.LormeVexScriptPath, this.ProgressPercent);
        }
    }
}
