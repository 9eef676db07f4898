using System;
using System.DirectoryServices;
using System.Collections.Generic;
using System.Diagnostics;
using LormeVexServer.Install.WebServer;
namespace LormeVexServer.Install.IIS6
{
	/// <summary>
	/// Gets information from the installation WebApplication
	/// </summary>
	public class WebApplication : WebServer.WebApplication
	{
		/// <summary>
		/// The site name
		/// </summary>
		protected string _siteName;
		/// <summary>
		/// The application name
		/// </summary>
		protected string _applicationName;
		/// <summary>
		/// The physical path
		/// </summary>
		protected string _physicalPath;
		/// <summary>
		/// The application pool name
		/// </summary>
		protected string _appPoolName;
		private List<SiteBinding> _bindings;

		/// <summary>
		/// Static method to get a specific application
		/// </summary>
		/// <param name="siteName">Site name</param>
		/// <param name="applicationName">Application name</param>
		/// <returns>The located application, or null</returns>
		public static WebApplication Get(string siteName, string applicationName)
		{
			using (DirectoryEntry site = DirectoryEntryExtension.FindSite(siteName))
			{
				if (site == null) return null;

				DirectoryEntry application;

				// An empty application name selects the site's first application, which is its
				// root.
				if (string.IsNullOrEmpty(applicationName) && site.Applications().Count > 0)
				{
					application = site.Applications()[0];
				}
				else
				{
					application = site.FindApplication(applicationName);
				}

				if (application == null) return null;

				// The new object copies every value it needs in its constructor, so the entry can
				// be disposed right after.
				using (application)
				{
					return new WebApplication(application);
				}
			}
		}

		/// <summary>
		/// Gets a Web Application from Uri
		/// This will only find root applications, it won't work for virtual directories.
		/// </summary>
		/// <param name="uri"></param>
		/// <returns>The located application, or null</returns>
		public static WebApplication Get(Uri uri)
		{
			foreach (DirectoryEntry site in DirectoryEntryExtension.GetSites())
			{
				SiteBinding binding = null;
				if (uri.Scheme == Uri.UriSchemeHttps)
				{
					// The loop stops at the first matching binding, which the match test below
					// then confirms.
					foreach (string secureBinding in site.GetValues("SecureBindings"))
					{
						binding = ParseBinding(secureBinding, "https");
						if (Matches(binding, uri)) break;
					}					
				}
				else if (uri.Scheme == Uri.UriSchemeHttp)
				{
					foreach (string httpPortBinding in site.GetValues("ServerBindings"))
					{
						binding = ParseBinding(httpPortBinding, "http");
						if (Matches(binding, uri)) break;
					}					
				}

				if (Matches(binding, uri))
				{
					return new WebApplication(site);
				}
			}

			return null;
		}

		private static bool Matches(SiteBinding binding, Uri uri)
		{
			return binding != null
				&& binding.Protocol == uri.Scheme
				&& HostsAreEqual(binding, uri)
				&& binding.Port == uri.Port;
		}

		private static bool HostsAreEqual(SiteBinding binding, Uri uri)
		{
			if (string.IsNullOrEmpty(binding.Host)) return true;

			if (binding.Host == "*")
			{
                return 
                    (uri.Host.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase) || 
                     uri.Host.Equals("localhost", StringComparison.OrdinalIgnoreCase) ||
                     uri.Host == "127.0.0.1");
			}
			else
			{
				// An explicit host is compared case-sensitively.
				return binding.Host == uri.Host;
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="application"></param>
		public WebApplication(DirectoryEntry application)
		{
			this.Initialize(application);
		}

		/// <summary>
		/// Init
		/// </summary>
		/// <param name="value"></param>
		protected void Initialize(DirectoryEntry value)
		{
			_siteName = value.SiteName();
			_applicationName = value.ApplicationName();
			_physicalPath = value.GetValue("Path");
			_appPoolName = value.GetValue("AppPoolId");
			_bindings = new List<SiteBinding>();
			using (DirectoryEntry site = value.GetSite())
			{
				foreach (string httpPortBinding in site.GetValues("ServerBindings"))
				{
					_bindings.Add(ParseBinding(httpPortBinding, "http"));
				}
				foreach (string securePortBinding in site.GetValues("SecureBindings"))
				{
					_bindings.Add(ParseBinding(securePortBinding, "https"));
				}
			}
		}

		/// <summary>
		/// Parses a metabase binding string into a site binding.
		/// </summary>
		/// <param name="bindingString">The binding string</param>
		/// <param name="protocol">The protocol to use when the binding doesn't state one</param>
		/// <returns>The parsed binding, or null for an empty binding string</returns>
		protected static SiteBinding ParseBinding(string bindingString, string protocol)
		{
			if (string.IsNullOrEmpty(bindingString))
			{
				return null;
			}

			string[] parts = bindingString.Split(':');
			SiteBinding binding = new SiteBinding();
			// The first part holds the IP address field, so the protocol is always the supplied
			// value.
			binding.Protocol = protocol;
			binding.Port = int.Parse(parts[1]);
			binding.Host = parts[2];

			if (string.IsNullOrEmpty(binding.Host))
			{
				// An empty host header becomes "*", which callers treat as matching any host.
				binding.Host = "*";
			}

			return binding;
		}

		#region Public methods

		/// <summary>
		/// Gets the site name
		/// </summary>
		public override string SiteName
		{
			get { return _siteName; }
		}

		/// <summary>
		/// Gets the application name
		/// </summary>
		public override string ApplicationName
		{
			get { return _applicationName; }
		}


		/// <summary>
		/// Gets the physical path
		/// </summary>
		public override string PhysicalPath
		{
			get { return _physicalPath; }
		}

        /// <summary>
        /// Gets the applications of the site
        /// </summary>
        public override System.Collections.Generic.IEnumerable<WebServer.WebApplication> Applications
        {
            get
            {
                DirectoryEntry site = DirectoryEntryExtension.FindSite(this.SiteName);
                if (site == null)
                {
                    throw new ApplicationException(string.Format("Couldn't find the site '{0}'.", this.SiteName));
                }

                foreach (DirectoryEntry application in site.Applications())
                {
                    WebApplication lormevexApp = new WebApplication(application);
                    yield return lormevexApp;
                }
            }
        }

        /// <summary>
        /// Gets the child application with the provided name.
        /// </summary>
        /// <param name="applicationName"></param>
        /// <returns></returns>
        public override WebServer.WebApplication GetApplication(string applicationName)
        {
            DirectoryEntry site = DirectoryEntryExtension.FindSite(this.SiteName);
            if (site != null)
            {
                DirectoryEntry application = site.FindApplication(applicationName);

                if (application != null)
                {
                    return new WebApplication(application);
                }
            }

            return null;
        }

		/// <summary>
		/// Counts the web sites for the current physical path.
		/// </summary>
		/// <returns></returns>
		public override int AppCountForPhysicalPath
		{
			get
			{
				int foundSites = 0;
				using (DirectoryEntry iis = new DirectoryEntry("IIS://LOCALHOST/W3SVC"))
				{
					foreach (DirectoryEntry site in iis.Children)
					{
						foreach (DirectoryEntry application in site.Applications())
						{
							// This is a plain case-sensitive prefix test, so "C:\\Site" also
							// counts "C:\\Site2". Every application on every site is counted.
							if (application.GetValue("Path").StartsWith(this.PhysicalPath))
							{
								foundSites++;
							}
						}
					}
				}
				return foundSites;
			}
		}

		/// <summary>
		/// Gets the hosts defined bindings
		/// </summary>
		public override List<SiteBinding> Bindings
		{
			get { return _bindings; }
		}

		/// <summary>
		/// Gets the applications pool name
		/// </summary>
		public override string AppPoolName
		{
			get { return _appPoolName; }
		}

		/// <summary>
		/// Gets the name of the process account that the current app pool uses.
		/// </summary>
		/// <param name="applicationPoolName"></param>
		/// <returns></returns>
		public static string GetWorkerProcessAccountName(string applicationPoolName)
		{
			string workerProcessAccount = string.Empty;

			// Is this windows server 2003 or later, we need to read the application pool to get the default account
			if (IIS.Version == 6)
			{
                using (DirectoryEntry iis = new DirectoryEntry("IIS://LOCALHOST/W3SVC/AppPools"))
                {
                    DirectoryEntry appPool = iis.Children.FindEntry(applicationPoolName, StringComparison.OrdinalIgnoreCase);
                    // A pool that is not found falls back to the AppPools root, which holds the
                    // default values.
                    if(appPool == null)
                    {
                        // this is the default pool
                        Debug.WriteLine(string.Format("The application pool '{0}' was not found. This is normal for the default app pool and not a problem.", applicationPoolName));
                        appPool = iis;
                    }

                    int identityType;
                    if (int.TryParse(appPool.GetValue("AppPoolIdentityType"), out identityType) && identityType == (int)IISProcessModelIdentityType.SpecificUser)
                    {
                        workerProcessAccount = appPool.GetValue("WAMUserName");
                    }
                    else
                    {
                        // Any identity type other than a specific user maps to the IIS_WPG group.
                        workerProcessAccount = "IIS_WPG";
                    }
                }
			}
			// windows server 2008+
			else
			{
                using (DirectoryEntry iis = new DirectoryEntry("IIS://LOCALHOST/W3SVC"))
                {
                    workerProcessAccount = iis.GetValue("WAMUserName");
                }
			}
			return workerProcessAccount;
		}

        /// <summary>
        /// Gets the anonymous user account name for the specified site
        /// </summary>
        /// <param name="webSiteName">Name of the web site</param>
        /// <returns></returns>
        public static string GetAnonymousUserAccountName(string webSiteName)
        {
            // An unknown site falls back to the W3SVC root, so the server-level anonymous user is
            // returned instead.
            using (DirectoryEntry site = DirectoryEntryExtension.FindSite(webSiteName) ?? new DirectoryEntry("IIS://LOCALHOST/W3SVC"))
            {
                return site.GetValue("AnonymousUserName");
            }
        }

		/// <summary>
		/// Gets all web applications
		/// </summary>
		public static IEnumerable<WebServer.WebApplication> Sites
		{
			get
			{
                foreach(DirectoryEntry entry in DirectoryEntryExtension.GetSites())
                {
                    DirectoryEntry application = entry.RootApplication();
                    if (application != null)
                    {
                        // The root application is fetched a second time here. Sites without a root
                        // application are skipped.
                        yield return new WebApplication(entry.RootApplication());
                    }
                }
            }
		}


		#endregion

	}
}
