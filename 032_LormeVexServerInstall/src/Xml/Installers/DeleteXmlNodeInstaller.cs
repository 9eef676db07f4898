using System;
using System.Collections;
using System.Xml;
using System.Collections.Generic;

namespace LormeVexServer.Install.Xml.Installers
{
    /// <summary>
    /// Installer class for removing an XML node
    /// </summary>
    public class DeleteXmlNodeInstaller : XmlInstallerBase
    {
        /// <summary>
        /// default constructor
        /// </summary>
        /// <param name="installationManager"></param>
        /// <param name="targetFilePath"></param>
        /// <param name="nodeXPath"></param>
        /// <param name="namespaces"></param>
        public DeleteXmlNodeInstaller(InstallationManager installationManager,
            string targetFilePath,
            string nodeXPath,
            Dictionary<string, string> namespaces) : base(installationManager, targetFilePath, nodeXPath, namespaces)
        {
        }
        /// <summary>
        /// default constructor without namespaces
        /// </summary>
        /// <param name="installationManager"></param>
        /// <param name="targetFilePath"></param>
        /// <param name="nodeXPath"></param>
        public DeleteXmlNodeInstaller(InstallationManager installationManager,
            string targetFilePath,
            string nodeXPath) : this(installationManager, targetFilePath, nodeXPath, null)
        {
        }

        /// <summary>
        /// constructor from xml modification file
        /// </summary>
        /// <param name="installationManager"></param>
        /// <param name="targetFilePath"></param>
        /// <param name="modXmlElement"></param>
        /// <param name="namespaces"></param>
        public DeleteXmlNodeInstaller(InstallationManager installationManager,
            string targetFilePath,
            XmlElement modXmlElement,
            Dictionary<string, string> namespaces) : base(installationManager, targetFilePath, modXmlElement, namespaces)
        {

        }
        
        /// <summary>
        /// constructor from xml modification file without namespaces
        /// </summary>
        /// <param name="installationManager"></param>
        /// <param name="targetFilePath"></param>
        /// <param name="modXmlElement"></param>
        public DeleteXmlNodeInstaller(InstallationManager installationManager,
            string targetFilePath,
            XmlElement modXmlElement) : this(installationManager, targetFilePath, modXmlElement, null)
        {
        }
        /// <see cref="InstallerBase.Install" />
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            // Backup is taken before any deletion so Rollback can restore removed nodes.
            Backup();

            // The XPath may match many nodes; all of them are deleted, and no match deletes
            // nothing.
            XmlNodeList nodesToDelete = GetNodes();

            foreach (XmlNode node in nodesToDelete)
            {
                // Attributes have no ParentNode, so they must be detached from their OwnerElement
                // instead.
                if (node.NodeType == XmlNodeType.Attribute)
                {
                    XmlAttribute attribute = (XmlAttribute)node;
                    attribute.OwnerElement.RemoveAttributeNode(attribute);
                }
                else
                {
                    // A selected document element or other node without a parent would make this
                    // throw.
                    node.ParentNode.RemoveChild(node);
                }

                ChangesMade();
            }

            Save();
        }
        /// <see cref="InstallerBase.Rollback" />
        public override void Rollback(IDictionary savedState)
        {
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
