using System;
using System.Xml;
using LormeVexServer.Install.Xml.Installers;

namespace LormeVexServer.Install.Xml
{
    /// <summary>
    /// Provides a simple API for writing files in AppPackages and their UpdateScripts.
    /// </summary>
    public class XmlInstallationManager
    {
        private InstallationManager _installationManager;

        /// <summary>
        /// Create a new instance of this class.
        /// </summary>
        /// <param name="installationManager">InstallationManager instance to use for writing progress to the console.</param>
        public XmlInstallationManager(InstallationManager installationManager)
        {
            _installationManager = installationManager;
        }

        /// <summary>
        /// Updates an XML file based on instructions in another XML files.
        /// </summary>
        /// <param name="targetFilePath">Path to the file containing the XML.</param>
        /// <param name="modificationFilePath">Path to the file containing the modification instructions.</param>
        public void UpdateXml(string targetFilePath, string modificationFilePath)
        {
            UpdateXmlInstaller installer = new UpdateXmlInstaller(_installationManager,
                                                                  targetFilePath, modificationFilePath);
            // The install goes through InstallationManager so that a failure triggers Rollback on
            // the installer and its sub-installers.
            _installationManager.Install(installer);
        }

        /// <summary>
        /// Sets a new value for an XML attribute on all elements matching an XPath, overwriting any previous value.
        /// </summary>
        /// <param name="targetFilePath">Path to the file containing the XML.</param>
        /// <param name="elementXPath">XPath to the element containing the attribute which value should be set.</param>
        /// <param name="attributeName">Attribute name.</param>
        /// <param name="attributeValue">New value for the attribute.</param>
        public void SetXmlAttribute(string targetFilePath, string elementXPath, string attributeName, string attributeValue)
        {
            SetXmlAttributeInstaller attInstaller = new SetXmlAttributeInstaller(_installationManager, targetFilePath,
                                                                                 elementXPath, attributeName, attributeValue);
           _installationManager.Install(attInstaller);
        }

        /// <summary>
        /// Sets an XML attribute on all elements matching an XPath. If the attribute already exists, it won't be changed.
        /// </summary>
        /// <param name="targetFilePath">Path to the file containing the XML.</param>
        /// <param name="elementXPath">XPath to the element to which the attribute should be added.</param>
        /// <param name="attributeName">Attribute name.</param>
        /// <param name="attributeValue">New value for the attribute.</param>
        public void AddXmlAttribute(string targetFilePath, string elementXPath, string attributeName,
                                      string attributeValue)
        {
            AddXmlAttributeInstaller attInstaller = new AddXmlAttributeInstaller(_installationManager, targetFilePath,
                                                                                 elementXPath, attributeName, attributeValue);
            _installationManager.Install(attInstaller);
        }

        /// <summary>
        /// Removes the node or nodes matching an XPath. Could be used to remove a single value in the appSettings section.
        /// </summary>
        /// <param name="targetFilePath">Path to the file containing the XML.</param>
        /// <param name="nodeXPath">XPath to the node or nodes that should be deleted.</param>
        public void RemoveXmlNode(string targetFilePath, string nodeXPath)
        {
            DeleteXmlNodeInstaller nodeInstaller = new DeleteXmlNodeInstaller(_installationManager, targetFilePath,
                                                                                 nodeXPath);
            _installationManager.Install(nodeInstaller);
        }
        /// <summary>
        /// Returns True or False depending on if the node matching the specified XPath exists.
        /// </summary>
        /// <param name="targetFilePath">Path to the file containing the XML.</param>
        /// <param name="nodeXPath">XPath to the node that should be checked.</param>
        public bool CheckExistsXmlNode(string targetFilePath, string nodeXPath)
        {
            var doc = new XmlDocument();
            doc.XmlResolver = null;
            // A missing or malformed file throws from Load. A missing node gives false instead.
            doc.Load(targetFilePath);
            var nsMgr = new XmlNamespaceManager(doc.NameTable);
            nsMgr.AddNamespace("lormevex", "http://LormeVexServer.Configuration.LormeVexServerSection");
            // Only the first match is checked, which is enough to answer whether any node exists.
            var node = doc.SelectSingleNode(nodeXPath, nsMgr);
            return node != null;
        }

        /// <summary>
        /// Inserts an XML block below an element that matches a specified XPath. If there is more than one element matching the XPath, the new block will be inserted into all of them.
        /// </summary>
        /// <param name="targetFilePath">Path to the file containing the XML.</param>
        /// <param name="elementXPath">XPath to the element that will be the parent of the inserted XML block. The element must exist or this command will fail.</param>
        /// <param name="xmlBlock">The Xml block that should be inserted below the element passed in the ElementXPath parameter.</param>
        public void AddXmlBlock(string targetFilePath, string elementXPath, string xmlBlock)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            // LoadXml requires a single root element, so a block with several sibling top-level
            // elements fails here. The document's ChildNodes, including any XML declaration, are
            // passed to the merge.
            doc.LoadXml(xmlBlock);
            AddXmlBlockInstaller blockInstaller = new AddXmlBlockInstaller(_installationManager, targetFilePath, elementXPath, doc.ChildNodes);
            _installationManager.Install(blockInstaller);

        }

        /// <summary>
        /// Sets an assembly redirect for the given assemblyname and the targetfile
        /// </summary>
        /// <param name="targetFilePath">Path to the file containing the XML.</param>
        /// <param name="assemblyFilePath">The assemblyfile that should be redirected to </param>
        public void AddAssemblyRedirect(string targetFilePath, string assemblyFilePath)
        {
            AddAssemblyRedirectInstaller redirectInstaller = 
                new AddAssemblyRedirectInstaller(_installationManager, targetFilePath, assemblyFilePath);
            // The target file's configuration root must already exist. The runtime and
            // assemblyBinding elements are created if they are missing.
            _installationManager.Install(redirectInstaller);

        }
    }
}
