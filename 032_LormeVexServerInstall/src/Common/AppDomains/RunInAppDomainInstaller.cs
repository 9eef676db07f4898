using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;
using LormeVexServer.Install.WebServer;

namespace LormeVexServer.Install.Common.AppDomains
{
    /// <summary>
    /// Runs installers inside a new AppDomain based at a given folder, so that they load the
    /// assemblies and the configuration of that folder (for instance a web application's) rather
    /// than those of the installer.
    /// </summary>
    /// <remarks>
    /// The installers are created in the new AppDomain by <see cref="CreateAndAddInstaller{T}"/>;
    /// the caller gets a proxy to each. They are installed, committed and rolled back there, in
    /// that AppDomain, when this installer is. To report progress they are given a
    /// <see cref="CrossDomainProgressWrapper"/> among their constructor arguments.
    /// The AppDomain is kept until this installer is disposed, so results can still be read from
    /// the installers after the installation has been committed.
    /// </remarks>
    public class RunInAppDomainInstaller : Installer
    {
        private bool _isWebApplication;
        private InstallationManager _installationManager;
        private string _baseDirectory;
        private string _virtualDirectory;

        private AppDomain _appDomain;
        private AppDomainInstallerHost _host;

        /// <summary>
        /// Creates an installer that runs its installers in a new AppDomain.
        /// </summary>
        /// <param name="isWebApplication">True if the folder is a web application's: the AppDomain then reads its web.config and loads assemblies from its bin folder.</param>
        /// <param name="installationManager">The installation manager.</param>
        /// <param name="baseDirectory">The folder the AppDomain is based at.</param>
        /// <param name="virtualDirectory">The virtual path of the application, "/" for a site.</param>
        public RunInAppDomainInstaller(bool isWebApplication, InstallationManager installationManager, string baseDirectory, string virtualDirectory)
        {
            _isWebApplication = isWebApplication;
            _installationManager = installationManager;
            _baseDirectory = baseDirectory;
            _virtualDirectory = virtualDirectory;
        }

        /// <summary>
        /// Creates an installer that runs its installers in a new AppDomain based at the folder of a web application.
        /// </summary>
        /// <param name="isWebApplication">True if the AppDomain should read the application's web.config and load assemblies from its bin folder.</param>
        /// <param name="installationManager">The installation manager.</param>
        /// <param name="application">The web application.</param>
        public RunInAppDomainInstaller(bool isWebApplication, InstallationManager installationManager, WebApplication application)
            : this(isWebApplication, installationManager, application.PhysicalPath, "/" + application.ApplicationName)
        {
        }

        /// <summary>
        /// Gets or sets the configuration file of the AppDomain. It must be set before the first
        /// installer is created.
        /// </summary>
        public string ConfigFileName { get; set; }

        /// <summary>
        /// Creates an installer in the AppDomain and adds it to the installers run there.
        /// </summary>
        /// <typeparam name="T">The type of installer to create.</typeparam>
        /// <param name="constructorArguments">The arguments of the constructor of T. They are passed to the AppDomain, so they must be serializable or derive from MarshalByRefObject.</param>
        /// <returns>A proxy to the installer created.</returns>
        public T CreateAndAddInstaller<T>(params object[] constructorArguments) where T : Installer
        {
            // The assembly is loaded from its folder, not from a shadow copy the host may run.
            return (T)Host.CreateInstaller(new Uri(typeof(T).Assembly.CodeBase).LocalPath, typeof(T).FullName, constructorArguments);
        }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            if (_host != null)
            {
                _installationManager.WriteProgress(ProgressType.Debug, String.Format("Running installers in the AppDomain {0}", _appDomain.FriendlyName));
                _host.Install();
            }
        }

        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);

            if (_host != null)
            {
                _host.Commit();
            }
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);

            if (_host != null)
            {
                _host.Rollback();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _appDomain != null)
            {
                AppDomain.Unload(_appDomain);
                _appDomain = null;
                _host = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Gets the host of the installers, creating the AppDomain on first use.
        /// </summary>
        private AppDomainInstallerHost Host
        {
            get
            {
                if (_host == null)
                {
                    AppDomainSetup setup = new AppDomainSetup();
                    setup.ApplicationBase = _baseDirectory;
                    if (_isWebApplication)
                    {
                        setup.ConfigurationFile = "web.config";
                        setup.PrivateBinPath = "bin";
                    }
                    if (!String.IsNullOrEmpty(ConfigFileName))
                    {
                        setup.ConfigurationFile = ConfigFileName;
                    }

                    _appDomain = AppDomain.CreateDomain("RunInAppDomainInstaller " + _virtualDirectory, null, setup);
                    // Where ASP.NET code looks for the application's paths.
                    _appDomain.SetData(".appPath", _baseDirectory);
                    _appDomain.SetData(".appVPath", _virtualDirectory);

                    Type hostType = typeof(AppDomainInstallerHost);
                    _host = (AppDomainInstallerHost)_appDomain.CreateInstanceFromAndUnwrap(new Uri(hostType.Assembly.CodeBase).LocalPath, hostType.FullName);
                }
                return _host;
            }
        }
    }

    /// <summary>
    /// Creates and runs the installers of a <see cref="RunInAppDomainInstaller"/> inside its
    /// AppDomain, and keeps their saved states there.
    /// </summary>
    internal class AppDomainInstallerHost : MarshalByRefObject
    {
        private List<Installer> _installers = new List<Installer>();
        private Dictionary<Installer, Hashtable> _savedStates = new Dictionary<Installer, Hashtable>();
        private string _installerDirectory;

        public AppDomainInstallerHost()
        {
            // The installer's own assemblies may lie outside the folders of this AppDomain; they
            // are taken from the installer's folder.
            _installerDirectory = Path.GetDirectoryName(typeof(AppDomainInstallerHost).Assembly.Location);
            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
        }

        public Installer CreateInstaller(string assemblyFile, string typeName, object[] constructorArguments)
        {
            Type type = Assembly.LoadFrom(assemblyFile).GetType(typeName, true);
            Installer installer = (Installer)Activator.CreateInstance(type, constructorArguments);
            _installers.Add(installer);
            return installer;
        }

        /// <summary>
        /// Installs the installers in the order they were created. An installer gets its saved
        /// state before it runs, so a failing installer is rolled back too.
        /// </summary>
        public void Install()
        {
            foreach (Installer installer in _installers)
            {
                Hashtable savedState = new Hashtable();
                _savedStates[installer] = savedState;
                installer.Install(savedState);
            }
        }

        public void Commit()
        {
            foreach (Installer installer in _installers.Where(i => _savedStates.ContainsKey(i)))
            {
                installer.Commit(_savedStates[installer]);
            }
        }

        /// <summary>
        /// Rolls back the installers that were installed, in reverse order.
        /// </summary>
        public void Rollback()
        {
            for (int i = _installers.Count - 1; i >= 0; i--)
            {
                if (_savedStates.ContainsKey(_installers[i]))
                {
                    _installers[i].Rollback(_savedStates[_installers[i]]);
                }
            }
        }

        /// <summary>
        /// The host lives as long as its AppDomain.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        private Assembly ResolveAssembly(object sender, ResolveEventArgs args)
        {
            Assembly loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName == args.Name);
            if (loaded != null)
                return loaded;

            string file = Path.Combine(_installerDirectory, new AssemblyName(args.Name).Name + ".dll");
            return File.Exists(file) ? Assembly.LoadFrom(file) : null;
        }
    }
}
