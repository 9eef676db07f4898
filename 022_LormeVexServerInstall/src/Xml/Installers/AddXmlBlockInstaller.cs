/*
 * Merges a set of XML nodes into every node matched by an XPath, using XmlMerge with the target
 * document's namespace manager so the lormevex prefix is available. The nodes come either from a
 * parsed block or from the children of a modification-file entry.
 */
using System;
using System.Collections;
using System.Xml;

namespace LormeVexServer.Install.Xml.Installers
{
    internal class AddXmlBlockInstaller : XmlInstallerBase
    {
        private XmlNodeList _xmlNodes;

        internal AddXmlBlockInstaller(InstallationManager installationManager, string targetFilePath, string elementXPath, XmlNodeList xmlNodes)
            : base(installationManager, targetFilePath, elementXPath)
        {
            _xmlNodes = xmlNodes;
        }

        internal AddXmlBlockInstaller(InstallationManager installationManager, string targetFilePath, XmlElement modXmlElement)
            : base(installationManager, targetFilePath, modXmlElement)
        {
            _xmlNodes = modXmlElement.ChildNodes;
        }
        
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            Backup();
            XmlMerge xmlMerge = new XmlMerge(this.NamespaceManager);
            
            foreach (XmlNode targetNode in GetNodes())
            {
                xmlMerge.MergeNodesRecursive(_xmlNodes, targetNode);
                // Marked as changed for each matched target whatever the merge does, so the file
                // is saved whenever the XPath matches anything; with no match nothing is written.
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
