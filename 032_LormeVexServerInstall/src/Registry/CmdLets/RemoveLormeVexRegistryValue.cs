/*
 * Removes a registry value by running the same installer path that Set-LormeVexRegistryValue uses,
 * with a null value. The work goes through a RegistryInstallationManager that wraps this cmdlet's
 * InstallationManager.
 */
using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;
using LormeVexServer.Install.Registry;

namespace LormeVexServer.Install.Registry.CmdLets
{
    [Cmdlet(VerbsCommon.Remove, "LormeVexRegistryValue")]
    public class RemoveLormeVexRegistryValue : InstallationCmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true), ValidateNotNullOrEmpty]
        public string KeyName { get; set; }

        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true), ValidateNotNullOrEmpty]
        public string ValueName { get; set; }

        protected override void ProcessRecord()
        {
            // Passing null as the value is the only difference from the Set cmdlet's call.
            new RegistryInstallationManager(InstallationManager).SetRegistryValue(KeyName, ValueName, null);
            base.ProcessRecord();
        }
    }
}
