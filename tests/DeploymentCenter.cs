using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace LormeVexServer.Tests
{
    /// <summary>
    /// Starts the Deployment Center as its own process, the way a user runs it.
    /// </summary>
    internal static class DeploymentCenter
    {
        internal static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');

        internal static int Run(params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono",
                "MelmeRen.exe " + string.Join(" ", args.Select(a => "\"" + a + "\"").ToArray()));
            start.WorkingDirectory = Folder;
            start.UseShellExecute = false;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(start))
            {
                if (!process.WaitForExit(120000))
                {
                    process.Kill();
                    throw new TimeoutException("MelmeRen.exe " + string.Join(" ", args));
                }
                return process.ExitCode;
            }
        }
    }

    internal static class Scratch
    {
        internal static string NewFolder()
        {
            string path = Path.Combine(Path.GetTempPath(), "lvs-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
