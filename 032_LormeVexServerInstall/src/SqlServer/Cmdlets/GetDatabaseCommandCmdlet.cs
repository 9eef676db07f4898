/*
 * Builds a database command object and writes it to the pipeline for the caller to use. It does
 * not run an installer. It configures a SqlServerConnectionFactory directly from the parameters,
 * choosing Windows or SQL authentication from whether LoginName is empty. It then asks the factory
 * for a command, with a transaction unless -AvoidDbTransaction is given. The port is assigned only
 * when it is nonzero.
 */
using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;
using LormeVexServer.Install.SqlServer.Installers;

namespace LormeVexServer.Install.SqlServer.Cmdlets
{
    [Cmdlet(VerbsCommon.Get, "LormeVexSqlSvrCommand", SupportsShouldProcess = true)]
    public class GetDatabaseCommandCmdlet : InstallationCmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true), ValidateNotNullOrEmpty]
        public string SqlServerName { get; set; }

        /// <summary>
        /// Mandatory here, unlike the port in the other SQL cmdlets, yet a value of 0 is still
        /// treated as "leave the factory's port unset".
        /// </summary>
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true)]
        public int SqlServerPort { get; set; }

        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true), ValidateNotNullOrEmpty]
        public string DatabaseName { get; set; }

        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true)]
        public string LoginName { get; set; }

        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true)]
        public string LoginPassword { get; set; }

        [Parameter(ValueFromPipelineByPropertyName = true)]
        public SwitchParameter AvoidDbTransaction { get; set; }

        protected override void ProcessRecord()
        {
            SqlServerConnectionFactory connFact = new SqlServerConnectionFactory(this.InstallationManager);
            connFact.ServerName = this.SqlServerName;
            connFact.DatabaseName = this.DatabaseName;

            if (this.SqlServerPort != 0)
            {
                connFact.ServerPort = this.SqlServerPort;
            }

            // An empty or missing LoginName selects Windows authentication, and any LoginPassword
            // is then ignored.
            if (string.IsNullOrEmpty(LoginName))
            {
                connFact.UseWindowsAuthentication = true;
            }
            else
            {
                connFact.UseWindowsAuthentication = false;
                connFact.SQLServerLoginName = this.LoginName;
                connFact.SQLServerLoginPassword = this.LoginPassword;
            }

            // The argument is true when the switch is absent. This matches SqlScriptInstaller,
            // which passes its UseTransaction flag in the same position.
            WriteObject(connFact.CreateCommand(!this.AvoidDbTransaction));
        }
    }
}
