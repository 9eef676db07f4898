using System;
using System.Collections;
using System.Configuration.Install;
using System.Xml;
using System.Xml.XPath;
using LormeVexServer.Install.Properties;
using IO=System.IO;
using LormeVexServer.Install.Common;

namespace LormeVexServer.Install.Xml.Installers
{
    /// <summary>
    /// Base class for installers that operates on an XML file.
    /// </summary>
    internal class XmlInstallerBase : Installer
    {
        /// <summary>
        /// The document and namespace manager stay null until Install runs, so GetNodes and
        /// NamespaceManager must only be used after base.Install.
        /// </summary>
        private string _targetFilePath;
        private string _nodeXPath;
        private InstallationManager _installationManager;
        private XmlDocument _targetXmlDocument;
        private XmlNamespaceManager _xmlNsManager;
        private FileBackup _fileBackup;
        /// <summary>
        /// This is set only when a subclass reports a change. It decides whether Save writes the
        /// file and whether RestoreBackup restores it.
        /// </summary>
        private bool _changesMade;
        /// <summary>
        /// This is true when the installer was built from an instruction element. The
        /// UpdateXmlInstaller batch then owns the backup and restore of the file.
        /// </summary>
        private bool _createdFromXml;

        private XmlInstallerBase(){}

        /// <summary>
        /// Creates a new instance of an XmlInstallerBase object.
        /// </summary>
        /// <param name="installationManager">InstallationManager instance to use for writing progress to the console.</param>
        /// <param name="targetFilePath">File to install into.</param>
        /// <param name="nodeXPath">XPath to the node or nodes to install into.</param>
        protected XmlInstallerBase(InstallationManager installationManager, string targetFilePath, string nodeXPath) : this(installationManager, targetFilePath)
        {
            _nodeXPath = nodeXPath;
        }

        /// <summary>
        /// Creates a new instance of an XmlInstallerBase object.
        /// </summary>
        /// <param name="installationManager">InstallationManager instance to use for writing progress to the console.</param>
        /// <param name="targetFilePath">File to install into.</param>
        /// <param name="modXmlElement">XML element from the modification XML that contains information about this installation.</param>
        protected XmlInstallerBase(InstallationManager installationManager, string targetFilePath, XmlElement modXmlElement) : this(installationManager, targetFilePath)
        {
            // The instruction element must carry a path attribute. If it is missing, the indexer
            // returns null and this throws before the installer is created.
            _nodeXPath = modXmlElement.Attributes["path"].Value;
            _createdFromXml = true;
        }

        private XmlInstallerBase(InstallationManager installationManager, string targetFilePath)
        {
            _installationManager = installationManager;
            _targetFilePath = targetFilePath;
            // The backup object is created here, but it copies nothing until Backup is called
            // during Install.
            _fileBackup = new FileBackup(new IO.FileInfo(_targetFilePath));
        }

        /// <summary>
        /// Overriden installation method that loads up the XML document and sets up the namespace manager.
        /// </summary>
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            _targetXmlDocument = new XmlDocument();
            // A null resolver stops the parser from fetching external DTDs or entities while
            // loading the file.
            _targetXmlDocument.XmlResolver = null;
            _targetXmlDocument.Load(_targetFilePath);
            _xmlNsManager = new XmlNamespaceManager(_targetXmlDocument.NameTable);
            // The lormevex prefix is registered so that XPaths can address elements in the LormeVexServer
            // configuration section namespace.
            _xmlNsManager.AddNamespace("lormevex", "http://LormeVexServer.Configuration.LormeVexServerSection");
        }
                
        /// <summary>
        /// The XML namespace manager for current XML document.
        /// </summary>
        protected XmlNamespaceManager NamespaceManager
        {
            get { return _xmlNsManager; }
        }

        /// <summary>
        /// Returns an XML node list of nodes selected by the XPath passed to the constructor.
        /// </summary>
        /// <exception cref="InvalidOperationException">This is thrown if no XPath has been set on this installer instance.</exception>
        /// <returns>XmlNodeList containing all selected nodes.</returns>
        protected XmlNodeList GetNodes()
        {
            if (String.IsNullOrEmpty(_nodeXPath))
                throw new InvalidOperationException("This XmlInstallerBase instance has not been created with a valid XPath.");
            // An XPath that matches nothing returns an empty list, which makes the caller's loop a
            // no-op and leaves the file unsaved.
            return _targetXmlDocument.SelectNodes(_nodeXPath, _xmlNsManager);
        }

        /// <summary>
        /// Returns an XML node iterator of nodes selected by the XPath passed to the constructor.
        /// </summary>
        /// <exception cref="InvalidOperationException">This is thrown if no XPath has been set on this installer instance.</exception>
        /// <returns>XmlNodeIterator instance.</returns>
        protected XPathNodeIterator GetNodeIterator()
        {
            if(String.IsNullOrEmpty(_nodeXPath))
                throw new InvalidOperationException("This XmlInstallerBase instance has not been created with a valid XPath.");

            XPathNavigator navigator = _targetXmlDocument.CreateNavigator();
            XPathExpression expression = navigator.Compile(_nodeXPath);
            expression.SetContext(_xmlNsManager);

            return navigator.Select(expression);
        }

        /// <summary>
        /// Saves any changes made to the XML file.
        /// </summary>
        protected void Save()
        {
            // If nothing changed, the file is not rewritten, and its formatting and timestamp stay
            // as they were.
            if(_changesMade)
                _targetXmlDocument.Save(_targetFilePath);
        }

        /// <summary>
        /// Records that a change has been made.
        /// </summary>
        protected void ChangesMade()
        {
            _changesMade = true;
        }

        /// <summary>
        /// Backup the file to be modified unless this installer was created for an XML modification file type installation in which case this class will ignore it since the UpdateXmlInstaller will take care of that.
        /// </summary>
        protected void Backup()
        {
            if (!_createdFromXml)
                _fileBackup.Backup();
        }

        /// <summary>
        /// Restores the file to be modified unless this installer was created for an XML modification file type installation in which case this class will ignore it since the UpdateXmlInstaller will take care of that.
        /// </summary>
        protected void RestoreBackup()
        {
            // If no change was recorded, the file was never saved, so there is nothing to restore.
            if (_changesMade && !_createdFromXml)
                _fileBackup.Restore();
        }

        /// <summary>
        /// Writes a rollback error to the console.
        /// </summary>
        /// <param name="e">Exception that caused the rollback failure.</param>
        protected void ReportRollbackFailure(Exception e)
        {
            _installationManager.WriteProgress(e, string.Format(Resources.XmlInstallerRollbackFailureFormat, _targetFilePath));
        }
    }
}
