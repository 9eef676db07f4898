using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace LormeVexServer.Install.FileSystem.Installers
{
    /// <summary>
    /// Adds an Allow rule for one identity on an existing file or directory. Rollback writes back
    /// the access list saved before the change.
    /// </summary>
    public class SetAccessRightsInstaller : Installer
    {
        /// <summary>
        /// Installation Manager
        /// </summary>
        private InstallationManager _installationManager;

        // File or directory to set the access rights on
        private string _path;
        private FileSystemAccessRule _fileSysAccessRule;
        
        private FileSystemSecurity _originalFileSystemSecurity;

        public SetAccessRightsInstaller(InstallationManager installationManager,
            string path, IdentityReference idRef, FileSystemRights fileSysRights, InheritanceFlags inhFlags, PropagationFlags propFlags)
        {
            _installationManager = installationManager;

            _path = path;
            // SetAccessRule in Install replaces any existing Allow rules for the same identity
            // rather than merging with them.
            _fileSysAccessRule = new FileSystemAccessRule(idRef, fileSysRights, inhFlags, propFlags, AccessControlType.Allow);            
        }        

        /// <summary>
        /// Changes the security settings for the existing file/directory based on the information supplied in the constructor.
        /// </summary>
        /// <param name="stateSaver">The state save.</param>
        /// <exception cref="DirectoryNotFoundException">The specified path is invalid, such as being on an unmapped drive.</exception>
        /// <exception cref="UnauthorizedAccessException">The account did not have permission to retrieve the access control list.</exception>
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            // Set the access rights for File
            if (File.Exists(_path))
            {                
                // Files are checked before directories. A path that is neither throws, leaving
                // nothing for Rollback to restore.
                FileSecurity fileSecurity = File.GetAccessControl(_path);

                // Save the original info
                _originalFileSystemSecurity = new FileSecurity();
                // Copied into a separate object before SetAccessRule changes fileSecurity. Only
                // the Access section is kept.
                _originalFileSystemSecurity.SetSecurityDescriptorBinaryForm(fileSecurity.GetSecurityDescriptorBinaryForm(), AccessControlSections.Access);

                // Set the access rights
                fileSecurity.SetAccessRule(_fileSysAccessRule);
                File.SetAccessControl(_path, fileSecurity);
            }
            else if (Directory.Exists(_path))
            {
                // Add the FileSystemAccessRule to the security settings. 
                DirectorySecurity directorySecurity = Directory.GetAccessControl(_path);

                // Save the original info
                _originalFileSystemSecurity = new DirectorySecurity();
                _originalFileSystemSecurity.SetSecurityDescriptorBinaryForm(directorySecurity.GetSecurityDescriptorBinaryForm(), AccessControlSections.Access);

                // Set the access rights
                directorySecurity.SetAccessRule(_fileSysAccessRule);
                Directory.SetAccessControl(_path, directorySecurity);
            }
            else
            {
                throw new Exception(string.Format("No file or directory exist at {0}", _path));
            }
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);

            // Restore the original access rights
            if (_originalFileSystemSecurity != null)
            {
                // The type of the saved object records which kind of path was changed.
                if (_originalFileSystemSecurity is FileSecurity)
                {
                    File.SetAccessControl(_path, _originalFileSystemSecurity as FileSecurity);
                }
                else if (_originalFileSystemSecurity is DirectorySecurity)
                {
                    Directory.SetAccessControl(_path, _originalFileSystemSecurity as DirectorySecurity);
                }
            }
        }        
    }
}
