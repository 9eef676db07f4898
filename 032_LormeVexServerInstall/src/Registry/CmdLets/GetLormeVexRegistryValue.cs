/*
 * Reads one value from a key under HKLM and writes it to the pipeline. If the key or the value is
 * missing, it writes a warning and no output. Unlike the Set and Remove cmdlets in this folder, it
 * reads the registry directly and does not go through the installation manager.
 */
using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;
using System.Globalization;
using Microsoft.Win32;

namespace LormeVexServer.Install.Registry.CmdLets
{
    [Cmdlet(VerbsCommon.Get, "LormeVexRegistryValue")]
    public class GetLormeVexRegistryValue : InstallationCmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true), ValidateNotNullOrEmpty]
        public string KeyName { get; set; }

        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true), ValidateNotNullOrEmpty]
        public string ValueName { get; set; }

        protected override void ProcessRecord()
        {
            // OpenSubKey with only a name opens the key read-only. The using block releases the
            // handle on both early returns as well as after WriteObject.
            using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(KeyName))
            {
                if (key == null)
                {
                    WriteWarning(string.Format(CultureInfo.InvariantCulture, "No registry key '{0}' was found in HKLM.", KeyName));
                    return;
                }
                // GetValue returns null when no value has this name, so null here means the value
                // is absent.
                object valueToSet = key.GetValue(ValueName);
                if (valueToSet == null)
                {
                    WriteWarning(string.Format(CultureInfo.InvariantCulture, "No value with the name '{0}' found in the registry key '{1}'.", ValueName, KeyName));
                    return;
                }

                WriteObject(valueToSet);
            }
        }
    }
}
