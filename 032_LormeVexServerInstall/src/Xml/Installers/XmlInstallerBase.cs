using System;
using System.Collections.Generic;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Windows.Forms;
using LormeVexServer.Install.Common;

namespace LormeVexServer.Install.Xml.Installers
{
    /// <summary>
    /// This is a base class for xml installers.  It loads the xml file, supports getting nodes, saving the xml file, and determining changes made.
    /// </summary>
    public class XmlInstallerBase : Installer
    {
        #region Fields

        /// <summary>
        /// All paths are used as given. Relative paths depend on the process working directory.
        /// </summary>
        string _targetFilePath;
        string _nodeXPath;
        InstallationManager _installationManager;

        XmlDocument _targetXmlDocument;
        XmlNamespaceManager _xmlNsManager;
        Dictionary<string, string> _namespaces;

        List<FileBackup> _fileBackupSourceDocuments;
        FileBackup _fileBackup;

        bool _changesMade;
        /// <summary>
        /// Set when built from an install.xml modification element. Such installers never back up
        /// or restore files themselves.
        /// </summary>
        bool _createdFromXml;

        #endregion

        #region Ctors

        /// <summary>
        /// This is a helper constructor to make sure there's no default constructor accessible.  It will never be called explicitly.
        /// </summary>
        private XmlInstallerBase()
        {
        }

        /// <summary>
        /// This sets up the xml installer base class with the target file and a xpath to help determine install path.
        /// </summary>
        /// <param name="targetFilePath">The path to the target file.</param>
        /// <param name="nodeXPath">An xpath expression moving from the xml document root to the node this installer should operate on.</param>
        protected XmlInstallerBase(InstallationManager installationManager, string targetFilePath, string nodeXPath, Dictionary<string, string> namespaces)
            : this(installationManager, targetFilePath, namespaces)
        {
            _nodeXPath = nodeXPath;
        }

        /// <summary>
        /// This sets up the xml installer base class with the target file and a xpath to help determine install path.
        /// </summary>
        /// <param name="targetFilePath">The path to the target file.</param>
        /// <param name="nodeXPath">An xpath expression moving from the xml document root to the node this installer should operate on.</param>
        protected XmlInstallerBase(InstallationManager installationManager, string targetFilePath, string nodeXPath)
            : this(installationManager, targetFilePath, nodeXPath, null)
        {
            
        }

        /// <summary>
        /// This sets up the xml installer base class with the target file and a xpath to help determine install path.
        /// </summary>
        /// <param name="targetFilePath">The path to the target file.</param>
        /// <param name="modXmlElement">A reference to the modification element defined in install.xml</param>
        protected XmlInstallerBase(InstallationManager installationManager, string targetFilePath, XmlElement modXmlElement, Dictionary<string, string> namespaces)
            : this(installationManager, targetFilePath, namespaces)
        {
            _nodeXPath = modXmlElement.Attributes["path"].Value;
            _createdFromXml = true;
        }

        /// <summary>
        /// This sets up the xml installer base class with the target file and a xpath to help determine install path.
        /// </summary>
        /// <param name="targetFilePath">The path to the target file.</param>
        /// <param name="modXmlElement">A reference to the modification element defined in install.xml</param>
        protected XmlInstallerBase(InstallationManager installationManager, string targetFilePath, XmlElement modXmlElement)
            : this(installationManager, targetFilePath, modXmlElement, null)
        {
        }

        private XmlInstallerBase(InstallationManager installationManager, string targetFilePath, Dictionary<string, string> namespaces)
        {
            _installationManager = installationManager;
            _targetFilePath = targetFilePath;
            _namespaces = namespaces;
            _fileBackupSourceDocuments = new List<FileBackup>();

            // The backup object is created up front, but nothing is copied until Backup is called.
            _fileBackup = new FileBackup(new FileInfo(_targetFilePath));
        }

        #endregion

        /// <summary>
        /// This loads the target xml file into a document.
        /// </summary>
        /// <param name="stateSaver"></param>
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            _targetXmlDocument = new XmlDocument();
            // The file is loaded only at Install time, so the other members that use the document
            // fail before Install runs.
            _targetXmlDocument.Load(_targetFilePath);
            // Sections are expanded before any XPath is evaluated, so expressions can reach
            // content that lives in configSource files.
            LoadConfigSourceFiles();

            _xmlNsManager = new XmlNamespaceManager(_targetXmlDocument.NameTable);

            if (_namespaces == null || _namespaces.Count == 0)
            {
                // With no namespaces given, only the "lormevex" prefix is defined. Any prefix supplied
                // by a caller replaces this default entirely.
                _xmlNsManager.AddNamespace("lormevex", "http://LormeVexServer.Configuration.LormeVexServerSection");
            }
            else
            {
                foreach (KeyValuePair<string, string> pair in _namespaces)
                {
                    _xmlNsManager.AddNamespace(pair.Key, pair.Value);
                }
            }
        }

        private void LoadConfigSourceFiles()
        {
            FileInfo webConfig = new FileInfo(_targetFilePath);
            ConfigSourceReplacer replacer = new ConfigSourceReplacer(webConfig, _targetXmlDocument);
            replacer.ConfigSourceIncluded += new EventHandler<ConfigSourceIncludedEventArgs>(ConfigReplacer_ConfigSourceIncluded);
            replacer.LoadConfigSourceFiles();
        }

        void ConfigReplacer_ConfigSourceIncluded(object sender, ConfigSourceIncludedEventArgs e)
        {
            // Each included file gets its own backup, so rollback restores the split files as well
            // as the main file.
            _fileBackupSourceDocuments.Add(new FileBackup(e.ConfigSource));
        }

        private void SaveConfigSourceFiles()
        {
            FileInfo webConfig = new FileInfo(_targetFilePath);
            ConfigSourceReplacer replacer = new ConfigSourceReplacer(webConfig, _targetXmlDocument);
            replacer.SaveConfigSourceFiles();
        }

        /// <summary>
        /// This provides access to the namespace manager.
        /// </summary>
        protected XmlNamespaceManager NamespaceManager
        {
            get
            {
                return _xmlNsManager;
            }
        }

        /// <summary>
        /// This applies the xpath expression to the xml document loaded.  This can return multiple nodes.
        /// </summary>
        /// <returns>Nodes in the document matched by _nodeXPath expression.</returns>
        protected XmlNodeList GetNodes()
        {
            if(String.IsNullOrEmpty(_nodeXPath))
            {
                throw new InvalidOperationException("This XmlInstallerBase instance has not been created with a valid XPath.");
            }

            return _targetXmlDocument.SelectNodes(_nodeXPath, _xmlNsManager);
        }

        /// <summary>
        /// This applies the specified xpath expression to the xml document loaded.  This can return multiple nodes.
        /// </summary>
        /// <param name="nodeXPath">Xpath expression to list nodes in the loaded xml document loaded.</param>
        /// <returns>Nodes in the document matched by specified xpath expression.</returns>
        protected XmlNodeList GetNodes(string nodeXPath)
        {
            if (String.IsNullOrEmpty(nodeXPath))
            {
                throw new InvalidOperationException("This XmlInstallerBase instance has not been created with a valid XPath.");
            }

            return _targetXmlDocument.SelectNodes(nodeXPath, _xmlNsManager);
        }

        /// <summary>
        /// This gets the node iterator.
        /// </summary>
        /// <returns>XPathNodeIterator for the xml document loaded.</returns>
        protected XPathNodeIterator GetNodeIterator()
        {
            if (String.IsNullOrEmpty(_nodeXPath))
            {
                throw new InvalidOperationException("This XmlInstallerBase instance has not been created with a valid XPath.");
            }


            XPathNavigator n = _targetXmlDocument.CreateNavigator();
            XPathExpression expr = n.Compile(_nodeXPath);
            expr.SetContext(_xmlNsManager);

            return n.Select(expr);
        }

        /// <summary>
        /// This writes the xml file to the target file path.
        /// </summary>
        protected void Save()
        {
            if (_changesMade)
            {
                // The configSource files are written first because this step also rewrites the
                // expanded nodes in the main document back into bare references.
                SaveConfigSourceFiles();
                _targetXmlDocument.Save(_targetFilePath);
            }
        }

        /// <summary>
        /// This marks that changes were made and the xml doc will need to be saved.
        /// </summary>
        protected void ChangesMade()
        {
            _changesMade = true;
        }

        protected void Backup()
        {
            // Backup only copies files already known. Call it after Install has loaded the
            // document, so included configSource files are covered.
            if (!_createdFromXml)
            {
                _fileBackup.Backup();
                foreach (FileBackup backupSouceDoc in _fileBackupSourceDocuments)
                {
                    backupSouceDoc.Backup();
                }
            }
        }

        protected void RestoreBackup()
        {
            // Nothing is restored unless a change was recorded, so a run that made no change
            // leaves the files untouched.
            if (_changesMade && !_createdFromXml)
            {
                _fileBackup.Restore();
                foreach (FileBackup backupSouceDoc in _fileBackupSourceDocuments)
                {
                    backupSouceDoc.Restore();
                }
            }
        }

        protected void ReportRollbackFailure(Exception e)
        {
            _installationManager.WriteProgress(e, string.Format(Properties.Resources.XmlInstallerRollbackFailureFormat, _targetFilePath));
        }

        protected string NodeXPath
        {
            get
            {
                return _nodeXPath;
            }
        }
    }
}
