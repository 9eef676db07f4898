using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using System.Xml.XPath;
using LormeVexServer.Install.Common;

namespace LormeVexServer.Install.Xml.Installers
{
    /// <summary>
    /// This installer adds an attribute to the specified XmlNode.
    /// </summary>
    public class AddXmlAttributeInstaller : XmlInstallerBase
    {
        string _attributeName;
        string _attributeValue;

        /// <summary>
        /// This constructor initializes the installer to add an attribute to the specified node.  If an attribute with the same name exists, it's unaltered.
        /// </summary>
        /// <param name="targetFilePath">The path to the target file.</param>
        /// <param name="elementXPath">The path to the xml node within the target file (xpath expression).</param>
        /// <param name="attributeName">The name of the attribute to be added.</param>
        /// <param name="attributeValue">The value of the attribute to be added.</param>
        public AddXmlAttributeInstaller(InstallationManager installationManager, string targetFilePath, string elementXPath, string attributeName, string attributeValue, Dictionary<string, string> namespaces)
            : base(installationManager, targetFilePath, elementXPath, namespaces)
        {
            _attributeName = attributeName;
            _attributeValue = attributeValue;
        }

        /// <summary>
        /// This constructor initializes the installer to add an attribute to the specified node.  If an attribute with the same name exists, it's unaltered.
        /// </summary>
        /// <param name="targetFilePath">The path to the target file.</param>
        /// <param name="elementXPath">The path to the xml node within the target file (xpath expression).</param>
        /// <param name="attributeName">The name of the attribute to be added.</param>
        /// <param name="attributeValue">The value of the attribute to be added.</param>
        public AddXmlAttributeInstaller(InstallationManager installationManager, string targetFilePath, string elementXPath, string attributeName, string attributeValue)
            : this(installationManager, targetFilePath, elementXPath, attributeName, attributeValue, null)
        {
        }


        /// <summary>
        /// This constructor initializes the installer to add an attribute to the specified node.  If an attribute with the same name exists, it's unaltered.
        /// </summary>
        /// <param name="targetFilePath">The path to the target file.</param>
        /// <param name="modXmlElement">A reference to the modification element defined in install.xml</param>
        public AddXmlAttributeInstaller(InstallationManager installationManager, string targetFilePath, XmlElement modXmlElement, Dictionary<string, string> namespaces)
            : base(installationManager, targetFilePath, modXmlElement, namespaces)
        {
            // Both attributes are required on the modification element. A missing one raises a
            // NullReferenceException at construction.
            _attributeName = modXmlElement.Attributes["attributeName"].Value;
            _attributeValue = modXmlElement.Attributes["attributeValue"].Value;
        }

        /// <summary>
        /// This constructor initializes the installer to add an attribute to the specified node.  If an attribute with the same name exists, it's unaltered.
        /// </summary>
        /// <param name="targetFilePath">The path to the target file.</param>
        /// <param name="modXmlElement">A reference to the modification element defined in install.xml</param>
        public AddXmlAttributeInstaller(InstallationManager installationManager, string targetFilePath, XmlElement modXmlElement)
            : this(installationManager, targetFilePath, modXmlElement,  null)
        {
        }

        /// <summary>
        /// This actually modifies the target file.  Rollback to restore the original.
        /// </summary>
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            // The backup is taken before any change. Rollback restores it only if ChangesMade was
            // called during this run.
            Backup();

            foreach (XmlNode node in GetNodes())
            {
                // Only elements are changed, and an attribute that already exists keeps its value.
                // Running the installer again is therefore a no-op and does not mark changes.
                if (node.NodeType == XmlNodeType.Element && node.Attributes[_attributeName] == null)
                {
                    XmlAttribute a = node.OwnerDocument.CreateAttribute(_attributeName);
                    a.Value = _attributeValue;
                    node.Attributes.Append(a);
                    ChangesMade();
                }
            }

            // When no node matched or every match already had the attribute, nothing is saved and
            // the files stay as they were.
            Save();
        }

        /// <summary>
        /// This method rolls back the changes made by restoring the backed up files.
        /// </summary>
        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);

            try
            {
                // Failures during rollback are reported rather than thrown, so the rest of the
                // rollback can still run.
                RestoreBackup();
            }
            catch (Exception e)
            {
                ReportRollbackFailure(e);
            }
        }
    }
}
