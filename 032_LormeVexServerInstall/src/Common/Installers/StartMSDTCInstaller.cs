using System;
using System.Collections;
using System.Configuration.Install;
using System.Linq;
using System.ServiceProcess;

namespace LormeVexServer.Install.Common.Installers
{
    /// <summary>
    /// Starts the Microsoft Distributed Transaction Coordinator (MSDTC) service. Where there is no
    /// such service (no Windows service manager, or MSDTC not installed) it does nothing.
    /// </summary>
    public class StartMSDTCInstaller : Installer
    {
        private const string ServiceName = "MSDTC";

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return;

            ServiceController service = ServiceController.GetServices().FirstOrDefault(s => string.Equals(s.ServiceName, ServiceName, StringComparison.OrdinalIgnoreCase));
            if (service != null && service.Status != ServiceControllerStatus.Running)
            {
                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMinutes(1));
            }
        }
    }
}
