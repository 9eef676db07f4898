/*
 * Runs a data import through the InstallationManager. When asked, it also sets the pageStartId
 * attribute on the first site's siteSettings element in the web.config at the root of the
 * destination directory.
 */
using System.Configuration.Install;
using System.IO;
using LormeVexServer.Install.Modules.Installers;
using LormeVexServer.Install.Xml.Installers;

namespace LormeVexServer.Install.Modules
{
    public class ModulesInstallationManager
    {
        public void ImportData(InstallationManager installationManager, string destinationDirectory, string virtualDirectory, string importSource, DatabaseDestination destination, bool updateStartPageAttribute)
        {
            ImportDataInstaller importInstaller = new ImportDataInstaller(installationManager, destinationDirectory, virtualDirectory, importSource, destination, updateStartPageAttribute);
            installationManager.Install(importInstaller);

            // Update startPageId attribute in the web.config 
            if (updateStartPageAttribute)
            {
                string configFilePath = Path.Combine(destinationDirectory, "web.config");
                SetXmlAttributeInstaller setAttributeInstaller = new SetXmlAttributeInstaller(installationManager,
                                                                                               configFilePath,
                                                                                               "/configuration/lormevex:episerver/lormevex:sites/lormevex:site[1]/lormevex:siteSettings",
                                                                                               "pageStartId", "0");
                
                // Linking the attribute installer to the import installer lets the import replace
                // the placeholder value 0 with the ID of the copied page. Both installers are then
                // handed to the same InstallationManager.
                importInstaller.ConfigInstaller = setAttributeInstaller;
                installationManager.Install(setAttributeInstaller);
            }
        }

    }
}
