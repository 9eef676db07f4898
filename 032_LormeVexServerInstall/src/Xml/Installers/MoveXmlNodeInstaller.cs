using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace LormeVexServer.Install.Xml.Installers
{
    /// <summary>
    /// Installer class for moving an XML element to a new location in the tree
    /// </summary>
    public class MoveXmlNodeInstaller : XmlInstallerBase
    {
        // in-memory variables
        private string _destinationNodeXPath;

        /// <summary>
        /// manual constructor
        /// </summary>
        /// <param name="installationManager"></param>
        /// <param name="targetFilePath"></param>
        /// <param name="sourceNodeXPath"></param>
        /// <param name="destinationNodeXPath"></param>
        /// <param name="namespaces"></param>
        public MoveXmlNodeInstaller(InstallationManager installationManager,
            string targetFilePath,
            string sourceNodeXPath,
            string destinationNodeXPath,
            Dictionary<string, string> namespaces) : base(installationManager, targetFilePath, sourceNodeXPath, namespaces)
        {
            // Only the source path goes to the base class; the destination path is resolved
            // separately at install time.
            _destinationNodeXPath = destinationNodeXPath;
        }
        /// <summary>
        /// Manual constructor without namespaces
        /// </summary>
        /// <param name="installationManager"></param>
        /// <param name="targetFilePath"></param>
        /// <param name="sourceNodeXPath"></param>
        /// <param name="destinationNodeXPath"></param>
        public MoveXmlNodeInstaller(InstallationManager installationManager,
            string targetFilePath,
            string sourceNodeXPath,
            string destinationNodeXPath) : this(installationManager, targetFilePath, sourceNodeXPath, destinationNodeXPath, null)
        {
        }
        /// <summary>
        /// constructor from xml modification file
        /// </summary>
        /// <param name="installationManager"></param>
        /// <param name="targetFilePath"></param>
        /// <param name="sourceNodeXmlElement"></param>
        /// <param name="namespaces"></param>
        public MoveXmlNodeInstaller(InstallationManager installationManager,
            string targetFilePath,
            XmlElement sourceNodeXmlElement,
            Dictionary<string, string> namespaces) : base(installationManager, targetFilePath, sourceNodeXmlElement, namespaces)
        {
            // The modification element must carry a destinationPath attribute; without it this
            // throws a NullReferenceException while the installer is being built.
            _destinationNodeXPath = sourceNodeXmlElement.Attributes["destinationPath"].Value;
        }
        /// <summary>
        /// constructor from xml modification file without namespaces
        /// </summary>
        /// <param name="installationManager"></param>
        /// <param name="targetFilePath"></param>
        /// <param name="sourceNodeXmlElement"></param>
        public MoveXmlNodeInstaller(InstallationManager installationManager,
            string targetFilePath,
            XmlElement sourceNodeXmlElement) : this(installationManager, targetFilePath, sourceNodeXmlElement, null)
        {
        }

        /// <see cref="InstallerBase.Install" />
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            // Backup comes before the move so a rollback restores both the old and the new
            // location.
            Backup();

            XmlNodeList sourceNodes = GetNodes();
            // Only the first match of either path is used; further matches are ignored, and no
            // match at all leaves the file untouched.
            if(sourceNodes.Count > 0)
            {
                XmlNode sourceNode = sourceNodes.Item(0);
                if(sourceNode != null)
                {
                    XmlNodeList destinationNodes = GetNodes(_destinationNodeXPath);
                    if (destinationNodes.Count > 0)
                    {
                        XmlNode destinationNode = destinationNodes.Item(0);
                        if (destinationNode != null)
                        {
                            // remove namespaces from outer xml
                            XmlText outerXml = destinationNode.OwnerDocument.CreateTextNode(Regex.Replace(sourceNode.OuterXml, @" xmlns=""[^""]*?""", ""));
                            // The source is reparsed from text instead of being moved as a node,
                            // so the copy belongs to the destination document with the default
                            // namespace declaration dropped.
                            using (XmlTextReader reader = new XmlTextReader(new StringReader(outerXml.Value)))
                            {
                                // remove preceeding whitespace
                                reader.Read();


                                // ReadNode needs the reader positioned on the element, which is
                                // why Read was called once beforehand.
                                XmlNode importNode = destinationNode.OwnerDocument.ReadNode(reader);

                                // now we are ready to do the move
                                destinationNode.AppendChild(importNode);
                                // Removal happens only after the copy is appended, so a failed
                                // import leaves the source in place.
                                sourceNode.ParentNode.RemoveChild(sourceNode);
                                ChangesMade();
                            }
                        }
                    }
                    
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
