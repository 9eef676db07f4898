// Stand-in for the data store of the framework: stores of property bags, each store named and,
// where it holds objects of a type, mapped to that type. In the site's PostgreSQL database (the
// connection string "LormeVexServer" of the site's web.config): dds_store (a store's name and the
// full name of its type), dds_store_property (the properties a store defines) and dds_item_value
// (one row a value: store, item id, property, value as text).

using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using LormeVexServer.Data.Dynamic.Providers;
using Npgsql;

namespace LormeVexServer.Data.Dynamic
{
    /// <summary>
    /// Finds the stores of the site.
    /// </summary>
    public class DynamicDataStoreFactory
    {
        private static readonly DynamicDataStoreFactory _instance = new DynamicDataStoreFactory();

        public static DynamicDataStoreFactory Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The name of the store that holds objects of the type, or null.
        /// </summary>
        public string GetStoreNameForType(Type type)
        {
            return (string)DataStoreProvider.Scalar("SELECT name FROM dds_store WHERE type_name = @type", "type", type.FullName);
        }

        /// <summary>
        /// The store of that name, or null when there is none.
        /// </summary>
        public DynamicDataStore GetStore(string storeName)
        {
            object found = DataStoreProvider.Scalar("SELECT name FROM dds_store WHERE name = @name", "name", storeName);
            return found == null ? null : new DynamicDataStore(storeName);
        }
    }

    /// <summary>
    /// The values of one item of a store by property name, and the item's id (0 for an item not
    /// saved yet).
    /// </summary>
    public class PropertyBag : Dictionary<string, object>
    {
        public int Id { get; set; }

        /// <summary>
        /// The value of the property, or null when the item has none.
        /// </summary>
        public new object this[string name]
        {
            get
            {
                object value;
                return TryGetValue(name, out value) ? value : null;
            }
            set { base[name] = value; }
        }
    }

    /// <summary>
    /// One store: its items as property bags.
    /// </summary>
    public class DynamicDataStore
    {
        private readonly DataStoreProvider _provider = new DataStoreProvider();

        internal DynamicDataStore(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        /// <summary>
        /// Runs the work of several calls in one transaction.
        /// </summary>
        public DataStoreProvider DataStoreProvider
        {
            get { return _provider; }
        }

        public IEnumerable<PropertyBag> LoadAllAsPropertyBag()
        {
            Dictionary<int, PropertyBag> items = new Dictionary<int, PropertyBag>();
            _provider.Run("SELECT item_id, property, value FROM dds_item_value WHERE store_name = @store ORDER BY item_id", command =>
            {
                using (NpgsqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        PropertyBag bag;
                        if (!items.TryGetValue(reader.GetInt32(0), out bag))
                        {
                            bag = new PropertyBag { Id = reader.GetInt32(0) };
                            items.Add(bag.Id, bag);
                        }
                        bag[reader.GetString(1)] = reader.IsDBNull(2) ? null : reader.GetString(2);
                    }
                }
                return null;
            }, "store", Name);
            return items.Values.ToList();
        }

        /// <summary>
        /// Writes the values of the item, giving a new item the next id; returns the item's id.
        /// </summary>
        public int Save(PropertyBag bag)
        {
            if (bag.Id == 0)
            {
                bag.Id = Convert.ToInt32(_provider.Run("SELECT COALESCE(MAX(item_id), 0) + 1 FROM dds_item_value WHERE store_name = @store",
                    command => command.ExecuteScalar(), "store", Name));
            }
            foreach (KeyValuePair<string, object> value in bag)
            {
                _provider.Run("INSERT INTO dds_item_value (store_name, item_id, property, value) VALUES (@store, @id, @property, @value) " +
                    "ON CONFLICT (store_name, item_id, property) DO UPDATE SET value = EXCLUDED.value",
                    command => command.ExecuteNonQuery(),
                    "store", Name, "id", bag.Id, "property", value.Key, "value", value.Value == null ? null : value.Value.ToString());
            }
            return bag.Id;
        }
    }

    /// <summary>
    /// The definition of a store: its properties and the type it maps to. Changes are written by
    /// CommitChanges.
    /// </summary>
    public class StoreDefinition
    {
        private readonly List<KeyValuePair<string, string>> _renames = new List<KeyValuePair<string, string>>();
        private List<string> _properties;
        private string _typeName;

        private StoreDefinition(string storeName, string typeName, List<string> properties)
        {
            StoreName = storeName;
            _typeName = typeName;
            _properties = properties;
        }

        public string StoreName { get; private set; }

        /// <summary>
        /// The definition of the store of that name, or null when there is none.
        /// </summary>
        public static StoreDefinition Get(string storeName)
        {
            string typeName = (string)DataStoreProvider.Scalar("SELECT type_name FROM dds_store WHERE name = @name", "name", storeName);
            if (typeName == null)
            {
                return null;
            }
            List<string> properties = new List<string>();
            new DataStoreProvider().Run("SELECT name FROM dds_store_property WHERE store_name = @name ORDER BY name", command =>
            {
                using (NpgsqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        properties.Add(reader.GetString(0));
                    }
                }
                return null;
            }, "name", storeName);
            return new StoreDefinition(storeName, typeName, properties);
        }

        /// <summary>
        /// Gives a stored property another name, keeping its values.
        /// </summary>
        public void RenameProperty(string oldName, string newName)
        {
            int index = _properties.IndexOf(oldName);
            if (index < 0)
            {
                throw new ArgumentException("The store " + StoreName + " has no property " + oldName);
            }
            _properties[index] = newName;
            _renames.Add(new KeyValuePair<string, string>(oldName, newName));
        }

        /// <summary>
        /// Makes the store hold the type as it is now: its public read and write properties.
        /// Values of properties the type no longer has are kept.
        /// </summary>
        public void Remap(Type type)
        {
            _typeName = type.FullName;
            _properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0)
                .Select(p => p.Name).ToList();
        }

        /// <summary>
        /// Writes the renames and the properties of the definition in one transaction.
        /// </summary>
        public void CommitChanges()
        {
            DataStoreProvider provider = new DataStoreProvider();
            provider.ExecuteTransaction(delegate
            {
                foreach (KeyValuePair<string, string> rename in _renames)
                {
                    provider.Run("UPDATE dds_item_value SET property = @new WHERE store_name = @store AND property = @old",
                        command => command.ExecuteNonQuery(), "new", rename.Value, "store", StoreName, "old", rename.Key);
                }
                provider.Run("UPDATE dds_store SET type_name = @type WHERE name = @store", command => command.ExecuteNonQuery(), "type", _typeName, "store", StoreName);
                provider.Run("DELETE FROM dds_store_property WHERE store_name = @store", command => command.ExecuteNonQuery(), "store", StoreName);
                foreach (string property in _properties)
                {
                    provider.Run("INSERT INTO dds_store_property (store_name, name) VALUES (@store, @name)",
                        command => command.ExecuteNonQuery(), "store", StoreName, "name", property);
                }
            });
            _renames.Clear();
        }
    }
}

namespace LormeVexServer.Data.Dynamic.Providers
{
    /// <summary>
    /// Runs the commands of the store on the site's database; inside ExecuteTransaction on one
    /// connection and transaction, which commit when the work returns and roll back when it throws.
    /// </summary>
    public class DataStoreProvider
    {
        private NpgsqlConnection _connection;
        private NpgsqlTransaction _transaction;

        public void ExecuteTransaction(Action work)
        {
            using (_connection = Open())
            using (_transaction = _connection.BeginTransaction())
            {
                try
                {
                    work();
                    _transaction.Commit();
                }
                finally
                {
                    _transaction = null;
                    _connection = null;
                }
            }
        }

        internal object Run(string sql, Func<NpgsqlCommand, object> execute, params object[] nameValues)
        {
            if (_connection != null)
            {
                return Execute(_connection, _transaction, sql, execute, nameValues);
            }
            using (NpgsqlConnection connection = Open())
            {
                return Execute(connection, null, sql, execute, nameValues);
            }
        }

        internal static object Scalar(string sql, params object[] nameValues)
        {
            object value = new DataStoreProvider().Run(sql, command => command.ExecuteScalar(), nameValues);
            return value is DBNull ? null : value;
        }

        private static object Execute(NpgsqlConnection connection, NpgsqlTransaction transaction, string sql, Func<NpgsqlCommand, object> execute, object[] nameValues)
        {
            using (NpgsqlCommand command = new NpgsqlCommand(sql, connection, transaction))
            {
                for (int i = 0; i < nameValues.Length; i += 2)
                {
                    command.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1] ?? DBNull.Value);
                }
                return execute(command);
            }
        }

        private static NpgsqlConnection Open()
        {
            NpgsqlConnection connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["LormeVexServer"].ConnectionString);
            connection.Open();
            return connection;
        }
    }
}
