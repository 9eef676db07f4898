using System.Management.Automation;
using System.Management.Automation.Runspaces;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.Common.Cmdlets;
using LormeVexServer.Install.Properties;
using LormeVexServer.Install.UI;

namespace LormeVexServer.Install.FileSystem.Cmdlets
{
    /// <summary>
    /// Remove files.
    /// </summary>
    /// <example>
    /// 1. The following example removes all files in the bin folder.
    ///     <code>PS C:\> Remove-LormeVexFiles -DirectoryPath "myFilesPath\bin"</code>
    ///     2. The following example removes all files in the bin folder and its subdirectories.
    ///     <code>PS C:\> Remove-LormeVexFiles -DirectoryPath "myFilesPath\bin" -Recursive</code>
    ///     3. The following example removes all files with a .txt extension in the bin folder
    ///     <code>PS C:\> Remove-LormeVexFiles -DirectoryPath "myFilesPath\bin" -Include *.txt</code>
    ///     4. The following example removes all files that do not have a .dll extension in the bin folder
    ///     <code>PS C:\> Remove-LormeVexFiles -DirectoryPath "myFilesPath\bin" -Exclude *.dll</code>
    /// </example>

    [Cmdlet(VerbsCommon.Remove, "LormeVexFiles", DefaultParameterSetName = "Include", SupportsShouldProcess = true)]
    public class RemoveFilesCmdlet : InstallationPSCmdlet
    {
        #region Parameters

        /// <summary>
        /// <para>
        /// Specifies the parameter that takes the target directory.
        /// </para>
        /// </summary>
        [ValidateNotNullOrEmpty()]
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Target directory.")]
        public string DirectoryPath { get; set; }

        /// <summary>
        /// <para>
        /// Specifies the parameter that takes the file mask of files to include.
        /// </para>
        /// </summary>
        [Parameter(Mandatory = false, ParameterSetName = "Include", ValueFromPipelineByPropertyName = true, HelpMessage = "Include file mask.")]
        public string Include { get; set; }

        /// <summary>
        /// <para>
        /// Specifies the parameter that takes the file mask of files to exclude.
        /// </para>
        /// </summary>
        [Parameter(Mandatory = false, ParameterSetName = "Exclude", ValueFromPipelineByPropertyName = true, HelpMessage = "Exclude file mask.")]
        public string Exclude { get; set; }

        /// <summary>
        /// <para>
        /// Specifies the parameter that takes the recursive flag.
        /// </para>
        /// </summary>
        [Parameter(ValueFromPipelineByPropertyName = true, HelpMessage = "True if the copy operation should be performed for all subdirectories of the source directory, false if the subdirectories of the source directory should be excluded.")]
        [ValidateNotNullOrEmpty]
        public SwitchParameter Recursive;

        /// <summary>
        /// <para>
        /// Specifies the parameter that takes the recursive progress percent flag.
        /// </para>
        /// </summary>
        [Parameter(ValueFromPipelineByPropertyName = true, HelpMessage = "The amount of progress percent that should be reported for all files removed")]
        [ValidateNotNullOrEmpty]
        public int ProgressPercent; 

        #endregion

        protected override void ProcessRecord()
        {
            // The default set is "Include", so calling with neither mask lands there with a null
            // pattern; the default branch is then reached only for a set name other than these
            // two.
            switch (ParameterSetName)
            {
                case "Include":
                    // Include removes files that match the mask.
                    new FileSystemInstallationManager(InstallationManager).RemoveFiles(DirectoryPath, Include, true, Recursive, ProgressPercent);
                    break;
                case "Exclude":
                    // The flag false reverses the mask, so every file except those matching
                    // Exclude is removed.
                    new FileSystemInstallationManager(InstallationManager).RemoveFiles(DirectoryPath, Exclude, false, Recursive, ProgressPercent);
                    break;
                default:
                    // A null mask with include true is passed on, so the meaning of "no mask" is
                    // decided by FileSystemInstallationManager.
                    new FileSystemInstallationManager(InstallationManager).RemoveFiles(DirectoryPath, null, true, Recursive, ProgressPercent);
                    break;
            }
        }
    }
}
