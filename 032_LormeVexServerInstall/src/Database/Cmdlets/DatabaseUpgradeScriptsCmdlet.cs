/*
 * PowerShell cmdlet that lists .sql upgrade scripts in a folder. Each file name encodes a
 * from-version and a to-version separated by "to". The cmdlet keeps every script whose version
 * span overlaps the requested span, treating a missing bound as open. It writes the matching paths
 * as a single list object.
 */
using System;
using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;
using System.IO;
using System.Collections.Generic;

namespace LormeVexServer.Install.Database.Cmdlets
{
    [Cmdlet(VerbsCommon.Get, "DatabaseUpgradeScripts", SupportsShouldProcess = true)]
    public class DatabaseUpgradeScriptsCmdlet : InstallationCmdlet
    {
        [ValidateNotNullOrEmpty()]
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, ValueFromPipeline = true, Position = 0)]
        public string Folder { get; set; }

        [Parameter(ValueFromPipelineByPropertyName = true, ValueFromPipeline = true, Position = 1)]
        public Version GetScriptsFromVersion { get; set; }

        [Parameter(ValueFromPipelineByPropertyName = true, ValueFromPipeline = true, Position = 2)]
        public Version GetScriptsToVersion { get; set; }

        protected override void ProcessRecord()
        {
            List<String> dbScripts = new List<string>();
            // The "*to*.sql" mask picks up only files with "to" somewhere in their names.
            foreach (string f in Directory.GetFiles(Folder, "*to*.sql"))
            {
                //take version info
                FileInfo scriptFile = new FileInfo(f);
                // The name is split at the first "to", matched case-insensitively. The to-part
                // keeps its ".sql" extension, but GetVersion reads only the first 19 characters of
                // it.
                int idx = scriptFile.Name.IndexOf("to", StringComparison.OrdinalIgnoreCase);
                string fromVersion = scriptFile.Name.Substring(0, idx);
                string toVersion = scriptFile.Name.Substring(idx + 2);

                Version FromVersion = GetVersion(fromVersion);
                Version ToVersion = GetVersion(toVersion);

                if (GetScriptsFromVersion == null || (GetScriptsFromVersion <= ToVersion))
                {
                    if (GetScriptsToVersion == null || (FromVersion <= GetScriptsToVersion))
                    {
                        dbScripts.Add(f);
                    }
                }
            }
            // The list is written as one pipeline object rather than one object per path.
            WriteObject(dbScripts);
        }

        private Version GetVersion(string version)
        {
            // Fixed-width parsing expects four 4-digit fields, each followed by one separator
            // character, starting at offsets 0, 5, 10 and 15. For example, "0001.0002.0003.0004"
            // gives 1.2.3.4. A shorter name throws ArgumentOutOfRangeException, and non-digits
            // throw FormatException.
            int major = Convert.ToInt32(version.Substring(0, 4));
            int minor = Convert.ToInt32(version.Substring(5, 4));
            int buildMajor = Convert.ToInt32(version.Substring(10, 4));
            int buildMinor = Convert.ToInt32(version.Substring(15, 4));

            return new Version(major, minor, buildMajor, buildMinor);
        }
    }
}
