/*
 * Hooks the CMS UI into the web application: on module init it registers EditViewEngine once per
 * application domain and, at the first request, subscribes to change-log dependency registration.
 * Each registration declares change-log entries from the past month as needed by this package.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using LormeVexServer.ChangeLog;
using LormeVexServer.Web;

namespace LormeVexServer.Shell.CMS.UI
{
    /// <summary>
    /// Performs module initialization and register with ChangeLogSystem
    /// </summary>
    public class InitializerModule : IHttpModule
    {
        /// <summary>
        /// Static and checked under the lock because Init runs for every HttpApplication instance,
        /// while the engine must be added only once.
        /// </summary>
        private static bool _isInitalized;

        public void Dispose()
        {
        }

        public void Init(HttpApplication context)
        {
            lock (RouteTable.Routes)
            {
                if (!_isInitalized)
                {
                    _isInitalized = true;

                    ViewEngines.Engines.Add(new EditViewEngine());
                }
            }

            InitializationModule.FirstBeginRequest += InitializationModule_FirstBeginRequest;
        }

        void InitializationModule_FirstBeginRequest(object sender, EventArgs e)
        {
            ChangeLogSystem.RegisterDependencies += ChangeLogSystem_RegisterDependencies;
        }

        void ChangeLogSystem_RegisterDependencies(object sender, ChangeLogDependencyEventArgs e)
        {
            // The date is computed at each registration, so the one-month window moves with the
            // current time.
            e.Dependencies.Add(new ChangeLogDependency
            {
                OldestDependentChangeDate = DateTime.Now.AddMonths(-1),
                DisplayName = "LormeVexServer.Shell.CMS" // Name of package
            });
        }
    }
}
