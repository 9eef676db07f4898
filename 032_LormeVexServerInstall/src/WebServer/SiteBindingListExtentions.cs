using System.Collections.Generic;
using System;
using System.Text;

namespace LormeVexServer.Install.WebServer
{
    /// <summary>
    /// Helper class with useful extentions to SiteBinding collections
    /// </summary>
    public static class SiteBindingListExtentions
    {
        /// <summary>
        /// Adds bindings specified in the given string to the collection
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="bindingString"></param>
        public static void ParseAdd(this ICollection<SiteBinding> obj, string bindingString)
        {
            // A null or empty string adds nothing and does not throw.
            if (string.IsNullOrEmpty(bindingString))
                return;

            // Each '|'-separated token is parsed separately, so one bad token throws partway
            // through and leaves the earlier bindings already added.
            string[] bindingTokens = bindingString.Split('|');
            foreach (string bindingToken in bindingTokens)
            {
                // An empty token, such as the one between "a||b", makes Parse return null, and
                // that null is skipped.
                SiteBinding binding = SiteBinding.Parse(bindingToken);
                if (binding != null)
                    obj.Add(binding);
            }
        }

        /// <summary>
        /// The inverse of ParseAdd: joins the bindings with '|', for example
        /// "http:*:80|https:*:443".
        /// </summary>
        public static string ToBindingsString(this ICollection<SiteBinding> obj)
        {
            StringBuilder result = new StringBuilder();

            foreach (SiteBinding binding in obj)
            {
                if (result.Length > 0)
                {
                    result.Append("|");
                }
                result.Append(binding.ToString());
            }

            return result.ToString();
        }

        /// <summary>
        /// Gets the first binding, within the given collection, with the specified switch; Otherwise, null will be returned.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="switchName"></param>
        /// <returns></returns>
        public static SiteBinding GetFirstBindingWithSwitch(this ICollection<SiteBinding> obj, string switchName)
        {
            foreach (SiteBinding binding in obj)
            {
                // Switch matching is exact and case-sensitive.
                if (binding.Switches.Contains(switchName))
                {
                    return binding;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets all bindings, within the specified collection, that contains the specified switch; Otherwise, an empty collection will be returned.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="switchName"></param>
        /// <returns></returns>
        public static ICollection<SiteBinding> GetBindingsWithSwitch(this ICollection<SiteBinding> obj, string switchName)
        {
            List<SiteBinding> bindings = new List<SiteBinding>();

            foreach(SiteBinding binding in obj)
            {
                if (binding.Switches.Contains(switchName))
                {
                    bindings.Add(binding);
                }
            }

            return bindings;
        }
    }
}
