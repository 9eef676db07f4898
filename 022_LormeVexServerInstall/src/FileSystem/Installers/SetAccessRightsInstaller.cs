/*
 * Grants one Allow access rule on an existing file or directory as a step of a
 * System.Configuration.Install transaction, and can undo that step. Install reads the current ACL,
 * keeps a copy of its access section in origFileSystemSecurity, and then writes the ACL back with
 * the rule applied. Rollback writes that copy back, so it does nothing unless Install has already
 * taken the copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.IO;
using System.Configuration.Install;
using System.Collections;

namespace LormeVexServer.Install.FileSystem.Installers
{
    internal class SetAccessRightsInstaller : Installer
    {
        InstallationManager _installationManager;
        string _path;
        FileSystemAccessRule _fileSysAccessRule;
        //internal installer that sets access rights
        FileSystemSecurity origFileSystemSecurity = null;

        /// <summary>
        /// Every rule built here is an Allow rule, and the identity, rights and inheritance
        /// settings come straight from the caller.
        /// </summary>
        internal SetAccessRightsInstaller(InstallationManager installationManager, string path, IdentityReference idRef, FileSystemRights fileSysRights, InheritanceFlags inhFlags, PropagationFlags propFlags)
        {
            this._installationManager = installationManager;
            this._path = path;
            //create the access rule to be added to the file
            this._fileSysAccessRule = new FileSystemAccessRule(idRef, fileSysRights, inhFlags, propFlags, AccessControlType.Allow);
        }

        public override void Install(System.Collections.IDictionary stateSaver)
        {
            base.Install(stateSaver);

            // The file test comes first because File.Exists is false for a directory, so each path
            // reaches only one branch.
            if (File.Exists(_path))
            {
                FileSecurity fs = File.GetAccessControl(_path);
                // A separate copy of the access rules is kept before SetAccessRule changes fs, so
                // Rollback writes back the earlier ACL.
                origFileSystemSecurity = new FileSecurity();
                // Only the Access section (the DACL) is copied, through its SDDL text, so owner,
                // group and audit settings are not part of what Rollback restores.
                origFileSystemSecurity.SetSecurityDescriptorSddlForm(fs.GetSecurityDescriptorSddlForm(AccessControlSections.Access), AccessControlSections.Access);
                // SetAccessRule removes any existing Allow rules for the same identity before
                // adding this one, so it replaces that identity's allowed rights rather than
                // adding to them.
                fs.SetAccessRule(_fileSysAccessRule);

                File.SetAccessControl(_path, fs);
                return;
            }

            if (Directory.Exists(_path))
            {
                DirectorySecurity fs = Directory.GetAccessControl(_path);
                origFileSystemSecurity = new DirectorySecurity();
                origFileSystemSecurity.SetSecurityDescriptorSddlForm(fs.GetSecurityDescriptorSddlForm(AccessControlSections.Access), AccessControlSections.Access);
                fs.SetAccessRule(_fileSysAccessRule);

                Directory.SetAccessControl(_path, fs);
                return;
            }

            // Reached when the path is neither a file nor a directory; origFileSystemSecurity
            // stays null, so a later Rollback leaves the path untouched.
            throw new Exception(String.Format("No file or directory exist at {0}", _path));
        }

        /// <summary>
        /// Rollback the install by resetting the ACL from the original saved one.
        /// </summary>
        /// <param name="savedState"></param>
        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);

            if (origFileSystemSecurity != null)
            {
                // The runtime type of the copy saved in Install decides whether the file API or
                // the directory API writes it back.
                if (origFileSystemSecurity is FileSecurity)
                {
                    File.SetAccessControl(_path, origFileSystemSecurity as FileSecurity);
                }
                else if (origFileSystemSecurity is DirectorySecurity)
                {
                    Directory.SetAccessControl(_path, origFileSystemSecurity as DirectorySecurity);
                }
            }
        }
    }
}
