using LormeVexServer.Core;
using LormeVexServer.Web;
using System.Text;

namespace LormeVexServer.Shell.CMS.UI.Extensions
{
    /// <summary>
    /// Extensions to retrieve a page urls. 
    /// </summary>
    public static class PageDataExtensions
    {
        /// <summary>
        /// Get the external url of a page. Use this method if you want url rewrite to happen in BeginRequest.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <returns></returns>
        public static string ToExternalUrl(this PageData page)
        {
            var url = new UrlBuilder(page.LinkURL);
            
            if (UrlRewriteProvider.IsFurlEnabled)
            {
                Global.UrlRewriteProvider.ConvertToExternal(url, page.PageLink, Encoding.UTF8);
            }

            return url;
        }
    }
}
