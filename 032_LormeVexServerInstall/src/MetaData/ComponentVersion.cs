using System.Collections.Generic;
using LormeVexServer.Install.Common;
using Microsoft.Win32;

namespace LormeVexServer.Install.MetaData
{
    /// <summary>
    /// Represents a module or product AND its associated versions.
    /// </summary>
    public class ComponentVersion
    {
        public string Name { get; set; }
        public VersionRange Versions { get; set; }
        /// <summary>
        /// Compares by Name only, ignoring Versions. A non-ComponentVersion argument throws on the
        /// cast, and null compares against Name.
        /// </summary>
        public override bool Equals(object obj)
        {
            return ((ComponentVersion) obj).Name == Name;
        }
        /// <summary>
        /// Matches Equals by hashing only the Name; a null Name throws.
        /// </summary>
        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }
        public override string ToString()
        {
            return Name + ": " + Versions;
        }
    }

    public static class RegistryKeyExtensions
    {
        /// <summary>
        /// Returns all registry keys found under the given key recursively, not including the given key itself.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static IEnumerable<RegistryKey> DescendantKeys(this RegistryKey key)
        {
            // Depth-first pre-order. Opened subkeys are never closed here, so the caller holds
            // their handles.
            var subKeyNames = key.GetSubKeyNames();
            
            foreach (var subKeyName in subKeyNames)
            {
                // OpenSubKey may return null if the key vanishes or cannot be opened, which would
                // throw on the recursive call.
                var subKey = key.OpenSubKey(subKeyName);
                yield return subKey;
                foreach (var descendant in subKey.DescendantKeys())
                {
                    yield return descendant;
                }
            }
        }
    }
}
