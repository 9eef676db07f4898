/*
 * Renames the XML elements that an XPath selects in a target file. It is built either from an
 * XPath string plus a new name, or from an XmlElement that carries both. Install backs the file
 * up, renames every matched node, marks the changes and saves; Rollback restores that backup. Each
 * rename builds a new element and moves the old element's content into it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.Common.Cmdlets;
using LormeVexServer.Install.Properties;
using LormeVexServer.Install.Extensions;

namespace LormeVexServer.Install.Xml.Installers
{
    public class RenameXmlNodeInstaller : XmlInstallerBase
    {
        private readonly string _newName;

        public RenameXmlNodeInstaller(InstallationManager installationManager, string targetFilePath, string elementXPath, string newName, Dictionary<string, string> namespaces)
            : base(installationManager, targetFilePath, elementXPath, namespaces)
        {
            _newName = newName;
        }

        /// <summary>
        /// Overloads without a namespace table pass null to the fuller constructors.
        /// </summary>
        public RenameXmlNodeInstaller(InstallationManager installationManager, string targetFilePath, string elementXPath, string newName)
            : this(installationManager, targetFilePath, elementXPath, newName, null)
        {
        }

        public RenameXmlNodeInstaller(InstallationManager installationManager, string targetFilePath, XmlElement elementXPath, Dictionary<string, string> namespaces)
            : base(installationManager, targetFilePath, elementXPath, namespaces)
        {
            // The element must carry a newName attribute; without it the indexer returns null and
            // reading Value throws.
            _newName = elementXPath.Attributes["newName"].Value;
        }

        public RenameXmlNodeInstaller(InstallationManager installationManager, string targetFilePath, XmlElement elementXPath)
            : this(installationManager, targetFilePath, elementXPath, null)
        {
        }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            // The backup is taken before any change, so Rollback has the original file to restore.
            Backup();

            List<XmlNode> nodes = GetNodes().Cast<XmlNode>().ToList();

            //Renaming modifies the node list array itself so we have to make a copy to iterate through
            foreach(var node in nodes)
            {
                RenameNode(node);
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
                // A failed restore is reported rather than rethrown.
                ReportRollbackFailure(e);
            }
        }

        private void RenameNode(XmlNode sourceNode)
        {
            XmlDocument doc = sourceNode.OwnerDocument;

            // The new element keeps the namespace of the old one.
            XmlElement newNode = doc.CreateElement(_newName, sourceNode.NamespaceURI);

            // Snapshot of the children: AppendChild moves each node out of sourceNode, which would
            // shrink the live ChildNodes list during a direct loop.
            List<XmlNode> childrenToMove = sourceNode.ChildNodes.Cast<XmlNode>().ToList();
            foreach (XmlNode child in childrenToMove)
            {
                newNode.AppendChild(child);
            }

            // Attributes are copied to a list for the same reason, then appended to the new
            // element one by one.
            if (sourceNode.Attributes != null)
            {
                List<XmlAttribute> attributesToMove = sourceNode.Attributes.Cast<XmlAttribute>().ToList();
                foreach (XmlAttribute attribute in attributesToMove)
                {
                    newNode.Attributes.Append(attribute);
                }
            }
            XmlNode oldNode = sourceNode.ParentNode;
            // The new element takes the place of the old one among its siblings.
            oldNode.ReplaceChild(newNode, sourceNode);
        }

    }
}
