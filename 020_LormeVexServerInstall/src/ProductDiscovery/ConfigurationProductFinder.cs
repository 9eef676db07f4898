/*
 * Builds installed-product entries from the roots listed in configuration. Each existing root
 * directory becomes a product, and each of its subdirectories becomes a version named after the
 * folder. Relative roots are resolved against the startup path, and roots whose directory is
 * missing are logged as warnings and skipped. The work is lazy, so the file system is read again
 * on every enumeration.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using LormeVexServer.Install.Configuration;
using LormeVexServer.Install.MetaData;
using LormeVexServer.Install.UI;

namespace LormeVexServer.Install.ProductDiscovery
{
    public class ConfigurationProductFinder : IProductFinder
    {
        private string _startupPath;
        private MelmeRenSection _config;

        public ConfigurationProductFinder(string startupPath, MelmeRenSection config)
        {
            _startupPath = startupPath;
            _config = config;
        }

        public IEnumerable<InstalledProduct> GetProducts()
        {
            foreach (RootElement productConfiguration in _config.Roots)
            {
                var path = productConfiguration.Path;

                // A path containing a colon or starting with a double backslash counts as
                // absolute. For example, a root of Products\Cms becomes the startup path joined
                // with it, while D:\Products is used as is.
                if (!path.Contains(':') && !path.StartsWith(@"\\"))
                {
                    path = Path.Combine(_startupPath, path);
                }

                if (Directory.Exists(path))
                {
                    InstalledProduct ip = new InstalledProduct(new DirectoryInfo(path).Name,
                                                               productConfiguration.DisplayName,
                                                               new List<InstalledVersion>());
                    foreach (DirectoryInfo subDir in new DirectoryInfo(path).GetDirectories())
                    {
						// A folder name that System.Version cannot parse, such as beta, keeps this
						// default of 0.0, so the folder is still listed as a version.
						System.Version version = new System.Version();

						try
						{
							version = new System.Version(subDir.Name);
						}
						catch (System.Exception)
						{
							// Unable to parse version, fall back to default version number to avoid crashing
							Trace.WriteLine("Couldn't detect product version for " + subDir.FullName);
						}
						ip.Versions.Add(new InstalledVersion("Version " + Path.GetFileName(subDir.Name), version, subDir.FullName));
                    }
                    // The product is yielded only after all its version folders have been added.
                    yield return ip;
                }
                else
                {
                    Logger.Log(LogType.Warning, "Couldn't find path '" + productConfiguration.Path + "' referenced by configuration '" + productConfiguration.DisplayName + "'");
                }
            }
        }
    }
}
