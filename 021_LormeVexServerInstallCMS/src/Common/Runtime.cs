using System;
using System.Management.Automation;
using System.Reflection;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.Common.Cmdlets;

namespace LormeVexServer.Install.CMS.Common
{
    /// <summary>
    /// Runtime class giving access to information regarding the CMS version being used
    /// </summary>
    public static class Runtime
    {
        /// <summary>
        /// The version of the CMS ddl being used and which this module was built for
        /// </summary>
        public static Version Version { get { return Assembly.GetExecutingAssembly().GetName().Version; } }

        /// <summary>
        /// Gets the path where this CMS version is installed
        /// </summary>
        public static string Path { get { return new Product("CMS", Version).InstallationPath; } }
    }
}
