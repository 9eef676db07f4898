/*
 * Add-LormeVexSqlSvrKnownSchema cmdlet. It installs the WF schema, the ASP.NET schema, or both on
 * the named database through SqlServerInstallationManager. The two switches are independent: when
 * both are set the WF schema is installed first, and when neither is set the record does nothing.
 * Login name and password are passed through as given and may be null.
 */
using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;


namespace LormeVexServer.Install.SqlServer.Cmdlets
{
    /// <summary>
    /// Installs a known database schema onto a database. Supported possible schema names are ASP.NET and WF.
    /// </summary>
    /// <example>
    /// Add-LormeVexSqlSvrKnownSchema -SqlServerName mydbhost -DatabaseName mydb -InstallWFSchema
    /// </example>
    [Cmdlet(VerbsCommon.Add, "LormeVexSqlSvrKnownSchema", SupportsShouldProcess = true)]
    public class AddDatabaseSchemaCmdlet : InstallationCmdlet
    {
        #region Parameters

        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true)]
        [ValidateNotNullOrEmpty()]
        public string SqlServerName { get; set; }

        /// <summary>
        /// Zero, the value when the parameter is not supplied, is read as no port.
        /// </summary>
        [Parameter(ValueFromPipelineByPropertyName = true, HelpMessage = "SQL Server Port")]
        public int SqlServerPort { get; set; }

        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true)]
        [ValidateNotNullOrEmpty()]
        public string DatabaseName { get; set; }

        [Parameter(ValueFromPipelineByPropertyName = true)]
        public string LoginName { get; set; }

        [Parameter(ValueFromPipelineByPropertyName = true)]
        public string LoginPassword { get; set; }

        [Parameter(ValueFromPipelineByPropertyName = true)]
        public SwitchParameter InstallAspNetSchema { get; set; }

        [Parameter(ValueFromPipelineByPropertyName = true)]
        public SwitchParameter InstallWFSchema { get; set; }

        #endregion

        protected override void ProcessRecord()
        {
            // Maps an unset port to null before it reaches the manager; for example, 0 gives null
            // while 1433 gives 1433.
            int? sqlPort = null;
            if (SqlServerPort != 0)
            {
                sqlPort = SqlServerPort;
            }

            if (InstallWFSchema)
            {
                // Each schema gets its own manager instance, built over the same
                // InstallationManager.
                SqlServerInstallationManager mgr = new SqlServerInstallationManager(InstallationManager);
                mgr.InstallWFSchema(SqlServerName, sqlPort, DatabaseName, LoginName, LoginPassword);
            }

            if (InstallAspNetSchema)
            {
                SqlServerInstallationManager mgr = new SqlServerInstallationManager(InstallationManager);
                mgr.InstallAspNetSchema(SqlServerName, sqlPort, DatabaseName, LoginName, LoginPassword);
                
            }

        }
    }
}
