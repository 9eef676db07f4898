/*
 * Writes a registry value by wrapping it in a SetRegistryValueInstaller and submitting it through
 * this cmdlet's InstallationManager. Key name, value name and value are all mandatory and may come
 * from pipeline properties.
 */
using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;
using LormeVexServer.Install.Registry;
using LormeVexServer.Install.Registry.Installers;

namespace LormeVexServer.Install.Registry.CmdLets
{
    [Cmdlet(VerbsCommon.Set, "LormeVexRegistryValue")]
    public class SetLormeVexRegistryValue : LormeVexServer.Install.Common.Cmdlets.InstallationCmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true), ValidateNotNullOrEmpty]
        public string KeyName { get; set; }

        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true), ValidateNotNullOrEmpty]
        public string ValueName { get; set; }

        /// <summary>
        /// ValidateNotNullOrEmpty rejects a null Value at binding time. So this cmdlet never sends
        /// null, which is the value the Remove cmdlet uses.
        /// </summary>
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true), ValidateNotNullOrEmpty]
        public object Value { get; set; }

        protected override void ProcessRecord()
        {
            new RegistryInstallationManager(InstallationManager).SetRegistryValue(KeyName, ValueName, Value);
            base.ProcessRecord();
        }
    }
}
