/*
 * Makes the packaging implementation loadable inside the PowerShell host and registers it with the
 * StructureMap container. LoadImplementation picks assembly folders: either the given API folder
 * or the application's bin and modulesbin subfolders. It adds them to the shadow-copy list and
 * hooks AssemblyResolve so that dependencies load from those folders. It then scans the packaging
 * assemblies for IPackagingCommands types. It must run before the container is asked for
 * IPackagingCommands, and each call adds another resolve handler to the domain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using LormeVexServer.Packaging.CmdAPI;
using StructureMap;

namespace LormeVexServer.Install.Packaging
{
    public class PackagingApiHelper
    {
        #region Constants

        /// <summary>
        /// The order matters: when a file exists in both folders, FindAssembly returns the bin copy
        /// first.
        /// </summary>
        private static readonly string[] _binariesSubfolders = new[] 
        {
            "bin",
            "modulesbin"
        };

        #endregion

        #region Methods

        public static void LoadImplementation(string applicationPath, string apiPath)
        {
            List<string> implementationLocations;
            // A non-empty apiPath replaces the application folders entirely, so neither bin nor
            // modulesbin is searched or scanned.
            if (!string.IsNullOrEmpty(apiPath))
            {
                AddFolderToShadowCopyDirectories(apiPath);
                AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
                {
                    var name = new AssemblyName(args.Name);
                    // Only the simple name is used, so a request for any version of Foo maps to
                    // apiPath\Foo.dll.
                    var path = Path.Combine(apiPath, string.Format("{0}.dll", name.Name));
                    if (!File.Exists(path))
                    {
                        // Returning null leaves the request to other handlers or to the normal
                        // load failure.
                        return null;
                    }
                    return Assembly.LoadFrom(path);
                };
                implementationLocations = new List<string> { apiPath };
            }
            else
            {
                implementationLocations = new List<string>();
                foreach (var subfolder in _binariesSubfolders)
                {
                    var implementationPath = Path.Combine(applicationPath, subfolder);
                    // Missing subfolders are skipped, so an application with only bin gives one
                    // location, and one with neither gives an empty scan.
                    if (Directory.Exists(implementationPath))
                    {
                        AddFolderToShadowCopyDirectories(implementationPath);
                        implementationLocations.Add(implementationPath);
                    }
                }
                
                AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
                {
                    var path = FindAssembly(applicationPath, new AssemblyName(args.Name));
                    if (string.IsNullOrEmpty(path))
                    {
                        return null;
                    }
                    return Assembly.LoadFrom(path);
                };
            }

            ObjectFactory.Configure(scanner => scanner.Scan(x =>
            {
                foreach (var location in implementationLocations)
                {
                    // Only files matching "LormeVexServer.Packaging*.dll" at the top level of each
                    // folder are scanned for implementations.
                    var files = FindAssemblyFiles(location, "LormeVexServer.Packaging*");
                    foreach (var file in files)
                    {
                        x.Assembly(Assembly.LoadFrom(file));
                    }
                }
                x.AddAllTypesOf<IPackagingCommands>();                      
            }));            
        }

        private static void AddFolderToShadowCopyDirectories(string path)
        {
            // The current list is split on semicolons with empty entries dropped, so an unset
            // value starts as an empty list.
            var paths = (AppDomain.CurrentDomain.SetupInformation.ShadowCopyDirectories ?? string.Empty)
                .Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            // The comparison ignores case, so adding the same folder in other casing changes
            // nothing.
            if (paths.Contains(path, StringComparer.OrdinalIgnoreCase))
            {
                return;
            }
            paths.Add(path);
            var value = string.Join(";", paths);
            AppDomain.CurrentDomain.SetShadowCopyPath(value);
            AppDomain.CurrentDomain.SetShadowCopyFiles();
        }

        private static string FindAssembly(string applicationPath, AssemblyName assemblyName)
        {
            var assemblyFiles = new List<string>();
            foreach (var subfolder in _binariesSubfolders)
            {
                string path = Path.Combine(applicationPath, subfolder);
                if (Directory.Exists(path))
                {
                    assemblyFiles.AddRange(FindAssemblyFiles(path, assemblyName.Name));
                }
            }
            // Returns null when no folder holds the file, and the resolve handler then returns
            // null.
            return assemblyFiles.FirstOrDefault();
        }

        private static IEnumerable<string> FindAssemblyFiles(string path, string fileName)
        {
            string mask = string.Format("{0}.dll", fileName);
            return Directory.GetFiles(path, mask, SearchOption.TopDirectoryOnly);
        }
        
        #endregion        
    }
}
