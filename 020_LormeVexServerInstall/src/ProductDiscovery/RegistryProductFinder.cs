/*
 * Finds products under a registry root: each descendant key holding a ProductName value is a
 * product, and keys beneath it supply versions via VersionName and InstallPath. Keys are read
 * lazily as callers enumerate.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;

namespace LormeVexServer.Install.ProductDiscovery
{
    public class RegistryProductFinder : IProductFinder
    {
        RegistryKey _registryRoot;

        public RegistryProductFinder(RegistryKey registryRoot)
        {
            _registryRoot = registryRoot;
        }

        public IEnumerable<InstalledProduct> GetProducts()
        {

            // A null root yields no products rather than failing.
            if (_registryRoot != null)
            {
                IEnumerable<RegistryKey> productKeys = _registryRoot.DescendantKeys().Where(k => k.GetValue("ProductName") != null);
                foreach (RegistryKey productKey in productKeys)
                {
                    IEnumerable<RegistryKey> versionKeys = productKey.DescendantKeys();
                    IEnumerable<InstalledVersion> installedVersions = versionKeys.Select(k => new InstalledVersion((string)k.GetValue("VersionName"), (string)k.GetValue("InstallPath")));
                    // A version is kept only with a non-empty name and a non-empty path to an
                    // existing directory; ToList materializes it so the count and returned list
                    // agree.
                    IList<InstalledVersion> installedVersionsWithPath = installedVersions.Where(v => !string.IsNullOrEmpty(v.DisplayName)).Where(v => !string.IsNullOrEmpty(v.Path)).Where(v => Directory.Exists(v.Path)).ToList();

                    // Products with no usable version are skipped.
                    if (installedVersionsWithPath.Count > 0)
                    {
                        string displayName = (string)productKey.GetValue("ProductName");
                        yield return new InstalledProduct(displayName, installedVersionsWithPath);
                    }
                }
            }
        }
    }
}
