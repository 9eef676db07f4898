/*
 * Finds installed products by walking a registry subtree. A descendant key counts as a product if
 * it has a ProductName value or its name is in the backward-compatibility list. Its descendant
 * keys whose last name segment parses as a Version become installed versions. A version is kept
 * only when it has a display name and an InstallPath naming a directory that exists, and a product
 * with no kept versions is skipped. Results are yielded lazily, so the registry is read as the
 * sequence is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.IO;

namespace LormeVexServer.Install.MetaData
{
    public class RegistryProductFinder : IProductFinder
    {
        private RegistryKey _registryRoot;
        /// <summary>
        /// Keys with exactly these names count as products even without a ProductName value, and
        /// the key name is then used as the display name.
        /// </summary>
        private string[] _backwardCompatiblityProductNames = new[] { "CMS" };
        private Regex keyNameExpression = new Regex(".*\\\\(?<keyName>.*)$");

        public RegistryProductFinder(RegistryKey registryRoot)
        {
            _registryRoot = registryRoot;
        }

        /// <summary>
        /// Scans the registry for installed LormeVexServer products and returns a list.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<InstalledProduct> GetProducts()
        {
            // With a null root the sequence is simply empty.
            if (_registryRoot != null)
            {
                var moduleKeys = _registryRoot.DescendantKeys().Where(IsProductRegistryKey);
                foreach (var moduleKey in moduleKeys)
                {
                    // Only descendants of a product key whose names parse as a Version are read
                    // as versions.
                    var versionKeys =
                        moduleKey.DescendantKeys().Where(IsVersionKey).Select(GetInstalledVersion).Where(HasDisplayName).Where(HasInstallPath).
                            Where(HasExistingInstallPath).ToList();

                    if (versionKeys.Count > 0)
                    {
                        var ProductName = GetProductName(moduleKey);
                        // The internal name is the key's own name, while the display name comes
                        // from GetProductName.
                        yield return new InstalledProduct(GetKeyName(moduleKey), ProductName, versionKeys);
                    }
                }
            }
        }

        private Version GetVersion(RegistryKey k)
        {
            // seems odd, but GetSubKeyNames does not work in this context.
            var keyName = GetKeyName(k);
            // Only reached after IsVersionKey has accepted the key in the LINQ chain, so this
            // constructor does not throw here.
            return new Version(keyName);
        }

        private bool IsVersionKey(RegistryKey k)
        {
            Version version;
            return Version.TryParse(GetKeyName(k), out version);
        }

        private string GetKeyName(RegistryKey k)
        {
            var match = keyNameExpression.Match(k.Name);
            string keyName = match.Groups["keyName"].Value;
            return keyName;
        }

        private string GetVersionName(RegistryKey key)
        {
            string name = (string)key.GetValue("VersionName");
            if (!string.IsNullOrEmpty(name))
            {
                return name;
            }
            else
            {
                return "Version " + GetKeyName(key);
            }
        }



        private string GetProductName(RegistryKey key)
        {
            var productName = (string)key.GetValue("ProductName");
            if (!string.IsNullOrEmpty(productName))
            {
                return productName;
            }

            var keyName = GetKeyName(key);
            if (_backwardCompatiblityProductNames.Contains(keyName))
            {
                return keyName;
            }
            else
            {
                // Null marks the key as not being a product, which IsProductRegistryKey relies on.
                return null;
            }
        }

        private bool IsProductRegistryKey(RegistryKey k)
        {
            return GetProductName(k) != null;
        }
        
        private InstalledVersion GetInstalledVersion(RegistryKey k)
        {
            return new InstalledVersion(GetVersionName(k), GetVersion(k), (string)k.GetValue("InstallPath"));
        }

        private static bool HasDisplayName(InstalledVersion v)
        {
            return !string.IsNullOrEmpty(v.DisplayName);
        }
        private static bool HasInstallPath(InstalledVersion v)
        {
            return !string.IsNullOrEmpty(v.Path);
        }
        private static bool HasExistingInstallPath(InstalledVersion v)
        {
            return Directory.Exists(v.Path);
        }
    }
}
