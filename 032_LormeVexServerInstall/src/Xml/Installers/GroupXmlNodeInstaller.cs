/*
 * XML installer whose only member forwards the installation manager, target file, XmlElement and
 * namespace table to XmlInstallerBase, adding no behavior of its own.
 */
using System.Collections.Generic;
using System.Xml;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.Common.Cmdlets;

namespace LormeVexServer.Install.Xml.Installers
{
    public class GroupXmlNodeInstaller : XmlInstallerBase
    {
        public GroupXmlNodeInstaller(
            InstallationManager installationManager,
            string targetFilePath,
            XmlElement nodeXPath,
            Dictionary<string, string> namespaces)
            : base(installationManager, targetFilePath, nodeXPath, namespaces)
        {
        }
    }
}
