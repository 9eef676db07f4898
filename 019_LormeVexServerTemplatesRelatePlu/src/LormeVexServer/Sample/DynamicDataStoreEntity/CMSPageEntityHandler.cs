/*
 * A lazily created singleton that passes add, get, update and remove calls for CMSPageEntity to
 * the entity provider registered for the entity's type. It also finds entities by page GUID, with
 * optional language and work-ID filters applied in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LormeVexServer.Data.Entity;

namespace LormeVexServer.Sample.DynamicDataStoreEntity
{
    public class CMSPageEntityHandler
    {
        private static CMSPageEntityHandler _instance;

        public static CMSPageEntityHandler Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists.
                // The inner test stops two threads that both saw null from each creating an
                // instance.
                if (_instance == null)
                {
                    lock (_lockObject)
                    {
                        if (_instance == null)
                        {
                            _instance = new CMSPageEntityHandler();
                        }
                    }
                }

                return _instance;
            }
        }

        public virtual CMSPageEntity GetEntity(int id)
        {
            // The as-cast yields null when the provider returns anything other than a
            // CMSPageEntity.
            return EntityProviderHandler.Instance.GetEntityProvider(typeof(CMSPageEntity)).GetEntityInstance(typeof(CMSPageEntity), id) as CMSPageEntity;
        }

        public virtual CMSPageEntity AddEntity(CMSPageEntity entity)
        {
            // The provider is picked by the entity's runtime type, and the direct cast throws if
            // the provider hands back a different type.
            return (CMSPageEntity)EntityProviderHandler.Instance.GetEntityProvider(entity.GetType()).AddEntityInstance(entity);
        }

        public virtual void UpdateEntity(CMSPageEntity entity)
        {
            EntityProviderHandler.Instance.GetEntityProvider(entity.GetType()).UpdateEntityInstance(entity);
        }

        public virtual void RemoveEntity(CMSPageEntity entity)
        {
            EntityProviderHandler.Instance.GetEntityProvider(entity.GetType()).RemoveEntityInstance(entity);
        }

        /// <summary>
        /// Starts from every entity with a matching PageGuid. A null or empty language skips the
        /// language filter, and -1 skips the work-ID filter. For example, (guid, "en", -1) returns
        /// the first English entity for that page, whatever its work ID.
        /// </summary>
        public virtual CMSPageEntity GetEntity(Guid pageGuid, String pageLanguage, int pageWorkID)
        {
            // Uses the data-store provider instance directly rather than the type lookup used by
            // the other methods.
            IEnumerable<CMSPageEntity> entities = (DynamicDataStoreEntityProvider.GetProviderInstance() as DynamicDataStoreEntityProvider).FindEntityInstance<CMSPageEntity>("PageGuid", pageGuid);
            if (!String.IsNullOrEmpty(pageLanguage))
            {
                entities = entities.Where(pde => pde.PageLanguage == pageLanguage);
            }
            if (pageWorkID != -1)
            {
                entities = entities.Where(pde => pde.PageWorkID == pageWorkID);
            }

            return entities.FirstOrDefault();
        }

        public IEnumerable<CMSPageEntity> Entities()
        {
            return (DynamicDataStoreEntityProvider.GetProviderInstance() as DynamicDataStoreEntityProvider).Entities<CMSPageEntity>();
        }

        /// <summary>
        /// A static initializer, so the lock object exists before the Instance getter first uses
        /// it.
        /// </summary>
        private static object _lockObject = new object();
    }
}
