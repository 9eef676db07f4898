/*
 * Removes every node matched by an XPath from the target file, backing it up first and saving only
 * when something was removed.
 */
using System;
using System.Collections;
using System.Xml;

namespace LormeVexServer.Install.Xml.Installers
{
    internal class DeleteXmlNodeInstaller : XmlInstallerBase
    {
        internal DeleteXmlNodeInstaller(InstallationManager installationManager, string targetFilePath, string nodeXPath)
            : base(installationManager, targetFilePath, nodeXPath)
        {
        }

        internal DeleteXmlNodeInstaller(InstallationManager installationManager, string targetFilePath, XmlElement modXmlElement)
            : base(installationManager, targetFilePath, modXmlElement)
        {
        }
        
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            Backup();
            XmlNodeList nodes = GetNodes();
            foreach (XmlNode targetNode in nodes)
            {
                // An attribute has no ParentNode in System.Xml, so it has to be detached through
                // its owner element; elements and other nodes are removed from their parent.
                if (targetNode.NodeType == XmlNodeType.Attribute)
                {
                    XmlAttribute attToRemove = (XmlAttribute)targetNode;
                    attToRemove.OwnerElement.RemoveAttributeNode(attToRemove);
                }
                else
                {
                    targetNode.ParentNode.RemoveChild(targetNode);
                }
                // Each removal marks the document changed; an XPath matching nothing leaves the
                // file unwritten, and Rollback then restores nothing.
                ChangesMade();
            }
            Save();
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
            try
            {
                RestoreBackup();
            }
            catch (Exception e)
            {
                ReportRollbackFailure(e);
            }
        }
    }
}
