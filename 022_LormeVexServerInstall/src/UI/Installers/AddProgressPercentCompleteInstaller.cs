/*
 * Installer that, during Install, adds Percent to the installation manager's progress and writes
 * it immediately. Any exception, including one from child installers run by base.Install, is
 * swallowed. Set Percent before Install; when the manager is null, nothing is reported.
 */
using System.Collections.Generic;
using System.Configuration.Install;
using System.Collections;
using System.Management.Automation;

namespace LormeVexServer.Install.UI.Installers
{
    internal class AddProgressPercentCompleteInstaller : Installer
    {
        private InstallationManager _installationManager;

        public int Percent { get; set; }

        internal AddProgressPercentCompleteInstaller(InstallationManager installationManager)
        {
            _installationManager = installationManager;
        }

        public override void Install(IDictionary stateSaver)
        {
            try
            {
                base.Install(stateSaver);
                if (_installationManager != null)
                {
                    _installationManager.AddProgressPercentComplete(Percent, WriteMode.Immediate);
                }
            }
            catch { }
        }
    }
}
