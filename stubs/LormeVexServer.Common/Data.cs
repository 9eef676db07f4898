// Stand-in for the Common framework (LormeVexServer.Common): data access. DatabaseHandler calls a
// stored procedure as the PostgreSQL function of the same name (SELECT * FROM name(@p0, ...)) on the
// database of the connection string named in <lormeVexServerCommon> (default "LormeVexServerCommon").
// A reader is read to the end before it is handed out, so readers may be nested. A call with
// useTransaction true opens a transaction on this thread when none is open; Commit and Rollback end
// it and do nothing when none is open. Enum arguments go as their number, null as NULL.
// EntityProviderHandler gives the provider configured for an entity type (<entityProviders>).

using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Text;
using LormeVexServer.Common.Cache;
using LormeVexServer.Common.Configuration;
using Npgsql;

namespace LormeVexServer.Common.Data
{
    public static class DatabaseHandler
    {
        [ThreadStatic]
        private static NpgsqlConnection t_connection;

        [ThreadStatic]
        private static NpgsqlTransaction t_transaction;

        public static string ConnectionString
        {
            get
            {
                string name = LormeVexServerCommonSection.Instance.ConnectionStringName;
                ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[name];
                if (settings == null)
                    throw new ConfigurationErrorsException("The connection string '" + name + "' is not configured.");
                return settings.ConnectionString;
            }
        }

        public static bool InTransaction
        {
            get { return t_transaction != null; }
        }

        public static void BeginTransaction()
        {
            if (t_transaction != null)
                return;
            t_connection = new NpgsqlConnection(ConnectionString);
            t_connection.Open();
            t_transaction = t_connection.BeginTransaction();
        }

        public static void Commit()
        {
            if (t_transaction != null)
                End(true);
        }

        public static void Rollback()
        {
            if (t_transaction != null)
                End(false);
        }

        private static void End(bool commit)
        {
            try
            {
                if (commit)
                    t_transaction.Commit();
                else
                    t_transaction.Rollback();
            }
            finally
            {
                t_connection.Dispose();
                t_transaction = null;
                t_connection = null;
            }
        }

        public static DbDataReader GetReader(string procedure, params object[] args)
        {
            DataTable table = new DataTable();
            Run(false, procedure, args, delegate(NpgsqlCommand command)
            {
                using (NpgsqlDataReader reader = command.ExecuteReader())
                {
                    table.Load(reader);
                }
                return null;
            });
            return table.CreateDataReader();
        }

        public static object GetScalar(string procedure, params object[] args)
        {
            return GetScalar(false, procedure, args);
        }

        public static object GetScalar(bool useTransaction, string procedure, params object[] args)
        {
            return Run(useTransaction, procedure, args, delegate(NpgsqlCommand command) { return command.ExecuteScalar(); });
        }

        public static int ExecuteNonQuery(bool useTransaction, string procedure, params object[] args)
        {
            return (int)Run(useTransaction, procedure, args, delegate(NpgsqlCommand command) { return command.ExecuteNonQuery(); });
        }

        private static object Run(bool useTransaction, string procedure, object[] args, Func<NpgsqlCommand, object> work)
        {
            if (args == null)
                args = new object[] { null };
            if (useTransaction)
                BeginTransaction();

            StringBuilder text = new StringBuilder("SELECT * FROM ").Append(procedure).Append('(');
            NpgsqlCommand command = new NpgsqlCommand();
            for (int i = 0; i < args.Length; i++)
            {
                object value = args[i];
                if (value == null)
                    value = DBNull.Value;
                else if (value.GetType().IsEnum)
                    value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));
                text.Append(i == 0 ? "@p" : ", @p").Append(i);
                command.Parameters.AddWithValue("p" + i, value);
            }
            command.CommandText = text.Append(')').ToString();

            using (command)
            {
                if (t_transaction != null)
                {
                    command.Connection = t_connection;
                    command.Transaction = t_transaction;
                    return work(command);
                }
                using (NpgsqlConnection connection = new NpgsqlConnection(ConnectionString))
                {
                    connection.Open();
                    command.Connection = connection;
                    return work(command);
                }
            }
        }
    }

    public interface IEntityProvider
    {
        object GetEntityInstance(Type type, DbDataReader reader);

        object GetEntityInstance(Type type, int id);
    }

    /// <summary>
    /// Finds the provider configured for a type: for the type itself, for the type its
    /// EntityTypeOverrideAttribute names, or for one of its interfaces. Providers are made through
    /// their static GetProviderInstance().
    /// </summary>
    public static class EntityProviderHandler
    {
        private static Dictionary<Type, IEntityProvider> m_providers;

        public static IEntityProvider GetEntityProvider(Type type)
        {
            Dictionary<Type, IEntityProvider> providers = Providers;
            IEntityProvider provider;
            if (providers.TryGetValue(type, out provider))
                return provider;
            foreach (EntityTypeOverrideAttribute attribute in type.GetCustomAttributes(typeof(EntityTypeOverrideAttribute), true))
            {
                if (providers.TryGetValue(attribute.EntityType, out provider))
                    return provider;
            }
            foreach (Type entityInterface in type.GetInterfaces())
            {
                if (providers.TryGetValue(entityInterface, out provider))
                    return provider;
            }
            throw new NotSupportedException("No entity provider is configured for '" + type + "'.");
        }

        private static Dictionary<Type, IEntityProvider> Providers
        {
            get
            {
                lock (typeof(EntityProviderHandler))
                {
                    if (m_providers == null)
                    {
                        Dictionary<Type, IEntityProvider> providers = new Dictionary<Type, IEntityProvider>();
                        foreach (TypeElement element in LormeVexServerCommonSection.Instance.EntityProviders)
                        {
                            providers[Type.GetType(element.EntityTypeName, true)] = (IEntityProvider)Settings.CreateInstance(element.Type, "GetProviderInstance");
                        }
                        m_providers = providers;
                    }
                    return m_providers;
                }
            }
        }
    }

    /// <summary>
    /// Base of the data factories: keeps the cache in step with stored entities.
    /// </summary>
    public abstract class FrameworkFactoryBase
    {
        /// <summary>
        /// Gives the entity the ID it was stored under and drops what is cached for it.
        /// </summary>
        protected static void UpdateEntity(IFrameworkEntity entity, int id)
        {
            FrameworkEntityBase frameworkEntity = entity as FrameworkEntityBase;
            if (frameworkEntity != null)
                frameworkEntity.SetEntityID(id);
            UpdateEntity(entity);
        }

        protected static void UpdateEntity(IFrameworkEntity entity)
        {
            CacheHandler.RemoveCachedObject(entity);
        }

        protected static void RemoveEntity(IFrameworkEntity entity)
        {
            CacheHandler.RemoveCachedObject(entity);
        }
    }
}
