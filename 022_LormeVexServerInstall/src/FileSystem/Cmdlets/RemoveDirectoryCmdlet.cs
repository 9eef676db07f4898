using System.Management.Automation;
using System.Management.Automation.Runspaces;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.Common.Cmdlets;
using LormeVexServer.Install.Properties;

namespace LormeVexServer.Install.FileSystem.Cmdlets
{
    /// <summary>
    /// Remove a directory.
    /// </summary>
    /// <example>
    /// 1. The following example removes the web directory.
    ///     <code>PS C:\> Remove-LormeVexDirectory -DirectoryPath "myWebPath"</code>
    /// </example>

    [Cmdlet(VerbsCommon.Remove, "LormeVexDirectory",SupportsShouldProcess=true)]
    public class RemoveDirectoryCmdlet : InstallationCmdlet
    {
        #region Parameters


        /// <summary>
        /// <para>
        /// The path to the directory that is to be deleted.
        /// </para>
        /// </summary>
        [ValidateNotNullOrEmpty()]
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The path to the directory that is to be deleted.")]
        public string DirectoryPath { get; set; }


        /// <summary>
        /// <para>
        /// Specifies that an error should be thrown if trying to delete a directory containing files or sub-directories
        /// </para>
        /// </summary>
        [Parameter(ValueFromPipelineByPropertyName = true, HelpMessage = "Specify true to fail if trying to delete a directory containing files or sub-directories")]
        public SwitchParameter FailIfNotEmpty { get; set; }

        #endregion

        protected override void ProcessRecord()
        {
            // FailIfNotEmpty throws before anything is moved, so a non-empty folder is left as it
            // was.
            new FileSystemInstallationManager(InstallationManager).RemoveDirectory(DirectoryPath, FailIfNotEmpty.ToBool());
        }
    }
}
