// Stand-in for the CMS engine: pages and page types, read from PostgreSQL (cms_page, cms_page_type,
// cms_page_type_property), the page properties, and the page access rights (cms_page.readers: the
// names of the users and roles that may read the page, "Everyone" for all).

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Principal;
using System.Threading;
using System.Web;
using LormeVexServer.Core;
using LormeVexServer.DataAbstraction;
using LormeVexServer.Security;
using Npgsql;

namespace LormeVexServer.Core
{
    /// <summary>
    /// Points at a page: its ID and, for one version of it, the work ID.
    /// </summary>
    [DataContract]
    public partial class PageReference
    {
        public PageReference()
        {
        }

        public PageReference(int id)
        {
            ID = id;
        }

        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public int WorkID { get; set; }

        public static PageReference Parse(string value)
        {
            string[] parts = value.Split('_');
            PageReference reference = new PageReference(int.Parse(parts[0]));
            if (parts.Length > 1)
            {
                reference.WorkID = int.Parse(parts[1]);
            }
            return reference;
        }

        public bool CompareToIgnoreWorkID(PageReference other)
        {
            return other != null && other.ID == ID;
        }

        public override string ToString()
        {
            return WorkID > 0 ? ID + "_" + WorkID : ID.ToString();
        }
    }

    public enum VersionStatus
    {
        NotCreated = 0,
        CheckedOut = 1,
        CheckedIn = 2,
        Published = 3,
        PreviouslyPublished = 4,
        Rejected = 5
    }

    public class PageNotFoundException : Exception
    {
        public PageNotFoundException(PageReference pageLink)
            : base("Page " + pageLink + " was not found")
        {
        }
    }

    /// <summary>
    /// One property of a page. Built-in properties (PageName) are not property data.
    /// </summary>
    public class PropertyData
    {
        public string Name { get; set; }
        public object Value { get; set; }
        public bool IsRequired { get; set; }
        public bool IsPropertyData { get; set; }
    }

    public class PropertyDataCollection : IEnumerable<PropertyData>
    {
        private readonly List<PropertyData> _items = new List<PropertyData>();

        /// <summary>
        /// The property of that name, or null.
        /// </summary>
        public PropertyData this[string name]
        {
            get { return _items.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public void Add(PropertyData property)
        {
            _items.Add(property);
        }

        public bool Contains(PropertyData property)
        {
            return _items.Contains(property);
        }

        public IEnumerator<PropertyData> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public partial class PageData
    {
        public PageData()
        {
            Property = new PropertyDataCollection();
            ACL = new AccessControlList();
        }

        public PageReference PageLink { get; set; }
        public string PageName
        {
            get { return (string)Property["PageName"].Value; }
            set { Property["PageName"].Value = value; }
        }
        public string PageTypeName { get; set; }
        public int PageTypeID { get; set; }
        public DateTime Saved { get; set; }
        public string ChangedBy { get; set; }
        public VersionStatus Status { get; set; }
        public string LinkURL { get; set; }
        public AccessControlList ACL { get; private set; }
        public PropertyDataCollection Property { get; private set; }
    }

    public interface IPageSource
    {
        PageData GetPage(PageReference pageLink);
    }
}

namespace LormeVexServer.Security
{
    /// <summary>
    /// The users and roles given an access level; "Everyone" is everyone.
    /// </summary>
    public class AccessControlList
    {
        private readonly Dictionary<string, AccessLevel> _entries = new Dictionary<string, AccessLevel>(StringComparer.OrdinalIgnoreCase);

        public void Add(string name, AccessLevel access)
        {
            AccessLevel current;
            _entries.TryGetValue(name, out current);
            _entries[name] = current | access;
        }

        public bool QueryDistinctAccess(IPrincipal principal, AccessLevel access)
        {
            AccessLevel granted = AccessLevel.NoAccess;
            foreach (KeyValuePair<string, AccessLevel> entry in _entries)
            {
                if (PrincipalInfo.Matches(principal, entry.Key))
                {
                    granted |= entry.Value;
                }
            }
            return (granted & access) == access;
        }

        public bool QueryDistinctAccess(AccessLevel access)
        {
            return QueryDistinctAccess(PrincipalInfo.CurrentPrincipal, access);
        }
    }
}

namespace LormeVexServer.DataAbstraction
{
    public class PageType
    {
        public int ID { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// The page type of that name, or null.
        /// </summary>
        public static PageType Load(string name)
        {
            using (NpgsqlConnection connection = Database.Open())
            using (NpgsqlCommand command = Database.Command(connection, "SELECT id FROM cms_page_type WHERE name = @name", "name", name))
            {
                object id = command.ExecuteScalar();
                return id == null ? null : new PageType { ID = (int)id, Name = name };
            }
        }
    }
}

namespace LormeVexServer
{
    /// <summary>
    /// The pages of the site.
    /// </summary>
    public partial class DataFactory : IPageSource
    {
        private static readonly DataFactory _instance = new DataFactory();

        public static DataFactory Instance
        {
            get { return _instance; }
        }

        public virtual PageData GetPage(PageReference pageLink)
        {
            using (NpgsqlConnection connection = Database.Open())
            {
                PageData page;
                using (NpgsqlCommand command = Database.Command(connection,
                    "SELECT p.name, p.page_type_id, t.name, p.link_url, p.saved, p.changed_by, p.status, p.readers " +
                    "FROM cms_page p JOIN cms_page_type t ON t.id = p.page_type_id WHERE p.id = @id", "id", pageLink.ID))
                using (NpgsqlDataReader reader = command.ExecuteReader())
                {
                    if (!reader.Read())
                    {
                        throw new PageNotFoundException(pageLink);
                    }
                    page = NewPage(reader.GetInt32(1), reader.GetString(2));
                    // The work ID asked for is dropped and the one cms_page row is read, so every
                    // version of a page comes back the same. The engine's own GetPage loads the
                    // version that the work ID names.
                    page.PageLink = new PageReference(pageLink.ID);
                    page.PageName = reader.GetString(0);
                    page.LinkURL = reader.GetString(3);
                    page.Saved = reader.GetDateTime(4);
                    page.ChangedBy = reader.GetString(5);
                    page.Status = (VersionStatus)reader.GetInt32(6);
                    foreach (string name in reader.GetString(7).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        page.ACL.Add(name.Trim(), AccessLevel.Read);
                    }
                }
                AddTypeProperties(connection, page);
                AddPageDetails(connection, page);
                return page;
            }
        }

        /// <summary>
        /// A new, unsaved page of a page type below a parent page, holding the type's properties.
        /// </summary>
        public virtual PageData GetDefaultPageData(PageReference parentPageLink, int pageTypeID)
        {
            // parentPageLink is not read here, so the new page keeps nothing of its parent. The
            // engine's own method builds the new page below the parent it is given.
            using (NpgsqlConnection connection = Database.Open())
            using (NpgsqlCommand command = Database.Command(connection, "SELECT name FROM cms_page_type WHERE id = @id", "id", pageTypeID))
            {
                PageData page = NewPage(pageTypeID, (string)command.ExecuteScalar());
                page.PageLink = new PageReference();
                page.Status = VersionStatus.NotCreated;
                AddTypeProperties(connection, page);
                return page;
            }
        }

        private static PageData NewPage(int pageTypeID, string pageTypeName)
        {
            PageData page = new PageData { PageTypeID = pageTypeID, PageTypeName = pageTypeName };
            page.Property.Add(new PropertyData { Name = "PageName", IsRequired = true, IsPropertyData = false });
            return page;
        }

        private static void AddTypeProperties(NpgsqlConnection connection, PageData page)
        {
            using (NpgsqlCommand command = Database.Command(connection,
                "SELECT name, required FROM cms_page_type_property WHERE page_type_id = @id ORDER BY sort_index", "id", page.PageTypeID))
            using (NpgsqlDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    page.Property.Add(new PropertyData { Name = reader.GetString(0), IsRequired = reader.GetBoolean(1), IsPropertyData = true });
                }
            }
        }
    }
}

namespace LormeVexServer.Filters
{
    /// <summary>
    /// Filters out the pages the current user may not read.
    /// </summary>
    public class FilterAccess
    {
        public bool ShouldFilter(PageData page)
        {
            return !page.ACL.QueryDistinctAccess(AccessLevel.Read);
        }
    }
}
