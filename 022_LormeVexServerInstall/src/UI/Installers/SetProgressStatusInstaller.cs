/*
 * Reports a progress status as one step of an installation. Install forwards Activity and Status
 * to the installation manager in immediate mode and swallows any exception, so progress reporting
 * never fails the installation.
 */
using System.Collections.Generic;
using System.Configuration.Install;
using System.Collections;

namespace LormeVexServer.Install.UI.Installers
{
    internal class SetProgressStatusInstaller : Installer
    {
        /// <summary>
        /// Set by the caller before Install runs, and read only there together with Status.
        /// </summary>
        public string Activity { get; set; }

        public string Status { get; set; }

        private InstallationManager _installationManager;

       internal SetProgressStatusInstaller(InstallationManager installationManager)
       {
           this._installationManager = installationManager;
       }

       public override void Install(System.Collections.IDictionary stateSaver)
       {
           // Just report progress updated
           try
           {
               base.Install(stateSaver);
               // A null manager turns the step into a no-op.
               if (_installationManager != null)
               {
                   _installationManager.UpdateProgressStatus(this.Activity, this.Status, WriteMode.Immediate);
               }
           }
           catch
           {
               // Ignored
           }
       }
    }
}
