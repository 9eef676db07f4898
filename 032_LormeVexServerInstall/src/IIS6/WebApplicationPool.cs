using System;
using System.Collections.Generic;
using System.DirectoryServices;
using LormeVexServer.Install.WebServer;

namespace LormeVexServer.Install.IIS6
{
	/// <summary>
	/// represents an iis application pool
	/// </summary>
	public class WebApplicationPool : WebServer.WebApplicationPool
	{
        private DirectoryEntry _appPool;

		/// <summary>
		/// Enum with the available ApplicationPools
		/// </summary>
		public static IEnumerable<WebServer.WebApplicationPool> ApplicationPools
		{
			get
			{
                foreach (DirectoryEntry entry in DirectoryEntryExtension.GetApplicationPools())
                {
                    yield return new WebApplicationPool(entry);
				}
			
            }
		}

		/// <summary>
		/// Gets the provided web application pool.
		/// </summary>
		/// <param name="appPoolName"></param>
		/// <returns></returns>
        public static WebApplicationPool Get(string appPoolName)
        {
            // A null is returned when no pool with that name exists.
            DirectoryEntry appPoolEntity = DirectoryEntryExtension.FindApplicationPool(appPoolName);
            return appPoolEntity == null ? null : new WebApplicationPool(appPoolEntity);            
        }

		/// <summary>
		/// The entry is kept as IISEntity, and its name is read once at construction. Any failure
		/// is wrapped in an ApplicationException.
		/// </summary>
		internal WebApplicationPool(DirectoryEntry appPool)
		{
			try
			{
				_appPool = appPool;
				Name = appPool.Name;

			}
			catch (Exception ex)
			{
				throw new ApplicationException("Error in WebApplicationPool constructor)", ex);
			}
		}

		/// <summary>
		/// Gets the DirectoryEntry entry for this WebApplicationPool
		/// </summary>
		public DirectoryEntry IISEntity
		{
			get { return _appPool; }
		}
	}

}
