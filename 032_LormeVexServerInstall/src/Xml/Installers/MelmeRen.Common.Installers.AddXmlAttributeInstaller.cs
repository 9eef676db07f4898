using System;
using System.Collections;
using System.Xml;
using System.Collections.Generic;

namespace LormeVexServer.Install.Xml.Installers
{
    /// <summary>
    /// Installer class for adding an XML attribute
    /// </summary>
    public class AddXmlAttributeInstaller : XmlInstallerBase
    {
        // in-memory variables
        private string _attributeName;
        private string _attributeValue;

        /// <summary>
        /// manual constructor
        /// </summary>
        /// <param name="installationManager"></param>
        /// <param name="targetFilePath"></param>
        /// <param name="nodeXPath"></param>
        /// <param name="attributeName"></param>
        /// <param name="attributeValue"></param>
        /// <param name="namespaces"></param>
        public AddXmlAttributeInstaller(InstallationManager installationManager,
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
        public AddXmlAttributeInstaller(InstallationManager installationManager,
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
        public AddXmlAttributeInstaller(InstallationManager installationManager,
            string targetFilePath,
            XmlElement modXmlElement,
            Dictionary<string, string> namespaces) : base(installationManager, targetFilePath, modXmlElement, namespaces)
        {
            _attributeName = modXmlElement.Attributes["attributeName"].Value;
            _attributeValue = modXmlElement.Attributes["attributeValue"].Value;
        }

        /// <summary>
        /// constructor from xml modification file without namespaces
        /// </summary>
        /// <param name="installationManager"></param>
        /// <param name="targetFilePath"></param>
        /// <param name="modXmlElement"></param>
        public AddXmlAttributeInstaller(InstallationManager installationManager,
            string targetFilePath,
            XmlElement modXmlElement) : this(installationManager, targetFilePath, modXmlElement, null)
        {

        }

        /// <see cref="InstallerBase.Install" />
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            // Backup is taken before changes so Rollback can restore the file.
            Backup();

            XmlNodeList theNodes = GetNodes();

            foreach (XmlNode theNode in theNodes)
            {
                // Non-element matches are skipped without error.
                if (theNode.NodeType == XmlNodeType.Element)
                {
                    XmlAttribute attNew = theNode.OwnerDocument.CreateAttribute(_attributeName);
                    attNew.Value = _attributeValue;
                    // Append replaces an existing attribute of the same name rather than adding a
                    // second one, so this behaves like set on elements that already have it.
                    theNode.Attributes.Append(attNew);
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
