using System.Xml;
using System.Collections.Generic;
using System;
using System.Collections;

namespace LormeVexServer.Install.Xml.Installers
{
    /// <summary>
    /// Installer class for adding blocks of xml to an existing xml file
    /// </summary>
    public class AddXmlBlockInstaller : XmlInstallerBase
    {
        // in-memory variables
        private XmlNodeList _xmlNodes;

        /// <summary>
        /// default constructor
        /// </summary>
        /// <param name="installationManager"></param>
        /// <param name="targetFilePath"></param>
        /// <param name="elementXPath"></param>
        /// <param name="xmlNodes"></param>
        /// <param name="namespaces"></param>
        public AddXmlBlockInstaller(InstallationManager installationManager, 
            string targetFilePath, 
            string elementXPath, 
            XmlNodeList xmlNodes, 
            Dictionary<string, string> namespaces) : base(installationManager, targetFilePath, elementXPath, namespaces)
        {
            // The list is kept live, not copied; the caller's document must stay alive until
            // Install runs, as AddXmlBlock's local document does by this reference.
            _xmlNodes = xmlNodes;
        }
        /// <summary>
        /// constructor without namespaces
        /// </summary>
        /// <param name="installationManager"></param>
        /// <param name="targetFilePath"></param>
        /// <param name="elementXPath"></param>
        /// <param name="xmlNodes"></param>
        public AddXmlBlockInstaller(InstallationManager installationManager,
            string targetFilePath,
            string elementXPath,
            XmlNodeList xmlNodes) : this(installationManager, targetFilePath, elementXPath, xmlNodes, null)
        {
        }
        /// <summary>
        /// constructor from xml modification file
        /// </summary>
        /// <param name="installationManager"></param>
        /// <param name="targetFilePath"></param>
        /// <param name="modXmlElement"></param>
        /// <param name="namespaces"></param>
        public AddXmlBlockInstaller(InstallationManager installationManager,
            string targetFilePath,
            XmlElement modXmlElement,
            Dictionary<string, string> namespaces) : base(installationManager, targetFilePath, modXmlElement, namespaces)
        {
            // Every child of the modification element is merged, including whitespace and comment
            // nodes, so the mod file's formatting reaches the merge.
            _xmlNodes = modXmlElement.ChildNodes;
        }
        /// <summary>
        /// constructor from xml modification file without namespaces
        /// </summary>
        /// <param name="installationManager"></param>
        /// <param name="targetFilePath"></param>
        /// <param name="modXmlElement"></param>
        public AddXmlBlockInstaller(InstallationManager installationManager,
            string targetFilePath,
            XmlElement modXmlElement) : this(installationManager, targetFilePath, modXmlElement, null)
        {
        }
        /// <see cref="InstallerBase.Install" />
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            // Backup must come before any change so Rollback can restore the file as it was before
            // this step.
            Backup();

            XmlMerge merge = new XmlMerge(NamespaceManager);

            // Each matched parent receives the whole block; an XPath matching no nodes leaves the
            // file unchanged but still saves it.
            foreach (XmlNode nodeParent in GetNodes())
            {
                // One merge instance is reused for all parents, sharing the namespace manager from
                // the base class.
                merge.MergeNodesRecursive(_xmlNodes, nodeParent);
                ChangesMade();
            }

            Save();
        }
        /// <see cref="InstallerBase.Rollback" />
        public override void Rollback(IDictionary savedState)
        {
            // Base rollback runs first; a failed restore is reported rather than thrown so the
            // other installers can still roll back.
            base.Rollback(savedState);
            try
            {
                RestoreBackup();
            }
            catch (Exception ex)
            {
                ReportRollbackFailure(ex);
            }
        }
    }
}
