/*
 * Adds an attribute to every element matched by an XPath, leaving elements that already carry it
 * untouched. The target is backed up before editing, saved only if at least one attribute was
 * added, and restored on rollback.
 */
using System;
using System.Collections;
using System.Xml;

namespace LormeVexServer.Install.Xml.Installers
{
    internal class AddXmlAttributeInstaller : XmlInstallerBase
    {
        private string _attributeName;
        private string _attributeValue;
        
        internal AddXmlAttributeInstaller(InstallationManager installationManager, string targetFilePath, string elementXPath, string attributeName, string attributeValue)
            : base(installationManager, targetFilePath, elementXPath)
        {
            _attributeName = attributeName;
            _attributeValue = attributeValue;
        }

        /// <summary>
        /// Used for addAttribute entries of a modification file: the path comes through the base,
        /// the name and value from the entry's attributeName and attributeValue attributes.
        /// </summary>
        internal AddXmlAttributeInstaller(InstallationManager installationManager, string targetFilePath, XmlElement modXmlElement)
            : base(installationManager, targetFilePath, modXmlElement)
        {
            _attributeName = modXmlElement.Attributes["attributeName"].Value;
            _attributeValue = modXmlElement.Attributes["attributeValue"].Value;
        }
        
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            Backup();
            foreach (XmlNode node in this.GetNodes())
            {
                // Non-element matches such as attributes or text nodes are skipped and an existing
                // attribute keeps its old value; if nothing is added, Save does not rewrite the
                // file.
                if (node.NodeType == XmlNodeType.Element && node.Attributes[_attributeName] == null)
                {
                    XmlAttribute newAtt = node.OwnerDocument.CreateAttribute(_attributeName);
                    newAtt.Value = _attributeValue; 
                    node.Attributes.Append(newAtt);
                    ChangesMade();
                }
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
