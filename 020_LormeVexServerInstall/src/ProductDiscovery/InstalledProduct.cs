/*
 * Holds an installed product's display name and versions, either supplied directly or built from a
 * folder whose immediate subdirectories each count as one version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace LormeVexServer.Install.ProductDiscovery
{
    public class InstalledProduct
    {
        public InstalledProduct(string displayName, IList<InstalledVersion> versions)
        {
            DisplayName = displayName;
            Versions = versions;
        }

        public InstalledProduct(string displayName, string path)
            : this(displayName, new List<InstalledVersion>())
        {
            // Only direct subdirectories are read, so a folder named 2.1 becomes "Version 2.1"
            // with its full path.
            foreach (DirectoryInfo di in new DirectoryInfo(path).GetDirectories())
            {
                Versions.Add(new InstalledVersion("Version " + Path.GetFileName(di.Name), di.FullName));
            }
        }

        public string DisplayName { get; set; }
        public IList<InstalledVersion> Versions { get; set; }
    }
}
