/*
 * Adds a lazy depth-first walk over all registry keys below a given key.
 */
using System.Collections.Generic;
using Microsoft.Win32;

namespace LormeVexServer.Install.ProductDiscovery
{
    public static class RegistryKeyExtensions
    {
        public static IEnumerable<RegistryKey> DescendantKeys(this RegistryKey key)
        {
            string[] subKeyNames = key.GetSubKeyNames();
            for (int i = 0; i < subKeyNames.Length; i++)
            {
                string subKeyName = subKeyNames[i];
                RegistryKey subKey = key.OpenSubKey(subKeyName);
                // Each subkey comes out before its own descendants, so children A (holding B) and
                // C yield A, B, C.
                yield return subKey;

                foreach (RegistryKey descendantKey in subKey.DescendantKeys())
                {
                    yield return descendantKey;
                }
            }
        }
    }
}
