/*
 * Saves each XForm of one site again, run as a PowerShell cmdlet. ProcessRecord runs an XFormRemap
 * installer inside a RunInAppDomainInstaller for the selected site, with a progress wrapper that
 * reports through the installation manager. Install calls Save on each form from XForm.GetForms
 * and adds one to progress per form, and unlike the name decoder it does not call base.Install.
 */
using System;
using System.Configuration.Install;
using LormeVexServer.Data.Dynamic;
using LormeVexServer.Data.Dynamic.Providers;
using LormeVexServer.Install;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.Common.AppDomains;
using LormeVexServer.Install.Common.Cmdlets;
using LormeVexServer.Install.CMS.Common;
using LormeVexServer.Install.WebServer;
using LormeVexServer.XForms;
using System.Management.Automation;

namespace LormeVexServerUpgrade.CMS6
{
    [Cmdlet("Upgrade", "LormeVexXFormRemap", SupportsShouldProcess = true)]
    public class XFormRemapCmdlet : InstallationCmdlet
    {
        #region Input Parameters

        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, ValueFromPipeline = true, Position = 0)]
        [ValidateNotNullOrEmpty]
        public WebApplication SelectedSite { get; set; }

        /// <summary>
        /// Both switches are marked obsolete as errors, so compiled code that refers to them fails
        /// to build, and Install reads neither of them.
        /// </summary>
        [Parameter]
        [Obsolete("LormeVexServer CMS is no longer supported to run on Oracle", true)]
        public SwitchParameter RemapOracle { get; set; }

        [Parameter]
        [Obsolete("LormeVexServer CMS only supports SQL Server so this setting has no effect", true)]
        public SwitchParameter RemapSqlServer { get; set; }

        #endregion

        #region Cmdlet Operative

        protected override void ProcessRecord()
        {
            RunInAppDomainInstaller installer = new RunInAppDomainInstaller(true, this.InstallationManager, this.SelectedSite);
            installer.CreateAndAddInstaller<XFormRemap>().ProgressWrapper = new CrossDomainProgressWrapper(this.InstallationManager);
            this.InstallationManager.Install(installer);
        }

        #endregion
    }

    internal class XFormRemap : LormeVexServerCMSWrapper
    {
        #region Installer

        public override void Install()
        {
            base.ProgressWrapper.WriteProgress(ProgressType.GeneralCommand, "Remaping XForms");

            // No form values are changed here, so any change comes from what Save itself writes.
            foreach (var form in XForm.GetForms())
            {
                form.Save();
                base.ProgressWrapper.AddProgressPercentComplete(1);
            }

            base.ProgressWrapper.WriteProgress(ProgressType.GeneralCommand, "Remaping of XForm completed");
        }

        #endregion
    }
}
