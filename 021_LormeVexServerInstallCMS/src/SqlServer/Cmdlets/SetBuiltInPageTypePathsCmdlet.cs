using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;

namespace LormeVexServer.Install.CMS.SqlServer.Cmdlets
{
    /// <summary>
    /// Sets the path to the initcontent.episerverdata
    /// file in all builtin pagetypes in the database
    /// </summary>
    [Cmdlet(VerbsCommon.Set, "LormeVexBuiltInPageTypePaths", SupportsShouldProcess=true)]
    public class SetBuiltInPageTypePathsCmdlet : InstallationCmdlet
    {
        /// <summary>
        /// The server the CMS runs on
        /// </summary>
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true), ValidateNotNullOrEmpty]
        public string SqlServerName { get; set; }

        /// <summary>
        /// Sql Server Port
        /// </summary>
        [Parameter(ValueFromPipelineByPropertyName = true, HelpMessage = "SQL Server Port")]
        public int SqlServerPort { get; set; }

        /// <summary>
        /// The name of the database that is used in the project
        /// </summary>
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true), ValidateNotNullOrEmpty]
        public string DatabaseName { get; set; }

        /// <summary>
        /// Installing sql login name
        /// </summary>
        [Parameter(ValueFromPipelineByPropertyName = true)]
        public string LoginName { get; set; }

        /// <summary>
        /// Installing sql login password
        /// </summary>
        [Parameter(ValueFromPipelineByPropertyName = true)]
        public string LoginPassword { get; set; }

        /// <summary>
        /// Passed on as a plain bool, which is false when the switch is omitted.
        /// </summary>
        [Parameter(ValueFromPipelineByPropertyName = true)]
        public SwitchParameter AvoidDbTransaction { get; set; }

        /// <summary>
        /// URL to initial content that this CMS site will use
        /// </summary>
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true), ValidateNotNullOrEmpty]
        public string UiPath { get; set; }

        /// <summary>
        /// Processes the cmdlet
        /// </summary>
        protected override void ProcessRecord()
        {
            // A port of 0, the default when the parameter is omitted, is passed as null so no port
            // is specified. Any other value is passed through.
            int? sqlServerPort = null;
            if (SqlServerPort != default(int))
            {
                sqlServerPort = SqlServerPort;
            }

            var sqlInstaller = new SqlServerInstallationManager(InstallationManager);
            // Login name and password may be null when omitted, and they are passed on unchanged
            // together with UiPath.
            sqlInstaller.SetBuiltInPageTypePaths(
                SqlServerName,
                sqlServerPort,
                DatabaseName,
                LoginName,
                LoginPassword,
                UiPath,
                AvoidDbTransaction.ToBool());
        }
    }
}
