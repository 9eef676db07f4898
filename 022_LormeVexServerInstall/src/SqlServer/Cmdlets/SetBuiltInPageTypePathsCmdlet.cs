/*
 * PowerShell cmdlet that takes SQL Server connection details and a UI folder path from parameters
 * or from the pipeline. It hands them to SqlServerInstallationManager.SetBuiltInPageTypePaths,
 * which does the actual update.
 */
using System.Management.Automation;
using LormeVexServer.Configuration;
using LormeVexServer.Install.Common.Cmdlets;

namespace LormeVexServer.Install.SqlServer.Cmdlets
{
    /// <summary>
    /// Cmdlet that updates the paths for certain built-in page types.
    /// They make use of hardcoded static paths but needs to be "external resource" paths on the form
    /// ~/myuifolder/subfolder
    /// </summary>
    [Cmdlet(VerbsCommon.Set, "LormeVexBuiltInPageTypePaths", SupportsShouldProcess = true)]
    public class SetBuiltInPageTypePathsCmdlet : InstallationCmdlet
    {

        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "SQL Server Name")]
        [ValidateNotNullOrEmpty]
        public string SqlServerName { get; set;  }

        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Database Name")]
        [ValidateNotNullOrEmpty]
        public string DatabaseName { get; set;  }

        [Parameter(ValueFromPipelineByPropertyName = true, HelpMessage = "SQL Server Login Name to use when executing the script. If not provided then integrated security is used.")]
        public string LoginName { get; set;  }

        [Parameter(ValueFromPipelineByPropertyName = true, HelpMessage = "SQL Server Login Password to use when executing the script")]
        public string LoginPassword { get; set;  }

        [Parameter(ValueFromPipelineByPropertyName = true, HelpMessage = "If true the script is not run under a database transaction and therefore cannot be rolled back in a bulk installation")]
        public SwitchParameter AvoidDbTransaction { get; set; }
        
        /// <summary>
        /// ValidateNotNullOrEmpty makes PowerShell reject a null or empty value before
        /// ProcessRecord runs, as it does for the server and database names.
        /// </summary>
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The path to the UI folder e.g. '~/myUI/'")]
        [ValidateNotNullOrEmpty]
        public string UiPath { get; set; }

        protected override void ProcessRecord()
        {
            // A new manager is built from the cmdlet's InstallationManager for each record, so
            // pipeline input with several records runs the update once per record.
            SqlServerInstallationManager sqlInstaller = new SqlServerInstallationManager(InstallationManager);
            // The switch is false unless given, and ToBool passes it on as a plain bool.
            sqlInstaller.SetBuiltInPageTypePaths(SqlServerName, DatabaseName, LoginName, LoginPassword,UiPath, AvoidDbTransaction.ToBool());
        }
    }
}
