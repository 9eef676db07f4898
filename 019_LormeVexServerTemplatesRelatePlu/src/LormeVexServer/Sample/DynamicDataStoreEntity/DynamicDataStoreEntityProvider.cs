/*
 * Stores each entity as rows keyed by store name (the type's full name), item id and property
 * name, one row for each public instance property marked DataMember, with its value as
 * invariant-culture text. Writes go through Save, which upserts every data-member row under one
 * id. Reads go through Load, which groups the selected rows by item id and builds one entity per
 * id. Load creates the entity with its parameterless constructor, sets its members from text,
 * stamps the id and makes it read-only. Every query opens its own connection through Open and
 * binds alternating name/value pairs in Command.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using LormeVexServer.Common;
using Npgsql;

namespace LormeVexServer.Sample.DynamicDataStoreEntity
{
    /// <summary>
    /// Keeps dynamic data store entities in the site's database (the connection string
    /// "LormeVexServer"; table dds_entity_value): one store per entity type, one row per data member
    /// of an entity (its value as invariant text). Entities read are read-only.
    /// </summary>
    public class DynamicDataStoreEntityProvider : LormeVexServer.Data.Entity.IEntityProvider
    {
        /// <summary>
        /// The one shared instance; the class holds no instance state, so all work is done by its
        /// static helpers.
        /// </summary>
        private static readonly DynamicDataStoreEntityProvider _instance = new DynamicDataStoreEntityProvider();

        public static DynamicDataStoreEntityProvider GetProviderInstance()
        {
            return _instance;
        }

        public object GetEntityInstance(Type type, int id)
        {
            // Load returns an empty list when no row has the id, so FirstOrDefault yields null for
            // a missing entity.
            return Load(type, "WHERE store_name = @store AND item_id = @id", "id", id).FirstOrDefault();
        }

        public object AddEntityInstance(object entity)
        {
            DynamicDataStoreEntity item = (DynamicDataStoreEntity)entity;
            // The new id is one past the store's highest item id, and 1 for an empty store because
            // COALESCE turns the empty MAX into 0: with ids 1, 2 and 5 stored, the new entity gets
            // 6.
            int id = Convert.ToInt32(Scalar("SELECT COALESCE(MAX(item_id), 0) + 1 FROM dds_entity_value WHERE store_name = @store", "store", StoreName(item.GetType())), CultureInfo.InvariantCulture);
            Save(item, id);
            // Reads the rows back, so the caller receives a freshly built read-only entity
            // carrying the new ID, not the object passed in.
            return GetEntityInstance(item.GetType(), id);
        }

        public void UpdateEntityInstance(object entity)
        {
            DynamicDataStoreEntity item = (DynamicDataStoreEntity)entity;
            // Save upserts each data-member row under the entity's existing ID: existing rows are
            // overwritten, and a member with no row yet gets one.
            Save(item, item.ID);
        }

        public void RemoveEntityInstance(object entity)
        {
            DynamicDataStoreEntity item = (DynamicDataStoreEntity)entity;
            // Deletes all property rows of the item in one statement; an ID with no rows deletes
            // nothing.
            Execute("DELETE FROM dds_entity_value WHERE store_name = @store AND item_id = @id", "store", StoreName(item.GetType()), "id", item.ID);
        }

        /// <summary>
        /// The entities of the type whose data member has the value.
        /// </summary>
        public IEnumerable<T> FindEntityInstance<T>(string propertyName, object value) where T : DynamicDataStoreEntity
        {
            // The subquery finds the ids of items with a matching property row, and the outer
            // query loads every row of those items, so whole entities come back. The value is
            // compared as ToText output, so it must format as it did when saved; a null value
            // binds as SQL NULL, and equality with NULL matches no row.
            return Load(typeof(T), "WHERE store_name = @store AND item_id IN (SELECT item_id FROM dds_entity_value WHERE store_name = @store AND property = @property AND value = @value)",
                "property", propertyName, "value", ToText(value)).Cast<T>().ToList();
        }

        public IEnumerable<T> Entities<T>() where T : DynamicDataStoreEntity
        {
            // Every item stored under the type's full name, one entity per item id.
            return Load(typeof(T), "WHERE store_name = @store").Cast<T>().ToList();
        }

        private static string StoreName(Type type)
        {
            // The full name is the store key, so renaming or moving the type leaves its earlier
            // rows under the old name.
            return type.FullName;
        }

        private static IEnumerable<PropertyInfo> DataMembers(Type type)
        {
            // Only public instance properties with DataMember, the attribute inherited or not, are
            // saved and restored; other properties are ignored.
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetCustomAttributes(typeof(DataMemberAttribute), true).Length > 0);
        }

        private static void Save(DynamicDataStoreEntity item, int id)
        {
            string store = StoreName(item.GetType());
            // One upsert per data member, each on its own connection; the conflict clause on
            // (store_name, item_id, property) lets the same statement serve both add and update.
            foreach (PropertyInfo property in DataMembers(item.GetType()))
            {
                Execute("INSERT INTO dds_entity_value (store_name, item_id, property, value) VALUES (@store, @id, @property, @value) " +
                    "ON CONFLICT (store_name, item_id, property) DO UPDATE SET value = EXCLUDED.value",
                    "store", store, "id", id, "property", property.Name, "value", ToText(property.GetValue(item, null)));
            }
        }

        private static List<object> Load(Type type, string where, params object[] nameValues)
        {
            Dictionary<int, Dictionary<string, string>> items = new Dictionary<int, Dictionary<string, string>>();
            // @store is always bound first, so every where clause may use it, even twice; callers
            // append their own pairs after it.
            List<object> parameters = new List<object> { "store", StoreName(type) };
            parameters.AddRange(nameValues);
            using (NpgsqlConnection connection = Open())
            using (NpgsqlCommand command = Command(connection, "SELECT item_id, property, value FROM dds_entity_value " + where + " ORDER BY item_id", parameters.ToArray()))
            using (NpgsqlDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    Dictionary<string, string> values;
                    // Rows of one item id are gathered into one property-to-text map; the first
                    // row seen for an id creates that map.
                    if (!items.TryGetValue(reader.GetInt32(0), out values))
                    {
                        values = new Dictionary<string, string>();
                        items.Add(reader.GetInt32(0), values);
                    }
                    // A database NULL is kept as null, which FromText turns back into null.
                    values[reader.GetString(1)] = reader.IsDBNull(2) ? null : reader.GetString(2);
                }
            }
            List<object> entities = new List<object>();
            foreach (KeyValuePair<int, Dictionary<string, string>> item in items)
            {
                // Passing true allows a non-public parameterless constructor.
                DynamicDataStoreEntity entity = (DynamicDataStoreEntity)Activator.CreateInstance(type, true);
                foreach (PropertyInfo property in DataMembers(type))
                {
                    string text;
                    // A data member with no stored row keeps the value its constructor gave it; a
                    // non-public setter is used too.
                    if (item.Value.TryGetValue(property.Name, out text))
                        property.GetSetMethod(true).Invoke(entity, new object[] { FromText(text, property.PropertyType) });
                }
                // The ID comes from the row key, not from any data member, and is set before the
                // entity is made read-only.
                StoredEntity.SetID(entity, item.Key);
                entity.MakeReadOnly();
                entities.Add(entity);
            }
            return entities;
        }

        private static string ToText(object value)
        {
            // Enums are stored as their integer value so FromText can parse them back. Other
            // values use invariant formatting: 1.5 is stored as "1.5" whatever the server's
            // culture.
            return value == null ? null : Convert.ToString(value is Enum ? (object)Convert.ToInt32(value) : value, CultureInfo.InvariantCulture);
        }

        private static object FromText(string text, Type type)
        {
            if (text == null)
                return null;
            // Guid is handled apart, since Convert.ChangeType cannot turn a string into a Guid.
            if (type == typeof(Guid))
                return new Guid(text);
            if (type.IsEnum)
                return Enum.ToObject(type, int.Parse(text, CultureInfo.InvariantCulture));
            // Other types are parsed with the invariant culture, mirroring ToText.
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        private static NpgsqlConnection Open()
        {
            // Each call opens a new connection, which its caller disposes through using.
            NpgsqlConnection connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["LormeVexServer"].ConnectionString);
            connection.Open();
            return connection;
        }

        private static NpgsqlCommand Command(NpgsqlConnection connection, string sql, object[] nameValues)
        {
            NpgsqlCommand command = new NpgsqlCommand(sql, connection);
            // The pairs alternate name and value: { "store", "A.B", "id", 3 } binds @store and
            // @id. A null value is sent as DBNull.Value, that is SQL NULL.
            for (int i = 0; i < nameValues.Length; i += 2)
            {
                command.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1] ?? DBNull.Value);
            }
            return command;
        }

        private static object Scalar(string sql, params object[] nameValues)
        {
            using (NpgsqlConnection connection = Open())
            using (NpgsqlCommand command = Command(connection, sql, nameValues))
            {
                // Returns the first column of the first row; AddEntityInstance converts it with
                // Convert.ToInt32.
                return command.ExecuteScalar();
            }
        }

        private static void Execute(string sql, params object[] nameValues)
        {
            using (NpgsqlConnection connection = Open())
            using (NpgsqlCommand command = Command(connection, sql, nameValues))
            {
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Gives a stored entity the ID it is stored under (as the framework's data factories do).
        /// </summary>
        private class StoredEntity : LormeVexServer.Common.Data.FrameworkFactoryBase
        {
            /// <summary>
            /// Hands the stored id to the factory base's UpdateEntity.
            /// </summary>
            internal static void SetID(IFrameworkEntity entity, int id)
            {
                UpdateEntity(entity, id);
            }
        }
    }
}
