/*
 * Adds a database user by handing the connection details and user details to
 * SqlServerInstallationManager.AddDatabaseUser. An omitted or zero port becomes null before the
 * call, so the manager can tell "no port given" apart from a real port. LoginName and
 * LoginPassword are optional. UserName is mandatory, and UserPassword is optional.
 */
using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;
using LormeVexServer.Install.SqlServer.Installers;

namespace LormeVexServer.Install.SqlServer.Cmdlets
{
    [Cmdlet(VerbsCommon.Add, "LormeVexSqlSvrUser", SupportsShouldProcess = true)]
    public class AddDatabaseUserCmdlet : InstallationCmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true), ValidateNotNullOrEmpty]
        public string SqlServerName { get; set; }

        /// <summary>
        /// Not mandatory, so an omitted port stays at int's default of 0.
        /// </summary>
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

        [Parameter(ValueFromPipelineByPropertyName = true)]
        public string UserPassword { get; set; }

        protected override void ProcessRecord()
        {
            // Maps 0 to null. For example, omitting -SqlServerPort gives 0, which is passed on as
            // null. Passing 1433 is passed on as 1433.
            int? serverPort = null;
            if (SqlServerPort != 0)
            {
                serverPort = SqlServerPort;
            }

            SqlServerInstallationManager instMgr = new SqlServerInstallationManager(this.InstallationManager);
            // The call is made unconditionally. This cmdlet does not call ShouldProcess itself,
            // even though it declares SupportsShouldProcess.
            instMgr.AddDatabaseUser(this.SqlServerName, serverPort, this.DatabaseName, this.LoginName, this.LoginPassword, this.UserName, this.UserPassword);
        }
    }
}
