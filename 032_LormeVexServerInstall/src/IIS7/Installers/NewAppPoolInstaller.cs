/*
 * Creates or updates an IIS application pool using the name, pipeline mode, runtime version and
 * idle timeout given to the constructor. Install looks the pool up by name. If the pool exists and
 * updating is not allowed, Install throws. Otherwise it applies the settings through
 * modifyAppPool, which validates them first. A new pool is built detached, configured, and only
 * then added to the collection. The changes live in the ServerManager until Commit writes them,
 * and Rollback does nothing beyond the base class.
 */
using System;

namespace LormeVexServer.Install.IIS7.Installers
{
    /// <summary>
    /// Create a new application pool
    /// </summary>
    public class NewAppPoolInstaller : BaseWebAppInstaller
    {
        #region members

        string _appPoolName;
        TimeSpan _timeOut;
        bool _updateExisting;
        string _pipelineMode;
        string _runtimeVersion;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="installationManager">the installation manager</param>
        /// <param name="timeOut">timeOut</param>
        /// <param name="updateExisting">update existing pool</param>
        public NewAppPoolInstaller(InstallationManager installationManager, string appPoolName, 
            bool updateExisting, string pipelineMode, string runtimeVersion, TimeSpan timeOut)
            : base(installationManager)
        {
            _appPoolName = appPoolName;
            _timeOut = timeOut;
            _updateExisting = updateExisting;
            _pipelineMode = pipelineMode;
            _runtimeVersion = runtimeVersion;
        }
        #endregion


        #region BaseInstaller

        public override void Install(System.Collections.IDictionary stateSaver)
        {
            base.Install(stateSaver);
            
            var serverManager = ServerManager;
            // The name indexer yields null when no pool has that name, and that null selects the
            // create branch below.
            var appPool = serverManager.ApplicationPools[_appPoolName];

            if (appPool != null)
            {
                if (!_updateExisting)
                {
                    throw new ApplicationException(String.Format("The application pool '{0}' already exists", _appPoolName));
                }

                //Change the settings based on the parameters
                modifyAppPool(appPool);

            }
            else
            {
                // CreateElement returns an element that is not yet in the collection, so the name
                // and settings are applied before Add puts it there.
                appPool = serverManager.ApplicationPools.CreateElement();
                
                //Change the settings based on the parameters
                modifyAppPool(appPool);

                serverManager.ApplicationPools.Add(appPool);
            }
        }

        private void modifyAppPool(Microsoft.Web.Administration.ApplicationPool appPool)
        {
            // Validation runs before any property is assigned. An invalid value therefore throws
            // before a new pool is added, and before an existing pool is touched.
            validateParameters(); 
            appPool.Name = _appPoolName;
            appPool.ManagedPipelineMode =
                (Microsoft.Web.Administration.ManagedPipelineMode)Enum.Parse(typeof(Microsoft.Web.Administration.ManagedPipelineMode), _pipelineMode);
            appPool.ManagedRuntimeVersion = _runtimeVersion;
            appPool.ProcessModel.IdleTimeout = _timeOut;
        }

        private void validateParameters()
        {
            // Both checks are substring matches, not equality. For example, "v2.0.50727" passes
            // because it contains "v2.0". A null runtime version or pipeline mode throws
            // NullReferenceException here rather than the ArgumentException.
            string[] acceptedRuntimeVersions = { "v1.1", "v2.0" };
            string[] acceptedPipelineModes = { "Integrated", "Classic" };

            if (!Array.Exists(acceptedRuntimeVersions, s => _runtimeVersion.Contains(s)))
            {
                throw new ArgumentException(
                    String.Format("The runtime version is not valid for an application pool: {0}. Valid values are: 'v1.1' or 'v2.0'", _runtimeVersion));
            }

            if (!Array.Exists(acceptedPipelineModes, s => _pipelineMode.Contains(s)))
            {
                throw new ArgumentException(
                    String.Format("The pipeline mode is not valid for an application pool: {0}. Valid values are: 'Integrated' or 'Classic'", _pipelineMode));
            }
        }

        public override void Commit(System.Collections.IDictionary savedState)
        {
            base.Commit(savedState);
            // CommitChanges persists every pending change held by this ServerManager, including
            // changes made by other installers that share it.
            ServerManager.CommitChanges();
        }

        public override void Rollback(System.Collections.IDictionary savedState)
        {
            base.Rollback(savedState);
        }

        #endregion
    }
}
