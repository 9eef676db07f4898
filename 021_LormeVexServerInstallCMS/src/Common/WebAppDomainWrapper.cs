using System;
using System.Reflection;
using System.Security.Policy;
using System.IO;

namespace LormeVexServer.Install.CMS.Common
{
    /// <summary>
    /// Simplifies the creation of MarshalByRefObject instances in the web.config AppDomain.
    /// Also deliver a consistent way to set up the AppDomain for tasks that rely on the environment like an web site.
    /// </summary>
    public class WebAppDomainWrapper : IDisposable
    {
        protected AppDomain Domain { get; set; }

        public WebAppDomainWrapper(string destinationPath)
        {
            AppDomainSetup ads = new AppDomainSetup();
            // The config file and bin paths set below resolve against this base, so the domain
            // loads the site's web.config and the site's assemblies.
            ads.ApplicationBase = destinationPath;
            ads.ConfigurationFile = "web.config";
            ads.PrivateBinPath = "bin";
            // This changes the process-wide current directory, not just the new domain's. Code
            // using relative paths afterwards resolves them against the site folder.
            Directory.SetCurrentDirectory(destinationPath);
            Domain = AppDomain.CreateDomain("WebAppDomain", (Evidence)null, ads);
        }

        /// <summary>
        /// Will create an instance of type T in the web application AppDomain.
        /// Use this method to avoid problems with loading DLLs belonging to the web site being installed in the web installer AppDomain.
        /// For instance, do not instantiate classes that access the database server or read the encryptionkey in the web install AppDomain.
        /// </summary>
        /// <typeparam name="T">The type to create an instance of, it must derive from MarshalByRefObject.</typeparam>
        /// <param name="args">The arguments of the constructor of T; serializable or MarshalByRefObject.</param>
        public T CreateInstance<T>(params object[] args) where T : MarshalByRefObject
        {
            string assemblyName = typeof(T).Assembly.FullName;
            string typeName = typeof(T).FullName;
            // The object lives in the web domain and the caller gets a proxy, so every call on it
            // crosses the domain boundary.
            return (T)Domain.CreateInstanceAndUnwrap(assemblyName, typeName, false, BindingFlags.Default, null, args, null, null);
        }

        public void Dispose()
        {
            // The null check and reset make repeated Dispose calls harmless.
            if (Domain != null)
            {
                AppDomain.Unload(Domain);
                Domain = null;
            }
        }
    }
}
