/*
 * Decodes HTML entities in the stored names of one site's XForms, run as a PowerShell cmdlet.
 * ProcessRecord wraps an XFormNameDecoder in a RunInAppDomainInstaller for the selected site,
 * gives it a progress wrapper that reports through the installation manager, and runs it. The
 * decoder loads every form record as a property bag inside one data store transaction and saves
 * only those whose FormName changes when decoded. If no store is returned, only the start and
 * completion messages are written.
 */
using System.Configuration.Install;
using LormeVexServer.Data.Dynamic;
using LormeVexServer.Install;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.Common.AppDomains;
using LormeVexServer.Install.Common.Cmdlets;
using LormeVexServer.Install.CMS.Common;
using LormeVexServer.Install.WebServer;
using LormeVexServer.XForms;
using System.Management.Automation;
using System.Web;   

namespace LormeVexServerUpgrade.CMS6
{
    [Cmdlet("Upgrade", "LormeVexXFormNames", SupportsShouldProcess = true)]
    public class XFormNameDecodeCmdlet : InstallationCmdlet
    {
        #region Input Parameters

        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, ValueFromPipeline = true, Position = 0)]
        [ValidateNotNullOrEmpty]
        public WebApplication SelectedSite { get; set; }

        #endregion

        #region Cmdlet Operative

        protected override void ProcessRecord()
        {
            RunInAppDomainInstaller installer = new RunInAppDomainInstaller(true, this.InstallationManager, this.SelectedSite);
            // The progress wrapper must be set before Install runs, because XFormNameDecoder
            // writes all of its messages through it.
            installer.CreateAndAddInstaller<XFormNameDecoder>().ProgressWrapper = new CrossDomainProgressWrapper(this.InstallationManager);
            this.InstallationManager.Install(installer);
        }

        #endregion
    }

    internal class XFormNameDecoder : LormeVexServerCMSWrapper
    {
        #region Installer

        public override void Install()
        {
            base.Install();

            base.ProgressWrapper.WriteProgress(ProgressType.GeneralCommand, "Updating XForms");
            var store = XForm.GetStore();
            if (store != null)
            {
                var dsp = store.DataStoreProvider;
                // Every load and save runs inside a single ExecuteTransaction call on the store's
                // provider.
                dsp.ExecuteTransaction(delegate()
                    {
                        var forms = store.LoadAllAsPropertyBag();
                        foreach (var form in forms)
                        {
                            var remap = form["FormName"].ToString();
                            var decodedFormName = HttpUtility.HtmlDecode(remap);
                            // Only forms whose name changes on decoding are saved, so running it
                            // again makes no further changes; "A &amp; B" becomes "A & B".
                            if (decodedFormName != remap)
                            {
                                form["FormName"] = decodedFormName;
                                store.Save(form);

                                base.ProgressWrapper.WriteProgress(ProgressType.GeneralCommand,
                                                                   string.Format("Decoded name from '{0}' to '{1}'",
                                                                                 remap, decodedFormName));
                                }
                            // Progress goes up by one for each form, whether or not its name
                            // changed.
                            base.ProgressWrapper.AddProgressPercentComplete(1);
                        }
                    }
                );
            }
            base.ProgressWrapper.WriteProgress(ProgressType.GeneralCommand, "Updating of XForm completed");
        }

        #endregion
    }
}
