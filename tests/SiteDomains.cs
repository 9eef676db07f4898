using System;
using System.Diagnostics;

namespace LormeVexServer.Tests
{
    /// <summary>
    /// Test bodies run as a site runs them: in a new application domain whose configuration is the
    /// site's, on a database a stand-in's setup script makes.
    /// </summary>
    public static class SiteDomains
    {
        /// <summary>
        /// Runs the body (after start, if given) in a new application domain of the given name and
        /// configuration file; what it throws fails the test.
        /// </summary>
        internal static void Run(string name, string configurationFile, CrossAppDomainDelegate body, CrossAppDomainDelegate start = null)
        {
            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationBase = DeploymentCenter.Folder;
            setup.ConfigurationFile = configurationFile;
            AppDomain domain = AppDomain.CreateDomain(name, null, setup);
            try
            {
                Runner runner = (Runner)domain.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName);
                string error = runner.Run(start, body);
                if (error != null)
                    throw new Xunit.Sdk.XunitException(error);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// Runs a stand-in's database setup script (bash) with its arguments; throws with its output
        /// if it fails.
        /// </summary>
        internal static void SetUpDatabase(string script, string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo("bash", "\"" + script + "\" " + arguments);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException("setup-db.sh failed: " + output);
            }
        }

        public class Runner : MarshalByRefObject
        {
            public string Run(CrossAppDomainDelegate start, CrossAppDomainDelegate body)
            {
                try
                {
                    if (start != null)
                        start();
                    body();
                    return null;
                }
                catch (Exception e)
                {
                    return e.ToString();
                }
            }
        }
    }
}
