using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace LormeVexServer.Install.MetaData
{
    public static class MetaDataFinder
    {
        /// <summary>
        /// Returns all installation packages found within a given root directory scanned recursively.
        /// </summary>
        /// <remarks>
        /// This typically does not miss any .ps1 scripts at all, since all scripts either are in a package
        /// with a .metadata file, or they are not in a valid package and a fake package is created on the fly. It does however
        /// miss any meta data files present in folders that have no scripts at all.
        /// </remarks>
        /// <param name="rootPath"></param>
        /// <returns></returns>
        public static IEnumerable<InstallationPackage> GetPackagesRecursive(string rootPath)
        {
            // Lazy: directories are walked only as the result is enumerated, and access errors
            // surface during enumeration.
            return GetPackages(GetAllDirectories(new DirectoryInfo(rootPath)));
        }

        public static IEnumerable<InstallationPackage> GetPackagesInDirectory(string path)
        {
            return GetPackages(new DirectoryInfo[]{new DirectoryInfo(path)});
        }

        public static IEnumerable<InstallationPackage> GetPackages(IEnumerable<DirectoryInfo> fromDirectories)
        {
            foreach (var subDirectory in fromDirectories)
            {
                // Matching is case-insensitive, so "Pkg.METADATA" and "run.PS1" are found too.
                var metaDataFiles = subDirectory.GetFiles().Where(f => f.Name.EndsWith(".metadata", StringComparison.OrdinalIgnoreCase)).ToList();
                var scriptFiles = subDirectory.GetFiles().Where(f => f.Name.EndsWith(".ps1", StringComparison.OrdinalIgnoreCase)).ToList();
                // When any metadata file exists, loose scripts in the same folder are not turned
                // into packages, even if the metadata does not reference them.
                if (metaDataFiles.Count() > 0)
                {
                    foreach (var file in metaDataFiles)
                    {
                        // Reader is not disposed, so the file handle stays open until
                        // finalization.
                        var fileContents = file.OpenText().ReadToEnd();
                        // Unsupported or malformed files are skipped (a warning goes to Trace)
                        // instead of aborting the whole scan.
                        if (MetaDataParser.IsSupported(fileContents))
                        {
                            // Convert all possibly relative paths to the found scripts into absolute ones.
                            InstallationPackage package;
                            try
                            {
                                package = MetaDataParser.Parse(fileContents);
                            }
                            catch (Exception ex)
                            {
                                Trace.TraceWarning("Skipping metadata file {0}: {1}", file.FullName, ex.Message);
                                continue;
                            }
                            foreach (var action in package.Actions)
                            {
                                // Relative script paths are resolved against the folder containing
                                // the metadata file, not the working directory.
                                if (!Path.IsPathRooted(action.ScriptPath))
                                {
                                    action.ScriptPath = Path.Combine(subDirectory.FullName, action.ScriptPath);
                                }
                            }
                            yield return package;
                        }
                    }
                }
                else if (scriptFiles.Count() > 0)
                {
                    // Directories can have scripts without any metadata.
                    foreach (var file in scriptFiles)
                    {
                        // We fake a valid metadata parsing result where the only action is to call the
                        // found script.
                        yield return MetaDataCreator.GenerateFromScript(file.FullName);
                    }
                }
                // Else: Nothing to see here.
            }
        }

        /// <summary>
        /// Returns the given directory plus all its child directories as a tree flattened into an IEnumerable.
        /// The given directory itself is returned as the first element of the sequence, followed by
        /// each sub tree. Relies on DirectoryInfo.GetDirectories() sorting the child directories
        /// in alphabetic order (which appears to be the implementation today but is not documented).
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        private static IEnumerable<DirectoryInfo> GetAllDirectories(DirectoryInfo dir)
        {
            // Pre-order: the parent is yielded before its subtree, which sets the order in which
            // packages are returned.
            yield return dir;

            // GetDirectories throws on unreadable folders, which ends the whole enumeration.
            var subDirs = dir.GetDirectories();
            foreach (var subDir in subDirs)
            {
                foreach (var subSubDir in GetAllDirectories(subDir))
                {
                    yield return subSubDir;
                }
            }
        }
    }
}
