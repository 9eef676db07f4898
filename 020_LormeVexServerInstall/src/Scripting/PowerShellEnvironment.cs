/*
 * Runs a PowerShell script file in a new runspace, bound to the given host when there is one, and
 * passes the named parameters. Output is piped to out-default so it reaches the host. Scripts
 * under one fixed folder get a snap-in command added first, and the runspace and pipeline are
 * disposed when the synchronous Invoke returns or throws.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Management.Automation.Host;
using System.Management.Automation.Runspaces;

namespace LormeVexServer.Install.Scripting
{
    public class PowerShellEnvironment
    {
        private bool IsR2VersionScript(PowerShellScriptInfo scriptFileInfo)
        {
            // Case-sensitive substring test on the full script path, so a script anywhere inside
            // that folder matches.
            return
                scriptFileInfo.ScriptFile.FullName.IndexOf(@"\LormeVexServer\CMS\5.2.375.7\") >= 0;
        }

        internal void RunScript(PowerShellScriptInfo scriptFileInfo, IDictionary<string, object> parameters, PSHost host)
        {
            Runspace runspace = null;

            if (host != null)
            {
                runspace = RunspaceFactory.CreateRunspace(host);
            }
            else
            {
                runspace = RunspaceFactory.CreateRunspace();
            }

            using (runspace)
            {
                runspace.Open();

                using (Pipeline pipeline = runspace.CreatePipeline())
                {
                    if (IsR2VersionScript(scriptFileInfo))
                    {
                        // The true argument makes the text run as a script rather than be looked
                        // up as a command name, so the statement with its trailing semicolon is
                        // accepted.
                        Command addSnapins = new Command("add-pssnapin LormeVexServer.Install.SnapIn.5.2.375.7;", true);
                        pipeline.Commands.Add(addSnapins);
                    }

                    Command runScript = new Command(scriptFileInfo.ScriptFile.FullName);

                    foreach (var parameter in parameters)
                    {
                        // Values are passed as given; from the command line, switches arrive as
                        // bool and every other value as a string.
                        runScript.Parameters.Add(parameter.Key, parameter.Value);
                    }

                    pipeline.Commands.Add(runScript);
                    pipeline.Commands.Add("out-default");
                    pipeline.Invoke();
                }
            }
        }
    }
}
