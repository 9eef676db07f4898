// Stand-in for the Common framework (LormeVexServer.Common): what the RelatePlus templates (019) call
// of its later generation of entities, beyond the rest of the stand-in. Entities with a status that
// are read-only until a writable clone is made; authors (a user as author); references to entities
// (type name and ID); the entity provider registry of the data layer (providers registered in code,
// each giving, adding, updating and removing the entities of one type); the numbering of entity types
// (table tblLormeVexServerCommonEntityType, Templates.sql); the database handler service that runs work
// in one transaction of the framework's database; the framework's initialization module (an HTTP
// module that starts the Common modules); the hook through which the query classes' later criteria
// narrow and order what a query's GetResult found.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Web;
using LormeVexServer.Common.Data;
using LormeVexServer.Common.Security;
using LormeVexServer.Data.Entity;

namespace LormeVexServer.Common
{
    /// <summary>
    /// An entity with a status. Entities read from the store are read-only: a change is made on the
    /// clone CreateWritableClone gives.
    /// </summary>
    [Serializable]
    public abstract class FrameworkEntityStatusBase : FrameworkEntityBase, IEntity, Tags.ITaggableEntity
    {
        private EntityStatus m_status;
        private EntityStatus m_previousStatus;
        private bool m_readOnly;

        protected FrameworkEntityStatusBase(int id, EntityStatus status, EntityStatus previousStatus) : base(id)
        {
            m_status = status;
            m_previousStatus = previousStatus;
        }

        /// <exception cref="InvalidOperationException">Set on a read-only entity.</exception>
        public virtual EntityStatus Status
        {
            get { return m_status; }
            set
            {
                if (IsReadOnly)
                    throw new InvalidOperationException("The object is read-only. Change a clone of it instead.");
                m_status = value;
            }
        }

        public virtual EntityStatus PreviousStatus
        {
            get { return m_previousStatus; }
            set { m_previousStatus = value; }
        }

        public virtual bool IsReadOnly
        {
            get { return m_readOnly; }
        }

        public virtual object CreateWritableClone()
        {
            FrameworkEntityStatusBase clone = (FrameworkEntityStatusBase)MemberwiseClone();
            clone.m_readOnly = false;
            return clone;
        }

        public virtual void MakeReadOnly()
        {
            m_readOnly = true;
        }

        /// <summary>
        /// The average of the ratings given to the entity; 0 when it has none.
        /// </summary>
        public virtual double AvgRating
        {
            get { return Rating.RatingHandler.Instance.GetAverageRating(this); }
        }
    }

    /// <summary>
    /// A user as the author of an entity.
    /// </summary>
    [Serializable]
    public class UserAuthor : IAuthor
    {
        private readonly int m_userId;
        [NonSerialized]
        private IUser m_user;

        public UserAuthor(IUser user)
        {
            m_user = user;
            m_userId = user == null ? 0 : user.ID;
        }

        public IUser User
        {
            get
            {
                if (m_user == null && m_userId > 0)
                    m_user = Settings.DefaultSecurity.GetUser(m_userId);
                return m_user;
            }
        }

        public string Name
        {
            get { return User == null ? string.Empty : User.Alias; }
        }

        /// <summary>
        /// The user's status; Deleted when the user is gone.
        /// </summary>
        public EntityStatus Status
        {
            get { return User == null ? EntityStatus.Deleted : User.Status; }
        }

        public override bool Equals(object obj)
        {
            UserAuthor other = obj as UserAuthor;
            return other != null && other.m_userId == m_userId;
        }

        public override int GetHashCode()
        {
            return m_userId;
        }
    }

    public class AuthorHandler
    {
        private static readonly AuthorHandler m_instance = new AuthorHandler();

        public static AuthorHandler Instance
        {
            get { return m_instance; }
        }

        /// <summary>
        /// The author that stands for the new one from now on (authors are not stored apart here: the
        /// new author itself).
        /// </summary>
        public IAuthor ChangeAuthor(IAuthor oldAuthor, IAuthor newAuthor)
        {
            return newAuthor;
        }
    }

    public class EntityCollection : List<IEntity>
    {
    }

    /// <summary>
    /// The direction of a sort; the sort orders of the modules add the field.
    /// </summary>
    [Serializable]
    public class SortOrder
    {
        private readonly Sorting.SortingDirection m_direction;

        public SortOrder(Sorting.SortingDirection direction)
        {
            m_direction = direction;
        }

        public Sorting.SortingDirection Direction
        {
            get { return m_direction; }
        }
    }

    /// <summary>
    /// A sort order by one of a module's sort fields.
    /// </summary>
    [Serializable]
    public class SortOrder<TField> : SortOrder
    {
        private readonly TField m_field;

        public SortOrder(TField field, Sorting.SortingDirection direction) : base(direction)
        {
            m_field = field;
        }

        public TField Field
        {
            get { return m_field; }
        }
    }

    public partial class LormeVexServerCommonEventArgs
    {
        private readonly string m_id;
        private readonly string m_action;

        public LormeVexServerCommonEventArgs(string id, string action, object obj) : this(obj)
        {
            m_id = id;
            m_action = action;
        }

        public string Id
        {
            get { return m_id; }
        }

        public string Action
        {
            get { return m_action; }
        }
    }

    /// <summary>
    /// The framework's HTTP module: starts the Common modules when the application starts.
    /// </summary>
    public class InitializationModule : IHttpModule
    {
        public void Init(HttpApplication context)
        {
            Modules.IModuleContext modules = Settings.ModuleContext;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A reference to an entity: its type and ID.
    /// </summary>
    [Serializable]
    public class EntityReference
    {
        private readonly string m_typeName;
        private readonly int m_id;

        public EntityReference(string typeName, int id)
        {
            m_typeName = typeName;
            m_id = id;
        }

        public string TypeName
        {
            get { return m_typeName; }
        }

        public int ID
        {
            get { return m_id; }
        }

        public static EntityReference ToEntityReference(IEntity entity)
        {
            return new EntityReference(entity.GetType().FullName, EntityId(entity));
        }

        /// <summary>
        /// The ID of a framework entity, or of any object with an ID property.
        /// </summary>
        internal static int EntityId(object entity)
        {
            IFrameworkEntity frameworkEntity = entity as IFrameworkEntity;
            if (frameworkEntity != null)
                return frameworkEntity.ID;
            PropertyInfo id = entity.GetType().GetProperty("ID", typeof(int));
            return id == null ? 0 : (int)id.GetValue(entity, null);
        }

        public override bool Equals(object obj)
        {
            EntityReference other = obj as EntityReference;
            return other != null && other.m_typeName == m_typeName && other.m_id == m_id;
        }

        public override int GetHashCode()
        {
            return m_typeName.GetHashCode() ^ m_id;
        }
    }
}

namespace LormeVexServer.Common.Queries
{
    public abstract partial class QueryBase
    {
        /// <summary>
        /// What the QueryHandler pages: GetResult's entities, narrowed and ordered by the criteria a
        /// query class adds beyond those GetResult applies. As found, unless a query class says more.
        /// </summary>
        public virtual IList Arrange(IList result)
        {
            return result;
        }
    }
}

namespace LormeVexServer.Common.Cache
{
    public abstract partial class CacheableCollectionBase<TItem, TCollection> : IEnumerable<TItem>
    {
        IEnumerator<TItem> IEnumerable<TItem>.GetEnumerator()
        {
            foreach (TItem item in List)
            {
                yield return item;
            }
        }
    }
}

namespace LormeVexServer.Data.Entity
{
    /// <summary>
    /// An entity the framework stores, rates, comments on, tags or indexes.
    /// </summary>
    public interface IEntity
    {
    }

    /// <summary>
    /// Gives, adds, updates and removes the entities of the types it is registered for.
    /// </summary>
    public interface IEntityProvider
    {
        object GetEntityInstance(Type type, int id);

        object AddEntityInstance(object entity);

        void UpdateEntityInstance(object entity);

        void RemoveEntityInstance(object entity);
    }

    public class EntityProviderHandler
    {
        private static readonly EntityProviderHandler m_instance = new EntityProviderHandler();
        private readonly Dictionary<Type, IEntityProvider> m_providers = new Dictionary<Type, IEntityProvider>();

        public static EntityProviderHandler Instance
        {
            get { return m_instance; }
        }

        /// <summary>
        /// Registers the provider (made by its static GetProviderInstance(), else its constructor) for
        /// the entity type.
        /// </summary>
        public void RegisterEntityProvider<TProvider, TEntity>() where TProvider : IEntityProvider
        {
            lock (m_providers)
            {
                m_providers[typeof(TEntity)] = (IEntityProvider)LormeVexServer.Common.Settings.CreateInstance(typeof(TProvider), "GetProviderInstance");
            }
        }

        /// <summary>
        /// The provider registered for the type or one of its base types; null when none is.
        /// </summary>
        public IEntityProvider GetEntityProvider(Type type)
        {
            lock (m_providers)
            {
                for (Type current = type; current != null; current = current.BaseType)
                {
                    IEntityProvider provider;
                    if (m_providers.TryGetValue(current, out provider))
                        return provider;
                }
                return null;
            }
        }
    }

    public interface IEntityTypeResolver
    {
        /// <summary>
        /// The number of the entity type.
        /// </summary>
        int GetTypeID(Type type, bool throwOnMissing);
    }

    /// <summary>
    /// Numbers entity types in the order they are first asked for (tblLormeVexServerCommonEntityType).
    /// </summary>
    public class EntityTypeResolver : IEntityTypeResolver
    {
        public int GetTypeID(Type type, bool throwOnMissing)
        {
            return Convert.ToInt32(DatabaseHandler.GetScalar("spLormeVexServerCommonGetEntityTypeID", type.FullName), CultureInfo.InvariantCulture);
        }
    }
}

namespace LormeVexServer.Data.Dynamic
{
    /// <summary>
    /// Marks a class stored in the dynamic data store; AutomaticallyRemapStore lets the store follow
    /// changes of the class's data members.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class LormeVexServerDataStoreAttribute : Attribute
    {
        public bool AutomaticallyRemapStore { get; set; }
    }
}

namespace LormeVexServer.Data
{
    public partial interface IDatabaseHandler
    {
        /// <summary>
        /// Runs the work in one transaction: committed when it returns, rolled back when it throws.
        /// </summary>
        void ExecuteTransaction(Action action);
    }

    /// <summary>
    /// The database handler the service locator gives: the framework's database (DatabaseHandler).
    /// </summary>
    public partial class DatabaseHandlerService : IDatabaseHandler
    {
        public void ExecuteTransaction(Action action)
        {
            bool own = !DatabaseHandler.InTransaction;
            if (own)
                DatabaseHandler.BeginTransaction();
            try
            {
                action();
                if (own)
                    DatabaseHandler.Commit();
            }
            catch
            {
                if (own)
                    DatabaseHandler.Rollback();
                throw;
            }
        }
    }
}
