// Stand-in for the Common framework (LormeVexServer.Common): what the Mail recipient sources (011, 029)
// call of it beyond the rest of the stand-in. The entity base of the Mail core's sites; configuration
// sections read by name; attribute definitions (tblLormeVexServerCommonAttribute, MailSources.sql; the
// values are the users' attribute values of Security.cs); queries, run in full by the QueryHandler,
// which gives the page asked for (results are read afresh on every call, the cache time is not used);
// the user query selects users by attribute values; module access rights: a user listed for a module,
// or in a group listed for it, may administrate it. Queries and criteria are serializable, as the Mail
// source stores them. The query classes are partial, so other parts can add their criteria. The
// database handler service also runs work, readers, scalars and commands as the Mail sources call them
// (on the transaction open on the thread, if any).

using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Reflection;
using LormeVexServer.Common.Data;
using LormeVexServer.Common.Queries;
using LormeVexServer.Common.Security;

namespace LormeVexServer.Common
{
    /// <summary>
    /// Base of the framework's entities known by an ID.
    /// </summary>
    [Serializable]
    public abstract class EntityBase : FrameworkEntityBase
    {
        protected EntityBase(int id) : base(id)
        {
        }
    }
}

namespace LormeVexServer.Common.Configuration
{
    /// <summary>
    /// Base of configuration sections a part reads by name: from the application's configuration, or
    /// from a configuration file embedded in an assembly. OnPostInit runs once a section is read.
    /// </summary>
    public abstract class ConfigurationSectionBase<T> : ConfigurationSection where T : ConfigurationSectionBase<T>
    {
        private bool m_initialized;

        /// <summary>
        /// The section of that name in the application's configuration, or null when it has none.
        /// </summary>
        public static T GetInstance(string sectionName)
        {
            return Initialized(ConfigurationManager.GetSection(sectionName) as T);
        }

        /// <summary>
        /// The section of that name in the configuration file embedded in the assembly as the resource
        /// configName, or null.
        /// </summary>
        public static T GetInstanceFromEmbeddedAssemblyConfig(Assembly assembly, string configName, string sectionName)
        {
            string file = Path.GetTempFileName();
            try
            {
                using (Stream resource = assembly.GetManifestResourceStream(configName))
                using (Stream copy = File.Create(file))
                {
                    if (resource == null)
                        return null;
                    resource.CopyTo(copy);
                }
                ExeConfigurationFileMap map = new ExeConfigurationFileMap();
                map.ExeConfigFilename = file;
                return Initialized(ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None).GetSection(sectionName) as T);
            }
            finally
            {
                File.Delete(file);
            }
        }

        private static T Initialized(T section)
        {
            if (section != null)
            {
                lock (section)
                {
                    if (!section.m_initialized)
                    {
                        section.m_initialized = true;
                        section.OnPostInit();
                    }
                }
            }
            return section;
        }

        protected virtual void OnPostInit()
        {
        }
    }
}

namespace LormeVexServer.Common.Attributes
{
    /// <summary>
    /// An attribute the entities of a type carry: its name, the type of its values, and whether it is
    /// hidden from the members.
    /// </summary>
    [Serializable]
    public class Attribute
    {
        private readonly string m_name;
        private readonly Type m_entityType;
        private readonly Type m_valueType;
        private bool m_isHidden;

        public Attribute(string name, Type entityType, Type valueType)
        {
            m_name = name;
            m_entityType = entityType;
            m_valueType = valueType;
        }

        public string Name
        {
            get { return m_name; }
        }

        public Type EntityType
        {
            get { return m_entityType; }
        }

        public Type ValueType
        {
            get { return m_valueType; }
        }

        public bool IsHidden
        {
            get { return m_isHidden; }
            set { m_isHidden = value; }
        }
    }

    /// <summary>
    /// The attribute definitions, by entity type.
    /// </summary>
    public class AttributeHandler
    {
        private static readonly AttributeHandler m_instance = new AttributeHandler();

        public static AttributeHandler Instance
        {
            get { return m_instance; }
        }

        public Attribute[] GetAttributes(Type entityType)
        {
            List<Attribute> attributes = new List<Attribute>();
            using (DbDataReader reader = DatabaseHandler.GetReader("spLormeVexServerCommonGetAttributes", entityType.FullName))
            {
                while (reader.Read())
                {
                    Attribute attribute = new Attribute(reader.GetString(0), entityType, Type.GetType(reader.GetString(1), false));
                    attribute.IsHidden = reader.GetBoolean(2);
                    attributes.Add(attribute);
                }
            }
            return attributes.ToArray();
        }

        /// <summary>
        /// Adds the definition; one of the same name for the same entity type is kept as it is.
        /// </summary>
        public Attribute AddAttribute(Attribute attribute)
        {
            DatabaseHandler.ExecuteNonQuery(false, "spLormeVexServerCommonAddAttribute", attribute.EntityType.FullName, attribute.Name,
                attribute.ValueType.AssemblyQualifiedName, attribute.IsHidden);
            return attribute;
        }
    }
}

namespace LormeVexServer.Common.Queries
{
    public interface IQuery
    {
    }

    /// <summary>
    /// A query the QueryHandler runs: GetResult gives every matching entity, in order.
    /// </summary>
    [Serializable]
    public abstract partial class QueryBase : IQuery
    {
        public abstract IList GetResult();
    }

    public interface IUserQuery : IQuery
    {
    }

    /// <summary>
    /// Users by attribute values: query[attributeName] = criterion. Without criteria: every user.
    /// Users come in the order of their IDs.
    /// </summary>
    [Serializable]
    public partial class UserQuery : QueryBase, IUserQuery
    {
        private readonly Dictionary<string, CriterionBase> m_attributes = new Dictionary<string, CriterionBase>();

        public CriterionBase this[string attributeName]
        {
            get
            {
                CriterionBase criterion;
                m_attributes.TryGetValue(attributeName, out criterion);
                return criterion;
            }
            set { m_attributes[attributeName] = value; }
        }

        public override IList GetResult()
        {
            ArrayList users = new ArrayList();
            List<int> userIds = FindUserIds(m_attributes);
            if (userIds == null)
            {
                users.AddRange(Settings.DefaultSecurity.GetUsers());
                return users;
            }
            foreach (int userId in userIds)
            {
                IUser user = Settings.DefaultSecurity.GetUser(userId);
                if (user != null)
                    users.Add(user);
            }
            return users;
        }

        /// <summary>
        /// The IDs of the users whose attributes have all the values the criteria give; null without
        /// criteria.
        /// </summary>
        internal static List<int> FindUserIds(IEnumerable<KeyValuePair<string, CriterionBase>> attributes)
        {
            List<int> userIds = null;
            foreach (KeyValuePair<string, CriterionBase> attribute in attributes)
            {
                List<int> matching = new List<int>();
                using (DbDataReader reader = DatabaseHandler.GetReader("spLormeVexServerCommonFindUsersByAttribute", attribute.Key, GetValue(attribute.Value)))
                {
                    while (reader.Read())
                    {
                        if (userIds == null || userIds.Contains(reader.GetInt32(0)))
                            matching.Add(reader.GetInt32(0));
                    }
                }
                userIds = matching;
            }
            return userIds;
        }

        /// <summary>
        /// The value as the user attributes store it.
        /// </summary>
        private static string GetValue(CriterionBase criterion)
        {
            if (criterion is StringCriterion)
                return ((StringCriterion)criterion).Value;
            if (criterion is BooleanCriterion)
                return Convert.ToString(((BooleanCriterion)criterion).Value, CultureInfo.InvariantCulture);
            throw new NotSupportedException("A user query can not select by " + criterion.GetType().Name + ".");
        }
    }

    [Serializable]
    public abstract partial class CriterionBase
    {
    }

    [Serializable]
    public partial class StringCriterion
    {
    }

    [Serializable]
    public class BooleanCriterion : CriterionBase
    {
        private bool m_value;

        public bool Value
        {
            get { return m_value; }
            set { m_value = value; }
        }
    }

    /// <summary>
    /// Runs queries and gives one page of the result (pages count from 1) and the number of all
    /// matching entities.
    /// </summary>
    public class QueryHandler
    {
        private static readonly QueryHandler m_instance = new QueryHandler();

        public static QueryHandler Instance
        {
            get { return m_instance; }
        }

        public TCollection GetQueryResult<TEntity, TCollection>(IQuery query) where TCollection : new()
        {
            int totalItems;
            return GetQueryResult<TEntity, TCollection>(query, TimeSpan.Zero, 1, int.MaxValue, out totalItems);
        }

        public TCollection GetQueryResult<TEntity, TCollection>(IQuery query, TimeSpan cacheTime, int page, int pageSize, out int totalItems) where TCollection : new()
        {
            IList result = ((QueryBase)query).Arrange(((QueryBase)query).GetResult());
            totalItems = result.Count;
            TCollection collection = new TCollection();
            long first = (long)(page - 1) * pageSize;
            for (long i = first; i < result.Count && i < first + pageSize; i++)
            {
                ((IList)collection).Add((TEntity)result[(int)i]);
            }
            return collection;
        }
    }
}

namespace LormeVexServer.Common.Security
{
    public interface IModuleAccessRights
    {
        bool Administrate { get; }
    }

    public class ModuleAccessRights : IModuleAccessRights
    {
        private readonly bool m_administrate;

        public ModuleAccessRights(bool administrate)
        {
            m_administrate = administrate;
        }

        public bool Administrate
        {
            get { return m_administrate; }
        }
    }

    public partial interface IUser
    {
        /// <summary>
        /// The user's rights on the module: given to the user or to one of its groups.
        /// </summary>
        IModuleAccessRights GetTotalModuleAccessRights(string module);

        /// <summary>
        /// The definition of the user attribute of that name, or null when users have none.
        /// </summary>
        Attributes.Attribute GetAttribute(string name);
    }

    public partial class User
    {
        public virtual IModuleAccessRights GetTotalModuleAccessRights(string module)
        {
            foreach (IUser user in m_handler.GetModuleUsers(module))
            {
                if (user.ID == ID)
                    return new ModuleAccessRights(true);
            }
            List<int> groupIds = Group.Ids(Groups);
            foreach (IGroup group in m_handler.GetModuleGroups(module))
            {
                if (groupIds.Contains(group.ID))
                    return new ModuleAccessRights(true);
            }
            return new ModuleAccessRights(false);
        }

        public virtual Attributes.Attribute GetAttribute(string name)
        {
            foreach (Attributes.Attribute attribute in Attributes.AttributeHandler.Instance.GetAttributes(typeof(IUser)))
            {
                if (attribute.Name == name)
                    return attribute;
            }
            return null;
        }
    }

    public partial class UserCollection
    {
        /// <summary>
        /// Whether the collection holds the user (the same user ID).
        /// </summary>
        public bool Contains(IUser user)
        {
            foreach (IUser item in List)
            {
                if (item.ID == user.ID)
                    return true;
            }
            return false;
        }
    }

    public partial interface ISecurityHandler
    {
        UserCollection GetQueryResult(IUserQuery query);
    }

    public abstract partial class SecurityHandler
    {
        /// <summary>
        /// Every user the query selects.
        /// </summary>
        public virtual UserCollection GetQueryResult(IUserQuery query)
        {
            return QueryHandler.Instance.GetQueryResult<IUser, UserCollection>(query);
        }
    }
}

namespace LormeVexServer.Data
{
    public partial interface IDatabaseHandler
    {
        /// <summary>
        /// Runs work that reads or writes (inside a transaction when one is open).
        /// </summary>
        void Execute(Action action);

        DbDataReader GetReader(string storedProcedure, params object[] parameters);

        object GetScalar(string storedProcedure, params object[] parameters);

        int ExecuteNonQuery(string storedProcedure, params object[] parameters);
    }

    public partial class DatabaseHandlerService
    {
        public void Execute(Action action)
        {
            action();
        }

        public DbDataReader GetReader(string storedProcedure, params object[] parameters)
        {
            return DatabaseHandler.GetReader(storedProcedure, parameters);
        }

        public object GetScalar(string storedProcedure, params object[] parameters)
        {
            return DatabaseHandler.GetScalar(false, storedProcedure, parameters);
        }

        public int ExecuteNonQuery(string storedProcedure, params object[] parameters)
        {
            return DatabaseHandler.ExecuteNonQuery(false, storedProcedure, parameters);
        }
    }
}
