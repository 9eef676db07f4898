using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.MetaData;
using LormeVexServer.Install.Properties;

namespace LormeVexServer.Install.MetaData
{
	/// <summary>A class used to get possible compatible versions based on a pre-defined matrix.</summary>
	public class CompatibilityMatrix
	{
		private IProductFinder _finder;
		private ICompatibilityMatrixData _matrixDataProvider;
		/// <summary>
		/// The product list is cached after the first read. GetAllPackages does not use this cache
		/// and asks the finder each time.
		/// </summary>
		private IEnumerable<InstalledProduct> _allInstalledProducts;

		/// <summary>ctor</summary>
		/// <param name="finder">Provider for installed products</param>
		/// <param name="matrixDataProvider">Provider for the matrix data</param>
		public CompatibilityMatrix(IProductFinder finder, ICompatibilityMatrixData matrixDataProvider)
		{
			_finder = finder;
			_matrixDataProvider = matrixDataProvider;
		}

		private IEnumerable<InstalledProduct> AllInstalledProducts
		{
			get
			{
				if (_allInstalledProducts == null)
				{
					_allInstalledProducts = _finder.GetProducts();
				}
				return _allInstalledProducts;
			}
		}

		/// <summary>Gets all packages in the latest version of each installed product.</summary>
		/// <returns>A list of installation packages.</returns>
		public ActionList GetLatestProducts()
		{
			return new ActionList(GetAllPackages());
		}

		/// <summary>Gets all packages in the latest version of an installed product.</summary>
		/// <param name="appliesTo">The product.</param>
		/// <returns>A list of installation packages.</returns>
		public ActionList GetLatestProducts(string appliesTo)
		{
			var allActions = GetAllPackages();
			var actions = allActions.Where(a => a.AppliesTo == appliesTo);
			return new ActionList(actions);
		}

		private IEnumerable<InstallationAction> GetAllPackages()
		{
			var allpackages = _finder.GetProducts().SelectMany(p => p.Versions)
				.SelectMany(v => MetaDataFinder.GetPackagesRecursive(v.Path));
			return allpackages.SelectMany(p => p.Actions);
		}

		/// <summary>Gets the product versions that are compatible with a module.</summary>
		/// <param name="installationAction">The installation action of the module.</param>
		/// <returns>The compatible versions.</returns>
		public VersionRange GetCompatibleProductVersions(InstallationAction installationAction)
		{
			string productNameInModuleScriptPath = GetProductNameFromPath(installationAction.ScriptPath);
			Version productVersionInModuleScriptPath = GetVersion(installationAction.ScriptPath);
			var productModuleCompabilities = GetCompatibileProductsForModule(installationAction, productNameInModuleScriptPath, productVersionInModuleScriptPath);

			// Only the first matching matrix entry is used, so the matrix order decides which
			// product range wins when several entries match.
			var versionRange = productModuleCompabilities.Select(p => p.Product.Versions).FirstOrDefault();

			if (versionRange == null) 
			{
				// With no matching entry, the range is built from the version found in the
				// module's own script path.
				return new VersionRange(productVersionInModuleScriptPath);
			}

			return versionRange;
		}

		private IEnumerable<ProductModuleCompatibility> GetCompatibileProductsForModule(InstallationAction installationAction, string productNameInModuleScriptPath, Version productVersionInModuleScriptPath)
		{
			// An entry has to match the product name and the module name taken from the path. The
			// path's version must also fall in the entry's module range.
			return _matrixDataProvider.Compatibilities
				.Where(compability => compability.Product.Name == productNameInModuleScriptPath)
				.Where(compability => compability.Module.Name == GetModuleNameFromPath(installationAction.ScriptPath))
				.Where(compability => compability.Module.Versions.IsInRange(productVersionInModuleScriptPath));
		}

		/// <summary>Gets the action list of latest package in each product version compabile with current installation state. Last two versions are supported for forward compability.</summary>
		/// <param name="scriptPath">The script path to a current installation package.</param>
		/// <returns>An ActionList.</returns>
		public ActionList GetCompatibleModules(string scriptPath)
		{
			string productName = GetProductNameFromPath(scriptPath);
			var productVersion = GetVersion(scriptPath);

			return GetCompatibleModules(productName, productVersion);
		}

		/// <summary>Gets the action list of latest package in each product version compabile with current installation state. Last two versions are supported for forward compability.</summary>
		/// <param name="productName">Product name in the local installation.</param>
		/// <param name="productVersion">Product version in string format (#.#.#.#) </param>
		/// <returns>An ActionList.</returns>
		public ActionList GetCompatibleModules(string productName, string productVersion)
		{
			return GetCompatibleModules(productName, new Version(productVersion));
		}

		/// <summary>Gets the action list of latest package in each product version compabile with current installation state. Last two versions are supported for forward compability.</summary>
		/// <param name="productName">Product name in the local installation.</param>
		/// <param name="productVersion">Product version in the local installation.</param>
		/// <returns>An ActionList.</returns>
		public ActionList GetCompatibleModules(string productName, Version productVersion)
		{
			ActionList actionList = new ActionList();

			//Summary: CompatibleModules for same version of module
			AddInstallationActionsFromCurrentProduct(productName, productVersion, actionList);

			//Summary: CompatibleModules for module that is different in installationAction
			AddSupportedInstallationActionsFromMatrix(productName, productVersion, actionList);
			
			return actionList;
		}

		private void AddSupportedInstallationActionsFromMatrix(string productName, Version productVersion, ActionList actionList)
		{
			var modules = GetLatestCompatibleComponentVersions(productName, productVersion);

			// Modules come ordered by the end of their version range, newest first. When names
			// repeat, the first module added wins.
			foreach (var module in modules)
			{
				var latestInstallinstallationActionForModule = GetLatestInstallationActionForModule(productName, module);

				if (latestInstallinstallationActionForModule != null)
				{
					string moduleName = GetModuleNameFromPath(latestInstallinstallationActionForModule.ScriptPath);

					// Modules already in the list from the current product version are skipped, so
					// each module name appears once and the current version's action takes
					// precedence.
					if (actionList.Count(action => GetModuleNameFromPath(action.ScriptPath) == moduleName) == 0 &&
					    IsModuleAction(latestInstallinstallationActionForModule.ScriptPath))
					{
						actionList.Add(latestInstallinstallationActionForModule);
					}
				}
			}
		}

		private InstallationAction GetLatestInstallationActionForModule(string productName, ComponentVersion module)
		{
			// Looks only at installed versions of the product that lie in the module's range,
			// newest first. It takes the first action whose path names the module, or null when
			// there is none.
			return
				AllInstalledProducts.Where(p => p.Name == productName).SelectMany(p => p.Versions).Where(
					v => module.Versions.IsInRange(v.Version)).OrderByDescending(v => v.Version).SelectMany(
						v =>
						MetaDataFinder.GetPackagesRecursive(v.Path).SelectMany(ip => ip.Actions).Where(
							a => GetModuleNameFromPath(a.ScriptPath) == module.Name)).FirstOrDefault();
		}

		private IEnumerable<ComponentVersion> GetLatestCompatibleComponentVersions(string productName, Version productVersion)
		{
			return
				_matrixDataProvider.Compatibilities.Where(
					c => c.Product.Name == productName && c.Product.Versions.IsInRange(productVersion)).Select(
						c => c.Module).OrderByDescending(c => c.Versions.EndVersion).Distinct();
		}

		private void AddInstallationActionsFromCurrentProduct(string productName, Version productVersion, ActionList actionList)
		{
			var packages = AllInstalledProducts.Where(p => p.Name == productName)
				.SelectMany(p => p.Versions).Where(p => p.Version == productVersion)
				.SelectMany(v => MetaDataFinder.GetPackagesRecursive(v.Path));
			// Only actions whose scripts lie under a Modules folder below a four-part version
			// folder are kept.
			actionList.AddRange(packages.SelectMany(p => p.Actions).Where(action => IsModuleAction(action.ScriptPath)));
		}

		private bool IsModuleAction(string fullScriptPath)
		{
			var pattern = @".*[\\/]\d+[.]\d+[.]\d+[.]\d+[\\/](.*[\\/])?Modules[\\/].*[\\/].*.ps1";
			return Regex.IsMatch(fullScriptPath, pattern);
		}

		private string GetProductNameFromPath(string fullScriptPath)
		{
			string pattern = ".*[\\\\/](.*)[\\\\/]\\d+[.]\\d+[.]\\d+[.]\\d+.*";
			return Regex.Match(fullScriptPath, pattern).Groups[1].Value;
		}

		private string GetModuleNameFromPath(string fullScriptPath)
		{
			// Captures from the last \Modules\ up to the last backslash before the file name. For
			// example, ...\Modules\Mod\a.ps1 gives "Mod", and nested folders stay in the result.
			// Without a match the result is an empty string.
			string pattern = ".*[\\\\/]Modules[\\\\/](.*)[\\\\/].*.ps1";
			return Regex.Match(fullScriptPath, pattern).Groups[1].Value;
		}

		private static Version GetVersion(string fullScriptPath)
		{
			// Takes the last four-part version in the path. Without one, the Version constructor
			// gets an empty string and throws.
			var pattern = @".*[\\/](\d+[.]\d+[.]\d+[.]\d+).*";
			var versionString = Regex.Match(fullScriptPath, pattern).Groups[1].Value;
			return new Version(versionString);
		}
	}
}
