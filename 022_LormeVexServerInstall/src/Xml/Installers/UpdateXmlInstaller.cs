/*
 * Turns a modification XML file into a chain of child installers that edit one target file. The
 * constructor parses the modification file and adds a FileBackupInstaller for the target, followed
 * by one XML installer per element child of the root, in document order. Each child reloads the
 * target in its own Install and saves its own changes, so later operations see earlier results.
 */
using System;
using System.Configuration.Install;
using System.Xml;
using LormeVexServer.Install.Common.Installers;

namespace LormeVexServer.Install.Xml.Installers
{
    /// <summary>
    /// Main functionality for the modify xml file feature of the install module.
    /// </summary>
    internal class UpdateXmlInstaller : Installer
    {
        #region fields

        private string _modificationsFilePath;
        private string _targetFilePath;
        private InstallationManager _installationManager;
        
        #endregion
        #region constructors
        internal UpdateXmlInstaller(InstallationManager installationManager, string targetFilePath, string modificationsFilePath)
        {
            _installationManager = installationManager;
            _modificationsFilePath = modificationsFilePath;
            _targetFilePath = targetFilePath;
            SetUpSubInstallers();
        }

        #endregion

        #region private helpers
        private void SetUpSubInstallers()
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;
            // Parsing happens at construction, so a malformed modification file throws before any
            // installer runs.
            xmlDocument.Load(_modificationsFilePath);
            
            // Added first so the target is backed up before any child edits it; children built
            // from modification XML skip their own backup and restore and rely on this one.
            FileBackupInstaller backupInstaller = new FileBackupInstaller(_targetFilePath);
            this.Installers.Add(backupInstaller);
            
            foreach (XmlNode node in xmlDocument.DocumentElement.ChildNodes)
            {
                if(node.NodeType == XmlNodeType.Element)
                    Installers.Add(CreateInstallerFromElement(node as XmlElement));
            }
        }

        private XmlInstallerBase CreateInstallerFromElement(XmlElement xmlElement)
        {
            // Names match case-sensitively; for example a setAttribute element with path,
            // attributeName and attributeValue attributes becomes a SetXmlAttributeInstaller. Any
            // other name throws, aborting construction of the whole update.
            switch (xmlElement.Name)
            {
                case "add":
                case "addBlock":
                    return new AddXmlBlockInstaller(_installationManager, _targetFilePath, xmlElement);
                case "set":
                case "setAttribute":
                    return new SetXmlAttributeInstaller(_installationManager, _targetFilePath, xmlElement);
                case "addAttribute":
                    return new AddXmlAttributeInstaller(_installationManager, _targetFilePath, xmlElement);
                case "remove":
                case "delete":
                    return new DeleteXmlNodeInstaller(_installationManager, _targetFilePath, xmlElement);
                default:
                    throw new ArgumentException(string.Format("{0} is not a valid update xml operation.", xmlElement.Name));
            }
        }
        #endregion
    }
}
