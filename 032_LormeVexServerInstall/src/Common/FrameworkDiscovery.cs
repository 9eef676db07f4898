using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace LormeVexServer.Install.Common
{
    /// <summary>
    /// Finds the folders of the installed .NET Framework versions, %WINDIR%\Microsoft.NET\Framework[64]\v*.
    /// Where there is no Windows folder (Mono on another system), the NetFramework folder beside this
    /// assembly, which holds stand-ins of the framework's tools and scripts, stands for every version.
    /// </summary>
    public static class FrameworkDiscovery
    {
        /// <summary>
        /// Gets a value indicating whether the 64-bit .NET Framework is installed (a 64-bit Windows).
        /// </summary>
        public static bool IsFramework64
        {
            get
            {
                string windowsDirectory = Environment.GetEnvironmentVariable("WINDIR");
                return !String.IsNullOrEmpty(windowsDirectory) &&
                    Directory.Exists(Path.Combine(Path.Combine(windowsDirectory, "Microsoft.NET"), "Framework64"));
            }
        }

        /// <summary>
        /// Gets the newest 32-bit framework folder whose version matches a pattern.
        /// </summary>
        /// <param name="versionPattern">The version part of the folder name, with wildcards, e.g. "2.*" for v2.0.50727.</param>
        /// <param name="directory">The folder found, or null.</param>
        /// <returns>True if a folder was found.</returns>
        public static bool GetFramework32Directory(string versionPattern, out DirectoryInfo directory)
        {
            return GetDirectory("Framework", versionPattern, out directory);
        }

        /// <summary>
        /// Gets the newest framework folder whose version matches a pattern, the 64-bit one on a
        /// 64-bit Windows.
        /// </summary>
        /// <param name="versionPattern">The version part of the folder name, with wildcards, e.g. "2.*" for v2.0.50727.</param>
        /// <param name="directory">The folder found, or null.</param>
        /// <returns>True if a folder was found.</returns>
        public static bool GetFrameworkDirectory(string versionPattern, out DirectoryInfo directory)
        {
            return GetDirectory(IsFramework64 ? "Framework64" : "Framework", versionPattern, out directory);
        }

        /// <summary>
        /// Gets the folder of the Windows Workflow Foundation SQL persistence scripts
        /// (SqlPersistenceService_Schema.sql and SqlPersistenceService_Logic.sql).
        /// </summary>
        public static DirectoryInfo GetWWFScriptDirectory()
        {
            DirectoryInfo frameworkDirectory = GetRequiredDirectory(GetFramework32Directory, "3.0");
            return new DirectoryInfo(Path.Combine(Path.Combine(Path.Combine(frameworkDirectory.FullName, "Windows Workflow Foundation"), "SQL"), "EN"));
        }

        /// <summary>
        /// Gets the folder of aspnet_regsql.exe, the ASP.NET 2.0 framework folder.
        /// </summary>
        public static DirectoryInfo GetAspNetScriptDirectory()
        {
            return GetRequiredDirectory(GetFrameworkDirectory, "2.0.*");
        }

        private delegate bool DirectoryFinder(string versionPattern, out DirectoryInfo directory);

        private static DirectoryInfo GetRequiredDirectory(DirectoryFinder finder, string versionPattern)
        {
            DirectoryInfo directory;
            if (!finder(versionPattern, out directory))
            {
                throw new DirectoryNotFoundException(String.Format("The folder of the .NET Framework v{0} was not found.", versionPattern));
            }
            return directory;
        }

        private static bool GetDirectory(string frameworkFolderName, string versionPattern, out DirectoryInfo directory)
        {
            string windowsDirectory = Environment.GetEnvironmentVariable("WINDIR");
            if (String.IsNullOrEmpty(windowsDirectory))
            {
                directory = new DirectoryInfo(Path.Combine(Path.GetDirectoryName(typeof(FrameworkDiscovery).Assembly.Location), "NetFramework"));
                return directory.Exists;
            }

            DirectoryInfo frameworks = new DirectoryInfo(Path.Combine(Path.Combine(windowsDirectory, "Microsoft.NET"), frameworkFolderName));
            directory = frameworks.Exists
                ? frameworks.GetDirectories("v" + versionPattern).OrderBy(d => d.Name).LastOrDefault()
                : null;
            return directory != null;
        }
    }
}
