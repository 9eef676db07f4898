// Stand-in for the PowerShell engine (System.Management.Automation): finding snap-ins (PSSnapIn
// subclasses) among the loaded assemblies and the assemblies of the program's folder.

using System.Collections.Generic;
using System.Reflection;

namespace System.Management.Automation.Internal
{
    /// <summary>A snap-in found in an assembly.</summary>
    internal sealed class SnapInEntry
    {
        public string Name;
        public string Vendor;
        public string Description;
        public Type SnapInType;
        public Assembly Assembly;
    }

    /// <summary>The snap-ins of this AppDomain: PSSnapIn subclasses of loaded and program-folder assemblies.</summary>
    internal static class SnapInRegistry
    {
        private static readonly Dictionary<Assembly, List<SnapInEntry>> Scanned = new Dictionary<Assembly, List<SnapInEntry>>();

        /// <summary>The snap-in whose Name is name (case-insensitive), or null.</summary>
        public static SnapInEntry Find(string name)
        {
            // Snap-ins are found by scanning loaded and program-folder assemblies for PSSnapIn
            // subclasses, whereas PowerShell finds them only through the registration made when a
            // snap-in is installed and cannot add an unregistered one.
            foreach (SnapInEntry entry in All(false))
            {
                if (string.Equals(entry.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return entry;
                }
            }

            foreach (SnapInEntry entry in All(true))
            {
                if (string.Equals(entry.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return entry;
                }
            }

            return null;
        }

        /// <summary>The snap-ins of the loaded assemblies, and of the program folder's when includeFolder is set.</summary>
        public static List<SnapInEntry> All(bool includeFolder)
        {
            var assemblies = new List<Assembly>();
            if (includeFolder)
            {
                assemblies.AddRange(AssemblyLoader.LoadProgramFolderAssemblies());
            }

            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!assemblies.Contains(a))
                {
                    assemblies.Add(a);
                }
            }

            var result = new List<SnapInEntry>();
            foreach (Assembly a in assemblies)
            {
                result.AddRange(Scan(a));
            }

            return result;
        }

        private static List<SnapInEntry> Scan(Assembly assembly)
        {
            lock (Scanned)
            {
                List<SnapInEntry> entries;
                if (Scanned.TryGetValue(assembly, out entries))
                {
                    return entries;
                }

                entries = new List<SnapInEntry>();
                if (!IsCandidate(assembly))
                {
                    Scanned[assembly] = entries;
                    return entries;
                }

                foreach (Type t in AssemblyLoader.GetTypes(assembly))
                {
                    if (t.IsAbstract || !typeof(PSSnapIn).IsAssignableFrom(t) || t.GetConstructor(Type.EmptyTypes) == null)
                    {
                        continue;
                    }

                    try
                    {
                        var snapIn = (PSSnapIn)Activator.CreateInstance(t);
                        entries.Add(new SnapInEntry
                        {
                            Name = snapIn.Name,
                            Vendor = snapIn.Vendor,
                            Description = snapIn.Description,
                            SnapInType = t,
                            Assembly = assembly,
                        });
                    }
                    catch (Exception)
                    {
                        // A snap-in that cannot be created cannot be added.
                    }
                }

                Scanned[assembly] = entries;
                return entries;
            }
        }

        /// <summary>Only assemblies that reference this one can hold snap-ins.</summary>
        private static bool IsCandidate(Assembly assembly)
        {
            if (assembly == typeof(PSSnapIn).Assembly)
            {
                return false;
            }

            try
            {
                if (assembly.IsDynamic)
                {
                    return false;
                }

                string self = typeof(PSSnapIn).Assembly.GetName().Name;
                foreach (AssemblyName reference in assembly.GetReferencedAssemblies())
                {
                    if (string.Equals(reference.Name, self, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }
    }
}
