/*
 * Defines a Get-LormeVexUniqueMachineKey cmdlet that, for each pipeline record, writes one
 * UniqueMachineKey built from the two requested lengths.
 */
using System.Management.Automation;

using LormeVexServer.Install.Common.Cmdlets;

namespace LormeVexServer.Install.Common.Cmdlets
{
    [Cmdlet(VerbsCommon.Get, "LormeVexUniqueMachineKey", SupportsShouldProcess= true)]
    public class GetUniqueMachineKey : InstallationCmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage="The length of the key.")]
        public int? ValidationLength { get; set; }

        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The length of the key.")]
        public int? DecryptionLength { get; set; }

        protected override void ProcessRecord()
        {
            // Both lengths go to the UniqueMachineKey constructor unchanged, still as nullable
            // values.
            WriteObject(new UniqueMachineKey(ValidationLength, DecryptionLength));
        }
    }
}
