using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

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

    /// <summary>
    /// Runs the program's Main in this process, answering the message box it shows; returns the
    /// box's caption and text.
    /// </summary>
    internal static class MessageBoxes
    {
        internal static string[] Answer(Action run)
        {
            string[] shown = null;
            Thread answer = new Thread(() =>
            {
                for (int i = 0; i < 600 && shown == null; i++)
                {
                    Thread.Sleep(100);
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name.Contains("MessageBox")).ToArray())
                    {
                        shown = new string[] { box.Text, Text(box) };
                        box.Invoke((MethodInvoker)box.Close);
                    }
                }
            });
            answer.IsBackground = true;
            answer.Start();
            run();
            answer.Join();
            return shown;
        }

        /// <summary>
        /// The text of a message box (its longest string field).
        /// </summary>
        internal static string Text(Form box)
        {
            return box.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                .Where(f => f.FieldType == typeof(string)).Select(f => (string)f.GetValue(box))
                .OrderByDescending(t => t == null ? 0 : t.Length).First();
        }

        internal static int Main(params string[] args)
        {
            MethodInfo main = typeof(LormeVexServer.Install.UI.RunScriptForm).Assembly.EntryPoint;
            int exitCode = (int)main.Invoke(null, new object[] { args });
            // Main leaves its instance mutex to the process's exit; this process goes on.
            using (Mutex instance = Mutex.OpenExisting(@"Global\LormeVexServer.Install.Program"))
            {
                instance.ReleaseMutex();
            }
            return exitCode;
        }
    }

    /// <summary>
    /// The sites of the web server stand-in.
    /// </summary>
    internal static class Sites
    {
        /// <summary>
        /// Removes the site and the application pool of its name, where there are.
        /// </summary>
        internal static void Remove(string name)
        {
            using (Microsoft.Web.Administration.ServerManager server = new Microsoft.Web.Administration.ServerManager())
            {
                if (server.Sites[name] != null)
                {
                    server.Sites.Remove(server.Sites[name]);
                }
                if (server.ApplicationPools[name] != null)
                {
                    server.ApplicationPools.Remove(server.ApplicationPools[name]);
                }
                server.CommitChanges();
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
