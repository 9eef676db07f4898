// Stand-in for the CMS engine: URLs of the site and of the CMS user interface, the URL builder and the
// URL rewriter (friendly URLs are off in the sample site: a page's URL is its LinkURL).

using System.Text;
using System.Web;
using LormeVexServer.Configuration;
using LormeVexServer.Web;

namespace LormeVexServer
{
    public static partial class UriSupport
    {
        /// <summary>
        /// An app-relative or relative URL made absolute from the site root.
        /// </summary>
        public static string ResolveUrlBySettings(string url)
        {
            return VirtualPathUtility.ToAbsolute(url.StartsWith("~") ? url : "~/" + url.TrimStart('/'));
        }

        /// <summary>
        /// A URL given relative to the CMS user interface folder, made absolute.
        /// </summary>
        public static string ResolveUrlFromUIBySettings(string url)
        {
            return VirtualPathUtility.ToAbsolute(VirtualPathUtility.AppendTrailingSlash(Settings.Instance.UIUrl)) + url;
        }
    }

    public partial class UrlBuilder
    {
        private readonly string _url;

        public UrlBuilder(string url)
        {
            _url = url;
        }

        public override string ToString()
        {
            return Build();
        }

        public static implicit operator string(UrlBuilder url)
        {
            return url == null ? null : url.ToString();
        }
    }

    public static class Global
    {
        private static readonly UrlRewriteProvider _urlRewriteProvider = new UrlRewriteProvider();

        public static UrlRewriteProvider UrlRewriteProvider
        {
            get { return _urlRewriteProvider; }
        }
    }
}

namespace LormeVexServer.Web
{
    public class UrlRewriteProvider
    {
        public static bool IsFurlEnabled
        {
            get { return false; }
        }

        public virtual bool ConvertToExternal(UrlBuilder url, object internalObject, Encoding encoding)
        {
            return false;
        }
    }

    public static class VirtualPathUtilityEx
    {
        public static string ToAbsolute(string virtualPath)
        {
            return VirtualPathUtility.ToAbsolute(virtualPath);
        }
    }
}
