using System;
using System.Configuration;
using System.IO;
using Microsoft.Win32;
using LormeVexServer.Install.Common;

namespace LormeVexServer.Install.MetaData
{
    public static class MetaDataUtility
    {
        /// <summary>
        /// The folder named by the setting CompatibilityMatrixDirectoryPath of the program's config
        /// (relative to the program's folder), or else the ProgramFiles folder by convention.
        /// </summary>
        public static string CompatibilityMatrixDirectoryPath
        {
            get
            {
                string configuredPath = ConfigurationManager.AppSettings["CompatibilityMatrixDirectoryPath"];
                if (!string.IsNullOrEmpty(configuredPath))
                {
                    return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, configuredPath);
                }

                // Resolved each call from the ProgramFiles folder of the current process.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"LormeVexServer\Shared\Install");
            }
        }

        public static string CompatibilityMatrixFileName
        {
            get
            {
                return "CompatibilityMatrix.config";
            }
        }

        /// <summary>
        /// Returns the full path (including filename) to the a CompatibilityMatrix.config
        /// file located in the ProgramFiles folder by convention.
        /// </summary>
        public static string CompatibilityMatrixFilePath
        {
            get
            {
                return Path.Combine(CompatibilityMatrixDirectoryPath, CompatibilityMatrixFileName);
            }
        }

        /// <summary>
        /// Returns a reference to the local machine HKEY_LOCAL_MACHINE\SOFTWARE\LormeVexServer (on 64 bit platforms this will
        /// translate to SOFTWARE\Wow6432Node\LormeVexServer) open for reading.
        /// </summary>
        public static RegistryKey RegistryProductRootKey
        {
            get
            {
                // Returns null when the key does not exist; RegistryProductFinder handles a null
                // root by returning no products. The caller owns the key.
                return Microsoft.Win32.Registry.LocalMachine.OpenSubKey(FrameworkDiscovery.IsFramework64 ? @"Software\Wow6432Node\LormeVexServer" : @"Software\LormeVexServer");
            }
        }
    }
}
