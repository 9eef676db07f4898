/*
 * Trace listener whose log file is fixed at construction: a new file named from the current time
 * and the app domain, placed in the directory part of the given path.
 */
namespace LormeVexServer.Install
{
    using System;
    using System.Diagnostics;
    using System.IO;

    using System.Windows.Forms;
    public class RotatingTextWriterTraceListener : TextWriterTraceListener
    {
        public RotatingTextWriterTraceListener(string fileName, string name)
            : base(GenerateFilename(fileName), name)
        {
        }

        public RotatingTextWriterTraceListener(string fileName)
            : base(GenerateFilename(fileName))
        {
        }

        protected static string GenerateFilename(string baseName)
        {
            baseName = Environment.ExpandEnvironmentVariables(baseName);
            // Only the directory part is kept; a bare name such as "trace.log" gives an empty
            // directory, which resolves to the startup path.
            string path = Path.GetDirectoryName(baseName);
            if (!Path.IsPathRooted(path))
            {
                path = Path.Combine(Application.StartupPath, path);
            }

            // Colons in the sortable time format become spaces, since Windows file names cannot
            // contain them.
            string filename = string.Format("{0} {1}.log", DateTime.Now.ToString("s").Replace(':', ' '), AppDomain.CurrentDomain.FriendlyName);

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            return Path.Combine(path, filename);
        }
    }
}
