// Stand-in for the CMS engine: what the RelatePlus templates (019) call beyond the rest of this
// stand-in. Pages: their GUID, language, work version, creation (cms_page columns of
// schema-relateplus.sql), property values (cms_page_property_value) and typed page classes; the
// permanent link map (page GUID to page); a page reference with a work ID and provider; the start page
// (the start page of the site definition). Web: the Property control that renders a property of the
// page shown, the filter of pages a visitor may see, URL builders with a query collection, render
// templates, the page base's setup event and context menu (a list of items the page renders when the
// menu is on: for logged-in users), page plug-ins (classes marked [PagePlugIn], whose static
// Initialize(int) is called at start; each enabled unless cms_plugin says otherwise), localized texts,
// media types (content types by file extension). Initialization: the engine (an HTTP module) runs,
// once, the Initialize of every IInitializableModule of the application's assemblies after the
// modules it depends on, then starts the page plug-ins. Partial routing: a router registered for a
// page type serves the addresses below a page of that type ("/" + the page's URL segment + "/"), and
// builds the addresses of the objects it routes. The service locator gives the concrete class of an
// interface found in the application's assemblies.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Compilation;
using System.Web.Routing;
using System.Web.UI;
using LormeVexServer.Core;
using LormeVexServer.Framework;
using LormeVexServer.Framework.Initialization;
using LormeVexServer.PlugIn;
using LormeVexServer.Security;
using LormeVexServer.Web;
using LormeVexServer.Web.Routing;
using LormeVexServer.Web.Routing.Segments;
using Npgsql;

namespace LormeVexServer.Core
{
    public partial class PageReference
    {
        public PageReference(int id, int workId, string providerName)
        {
            ID = id;
            WorkID = workId;
            ProviderName = providerName;
        }

        public string ProviderName { get; set; }
    }

    public partial class ContentReference
    {
        public string ProviderName { get; set; }

        /// <summary>
        /// The start page of the site.
        /// </summary>
        public static ContentReference StartPage
        {
            get { return LormeVexServer.Web.SiteDefinition.Current.StartPage; }
        }
    }

    public partial class PageData
    {
        public Guid PageGuid { get; set; }
        public string LanguageID { get; set; }
        public int WorkPageID { get; set; }
        public DateTime Created { get; set; }
        public string CreatedBy { get; set; }

        /// <summary>
        /// The value of the property as the type asked for (a text value given as a Url when a Url is
        /// asked for); the type's default when the page has no value.
        /// </summary>
        public T GetPropertyValue<T>(string name)
        {
            object value = this[name];
            if (value == null || value is T)
                return (T)value;
            if (typeof(T) == typeof(Url))
                return (T)(object)new Url(value.ToString());
            return (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Copies the page's values into this (typed) page object.
        /// </summary>
        public void CopyFrom(PageData page)
        {
            PageLink = page.PageLink;
            PageTypeName = page.PageTypeName;
            PageTypeID = page.PageTypeID;
            Saved = page.Saved;
            ChangedBy = page.ChangedBy;
            Status = page.Status;
            LinkURL = page.LinkURL;
            LanguageBranch = page.LanguageBranch;
            PageGuid = page.PageGuid;
            LanguageID = page.LanguageID;
            WorkPageID = page.WorkPageID;
            Created = page.Created;
            CreatedBy = page.CreatedBy;
            foreach (PropertyData property in page.Property)
            {
                if (Property[property.Name] == null)
                    Property.Add(new PropertyData { Name = property.Name, Value = property.Value, IsRequired = property.IsRequired, IsPropertyData = property.IsPropertyData });
                else
                    Property[property.Name].Value = property.Value;
            }
        }
    }

    /// <summary>
    /// A page of a media type: a file of the site.
    /// </summary>
    public class MediaData : PageData
    {
        public string Name { get; set; }
    }

    public class ImageData : MediaData
    {
    }

    public class VideoData : MediaData
    {
    }
}

namespace LormeVexServer
{
    /// <summary>
    /// A URL held as text.
    /// </summary>
    [Serializable]
    public class Url
    {
        private readonly string _url;

        public Url(string url)
        {
            _url = url;
        }

        public override string ToString()
        {
            return _url;
        }
    }

    public partial class UrlBuilder
    {
        private NameValueCollection _query;

        public UrlBuilder(Uri uri)
            : this(uri.ToString())
        {
        }

        /// <summary>
        /// The query string's values, to change.
        /// </summary>
        public NameValueCollection QueryCollection
        {
            get
            {
                if (_query == null)
                {
                    int question = _url.IndexOf('?');
                    _query = HttpUtility.ParseQueryString(question < 0 ? string.Empty : _url.Substring(question + 1));
                }
                return _query;
            }
        }

        /// <summary>
        /// Adds the values (replacing those of the same name).
        /// </summary>
        public void MergeQueryCollection(NameValueCollection values)
        {
            foreach (string name in values)
            {
                QueryCollection[name] = values[name];
            }
        }

        /// <summary>
        /// The URL, made absolute from the current request.
        /// </summary>
        public Uri Uri
        {
            get
            {
                string url = Build();
                Uri absolute;
                if (!url.StartsWith("/", StringComparison.Ordinal) && Uri.TryCreate(url, UriKind.Absolute, out absolute))
                    return absolute;
                return new Uri(HttpContext.Current != null ? HttpContext.Current.Request.Url : LormeVexServer.Configuration.Settings.Instance.SiteUrl, url);
            }
        }

        private string Build()
        {
            if (_query == null)
                return _url;
            int question = _url.IndexOf('?');
            string path = question < 0 ? _url : _url.Substring(0, question);
            StringBuilder url = new StringBuilder(path);
            bool first = true;
            foreach (string name in _query)
            {
                foreach (string value in _query.GetValues(name) ?? new string[0])
                {
                    url.Append(first ? '?' : '&').Append(HttpUtility.UrlEncode(name)).Append('=').Append(HttpUtility.UrlEncode(value));
                    first = false;
                }
            }
            return url.ToString();
        }
    }

    public partial class DataFactory
    {
        /// <summary>
        /// The page's GUID, language, version and creation, and its property values (on a site whose
        /// database has them: schema-relateplus.sql).
        /// </summary>
        private static void AddPageDetails(NpgsqlConnection connection, PageData page)
        {
            using (NpgsqlCommand command = Database.Command(connection, "SELECT to_regclass('cms_page_property_value') IS NOT NULL"))
            {
                if (!(bool)command.ExecuteScalar())
                {
                    return;
                }
            }
            using (NpgsqlCommand command = Database.Command(connection, "SELECT guid, language, work_id, created, created_by FROM cms_page WHERE id = @id", "id", page.PageLink.ID))
            using (NpgsqlDataReader reader = command.ExecuteReader())
            {
                if (reader.Read())
                {
                    page.PageGuid = reader.GetGuid(0);
                    page.LanguageID = reader.GetString(1);
                    page.LanguageBranch = page.LanguageID;
                    page.WorkPageID = reader.GetInt32(2);
                    page.Created = reader.GetDateTime(3);
                    page.CreatedBy = reader.GetString(4);
                }
            }
            using (NpgsqlCommand command = Database.Command(connection, "SELECT name, value FROM cms_page_property_value WHERE page_id = @id", "id", page.PageLink.ID))
            using (NpgsqlDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    PropertyData property = page.Property[reader.GetString(0)];
                    if (property == null)
                    {
                        property = new PropertyData { Name = reader.GetString(0), IsPropertyData = true };
                        page.Property.Add(property);
                    }
                    property.Value = PropertyValue(reader.IsDBNull(1) ? null : reader.GetString(1));
                }
            }
        }

        /// <summary>
        /// A stored value: a whole number as an int, true or false as a bool, else the text.
        /// </summary>
        private static object PropertyValue(string text)
        {
            int number;
            bool flag;
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                return number;
            if (bool.TryParse(text, out flag))
                return flag;
            return text;
        }

        /// <summary>
        /// The page that has the GUID, or null.
        /// </summary>
        internal PageReference FindPageByGuid(Guid guid)
        {
            using (NpgsqlConnection connection = Database.Open())
            using (NpgsqlCommand command = Database.Command(connection, "SELECT id, work_id FROM cms_page WHERE guid = @guid", "guid", guid))
            using (NpgsqlDataReader reader = command.ExecuteReader())
            {
                return reader.Read() ? new PageReference(reader.GetInt32(0), reader.GetInt32(1), null) : null;
            }
        }

        /// <summary>
        /// The pages of the page type (by name).
        /// </summary>
        public IList<PageData> GetPagesOfType(string pageTypeName)
        {
            List<int> ids = new List<int>();
            using (NpgsqlConnection connection = Database.Open())
            using (NpgsqlCommand command = Database.Command(connection, "SELECT p.id FROM cms_page p JOIN cms_page_type t ON t.id = p.page_type_id WHERE t.name = @name ORDER BY p.id", "name", pageTypeName))
            using (NpgsqlDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                    ids.Add(reader.GetInt32(0));
            }
            return ids.Select(id => GetPage(new PageReference(id))).ToList();
        }
    }

    public delegate void PageSetupEventHandler(PageBase page, PageSetupEventArgs e);

    public partial class PageBase
    {
        private ContextMenu _contextMenu;

        /// <summary>
        /// Raised for each page made, so that plug-ins can join it.
        /// </summary>
        public static event PageSetupEventHandler PageSetup;

        public PageBase()
        {
            if (PageSetup != null)
                PageSetup(this, new PageSetupEventArgs());
        }

        /// <summary>
        /// The page's right-click menu: on for logged-in users; its items are rendered at the end of
        /// the page's form (with the page's startup scripts).
        /// </summary>
        public ContextMenu ContextMenu
        {
            get
            {
                if (_contextMenu == null)
                    _contextMenu = new ContextMenu(Context != null && Context.User != null && Context.User.Identity.IsAuthenticated);
                return _contextMenu;
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (ContextMenu.IsMenuEnabled && ContextMenu.Menu.Items.Count > 0)
                ClientScript.RegisterStartupScript(typeof(PageBase), "ContextMenu", ContextMenu.Render(), false);
        }
    }
}

namespace LormeVexServer.Web
{
    public interface IRenderTemplate<T>
    {
    }

    public class PageSetupEventArgs : EventArgs
    {
    }

    public enum RightClickMode
    {
        Default,
        Edit,
        View
    }

    public class RightClickMenuItem
    {
        public RightClickMenuItem(string caption, string url, string target, string javascriptEnabled, string imagePath, RightClickMode mode)
        {
            Caption = caption;
            Url = url;
            Target = target;
            JavascriptEnabled = javascriptEnabled;
            ImagePath = imagePath;
            Mode = mode;
        }

        public string Caption { get; private set; }
        public string Url { get; private set; }
        public string Target { get; private set; }
        public string JavascriptEnabled { get; private set; }
        public string ImagePath { get; private set; }
        public RightClickMode Mode { get; private set; }
    }

    public class RightClickMenuItemCollection : IEnumerable<KeyValuePair<string, RightClickMenuItem>>
    {
        private readonly List<KeyValuePair<string, RightClickMenuItem>> _items = new List<KeyValuePair<string, RightClickMenuItem>>();

        public int Count
        {
            get { return _items.Count; }
        }

        public bool Contains(string name)
        {
            return _items.Any(i => i.Key == name);
        }

        internal void Add(string name, RightClickMenuItem item)
        {
            _items.Add(new KeyValuePair<string, RightClickMenuItem>(name, item));
        }

        public IEnumerator<KeyValuePair<string, RightClickMenuItem>> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class RightClickMenu
    {
        private readonly RightClickMenuItemCollection _items = new RightClickMenuItemCollection();

        public RightClickMenuItemCollection Items
        {
            get { return _items; }
        }

        public void Add(string name, RightClickMenuItem item)
        {
            _items.Add(name, item);
        }
    }

    public class ContextMenu
    {
        private readonly RightClickMenu _menu = new RightClickMenu();

        public ContextMenu(bool isMenuEnabled)
        {
            IsMenuEnabled = isMenuEnabled;
        }

        public bool IsMenuEnabled { get; set; }

        public RightClickMenu Menu
        {
            get { return _menu; }
        }

        internal string Render()
        {
            StringBuilder html = new StringBuilder("<ul class=\"contextmenu\">");
            foreach (KeyValuePair<string, RightClickMenuItem> item in _menu.Items)
            {
                html.Append("<li id=\"").Append(HttpUtility.HtmlAttributeEncode(item.Key)).Append("\"><a href=\"").Append(HttpUtility.HtmlAttributeEncode(item.Value.Url))
                    .Append("\"><img src=\"").Append(HttpUtility.HtmlAttributeEncode(item.Value.ImagePath)).Append("\" alt=\"\" />")
                    .Append(HttpUtility.HtmlEncode(item.Value.Caption)).Append("</a></li>");
            }
            return html.Append("</ul>").ToString();
        }
    }

    /// <summary>
    /// Maps the GUIDs of pages to the pages.
    /// </summary>
    public static class PermanentLinkMapStore
    {
        /// <summary>
        /// The map of the page with the GUID, or null when no page has it.
        /// </summary>
        public static object Find(Guid guid)
        {
            PageReference page = DataFactory.Instance.FindPageByGuid(guid);
            return page == null ? null : new PermanentContentLinkMap(guid, new ContentReference(page.ID));
        }
    }

    public class PermanentContentLinkMap
    {
        public PermanentContentLinkMap(Guid guid, ContentReference contentReference)
        {
            Guid = guid;
            ContentReference = contentReference;
        }

        public Guid Guid { get; private set; }
        public ContentReference ContentReference { get; private set; }
    }

    public static class UIHint
    {
        public const string Image = "image";
    }

    /// <summary>
    /// Finds the media type of a file by its extension: the [ContentType] class below MediaData whose
    /// [MediaDescriptor] lists the extension, or the one that lists none.
    /// </summary>
    public static class MediaTypeResolver
    {
        public static Type GetMediaType(string fileName)
        {
            string extension = System.IO.Path.GetExtension(fileName).TrimStart('.').ToLowerInvariant();
            Type fallback = null;
            foreach (Type type in ApplicationAssemblies.Types().Where(t => typeof(MediaData).IsAssignableFrom(t) && !t.IsAbstract
                && t.GetCustomAttributes(typeof(DataAnnotations.ContentTypeAttribute), false).Length > 0))
            {
                Framework.DataAnnotations.MediaDescriptorAttribute descriptor = (Framework.DataAnnotations.MediaDescriptorAttribute)type
                    .GetCustomAttributes(typeof(Framework.DataAnnotations.MediaDescriptorAttribute), false).FirstOrDefault();
                if (descriptor == null)
                    fallback = fallback ?? type;
                else if (descriptor.Extensions.Contains(extension))
                    return type;
            }
            return fallback;
        }
    }

    internal static class ApplicationAssemblies
    {
        /// <summary>
        /// The types of the application's assemblies (those loaded and those in its bin folder).
        /// </summary>
        internal static IEnumerable<Type> Types()
        {
            IEnumerable<Assembly> assemblies;
            try
            {
                assemblies = BuildManager.GetReferencedAssemblies().Cast<Assembly>();
            }
            catch (Exception)
            {
                assemblies = AppDomain.CurrentDomain.GetAssemblies();
            }
            foreach (Assembly assembly in assemblies.Concat(AppDomain.CurrentDomain.GetAssemblies()).Distinct())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (Type type in types)
                    yield return type;
            }
        }
    }
}

namespace LormeVexServer.Web.WebControls
{
    /// <summary>
    /// Renders the value of a property (PropertyName) of the page shown (the page's CurrentPage).
    /// </summary>
    public class Property : Control
    {
        public string PropertyName { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            PropertyInfo currentPage = Page.GetType().GetProperty("CurrentPage", typeof(PageData));
            PageData page = currentPage == null ? null : (PageData)currentPage.GetValue(Page, null);
            object value = page == null || PropertyName == null ? null : page[PropertyName];
            if (value != null)
                writer.Write(value.ToString());
        }
    }
}

namespace LormeVexServer.Filters
{
    public static class FilterForVisitor
    {
        /// <summary>
        /// The pages the current visitor may read that are published.
        /// </summary>
        public static PageDataCollection Filter(PageDataCollection pages)
        {
            PageDataCollection visible = new PageDataCollection();
            FilterAccess access = new FilterAccess();
            visible.AddRange(pages.Where(p => p.Status == VersionStatus.Published && !access.ShouldFilter(p)));
            return visible;
        }
    }
}

namespace LormeVexServer.PlugIn
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PagePlugInAttribute : Attribute
    {
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public int SortIndex { get; set; }
        public bool RequireLicenseForLoad { get; set; }
    }

    public class PlugInDescriptor
    {
        private PlugInDescriptor(Type type, bool enabled)
        {
            PlugInType = type;
            Enabled = enabled;
        }

        public Type PlugInType { get; private set; }
        public bool Enabled { get; private set; }

        /// <summary>
        /// The plug-in's descriptor: enabled unless cms_plugin says otherwise.
        /// </summary>
        public static PlugInDescriptor Load(Type type)
        {
            using (NpgsqlConnection connection = Database.Open())
            using (NpgsqlCommand command = Database.Command(connection, "SELECT enabled FROM cms_plugin WHERE type_name = @type", "type", type.FullName))
            {
                object enabled = command.ExecuteScalar();
                return new PlugInDescriptor(type, enabled == null || (bool)enabled);
            }
        }
    }
}

namespace LormeVexServer.Framework.Localization
{
    public class LocalizationService
    {
        private static readonly LocalizationService _current = new LocalizationService();

        public static LocalizationService Current
        {
            get { return _current; }
        }

        public string GetString(string key)
        {
            return LanguageManager.Instance.Translate(key);
        }
    }
}

namespace LormeVexServer.Framework
{
    /// <summary>
    /// The modules that must be initialized before the module this marks.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ModuleDependencyAttribute : Attribute
    {
        public ModuleDependencyAttribute(params Type[] dependencies)
        {
            Dependencies = dependencies;
        }

        public Type[] Dependencies { get; private set; }
    }
}

namespace LormeVexServer.Framework.Initialization
{
    public enum HostType
    {
        Undefined,
        WebApplication,
        Service,
        TestFramework
    }

    public interface IInitializableModule
    {
        void Initialize(InitializationEngine context);
        void Uninitialize(InitializationEngine context);
        void Preload(string[] parameters);
    }

    /// <summary>
    /// The initialization engine, as the site's HTTP module: at the application's start it initializes
    /// every IInitializableModule (after those it depends on), then calls Initialize(0) of each page
    /// plug-in.
    /// </summary>
    public class InitializationEngine : IHttpModule
    {
        private static readonly object _lock = new object();
        private static List<IInitializableModule> _initialized;

        public InitializationEngine()
        {
            HostType = HostType.WebApplication;
        }

        public HostType HostType { get; set; }

        /// <summary>
        /// The modules initialized, in the order they were.
        /// </summary>
        public static IList<IInitializableModule> InitializedModules
        {
            get { return _initialized == null ? new List<IInitializableModule>() : _initialized.ToList(); }
        }

        public void Init(HttpApplication context)
        {
            lock (_lock)
            {
                if (_initialized != null)
                    return;
                _initialized = new List<IInitializableModule>();
                List<Type> types = ApplicationAssemblies.Types().Where(t => typeof(IInitializableModule).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface).Distinct().ToList();
                List<Type> done = new List<Type>();
                while (types.Count > 0)
                {
                    Type next = types.FirstOrDefault(t => Dependencies(t).All(d => done.Contains(d) || !types.Contains(d))) ?? types[0];
                    types.Remove(next);
                    done.Add(next);
                    IInitializableModule module = (IInitializableModule)Activator.CreateInstance(next);
                    module.Initialize(this);
                    _initialized.Add(module);
                }
                foreach (Type plugIn in ApplicationAssemblies.Types().Where(t => t.GetCustomAttributes(typeof(PagePlugInAttribute), false).Length > 0))
                {
                    MethodInfo initialize = plugIn.GetMethod("Initialize", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(int) }, null);
                    if (initialize != null)
                        initialize.Invoke(null, new object[] { 0 });
                }
            }
        }

        public void Dispose()
        {
        }

        private static IEnumerable<Type> Dependencies(Type type)
        {
            return type.GetCustomAttributes(typeof(ModuleDependencyAttribute), true).Cast<ModuleDependencyAttribute>().SelectMany(a => a.Dependencies);
        }
    }
}

namespace LormeVexServer.DataAnnotations
{
    /// <summary>
    /// Marks a class as a content type, with the GUID stored content refers to it by.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ContentTypeAttribute : Attribute
    {
        public string GUID { get; set; }
        public string DisplayName { get; set; }
    }
}

namespace LormeVexServer.Framework.DataAnnotations
{
    /// <summary>
    /// The file extensions (comma-separated) a media type takes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class MediaDescriptorAttribute : Attribute
    {
        public string ExtensionString { get; set; }

        public string[] Extensions
        {
            get { return (ExtensionString ?? string.Empty).Split(',').Select(e => e.Trim().ToLowerInvariant()).Where(e => e.Length > 0).ToArray(); }
        }
    }
}

namespace LormeVexServer.Web.Routing
{
    /// <summary>
    /// The address of a routed object: below the page BasePathRoot, the partial path.
    /// </summary>
    public class PartialRouteData
    {
        public PageReference BasePathRoot { get; set; }
        public string PartialVirtualPath { get; set; }
    }

    public interface IPartialRouter<TContent, TRoutedData>
        where TContent : PageData
    {
        PartialRouteData GetPartialVirtualPath(TRoutedData routedData, string language, RouteValueDictionary routeValues, RequestContext requestContext);

        object RoutePartial(TContent content, SegmentContext segmentContext);
    }

    public static class RouteCollectionExtensions
    {
        private static readonly List<KeyValuePair<Type, Func<object, PartialRouteData>>> _outgoing = new List<KeyValuePair<Type, Func<object, PartialRouteData>>>();

        /// <summary>
        /// Routes the addresses below the pages of TContent's page type through the router, and lets
        /// it build the addresses of TRoutedData objects.
        /// </summary>
        public static RouteCollection RegisterPartialRouter<TContent, TRoutedData>(this RouteCollection routes, IPartialRouter<TContent, TRoutedData> partialRouter)
            where TContent : PageData, new()
        {
            lock (_outgoing)
            {
                _outgoing.Add(new KeyValuePair<Type, Func<object, PartialRouteData>>(typeof(TRoutedData),
                    data => partialRouter.GetPartialVirtualPath((TRoutedData)data, null, new RouteValueDictionary(), HttpContext.Current == null ? null : HttpContext.Current.Request.RequestContext)));
            }
            routes.Add(new PartialRoute<TContent>((content, segments) => partialRouter.RoutePartial(content, segments)));
            return routes;
        }

        /// <summary>
        /// The address of the object (by the router registered for its type), or null when none is.
        /// </summary>
        public static string GetVirtualPath(object routedData)
        {
            Func<object, PartialRouteData> build;
            lock (_outgoing)
            {
                build = _outgoing.Where(o => o.Key.IsInstanceOfType(routedData)).Select(o => o.Value).FirstOrDefault();
            }
            if (build == null)
                return null;
            PartialRouteData data = build(routedData);
            PageData page = DataFactory.Instance.GetPage(data.BasePathRoot);
            return VirtualPathUtility.ToAbsolute(BasePath(page)) + data.PartialVirtualPath;
        }

        /// <summary>
        /// Where the addresses below a page begin: "~/" + the page's URL segment + "/".
        /// </summary>
        internal static string BasePath(PageData page)
        {
            return "~/" + HttpUtility.UrlPathEncode(page.PageName.ToLowerInvariant().Replace(' ', '-')) + "/";
        }

    }

    /// <summary>
    /// The route of the addresses below the pages of one page type: the router decides; when it
    /// claims the address, the page's template is served with the router's route data.
    /// </summary>
    internal class PartialRoute<TContent> : RouteBase where TContent : PageData, new()
    {
        private readonly Func<TContent, SegmentContext, object> _route;

        internal PartialRoute(Func<TContent, SegmentContext, object> route)
        {
            _route = route;
        }

        public override RouteData GetRouteData(HttpContextBase httpContext)
        {
            string path = httpContext.Request.AppRelativeCurrentExecutionFilePath + (httpContext.Request.PathInfo ?? string.Empty);
            foreach (PageData page in DataFactory.Instance.GetPagesOfType(typeof(TContent).Name))
            {
                string basePath = RouteCollectionExtensions.BasePath(page);
                if (!path.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                    continue;
                TContent content = new TContent();
                content.CopyFrom(page);
                SegmentContext segments = new SegmentContext(path.Substring(basePath.Length));
                object routed = _route(content, segments);
                if (routed == null)
                    continue;
                RouteData data = new RouteData(this, new TemplateRouteHandler(page));
                foreach (KeyValuePair<string, object> custom in segments.CustomRouteData)
                    data.DataTokens[custom.Key] = custom.Value;
                data.DataTokens["RemainingPath"] = segments.RemainingPath;
                return data;
            }
            return null;
        }

        public override VirtualPathData GetVirtualPath(RequestContext requestContext, RouteValueDictionary values)
        {
            return null;
        }
    }

    /// <summary>
    /// Serves the page's template (its LinkURL) for the routed request.
    /// </summary>
    internal class TemplateRouteHandler : IRouteHandler
    {
        private readonly PageData _page;

        internal TemplateRouteHandler(PageData page)
        {
            _page = page;
        }

        public IHttpHandler GetHttpHandler(RequestContext requestContext)
        {
            string link = _page.LinkURL;
            int question = link.IndexOf('?');
            string template = question < 0 ? link : link.Substring(0, question);
            HttpContext.Current.Items["RouteData"] = requestContext.RouteData;
            HttpContext.Current.RewritePath(template, string.Empty, question < 0 ? string.Empty : link.Substring(question + 1), false);
            return (IHttpHandler)BuildManager.CreateInstanceFromVirtualPath(template, typeof(System.Web.UI.Page));
        }
    }
}

namespace LormeVexServer.Web.Routing.Segments
{
    public class SegmentPair
    {
        public SegmentPair(string next, string remaining)
        {
            Next = next;
            Remaining = remaining;
        }

        public string Next { get; private set; }
        public string Remaining { get; private set; }
    }

    /// <summary>
    /// The part of the address a router has yet to read, and the data it keeps for the request.
    /// </summary>
    public class SegmentContext
    {
        private readonly Dictionary<string, object> _customRouteData = new Dictionary<string, object>();

        public SegmentContext(string remainingPath)
        {
            RemainingPath = remainingPath;
        }

        public string RemainingPath { get; set; }

        internal IDictionary<string, object> CustomRouteData
        {
            get { return _customRouteData; }
        }

        /// <summary>
        /// The first segment of the path (up to a slash) and the rest after it.
        /// </summary>
        public SegmentPair GetNextValue(string remainingPath)
        {
            remainingPath = remainingPath ?? string.Empty;
            int slash = remainingPath.IndexOf('/');
            return slash < 0 ? new SegmentPair(remainingPath, string.Empty) : new SegmentPair(remainingPath.Substring(0, slash), remainingPath.Substring(slash + 1));
        }

        public void SetCustomRouteData<T>(string key, T value)
        {
            _customRouteData[key] = value;
        }

        public T GetCustomRouteData<T>(string key)
        {
            object value;
            return _customRouteData.TryGetValue(key, out value) ? (T)value : default(T);
        }
    }
}

namespace LormeVexServer.ServiceLocation
{
    public partial class ServiceLocator
    {
        /// <summary>
        /// The type itself when it is a class, else the first concrete class of the application's
        /// assemblies that implements it.
        /// </summary>
        private static object CreateInstance(Type type)
        {
            if (!type.IsInterface && !type.IsAbstract)
                return Activator.CreateInstance(type);
            Type implementation = LormeVexServer.Web.ApplicationAssemblies.Types()
                .FirstOrDefault(t => type.IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface && t.GetConstructor(Type.EmptyTypes) != null);
            if (implementation == null)
                throw new InvalidOperationException("No class implements " + type.FullName);
            return Activator.CreateInstance(implementation);
        }
    }
}

namespace LormeVexServer.Data.Querying
{
    // Named by the code's using directives only.
    internal static class NamespaceHolder
    {
    }
}

namespace LormeVexServer.CommonLibrary
{
    // Named by the code's using directives only.
    internal static class NamespaceHolder
    {
    }
}

namespace LormeVexServer.Work
{
    // Named by the code's using directives only.
    internal static class NamespaceHolder
    {
    }
}
