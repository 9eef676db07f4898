/*
 * Turns a registry write into a SetRegistryValueInstaller and passes it to the InstallationManager
 * given at construction. This makes the write run through that manager's Install call.
 */
using LormeVexServer.Install.Registry.Installers;

namespace LormeVexServer.Install.Registry
{
    public class RegistryInstallationManager
    {
        private InstallationManager _installationManager;
        public RegistryInstallationManager(InstallationManager installationManager)
        {
            _installationManager = installationManager;
        }

        public void SetRegistryValue(string keyName, string valueName, object value)
        {
            // A new installer is created for each call. The manager is shared across calls.
            _installationManager.Install(new SetRegistryValueInstaller(keyName, valueName, value));
        }
    }
}
