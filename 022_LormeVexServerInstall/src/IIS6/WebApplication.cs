/*
 * Reads an IIS 6 site or application from the metabase through DirectoryEntry and copies its site
 * name, application name, physical path and bindings into fields at construction. The
 * WebServer.WebApplication overrides return those cached values. Static members look up sites,
 * applications and the accounts used by worker processes and anonymous users. The instance members
 * Applications and GetApplication find the site again by its cached name on each call.
 * ParseBinding turns each ServerBindings or SecureBindings string into a SiteBinding tagged http
 * or https.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.IO;
using System.DirectoryServices;
using LormeVexServer.Install.UI.Installers;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.WebServer;

namespace LormeVexServer.Install.IIS6
{
  /// <summary>
  /// Representation of a web application on IIS 6.
  /// </summary>
  public class WebApplication : LormeVexServer.Install.WebServer.WebApplication
  {
    #region Fields

    protected string _siteName;
    protected string _applicationName;
    protected string _physicalPath;
    List<SiteBinding> _bindings;

    #endregion

    #region Static

    /// <summary>
    /// Returns null when either the site or the application is not found. An empty applicationName
    /// selects the first entry of the site's Applications.
    /// </summary>
    public static WebApplication Get(string siteName, string applicationName)
    {
      using (DirectoryEntry site = DirectoryEntryExtension.FindSite(siteName))
      {
        if (site == null)
          return null;

        using (DirectoryEntry application = String.IsNullOrEmpty(applicationName) ? DirectoryEntryExtension.Applications(site)[0] : DirectoryEntryExtension.FindApplication(site, applicationName))
        {
          if (application == null)
            return null;

          // The constructor copies every value it needs, which is why the entry can be disposed by
          // the using block right after.
          return new WebApplication(application);
        }
      }
    }

    #endregion

    #region Construction

    public WebApplication(DirectoryEntry application)
    {
      Initialize(application);
    }

    // The sole purpose of this method is to initialize instance fields outside of our single constructor,
    // hence the protected modifier.
    protected void Initialize(DirectoryEntry value)
    {
      _siteName = DirectoryEntryExtension.SiteName(value);
      _applicationName = DirectoryEntryExtension.ApplicationName(value);
      _physicalPath = DirectoryEntryExtension.GetValue(value, "Path");

      // Bindings are read from the site, not the application, so every application in a site
      // reports the same list.
      _bindings = new List<SiteBinding>();
      using (DirectoryEntry site = DirectoryEntryExtension.GetSite(value))
      {
        foreach (string binding in DirectoryEntryExtension.GetValues(site, "ServerBindings"))
        {
          _bindings.Add(ParseBinding(binding, "http"));
        }

        foreach (string binding in DirectoryEntryExtension.GetValues(site, "SecureBindings"))
        {
          _bindings.Add(ParseBinding(binding, "https"));
        }
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Parses the metabase form "ip:port:host". The binding takes the given protocol, and an
    /// empty host becomes "*".
    /// </summary>
    protected SiteBinding ParseBinding(string bindingString, string protocol)
    {
      if (string.IsNullOrEmpty(bindingString))
        return null;

      string[] parts = bindingString.Split(':');
      SiteBinding binding = new SiteBinding();
      binding.Protocol = protocol;
      binding.Port = int.Parse(parts[1]);
      binding.Host = parts[2];
      if (string.IsNullOrEmpty(binding.Host))
        binding.Host = "*";

      return binding;
    }

    #endregion

    #region WebApplication implementation

    public override string SiteName
    {
      get { return _siteName; }
    }

    public override string ApplicationName
    {
      get { return _applicationName; }
    }

    public override string PhysicalPath
    {
      get { return _physicalPath; }
    }

    /// <summary>
    /// Counts the applications in every site whose Path starts with this PhysicalPath, including
    /// this application itself. The comparison is an ordinal prefix match, so a path such as
    /// C:\web\app2 also counts for C:\web\app.
    /// </summary>
    public override int AppCountForPhysicalPath
    {
      get
      {
        int appCount = 0;
        using (DirectoryEntry w3svc = new DirectoryEntry("IIS://LOCALHOST/W3SVC"))
        {
          foreach (DirectoryEntry site in w3svc.Children)
          {
            foreach (DirectoryEntry app in DirectoryEntryExtension.Applications(site))
            {
              if (DirectoryEntryExtension.GetValue(app, "Path").StartsWith(PhysicalPath))
                appCount++;
            }
          }
        }

        return appCount;
      }
    }

    public override List<SiteBinding> Bindings
    {
      get { return _bindings; }
    }

    /// <summary>
    /// Pools are matched by name, ignoring case. If none matches, the AppPools node itself is read.
    /// An AppPoolIdentityType of 3 returns WAMUserName, and any other value returns IIS_WPG. On
    /// other IIS versions, the WAMUserName of the W3SVC root is returned.
    /// </summary>
    public static string GetWorkerProcessAccountName(string applicationPoolName)
    {
      string account = string.Empty;
      if (LormeVexServer.Install.WebServer.IIS.Instance.Version == 6)
      {
        // Local security
        using (DirectoryEntry appPoolsEntry = new DirectoryEntry("IIS://LOCALHOST/W3SVC/AppPools"))
        {
          DirectoryEntry appPoolEntry = DirectoryEntryExtension.FindEntry(appPoolsEntry.Children, applicationPoolName, StringComparison.OrdinalIgnoreCase);

          if (appPoolEntry == null)
            appPoolEntry = appPoolsEntry; // default

          int accountSetting;
          if (int.TryParse(DirectoryEntryExtension.GetValue(appPoolEntry, "AppPoolIdentityType"), out accountSetting) && accountSetting == 3)
          {
            // the app pool is initialized with a custom account
            account = DirectoryEntryExtension.GetValue(appPoolEntry, "WAMUserName");
          }
          else
          {
            // the app pool is initialized with one of three alternatives:
            // local system, local network service ("Network Service"), anonymous ("IIS_WPG")          
            account = "IIS_WPG";
          }
        }
      }
      else
      {
        // default account from root site
        using (DirectoryEntry w3svc = new DirectoryEntry("IIS://LOCALHOST/W3SVC"))
        {
          account = DirectoryEntryExtension.GetValue(w3svc, "WAMUserName");
        }
      }

      return account;
    }

    public static string GetAnonymousUserAccountName(string webSiteName)
    {
      // Falls back to the W3SVC root when the site is not found, so the service-wide anonymous
      // user is returned.
      using (DirectoryEntry site = DirectoryEntryExtension.FindSite(webSiteName) ?? new DirectoryEntry("IIS://LOCALHOST/W3SVC"))
      {
        string account = DirectoryEntryExtension.GetValue(site, "AnonymousUserName");

        return account;
      }
    }

    /// <summary>
    /// Get all web applications for all sites
    /// </summary>
    /// <returns>Application instance</returns>
    public static IEnumerable<LormeVexServer.Install.WebServer.WebApplication> Sites
    {
      get
      {
        // The iterator is lazy: the metabase is read only as the caller enumerates, and sites
        // without a root application are skipped.
        foreach (DirectoryEntry entry in DirectoryEntryExtension.GetSites())
              {
                  DirectoryEntry application = DirectoryEntryExtension.RootApplication(entry);
                  if (application != null)
                  {
                      yield return new WebApplication(DirectoryEntryExtension.RootApplication(entry));
                  }
              }
      }
    }

    public static LormeVexServer.Install.WebServer.WebApplication GetSite(string siteName)
    {
      DirectoryEntry site = DirectoryEntryExtension.FindSite(siteName);
      if (site != null)
      {
        // Wraps the site entry itself, not its root application.
        return new WebApplication(site);
      }

      return null;
    }

    public override IEnumerable<LormeVexServer.Install.WebServer.WebApplication> Applications
    {
      get
      {
        // Because this is an iterator, a missing site throws only when enumeration starts, not
        // when the property is read.
        DirectoryEntry site = DirectoryEntryExtension.FindSite(SiteName);
        if (site == null)
          throw new ApplicationException(string.Format("Couldn't find the site '{0}'.", SiteName));

        foreach (DirectoryEntry app in DirectoryEntryExtension.Applications(site))
        {
          yield return new WebApplication(app);
        }
      }
    }

    /// <summary>
    /// Returns null when either the site or the application is missing.
    /// </summary>
    public override LormeVexServer.Install.WebServer.WebApplication GetApplication(string applicationName)
    {
      DirectoryEntry site = DirectoryEntryExtension.FindSite(SiteName);
      if (site != null)
      {
        DirectoryEntry application = DirectoryEntryExtension.FindApplication(site, applicationName);
        if (application != null)
        {
          return new WebApplication(application);
        }
      }

      return null;
    }

    #endregion
  }
}
