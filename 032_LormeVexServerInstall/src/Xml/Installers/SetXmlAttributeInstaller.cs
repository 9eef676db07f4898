using System;
using System.Collections;
using System.Xml;
using System.Collections.Generic;

namespace LormeVexServer.Install.Xml.Installers
{
    /// <summary>
    /// Installer class for setting an XML attribute
    /// </summary>
    public class SetXmlAttributeInstaller : XmlInstallerBase
    {
        // in-memory variables
        private string _attributeName;
        /// <summary>
        /// Set either from the constructor or later through AttributeValue, until Install runs.
        /// </summary>
        private string _attributeValue;


        /// <summary>
        /// The value which the attribute should have after install
        /// </summary>
        public string AttributeValue
        {
            get { return _attributeValue; }
            set { _attributeValue = value; }
        }

        /// <summary>
        /// manual constructor
        /// </summary>
        /// <param name="installationManager"></param>
        /// <param name="targetFilePath"></param>
        /// <param name="nodeXPath"></param>
        /// <param name="attributeName"></param>
        /// <param name="attributeValue"></param>
        /// <param name="namespaces"></param>
        public SetXmlAttributeInstaller(InstallationManager installationManager,
            string targetFilePath,
            string nodeXPath,
            string attributeName,
            string attributeValue,
            Dictionary<string, string> namespaces) : base(installationManager, targetFilePath, nodeXPath, namespaces)
        {
            _attributeName = attributeName;
            _attributeValue = attributeValue;
        }
        /// <summary>
        /// manual constructor without namespaces
        /// </summary>
        /// <param name="installationManager"></param>
        /// <param name="targetFilePath"></param>
        /// <param name="nodeXPath"></param>
        /// <param name="attributeName"></param>
        /// <param name="attributeValue"></param>
        public SetXmlAttributeInstaller(InstallationManager installationManager,
            string targetFilePath,
            string nodeXPath,
            string attributeName,
            string attributeValue) : this(installationManager, targetFilePath, nodeXPath, attributeName, attributeValue, null)
        {

        }

        /// <summary>
        /// constructor from xml modification file
        /// </summary>
        /// <param name="installationManager"></param>
        /// <param name="targetFilePath"></param>
        /// <param name="modXmlElement"></param>
        /// <param name="namespaces"></param>
        public SetXmlAttributeInstaller(InstallationManager installationManager,
            string targetFilePath,
            XmlElement modXmlElement,
            Dictionary<string, string> namespaces) : base(installationManager, targetFilePath, modXmlElement, namespaces)
        {
            _attributeName = modXmlElement.Attributes["attributeName"].Value;
            // Both attributeName and attributeValue must exist on the modification element, or
            // construction throws.
            _attributeValue = modXmlElement.Attributes["attributeValue"].Value;
        }

        /// <summary>
        /// constructor from xml modification file without namespaces
        /// </summary>
        /// <param name="installationManager"></param>
        /// <param name="targetFilePath"></param>
        /// <param name="modXmlElement"></param>
        public SetXmlAttributeInstaller(InstallationManager installationManager,
            string targetFilePath,
            XmlElement modXmlElement) : this(installationManager, targetFilePath, modXmlElement, null)
        {

        }

        /// <see cref="InstallerBase.Install" />
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            // Backup is taken before changes so Rollback can restore earlier values.
            Backup();

            foreach (XmlNode node in GetNodes())
            {
                // Non-element matches, such as attributes or text, are skipped silently.
                if (node.NodeType == XmlNodeType.Element)
                {
                    // A missing attribute is created and an existing one overwritten, so running
                    // this twice gives the same result.
                    if (node.Attributes[_attributeName] == null)
                    {
                        //create a new attribute and assign it the new value.
                        XmlAttribute xmlAttribute = node.OwnerDocument.CreateAttribute(_attributeName);
                        xmlAttribute.Value = _attributeValue;
                        node.Attributes.Append(xmlAttribute);
                    }
                    else
                    {
                        node.Attributes[_attributeName].Value = _attributeValue;
                    }
                    ChangesMade();
                }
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
