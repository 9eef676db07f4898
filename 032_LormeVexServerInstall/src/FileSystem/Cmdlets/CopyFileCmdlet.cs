/*
 * Copy-LormeVexFile cmdlet. For each pipeline record, it builds a FileSystemInstallationManager
 * over the shared InstallationManager and passes it the source path, the destination path and the
 * overwrite switch as a plain bool.
 */
using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;

namespace LormeVexServer.Install.FileSystem.Cmdlets
{
    /// <summary>
    /// Copies a file.
    /// </summary>
    /// <example>
    /// Copy-LormeVexFile -SourceFilePath c:\foo\bar.txt -DestinationFilePath c:\foobar.txt -OverwriteExistingFile
    /// </example>
    [Cmdlet(VerbsCommon.Copy, "LormeVexFile", SupportsShouldProcess = true)]
    public class CopyFileCmdlet : InstallationCmdlet
    {
        #region Parameters

        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true)]
        [ValidateNotNullOrEmpty()]
        public string SourceFilePath { get; set; }

        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true)]
        [ValidateNotNullOrEmpty()]
        public string DestinationFilePath { get; set; }

        [Parameter(ValueFromPipelineByPropertyName = true)]
        [ValidateNotNullOrEmpty()]
        public SwitchParameter OverwriteExistingFile;

        #endregion

        protected override void ProcessRecord()
        {
            FileSystemInstallationManager fileSystemInstaller = new FileSystemInstallationManager(InstallationManager);
            // ToBool turns an absent switch into false, so by default the copy is asked not to
            // overwrite an existing destination.
            fileSystemInstaller.CopyFile(SourceFilePath, DestinationFilePath, OverwriteExistingFile.ToBool());
        }
    }
}
