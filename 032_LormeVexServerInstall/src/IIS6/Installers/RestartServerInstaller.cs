using System.Collections;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Diagnostics;

namespace LormeVexServer.Install.IIS6.Installers
{
    /// <summary>
    /// This is used for restarting IIS
    /// </summary>
    public class RestartServerInstaller : Installer
    {
        private InstallationManager _installationManager;

        public RestartServerInstaller(InstallationManager installationManager)
        {
            _installationManager = installationManager;
        }

        /// <summary>
        /// Performs the steps to restart IIS
        /// </summary>
        /// <param name="stateSaver">An <see cref="T:System.Collections.IDictionary"></see>
        /// that is empty, that is used to hold any state created by the <see cref="T:System.Configuration.Install.Installer.Install(System.Collections.IDictionary)"></see> method.</param>
        /// <exception cref="T:System.Configuration.Install.InstallException"> exception occurred in the participating Install method of another installer. </exception>
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            // Preferring to stop and start (instead of restart) to make sure it's really stopped before starting again. Stop blocks until it's actually stopped and only returns once it is.
            Process.Start(GetHiddenStartInfo("net.exe", "stop w3svc")).WaitForExit();
            // Both commands wait for net.exe to exit, so start runs only after stop has finished.
            // Exit codes are not checked.
            Process.Start(GetHiddenStartInfo("net.exe", "start w3svc")).WaitForExit();
		}

		private static ProcessStartInfo GetHiddenStartInfo(string fileName, string arguments)
		{
			// The window is hidden so that the net.exe console does not appear during
			// installation.
			return new ProcessStartInfo(fileName, arguments)
			{
				WindowStyle = ProcessWindowStyle.Hidden
			};
		}
    }
}
