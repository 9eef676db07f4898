/*
 * Exposes the running installer assembly's version and the installation path that a "Search"
 * product of that same version resolves to.
 */
using System;
using System.Reflection;
using LormeVexServer.Install.Common;

namespace LormeVexServer.Search.Install
{
    public static class Runtime
    {
        public static Version Version
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version;
            }
        }

        public static string Path
        {
            get
            {
                return new Product("Search", Version).InstallationPath;
            }
        }
    }
}
