using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.IO;
using LormeVexServer.Install.Common;

namespace LormeVexServer.Install.Xml.Installers
{
    /// <summary>
    /// Installer that saves all XML in a config file and its referenced config sources
    /// </summary>
    public class SetExpandedConfigurationInstaller : Installer
    {

        private InstallationManager _installationManager;
        private string _configFilePath;
        private XmlDocument _xmlDocument;
        private List<FileBackup> _fileBackupList = new List<FileBackup>();

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="installationManager"></param>
        /// <param name="targetFilePath"></param>
        /// <param name="xmlDocument"></param>
        public SetExpandedConfigurationInstaller(InstallationManager installationManager, string targetFilePath, XmlDocument xmlDocument)
        {
            _installationManager = installationManager;
            _configFilePath = targetFilePath;
            _xmlDocument = xmlDocument;
        }

        /// <see cref="Installer.Install" />
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            FileInfo fi = new FileInfo(_configFilePath);
            // The main config file is backed up first, by calling the handler directly, before any
            // included file is written.
            BackupConfigurationFile(null, new ConfigSourceIncludedEventArgs(fi));
            ConfigSourceReplacer cs = new ConfigSourceReplacer(fi, _xmlDocument);
            // Each included config source is backed up just before it is overwritten, so only
            // files actually written get a backup.
            cs.BeforeWritingConfigSource += BackupConfigurationFile;
            cs.SaveConfigSourceFiles();
            // The main file is saved last, after all included sources are written.
            _xmlDocument.Save(_configFilePath);
        }

        /// <summary>
        /// This method is called by the config file replacer before a config source is written
        /// </summary>
        private void BackupConfigurationFile(object sender, ConfigSourceIncludedEventArgs e)
        {
            FileBackup fileBackup = new FileBackup(e.ConfigSource);
            fileBackup.Backup();
            _fileBackupList.Add(fileBackup);
        }

        /// <see cref="Installer.Rollback" />
        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
            // All backups are restored, including the main file's, whatever the point of failure.
            foreach (FileBackup fileBackup in _fileBackupList)
            {
                fileBackup.Restore();
            }
        }

        /// <summary>
        /// Removes the backup files
        /// </summary>
        /// <param name="savedState"></param>
        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);
            foreach (FileBackup fileBackup in _fileBackupList)
            {
                // Commit discards the backups, after which the changes can no longer be rolled
                // back.
                fileBackup.Delete();
            }
        }
    }
}
