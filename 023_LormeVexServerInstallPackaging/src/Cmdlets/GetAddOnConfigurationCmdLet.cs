/*
 * Provides Get-LormeVexAddOnConfiguration. Once the base class has loaded the packaging
 * implementation, each record goes to GetConfiguration with this cmdlet as its context.
 */
using System.Management.Automation;

namespace LormeVexServer.Install.Packaging.Cmdlets
{
    [Cmdlet("Get", "LormeVexAddOnConfiguration")]
    public class GetAddOnConfigurationCmdLet : PackagingCmdLet
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
			Commands.GetConfiguration(this);
        }

        protected override void EndProcessing()
        {
            base.EndProcessing();
        }

        protected override void StopProcessing()
        {
            base.StopProcessing();
        }
    }
}
