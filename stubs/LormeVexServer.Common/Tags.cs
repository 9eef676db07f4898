// Stand-in for the Common framework (LormeVexServer.Common): tags, as the RelatePlus templates (019)
// call them. A tag is a name; an entity's tags are kept with the user who set them
// (tblLormeVexServerCommonEntityTag, Templates.sql); a tag cloud counts how often each tag is set, over
// all entities or those of one type, set by one user or since a date, the most used first. Also the
// plain SQL helper of these additions (parameters by name, as @p0, @p1, ...), which the Community
// stand-in uses too.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using LormeVexServer.Common.Data;
using LormeVexServer.Common.Security;
using LormeVexServer.Data.Entity;
using Npgsql;

[assembly: InternalsVisibleTo("LormeVexServer.Community")]

namespace LormeVexServer.Common.Tags
{
    [Serializable]
    public class Tag
    {
        private readonly string m_name;

        public Tag(string name)
        {
            m_name = name;
        }

        public string Name
        {
            get { return m_name; }
        }

        public override string ToString()
        {
            return m_name;
        }
    }

    [Serializable]
    public class TagCollection : List<Tag>
    {
    }

    [Serializable]
    public class TaggableEntityCollection : List<ITaggableEntity>
    {
    }

    /// <summary>
    /// The tags set on one entity. SelectiveAdd sets the tags the entity does not have yet.
    /// </summary>
    public class EntityTagCollection : IEnumerable<Tag>
    {
        private readonly IEntity m_entity;

        public EntityTagCollection(IEntity entity)
        {
            m_entity = entity;
        }

        public void SelectiveAdd(TagCollection tags, IUser user)
        {
            EntityReference reference = EntityReference.ToEntityReference(m_entity);
            foreach (Tag tag in tags)
            {
                TemplatesData.Execute("INSERT INTO tblLormeVexServerCommonEntityTag (strEntityType, intEntityID, strTag, intUserID) VALUES (@p0, @p1, @p2, @p3) ON CONFLICT DO NOTHING",
                    reference.TypeName, reference.ID, tag.Name, user == null ? 0 : user.ID);
            }
        }

        public IEnumerator<Tag> GetEnumerator()
        {
            return TagHandler.Instance.GetTags(m_entity).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class TagCloudItem
    {
        public TagCloudItem(Tag tag, int count, int weight)
        {
            Tag = tag;
            Count = count;
            Weight = weight;
        }

        public Tag Tag { get; private set; }
        public int Count { get; private set; }

        /// <summary>
        /// 1 (least used) to 5 (most used).
        /// </summary>
        public int Weight { get; private set; }
    }

    public class TagCloud
    {
        private readonly List<TagCloudItem> m_items = new List<TagCloudItem>();

        public IList<TagCloudItem> Items
        {
            get { return m_items; }
        }
    }

    public class TagHandler
    {
        private static readonly TagHandler m_instance = new TagHandler();

        public static TagHandler Instance
        {
            get { return m_instance; }
        }

        /// <summary>
        /// The entity's tags, in the order they were set.
        /// </summary>
        public TagCollection GetTags(IEntity entity)
        {
            TagCollection tags = new TagCollection();
            if (entity == null)
                return tags;
            EntityReference reference = EntityReference.ToEntityReference(entity);
            foreach (object[] row in TemplatesData.Query("SELECT DISTINCT ON (strTag) strTag, intSequence FROM tblLormeVexServerCommonEntityTag WHERE strEntityType = @p0 AND intEntityID = @p1 ORDER BY strTag, intSequence",
                reference.TypeName, reference.ID).OrderBy(r => (long)r[1]))
            {
                tags.Add(new Tag((string)row[0]));
            }
            return tags;
        }

        /// <summary>
        /// The most used tags of all entities.
        /// </summary>
        public TagCloud GetTagCloud(int limit)
        {
            return GetTagCloud(null, null, null, null, limit, EntityStatus.None);
        }

        /// <summary>
        /// The most used tags of the entities of the type (all types when null), set by the user
        /// (anyone when null) since the date (ever when null or DateTime.MinValue).
        /// </summary>
        public TagCloud GetTagCloud(Type entityType, ISite site, IUser user, DateTime? since, int limit, EntityStatus status)
        {
            TagCloud cloud = new TagCloud();
            List<object[]> rows = TemplatesData.Query(
                "SELECT strTag, count(*) FROM tblLormeVexServerCommonEntityTag WHERE (@p0::text IS NULL OR strEntityType = @p0) AND (@p1 = 0 OR intUserID = @p1) AND datCreated >= @p2 " +
                "GROUP BY strTag ORDER BY count(*) DESC, strTag LIMIT @p3",
                entityType == null ? null : entityType.FullName, user == null ? 0 : user.ID,
                since.HasValue && since.Value > new DateTime(1753, 1, 1) ? since.Value : new DateTime(1753, 1, 1), limit > 0 ? limit : int.MaxValue);
            long max = rows.Count == 0 ? 1 : rows.Max(r => (long)r[1]);
            foreach (object[] row in rows.OrderBy(r => (string)r[0], StringComparer.OrdinalIgnoreCase))
            {
                long count = (long)row[1];
                cloud.Items.Add(new TagCloudItem(new Tag((string)row[0]), (int)count, (int)(1 + 4 * (count - 1) / Math.Max(1, max - 1))));
            }
            return cloud;
        }

        /// <summary>
        /// The entities of the type that carry the tag.
        /// </summary>
        public IList<int> GetEntityIds(Type entityType, string tag)
        {
            return TemplatesData.Query("SELECT DISTINCT intEntityID FROM tblLormeVexServerCommonEntityTag WHERE strEntityType = @p0 AND lower(strTag) = lower(@p1) ORDER BY 1",
                entityType.FullName, tag).Select(r => (int)r[0]).ToList();
        }
    }
}

namespace LormeVexServer.Common.Data
{
    /// <summary>
    /// Plain SQL on the framework's database, values as parameters @p0, @p1, ... (null as NULL).
    /// </summary>
    internal static class TemplatesData
    {
        internal static List<object[]> Query(string sql, params object[] args)
        {
            List<object[]> rows = new List<object[]>();
            using (NpgsqlConnection connection = Open())
            using (NpgsqlCommand command = Command(connection, sql, args))
            using (NpgsqlDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    object[] row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    for (int i = 0; i < row.Length; i++)
                    {
                        if (row[i] is DBNull)
                            row[i] = null;
                    }
                    rows.Add(row);
                }
            }
            return rows;
        }

        internal static object Scalar(string sql, params object[] args)
        {
            using (NpgsqlConnection connection = Open())
            using (NpgsqlCommand command = Command(connection, sql, args))
            {
                object value = command.ExecuteScalar();
                return value is DBNull ? null : value;
            }
        }

        internal static int Execute(string sql, params object[] args)
        {
            using (NpgsqlConnection connection = Open())
            using (NpgsqlCommand command = Command(connection, sql, args))
            {
                return command.ExecuteNonQuery();
            }
        }

        private static NpgsqlConnection Open()
        {
            NpgsqlConnection connection = new NpgsqlConnection(DatabaseHandler.ConnectionString);
            connection.Open();
            return connection;
        }

        private static NpgsqlCommand Command(NpgsqlConnection connection, string sql, object[] args)
        {
            NpgsqlCommand command = new NpgsqlCommand(sql, connection);
            for (int i = 0; i < args.Length; i++)
            {
                object value = args[i];
                if (value != null && value.GetType().IsEnum)
                    value = Convert.ToInt32(value);
                command.Parameters.AddWithValue("p" + i, value ?? DBNull.Value);
            }
            return command;
        }
    }
}
