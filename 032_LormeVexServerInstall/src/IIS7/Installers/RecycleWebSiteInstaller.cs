using System;
using System.Collections.Generic;
using System.Collections;
using LormeVexServer.Install.WebServer;
using System.Security.Principal;
using System.Threading;
using System.Configuration.Install;
using Microsoft.Web.Administration;
using System.Linq;
using LormeVexServer.Install.Properties;

namespace LormeVexServer.Install.IIS7.Installers
{
    /// <summary>
    /// Recycles the web site and the app pools
    /// </summary>
    public class RecycleWebSiteInstaller : BaseWebAppInstaller
    {
        string _siteName;

        /// <summary>
        /// Recycle web site
        /// </summary>
        /// <param name="installationManager">the installation manager</param>
        /// <param name="siteName">the site name</param>
        public RecycleWebSiteInstaller(InstallationManager installationManager, string siteName) : base(installationManager)
        {
            _siteName = siteName;
        }

        /// <summary>
        /// Stops and restarts every distinct pool used by the site's applications; pools that are
        /// not started are left alone.
        /// </summary>
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            Site site = ServerManager.Sites[_siteName];

            if (site == null)
            {
                throw new InstallException(String.Format(Resources.ErrorWebSiteDoesNotExistFormat, _siteName));
            }

            // Several applications may share one pool, so each pool is recycled once.
            var appPools = (from pn in site.Applications
                            select pn.ApplicationPoolName).Distinct();

            ApplicationPool appPool;
            int count;
            foreach (string appPoolName in appPools)
            {
                appPool = this.ServerManager.ApplicationPools[appPoolName];

                if (appPool.State == ObjectState.Started)
                {
                    // The counter is reset per pool but shared by the stop and start waits, so
                    // each pool waits at most about 250 seconds in total.
                    count = 0;

                    appPool.Stop();
                    while (appPool.State == ObjectState.Stopping && count < 250)
                    {
                        count++;
                        Thread.Sleep(1000);
                    }

                    //Eventhough we have waited for 250 sec, lets try to restart the app pool
                    //even if it might not have completely stopped
                    appPool.Start();

                    while (appPool.State == ObjectState.Starting && count < 250)
                    {
                        count++;
                        Thread.Sleep(1000);
                    }
                }
            }
        }
    }
}
