/*
 * Sets an attribute to a given value on every element matched by an XPath, creating it where
 * missing and overwriting it where present. Like the other XML installers it backs up the target,
 * saves only after a change and restores the backup on rollback.
 */
using System;
using System.Collections;
using System.Xml;

namespace LormeVexServer.Install.Xml.Installers
{
    internal class SetXmlAttributeInstaller : XmlInstallerBase
    {
        private string _attributeName;
        private string _attributeValue;

        /// <summary>
        /// Lets a caller replace the value after construction; it only takes effect if set before
        /// Install runs.
        /// </summary>
        internal string AttributeValue
        {
            get { return _attributeValue; }
            set { _attributeValue = value;}
        }
        
        internal SetXmlAttributeInstaller(InstallationManager installationManager, string targetFilePath, string nodeXPath, string attributeName, string attributeValue)
            : base(installationManager, targetFilePath, nodeXPath)
        {
            _attributeName = attributeName;
            _attributeValue = attributeValue;
        }

        /// <summary>
        /// Reads path, attributeName and attributeValue from a set or setAttribute entry of a
        /// modification file.
        /// </summary>
        internal SetXmlAttributeInstaller(InstallationManager installationManager, string targetFilePath, XmlElement modXmlElement)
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
                // Non-element matches are ignored; every matched element counts as a change even
                // if it already held the same value, so the file is rewritten.
                if (node.NodeType == XmlNodeType.Element)
                {
                    if (node.Attributes[_attributeName] == null)
                    {
                        XmlAttribute newAtt = node.OwnerDocument.CreateAttribute(_attributeName);
                        newAtt.Value = _attributeValue;
                        node.Attributes.Append(newAtt);
                    }
                    else
                        node.Attributes[_attributeName].Value = _attributeValue;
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
