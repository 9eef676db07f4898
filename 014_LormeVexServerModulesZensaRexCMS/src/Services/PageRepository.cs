using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Web;
using LormeVexServer.Core;
using LormeVexServer.Modules.ZensaRex.Models;
using LormeVexServer.Security;

namespace LormeVexServer.Modules.ZensaRex.CMS.Services
{
    /// <summary>
    /// Wraps the CMS page store, filters pages by the current user's read access and caches client
    /// nodes per page ID.
    /// </summary>
    public class PageRepository : IPageRepository
    {
        private DataFactory _pageFactory = DataFactory.Instance;
        private Dictionary<int, Node> _pageCache = new Dictionary<int, Node>();

        public PageRepository()
        {
            // Deleting or moving a page can change a node's name or parent, so the whole cache is
            // dropped instead of a single entry.
            _pageFactory.DeletedPage += new PageEventHandler(ClearCache);
            _pageFactory.MovedPage += new PageEventHandler(ClearCache);
            // The default reads the user from the current request, so calls outside a request need
            // CurrentUser replaced.
            CurrentUser = () => HttpContext.Current.User;
        }

        public Func<IPrincipal> CurrentUser { get; set; }

        /// <summary>
        /// Returns a specific page
        /// </summary>
        /// <param name="pageLinkID">ID of the page to retrieve</param>
        /// <returns>The page or null if not found.</returns>
        public virtual Node GetPage(int pageLinkID)
        {
            // This special case occurs for a page that has just been created.
            // Unforunately new pages do not get an ID until the user has saved the page and closed the edit window.
            if (pageLinkID <= 0) return null;
            PageReference pageRef = new PageReference(pageLinkID);
            try
            {
                PageData pd = _pageFactory.GetPage(pageRef);
                // Pages the user may not read give null, the same result as an ID of zero or less.
                if (pd.ACL.QueryDistinctAccess(CurrentUser(), AccessLevel.Read))
                    return ToClientPage(pd);
            }
            catch (LormeVexServerException e)
            {
                // The page may no longer exist (for instance it was removed very recently),
                // so the exception is suppressed and its message is returned as the node name.
                return new Node() { Id = pageLinkID, Name = e.Message };
            }
            return null;
        }

        /// <summary>
        /// Retrieve the (sub-)pages of a certain page.
        /// </summary>
        /// <param name="parentId">ID of the page whose child pages you want to obtain</param>
        public virtual IList<Node> GetChildren(int parentId)
        {
            return
                _pageFactory.GetChildren(new PageReference(parentId))
                    .Where(pd => pd.ACL.QueryDistinctAccess(CurrentUser(), AccessLevel.Read))
                    .Select(pd => ToClientPage(pd)).ToList();
        }

        /// <summary>
        /// Creates a Client side PageData representation for a PageData object.
        /// </summary>
        /// <param name="page">The PageData object that should be serialized</param>
        /// <returns>The PageData object serialized to a clientside object</returns>
        private Node ToClientPage(PageData page)
        {

            int pageId = page.PageLink.ID;
            Node clientPage;
            // The cache is read under the same lock that writes take, so reads and writes do not
            // overlap.
            lock (this)
            {
                if (_pageCache.TryGetValue(pageId, out clientPage))
                    return clientPage;
            }

            clientPage = new Node(pageId, page.ParentLink.ID, page.PageName);
            // A page without the IsCampaignPage value keeps the node's default highlight state.
            bool? highlightState = (bool?)page["IsCampaignPage"];
            if (highlightState != null)
            {
                clientPage.IsHighlighted = highlightState.Value;
            }
            lock (this)
            {
                _pageCache[pageId] = clientPage;
            }
            return clientPage;
        }

        private void ClearCache(object sender, PageEventArgs e)
        {
            lock (this)
            {
                _pageCache.Clear();
            }
        }
    }
}
