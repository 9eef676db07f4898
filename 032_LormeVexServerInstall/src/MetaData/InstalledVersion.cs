using System;
using System.IO;

namespace LormeVexServer.Install.MetaData
{
    /// <summary>
    /// Represents an installed version of a product, like for instance CMS 6.0.400.0.
    /// </summary>
    public class InstalledVersion
    {
        /// <summary>
        /// Path may be null or point to a missing directory; RegistryProductFinder filters such
        /// versions out before building products.
        /// </summary>
        public InstalledVersion(string displayName, Version version, string path)
        {
            this.DisplayName = displayName;
            this.Version = version;
            this.Path = path;
        }

        /// <summary>
        /// A human readable display name for this version, something
        /// good to show in the UI.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// The path where the component/product is installed on this machine.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// The actual version number.
        /// </summary>
        public Version Version { get; set; }
    }
}
