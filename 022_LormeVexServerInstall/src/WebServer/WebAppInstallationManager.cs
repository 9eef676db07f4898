/*
 * Sends requests to create a web app, remove one or stop a site to an installer chosen by
 * IIS.Instance.Version. Versions 5 and 6 go to IIS6 installers and version 7 goes to IIS7
 * installers. Each installer is built with the shared InstallationManager and then run through
 * that same manager's Install. A version of -1 gets an ApplicationException saying IIS is not
 * installed, and any other version gets one saying it is unsupported.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation.Runspaces;

namespace LormeVexServer.Install.WebServer
{
	public class WebAppInstallationManager
	{
		/// <summary>
		/// This manager is set once by the constructor. It is passed into every installer and is
		/// also what runs it.
		/// </summary>
		private InstallationManager _installationManager;

		public WebAppInstallationManager(InstallationManager installationManager)
		{
			_installationManager = installationManager;
		}

		public void CreateWebApp(string siteName, string applicationName, string sitePath, string appPoolName, ICollection<SiteBinding> bindings)
		{
			// Version 5 takes the IIS6 path along with 6. For example, version 8 falls to default
			// and throws "IIS version 8 is not supported by this system".
			switch (IIS.Instance.Version)
			{

				case 5:
				case 6:
					CreateIIS6WebApp(siteName, applicationName, sitePath, appPoolName, bindings);
					break;
				case 7:
					CreateIIS7WebApp(siteName, applicationName, sitePath, appPoolName, bindings);
					break;
				case -1:
					throw new ApplicationException("IIS does not appear to be installed on this computer");
				default:
					throw new ApplicationException(string.Format("IIS version {0} is not supported by this system", IIS.Instance.Version));
			}
		}

		public void RemoveWebApp(string siteName, string applicationName, bool tryDeleteAppPool)
		{
			// This uses the same version dispatch as CreateWebApp. The tryDeleteAppPool flag is
			// passed on unchanged to the installer for that version.
			switch (IIS.Instance.Version)
			{

				case 5:
				case 6:
					RemoveIIS6WebApp(siteName, applicationName, tryDeleteAppPool);
					break;
				case 7:
					RemoveIIS7WebApp(siteName, applicationName, tryDeleteAppPool);
					break;
				case -1:
					throw new ApplicationException("IIS does not appear to be installed on this computer");
				default:
					throw new ApplicationException(string.Format("IIS version {0} is not supported by this system", IIS.Instance.Version));
			}
		}

		private void CreateIIS6WebApp(string siteName, string applicationName, string sitePath, string appPoolName, ICollection<SiteBinding> bindings)
		{
			// The installer gets the same manager that runs it on the next line.
			IIS6.Installers.NewWebAppInstaller webAppInstaller = new LormeVexServer.Install.IIS6.Installers.NewWebAppInstaller(_installationManager, siteName, applicationName, sitePath, appPoolName, bindings);
			_installationManager.Install(webAppInstaller);
		}

		private void CreateIIS7WebApp(string siteName, string applicationName, string sitePath, string appPoolName, ICollection<SiteBinding> bindings)
		{
			IIS7.Installers.NewWebAppInstaller webAppInstaller = new LormeVexServer.Install.IIS7.Installers.NewWebAppInstaller(_installationManager, siteName, applicationName, sitePath, appPoolName, bindings);
			_installationManager.Install(webAppInstaller);
		}

		private void RemoveIIS6WebApp(string siteName, string applicationName, bool tryDeleteAppPool)
		{
			IIS6.Installers.RemoveWebAppInstaller removeInstaller = new LormeVexServer.Install.IIS6.Installers.RemoveWebAppInstaller(_installationManager, siteName, applicationName, tryDeleteAppPool);
			_installationManager.Install(removeInstaller);
		}

		private void RemoveIIS7WebApp(string siteName, string applicationName, bool tryDeleteAppPool)
		{
			IIS7.Installers.RemoveWebAppInstaller removeInstaller = new LormeVexServer.Install.IIS7.Installers.RemoveWebAppInstaller(_installationManager, siteName, applicationName, tryDeleteAppPool);
			_installationManager.Install(removeInstaller);
		}

		public void StopSite(string siteName)
		{
			// Here versions 5 and 6 split apart, unlike in create and remove. Version 5 runs a
			// server-wide restart installer that is not given siteName. Version 6 unloads only the
			// named site.
			switch (IIS.Instance.Version)
			{
				case 5:
					_installationManager.Install(new Install.IIS6.Installers.RestartServerInstaller(_installationManager));
					break;
				case 6:
					_installationManager.Install(new Install.IIS6.Installers.UnloadWebSiteInstaller(_installationManager, siteName));
					break;

				case 7:
					// Version 7 handles stopping by recycling the named site.
					_installationManager.Install(new Install.IIS7.Installers.RecycleWebSiteInstaller(_installationManager, siteName));
					break;
				case -1:
					throw new ApplicationException("IIS does not appear to be installed on this computer");
				default:
					throw new ApplicationException(string.Format("IIS version {0} is not supported by this system", IIS.Instance.Version));
			}
		}
	}
}
