// Stand-in for the CMS engine: the members the CMS install snap-in (021) calls inside a site's
// application domain, beyond the rest of this stand-in. Content references (the root page is page 1),
// the search for pages by criteria (page name, page type; the language picks which pages are
// searched), the raw form of a page that crosses application domains, deleting a page with its
// descendants, the site definitions (cms_site: a site's name and start page), the service locator,
// the joining of URL parts, and the framework's argument check and type lookup. The site's database is the one of the rest of
// this stand-in (connection string "LormeVexServer"), with the page tree (cms_page.parent_id) and each
// page's language (cms_page.language).

using System;
using System.Collections.Generic;
using System.Text;
using LormeVexServer.Core;
using LormeVexServer.Filters;
using Npgsql;

namespace LormeVexServer.Core
{
    /// <summary>
    /// Points at a content item by its ID.
    /// </summary>
    [Serializable]
    public partial class ContentReference
    {
        public ContentReference(int id)
        {
            ID = id;
        }

        public int ID { get; set; }

        /// <summary>
        /// The root of the page tree.
        /// </summary>
        public static ContentReference RootPage
        {
            get { return new ContentReference(1); }
        }

        public static bool IsNullOrEmpty(ContentReference reference)
        {
            return reference == null || reference.ID == 0;
        }

        public PageReference ToPageReference()
        {
            return new PageReference(ID);
        }
    }

    /// <summary>
    /// A page as plain values, so it can be handed to another application domain.
    /// </summary>
    [Serializable]
    public class RawPage
    {
        public int ID { get; set; }
        public int ParentID { get; set; }
        public string PageName { get; set; }
        public string PageTypeName { get; set; }
        public string LanguageBranch { get; set; }

        public override string ToString()
        {
            return ID + " " + PageName + " (" + PageTypeName + ", " + LanguageBranch + ")";
        }
    }

    /// <summary>
    /// Which language of the pages a search reads: one language, or each page's master language.
    /// </summary>
    public class LanguageSelector
    {
        public LanguageSelector(string languageBranch)
        {
            LanguageBranch = languageBranch;
        }

        /// <summary>
        /// Null for the master language of each page.
        /// </summary>
        public string LanguageBranch { get; private set; }

        public static LanguageSelector MasterLanguage()
        {
            return new LanguageSelector(null);
        }
    }

    /// <summary>
    /// The type of value a search criterion compares.
    /// </summary>
    public enum PropertyDataType
    {
        String,
        PageType
    }

    public partial class PageData
    {
        public string LanguageBranch { get; set; }

        public RawPage ToRawPage()
        {
            return new RawPage
            {
                ID = PageLink.ID,
                ParentID = _parentLink == null ? 0 : _parentLink.ID,
                PageName = PageName,
                PageTypeName = PageTypeName,
                LanguageBranch = LanguageBranch
            };
        }
    }

    /// <summary>
    /// The pages a search found.
    /// </summary>
    public class PageDataCollection : List<PageData>
    {
    }
}

namespace LormeVexServer.Filters
{
    public enum CompareCondition
    {
        Equal
    }

    /// <summary>
    /// One condition of a page search: a property compared with a value. A required condition must
    /// hold for every page found; of the others, at least one must.
    /// </summary>
    public class PropertyCriteria
    {
        public CompareCondition Condition { get; set; }
        public bool IsNull { get; set; }
        public string Name { get; set; }
        public bool Required { get; set; }
        public PropertyDataType Type { get; set; }
        public string Value { get; set; }
    }

    public class PropertyCriteriaCollection : List<PropertyCriteria>
    {
    }
}

namespace LormeVexServer
{
    public partial class DataFactory
    {
        /// <summary>
        /// The pages below a page (the page itself included) that meet the criteria: the page name
        /// ("PageName") or the page type's name (a PageType criterion) equal to the value. The
        /// language selector picks the pages of one language, or every page in its master language.
        /// </summary>
        public virtual PageDataCollection FindAllPagesWithCriteria(ContentReference pageLink, PropertyCriteriaCollection criterias, string languageBranch, LanguageSelector selector)
        {
            List<object> parameters = new List<object> { "root", pageLink.ID };
            List<string> required = new List<string>();
            List<string> optional = new List<string>();
            foreach (PropertyCriteria criteria in criterias)
            {
                string name = "v" + parameters.Count;
                string column = criteria.Type == PropertyDataType.PageType ? "t.name" : (criteria.Name == "PageName" ? "p.name" : null);
                if (column == null)
                {
                    throw new NotSupportedException("Criteria on the property " + criteria.Name);
                }
                (criteria.Required ? required : optional).Add(column + " = @" + name);
                parameters.Add(name);
                parameters.Add(criteria.Value);
            }
            if (optional.Count > 0)
            {
                required.Add("(" + string.Join(" OR ", optional.ToArray()) + ")");
            }
            if (selector != null && selector.LanguageBranch != null)
            {
                required.Add("p.language = @language");
                parameters.Add("language");
                parameters.Add(selector.LanguageBranch);
            }

            StringBuilder sql = new StringBuilder(
                "WITH RECURSIVE tree (id) AS (SELECT id FROM cms_page WHERE id = @root " +
                "UNION ALL SELECT c.id FROM cms_page c JOIN tree ON c.parent_id = tree.id) " +
                "SELECT p.id, p.name, p.page_type_id, t.name, p.parent_id, p.language FROM cms_page p " +
                "JOIN tree ON tree.id = p.id JOIN cms_page_type t ON t.id = p.page_type_id");
            if (required.Count > 0)
            {
                sql.Append(" WHERE ").Append(string.Join(" AND ", required.ToArray()));
            }
            sql.Append(" ORDER BY p.id");

            PageDataCollection pages = new PageDataCollection();
            using (NpgsqlConnection connection = Database.Open())
            using (NpgsqlCommand command = Database.Command(connection, sql.ToString(), parameters.ToArray()))
            using (NpgsqlDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    PageData page = NewPage(reader.GetInt32(2), reader.GetString(3));
                    page.PageLink = new PageReference(reader.GetInt32(0));
                    page.PageName = reader.GetString(1);
                    page.ParentLink = new PageReference(reader.IsDBNull(4) ? 0 : reader.GetInt32(4));
                    page.LanguageBranch = reader.GetString(5);
                    pages.Add(page);
                }
            }
            return pages;
        }

        /// <summary>
        /// Deletes a page and the pages below it.
        /// </summary>
        public virtual void Delete(PageReference pageLink, bool forceDelete)
        {
            using (NpgsqlConnection connection = Database.Open())
            using (NpgsqlCommand command = Database.Command(connection,
                "WITH RECURSIVE tree (id) AS (SELECT id FROM cms_page WHERE id = @id " +
                "UNION ALL SELECT c.id FROM cms_page c JOIN tree ON c.parent_id = tree.id) " +
                "DELETE FROM cms_page WHERE id IN (SELECT id FROM tree)", "id", pageLink.ID))
            {
                command.ExecuteNonQuery();
            }
        }
    }
}

namespace LormeVexServer.Web
{
    /// <summary>
    /// A site of the installation: its name, the root of its page tree and its start page.
    /// </summary>
    public class SiteDefinition
    {
        public string Name { get; set; }
        public ContentReference RootPage { get; set; }
        public ContentReference StartPage { get; set; }

        /// <summary>
        /// The site the code runs for: the first one defined, or one with the root page only.
        /// </summary>
        public static SiteDefinition Current
        {
            get
            {
                foreach (SiteDefinition site in new SiteDefinitionRepository().List())
                {
                    return site;
                }
                return new SiteDefinition { Name = string.Empty, RootPage = ContentReference.RootPage, StartPage = new ContentReference(0) };
            }
        }
    }

    public class SiteDefinitionRepository
    {
        /// <summary>
        /// The sites defined in the database (cms_site), by name.
        /// </summary>
        public IEnumerable<SiteDefinition> List()
        {
            List<SiteDefinition> sites = new List<SiteDefinition>();
            using (NpgsqlConnection connection = Database.Open())
            using (NpgsqlCommand command = Database.Command(connection, "SELECT name, start_page_id FROM cms_site ORDER BY name"))
            using (NpgsqlDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    sites.Add(new SiteDefinition
                    {
                        Name = reader.GetString(0),
                        RootPage = ContentReference.RootPage,
                        StartPage = new ContentReference(reader.IsDBNull(1) ? 0 : reader.GetInt32(1))
                    });
                }
            }
            return sites;
        }
    }
}

namespace LormeVexServer.ServiceLocation
{
    /// <summary>
    /// Gives the engine's services; each is a new instance of the type asked for.
    /// </summary>
    public partial class ServiceLocator
    {
        private static readonly ServiceLocator _current = new ServiceLocator();

        public static ServiceLocator Current
        {
            get { return _current; }
        }

        public T GetInstance<T>()
        {
            return (T)CreateInstance(typeof(T));
        }
    }
}

namespace LormeVexServer.Framework
{
    public static class Validator
    {
        /// <exception cref="ArgumentNullException">The value is null.</exception>
        public static void ThrowIfNull(string name, object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }
    }

    public static class TypeResolver
    {
        /// <summary>
        /// The type of an assembly-qualified or plain name, looked for in the loaded assemblies as
        /// well; null when there is none.
        /// </summary>
        public static Type GetType(string typeName)
        {
            Type type = Type.GetType(typeName, false);
            if (type == null)
            {
                foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    type = assembly.GetType(typeName.Split(',')[0].Trim(), false);
                    if (type != null)
                    {
                        break;
                    }
                }
            }
            return type;
        }
    }
}

namespace LormeVexServer
{
    public static partial class UriSupport
    {
        /// <summary>
        /// Two parts of a URL joined by one "/", or null when either is null:
        /// "~/ui/" and "/edit/page.aspx" give "~/ui/edit/page.aspx".
        /// </summary>
        public static string Combine(string first, string second)
        {
            if (first == null || second == null)
            {
                return null;
            }
            return first.TrimEnd('/') + "/" + second.TrimStart('/');
        }
    }
}
