using System.Collections;
using System.IO;
using System.Configuration.Install;
using System.Management.Automation.Runspaces;
using System.Windows.Forms;
using LormeVexServer.Install.Properties;

namespace LormeVexServer.Install.FileSystem.Installers
{
    /// <summary>
    /// Moves the specified with all of it's content and sub-directories from
    /// the source directory path to the destination directory path.
    /// </summary>
    /// <remarks>
    /// Supports rollback.
    /// </remarks>
    public class MoveDirectoryInstaller : Installer
    {
        #region Fields
        private InstallationManager _installationManager;
        private string _srcDirectory;
        private string _destDirectory;
        #endregion

        #region Constructors

        /// <summary>
        /// Creates an instance of this class.
        /// </summary>
        /// <param name="installationManager">The installation manager requesting the move.</param>
        /// <param name="srcDirectory">Full path to the existing directory to move.</param>
        /// <param name="destDirectory">Full path to the to move all of the contents of the source directory to. In case of a file name already existing at this path, the install will fail.</param>
        public MoveDirectoryInstaller(InstallationManager installationManager, string srcDirectory, string destDirectory)
        {
            _installationManager = installationManager;
            _srcDirectory = srcDirectory;
            _destDirectory = destDirectory;
        }
        #endregion

        #region Base methods
        /// <exception cref="System.IO.IOException">Thrown when the creation of the destination directory's parent fails.
        /// Also occurs if moving the complete directory fails, such as all of the destination path already exists.</exception>
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            
            DirectoryInfo destDirInfo = new DirectoryInfo(_destDirectory);
            // Only the immediate parent is created; Directory.Move fails when the destination
            // already exists.
            if (destDirInfo.Parent != null && !destDirInfo.Parent.Exists)
                destDirInfo.Parent.Create();
            // The move is all-or-nothing for this step, so no backup is needed.
            Directory.Move(_srcDirectory, _destDirectory);
            stateSaver["DirectoryMoved"] = true;
            _installationManager.WriteProgress(ProgressType.Verbose, string.Format(Resources.MoveFileProgressFormat, _srcDirectory, _destDirectory));
        }

        public override void Rollback(IDictionary savedState)
        {
            // The directory is moved back before the base rollback, the reverse of Install's
            // order.
            if (savedState != null && savedState.Contains("DirectoryMoved"))
                Directory.Move(_destDirectory, _srcDirectory);
            base.Rollback(savedState);
        }
        #endregion
    }
}
