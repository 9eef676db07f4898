using System;
using System.Reflection;
using LormeVexServer.Install.MetaData;
using Microsoft.Win32;

namespace LormeVexServer.Install.Common
{
    /// <summary>
    /// The installed LormeVexServer version these installation classes belong to, and the folder it
    /// is installed in.
    /// </summary>
    public static class Runtime
    {
        /// <summary>
        /// The version of this assembly, which is the installed version.
        /// </summary>
        public static Version Version
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version; }
        }

        /// <summary>
        /// The InstallPath of this version under the CMS product key (the key the Deployment Center
        /// lists installed products from); empty when the version is not registered.
        /// </summary>
        public static string Path
        {
            get
            {
                using (RegistryKey root = MetaDataUtility.RegistryProductRootKey)
                {
                    RegistryKey key = root == null ? null : root.OpenSubKey(@"CMS\" + Version);
                    return key == null ? String.Empty : (string)key.GetValue("InstallPath", String.Empty);
                }
            }
        }
    }
}
