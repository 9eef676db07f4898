using System;
using LormeVexServer.Install.MetaData;
using Microsoft.Win32;

namespace LormeVexServer.Install.Common
{
    /// <summary>
    /// One version of a LormeVexServer product, as registered on this machine under
    /// Software\LormeVexServer\&lt;name&gt;\&lt;version&gt;.
    /// </summary>
    public class Product
    {
        public Product(string name, Version version)
        {
            Name = name;
            Version = version;
        }

        public string Name { get; private set; }

        public Version Version { get; private set; }

        /// <summary>
        /// The InstallPath of this version; empty when the version is not registered.
        /// </summary>
        public string InstallationPath
        {
            get
            {
                using (RegistryKey root = MetaDataUtility.RegistryProductRootKey)
                {
                    RegistryKey key = root == null ? null : root.OpenSubKey(Name + @"\" + Version);
                    if (key == null)
                    {
                        return String.Empty;
                    }
                    using (key)
                    {
                        return (string)key.GetValue("InstallPath", String.Empty);
                    }
                }
            }
        }
    }
}
