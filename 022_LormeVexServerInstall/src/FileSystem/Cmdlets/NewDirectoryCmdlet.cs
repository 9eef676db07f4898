using LormeVexServer.Install.UI;
using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;

namespace LormeVexServer.Install.FileSystem.Cmdlets
{
    /// <summary>
    /// <para type="synopsis">Creates a new directory.</para>
    /// <para type="description">Does nothing if the directory already exists.</para>
    /// <example>
    /// <code>New-LormeVexDirectory -Path "c:\new directory\new subdirectory"</code>
    /// <para>Creates a new directory with the name "new subdirectory" in a new directory with the name "new directory" at the root of the C partition.</para>
    /// </example>
    /// </summary>
    [Cmdlet(VerbsCommon.New, "LormeVexDirectory", SupportsShouldProcess = true)]
    public class NewDirectoryCmdlet : InstallationCmdlet
    {
        /// <summary>
        /// <para type="description">The path to the directory that is to be created</para>
        /// </summary>
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The path to the directory that is to be created.")]
        [ValidateNotNullOrEmpty]
        public string DirectoryPath { get; set; }

        /// <summary>
        /// Creation is transactional: on rollback, only the directories this call created are
        /// removed.
        /// </summary>
        protected override void ProcessRecord()
        {
            new FileSystemInstallationManager(InstallationManager).CreateDirectory(DirectoryPath);
        }
    }
}
