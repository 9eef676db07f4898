using System;
using System.Globalization;
using System.Web.UI.HtmlControls;
using LormeVexServer.Search;
using LormeVexServer.Templates.RelatePlus.Utils;

namespace LormeVexServer.Templates.RelatePlus.UserControls.Base
{
    /// <summary>
    /// Base of the search result boxes: on load, when the search page's filter (f) is "all" or the
    /// box's Filter, the hits of the search text (q) among the box's item types (comma-separated),
    /// then the box binds them.
    /// </summary>
    public abstract class SearchControlBase : UserControlBase
    {
        public string Filter { get; set; }

        public string ItemTypes { get; set; }

        public SearchResults SearchResults { get; set; }

        public abstract string ResultTitle { get; set; }

        public abstract string ResultHitCount { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            string query = Request.QueryString["q"];
            string filter = Request.QueryString["f"] ?? "all";
            Visible = !string.IsNullOrEmpty(query) && (filter == "all" || filter == Filter);
            if (Visible)
            {
                SearchResults = LormeVexServer.Community.Search.SearchHandler.Search(query, (ItemTypes ?? string.Empty).Split(','));
                ResultHitCount = SearchResults.TotalHits.ToString(CultureInfo.InvariantCulture);
                DataBind();
            }
        }

        protected virtual string GetImageUrl(object dataItem)
        {
            return ResolveUrl("~/Templates/RelatePlus/Styles/Images/noThumbnail.png");
        }

        protected virtual string GetDesc(object dataItem)
        {
            IndexResponseItem item = dataItem as IndexResponseItem;
            return item == null ? string.Empty : item.Title.FormatContentTextNoHtml();
        }

        protected virtual string GetTitle(object dataItem)
        {
            IndexResponseItem item = dataItem as IndexResponseItem;
            return item == null ? string.Empty : item.Title.FormatContentTextNoHtml();
        }

        /// <summary>
        /// The pager: one page (all hits are shown at once).
        /// </summary>
        protected virtual void CreatePagerControls(HtmlGenericControl pager)
        {
            pager.InnerText = SearchResults.TotalHits > 0 ? "1" : string.Empty;
        }
    }
}
