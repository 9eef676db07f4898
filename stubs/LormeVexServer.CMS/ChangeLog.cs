// Stand-in for the CMS engine: the change log (table cms_change_log) of pages (category 1), files (2)
// and directories (3), the dependencies that ask it to keep its history, and the class factory that
// hands out its implementation.

using System;
using System.Collections.Generic;
using LormeVexServer.BaseLibrary.ChangeLog;
using LormeVexServer.ChangeLog;
using LormeVexServer.Core;
using Npgsql;

namespace LormeVexServer.BaseLibrary
{
    public static class ClassFactory
    {
        private static readonly Dictionary<Type, Type> _implementations = new Dictionary<Type, Type>
        {
            { typeof(IChangeLog), typeof(ChangeLogProvider) }
        };

        public static object CreateInstance(Type type)
        {
            return Activator.CreateInstance(_implementations[type]);
        }
    }
}

namespace LormeVexServer.BaseLibrary.ChangeLog
{
    public enum ReadDirection
    {
        Forward,
        Backwards
    }

    public enum SortOrder
    {
        Ascending,
        Descending
    }

    /// <summary>
    /// Which changes to read. A read in sort order goes on past StartSequence (0: from the start);
    /// ReadDirection.Backwards reads against the sort order, from its end.
    /// </summary>
    public class ChangeLogQueryInfo
    {
        public long StartSequence { get; set; }
        public int MaxRecordsToReturn { get; set; }
        public string ChangedBy { get; set; }
        public int Category { get; set; }
    }

    public interface IChangeLogItem
    {
        long SequenceNumber { get; }
        int Category { get; }
        int Action { get; }
        DateTime ChangeDate { get; }
        string ChangedBy { get; }
    }

    public interface IChangeLog
    {
        IList<IChangeLogItem> GetChanges(ChangeLogQueryInfo query, ReadDirection direction, SortOrder order);
    }
}

namespace LormeVexServer.ChangeLog
{
    public abstract class ChangeLogItem : IChangeLogItem
    {
        public long SequenceNumber { get; set; }
        public int Category { get; set; }
        public int Action { get; set; }
        public DateTime ChangeDate { get; set; }
        public string ChangedBy { get; set; }
    }

    public class ChangeLogPage : ChangeLogItem
    {
        public PageReference PageReference { get; set; }
    }

    public class ChangeLogFile : ChangeLogItem
    {
        public string VirtualPath { get; set; }
    }

    /// <summary>
    /// A file moved or renamed.
    /// </summary>
    public class ChangeLogFileLocation : ChangeLogFile
    {
        public string NewVirtualPath { get; set; }
    }

    public class ChangeLogDirectory : ChangeLogItem
    {
        public string VirtualPath { get; set; }
    }

    /// <summary>
    /// A directory moved or renamed.
    /// </summary>
    public class ChangeLogDirectoryLocation : ChangeLogDirectory
    {
        public string NewVirtualPath { get; set; }
    }

    /// <summary>
    /// The change log of the site, in the database.
    /// </summary>
    public class ChangeLogProvider : IChangeLog
    {
        public IList<IChangeLogItem> GetChanges(ChangeLogQueryInfo query, ReadDirection direction, SortOrder order)
        {
            bool descending = (order == SortOrder.Descending) != (direction == ReadDirection.Backwards);
            string sql = "SELECT sequence, category, action, changed, changed_by, page_id, virtual_path, new_virtual_path FROM cms_change_log " +
                "WHERE (@category = 0 OR category = @category) AND (@changedBy IS NULL OR changed_by = @changedBy) " +
                (descending ? "AND (@start = 0 OR sequence < @start) ORDER BY sequence DESC" : "AND sequence > @start ORDER BY sequence") +
                " LIMIT @max";
            List<IChangeLogItem> items = new List<IChangeLogItem>();
            using (NpgsqlConnection connection = Database.Open())
            using (NpgsqlCommand command = Database.Command(connection, sql, "category", query.Category, "start", query.StartSequence,
                "max", query.MaxRecordsToReturn > 0 ? query.MaxRecordsToReturn : int.MaxValue))
            {
                command.Parameters.Add(new NpgsqlParameter("changedBy", NpgsqlTypes.NpgsqlDbType.Text) { Value = (object)query.ChangedBy ?? DBNull.Value });
                using (NpgsqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        items.Add(Item(reader));
                    }
                }
            }
            if (direction == ReadDirection.Backwards)
            {
                items.Reverse();
            }
            return items;
        }

        /// <summary>
        /// Adds a change; for a page pageId, for a file or directory its path (and newPath for a move).
        /// </summary>
        public static void Add(int category, int action, string changedBy, int? pageId, string virtualPath, string newVirtualPath)
        {
            using (NpgsqlConnection connection = Database.Open())
            using (NpgsqlCommand command = Database.Command(connection,
                "INSERT INTO cms_change_log (category, action, changed_by, page_id, virtual_path, new_virtual_path) " +
                "VALUES (@category, @action, @changedBy, @pageId, @path, @newPath)",
                "category", category, "action", action, "changedBy", changedBy ?? string.Empty, "pageId", pageId, "path", virtualPath, "newPath", newVirtualPath))
            {
                command.ExecuteNonQuery();
            }
        }

        private static ChangeLogItem Item(NpgsqlDataReader reader)
        {
            int category = reader.GetInt32(1);
            string path = reader.IsDBNull(6) ? null : reader.GetString(6);
            string newPath = reader.IsDBNull(7) ? null : reader.GetString(7);
            ChangeLogItem item;
            if (category == 1)
            {
                item = new ChangeLogPage { PageReference = new PageReference(reader.GetInt32(5)) };
            }
            else if (category == 2)
            {
                item = newPath == null ? new ChangeLogFile { VirtualPath = path } : new ChangeLogFileLocation { VirtualPath = path, NewVirtualPath = newPath };
            }
            else
            {
                item = newPath == null ? new ChangeLogDirectory { VirtualPath = path } : new ChangeLogDirectoryLocation { VirtualPath = path, NewVirtualPath = newPath };
            }
            item.SequenceNumber = reader.GetInt64(0);
            item.Category = category;
            item.Action = reader.GetInt32(2);
            item.ChangeDate = reader.GetDateTime(3);
            item.ChangedBy = reader.GetString(4);
            return item;
        }
    }

    public class ChangeLogDependency
    {
        public DateTime OldestDependentChangeDate { get; set; }
        public string DisplayName { get; set; }
    }

    public class ChangeLogDependencyEventArgs : EventArgs
    {
        public ChangeLogDependencyEventArgs()
        {
            Dependencies = new List<ChangeLogDependency>();
        }

        public IList<ChangeLogDependency> Dependencies { get; private set; }
    }

    public static class ChangeLogSystem
    {
        /// <summary>
        /// Raised when the change log asks how much history its users need.
        /// </summary>
        public static event EventHandler<ChangeLogDependencyEventArgs> RegisterDependencies;

        public static IList<ChangeLogDependency> GetDependencies()
        {
            ChangeLogDependencyEventArgs e = new ChangeLogDependencyEventArgs();
            EventHandler<ChangeLogDependencyEventArgs> handler = RegisterDependencies;
            if (handler != null)
            {
                handler(null, e);
            }
            return e.Dependencies;
        }
    }
}
