// Stand-in for the CMS engine: the members the ZensaRex module (014) calls that the rest of this
// stand-in has no use for. Pages: the parent of a page and its children (cms_page.parent_id, added by
// schema-zensarex.sql beside this file), a page's property values by name, and the page events. The
// page base class and the query-string helper of the web layer. The data layer: a factory of
// PostgreSQL connections, commands and parameters on the connection string "LormeVexServer"
// (DataAccessBase.DatabaseFactory). The script-string helper.

using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.Web;
using LormeVexServer.Core;
using Npgsql;

namespace LormeVexServer.Core
{
    public delegate void PageEventHandler(object sender, PageEventArgs e);

    public class PageEventArgs : EventArgs
    {
        public PageEventArgs(PageReference pageLink)
        {
            PageLink = pageLink;
        }

        public PageReference PageLink { get; private set; }
    }

    /// <summary>
    /// A failure of the CMS engine, such as a page that is not there.
    /// </summary>
    public class LormeVexServerException : Exception
    {
        public LormeVexServerException(string message)
            : base(message)
        {
        }
    }

    public partial class PageData
    {
        private PageReference _parentLink;

        /// <summary>
        /// The parent page; an empty reference (ID 0) for the root.
        /// </summary>
        public PageReference ParentLink
        {
            get
            {
                if (_parentLink == null && PageLink != null)
                {
                    using (NpgsqlConnection connection = Database.Open())
                    using (NpgsqlCommand command = Database.Command(connection, "SELECT parent_id FROM cms_page WHERE id = @id", "id", PageLink.ID))
                    {
                        object parent = command.ExecuteScalar();
                        _parentLink = new PageReference(parent is int ? (int)parent : 0);
                    }
                }
                return _parentLink;
            }
            set { _parentLink = value; }
        }

        /// <summary>
        /// The value of the page's property of that name, or null.
        /// </summary>
        public object this[string name]
        {
            get
            {
                PropertyData property = Property[name];
                return property == null ? null : property.Value;
            }
        }
    }
}

namespace LormeVexServer
{
    public partial class DataFactory
    {
        public event PageEventHandler DeletedPage;

        public event PageEventHandler MovedPage;

        /// <summary>
        /// The children of a page, in id order.
        /// </summary>
        public virtual IEnumerable<PageData> GetChildren(PageReference pageLink)
        {
            List<int> ids = new List<int>();
            using (NpgsqlConnection connection = Database.Open())
            using (NpgsqlCommand command = Database.Command(connection, "SELECT id FROM cms_page WHERE parent_id = @id ORDER BY id", "id", pageLink.ID))
            using (NpgsqlDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    ids.Add(reader.GetInt32(0));
                }
            }
            List<PageData> children = new List<PageData>();
            foreach (int id in ids)
            {
                children.Add(GetPage(new PageReference(id)));
            }
            return children;
        }
    }

    public static partial class UriSupport
    {
        /// <summary>
        /// The URL with name=value added to its query string.
        /// </summary>
        public static string AddQueryString(string url, string name, string value)
        {
            return url + (url.Contains("?") ? "&" : "?") + HttpUtility.UrlEncode(name) + "=" + HttpUtility.UrlEncode(value);
        }
    }

    /// <summary>
    /// A web form showing a CMS page: the page is given by the "id" of the query string.
    /// </summary>
    public partial class PageBase : System.Web.UI.Page
    {
        public PageReference CurrentPageLink
        {
            get { return PageReference.Parse(Request.QueryString["id"]); }
        }
    }
}

namespace LormeVexServer.ClientScript
{
    public static class ClientScriptUtility
    {
        /// <summary>
        /// The text as a quoted JavaScript string literal.
        /// </summary>
        public static string ToScriptSafeString(string value)
        {
            return "'" + HttpUtility.JavaScriptStringEncode(value) + "'";
        }
    }
}

namespace LormeVexServer.Globalization
{
    /// <summary>
    /// The language pages are shown in (the module imports this namespace and uses nothing of it).
    /// </summary>
    public static class ContentLanguage
    {
        public static System.Globalization.CultureInfo PreferredCulture
        {
            get { return System.Globalization.CultureInfo.CurrentUICulture; }
        }
    }
}

namespace LormeVexServer.Data
{
    /// <summary>
    /// Connections, commands and parameters of the site's database. A connection is given open.
    /// </summary>
    public class DatabaseFactory
    {
        public DbConnection CreateConnection()
        {
            return Database.Open();
        }

        public DbCommand CreateCommand()
        {
            return new NpgsqlCommand();
        }

        public DbParameter CreateParameter(string name, object value)
        {
            return new NpgsqlParameter(name, value ?? DBNull.Value);
        }

        public DbParameter CreateTextParameter(string name, string value)
        {
            return new NpgsqlParameter(name, (object)value ?? DBNull.Value);
        }

        /// <summary>
        /// Null: PostgreSQL needs no parameter bound to the connection.
        /// </summary>
        public DbParameter CreateTextParameter(string name, string value, DbConnection connection, DbTransaction transaction)
        {
            return null;
        }

        public string ProviderSpecificParameterName(string name)
        {
            return "@" + name;
        }
    }
}

namespace LormeVexServer.DataAccess
{
    public static class DataAccessBase
    {
        private static LormeVexServer.Data.DatabaseFactory _databaseFactory = new LormeVexServer.Data.DatabaseFactory();

        public static LormeVexServer.Data.DatabaseFactory DatabaseFactory
        {
            get { return _databaseFactory; }
        }

        public static bool IsOracle
        {
            get { return false; }
        }
    }
}
