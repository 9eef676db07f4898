/*
 * Runs the search results page, which takes its query, filter and page number from the "q", "f"
 * and "p" query-string parameters. It hides the master page's own search box and, when a query is
 * present, prefills the top and bottom boxes with it. The link properties rebuild the current page
 * URL with the query, page 1 and one fixed filter value. Both search buttons redirect to the
 * search page with the URL-encoded text, adding the filter from the hidden field when it has one.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Specialized;
using LormeVexServer.Templates.RelatePlus.Pages.Base;
using LormeVexServer.Templates.RelatePlus.MasterPages;

namespace LormeVexServer.Templates.RelatePlus.Pages
{
    /// <summary>
    /// Represents the search result page.
    /// </summary>
    public class Search : Templates.RelatePlus.Pages.Base.PageBase
    {
        /// <summary>
        /// Holds the filter to carry into the redirect when a new search is submitted. An empty
        /// value leaves "f" off the URL.
        /// </summary>
        protected System.Web.UI.WebControls.HiddenField hfFilter;
        protected System.Web.UI.WebControls.Panel Panel1;
        protected System.Web.UI.WebControls.TextBox tbSearch;
        protected WebControls.ImageButton btnSearch;
        /// <summary>
        /// Bottom search box, shown only when a query is present.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlGenericControl bottomSearchBox;
        protected System.Web.UI.WebControls.Panel Panel2;
        protected System.Web.UI.WebControls.TextBox tbSearchBottom;
        protected WebControls.ImageButton btnSearchBottom;

        #region Methods
        /// <summary>
        /// Handles the <see cref="E:System.Web.UI.Control.Load"/> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="T:System.EventArgs"/> object that contains the event data.</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            (Master as SearchRelatePlus).ShowSearchBox = false;
            //Page doesn't have query string
            if (string.IsNullOrEmpty(Query))
            {
                // With no query there is nothing to prefill, so the bottom box is hidden and
                // loading stops here.
                this.bottomSearchBox.Visible = false;
                return;
            }

            // Prefilled only on the first request. Posted text is loaded before Page_Load, so
            // setting it on a postback would overwrite what the user typed before the click
            // handler reads it.
            if (!IsPostBack)
            {
                this.tbSearch.Text = this.Query;
                this.tbSearchBottom.Text = this.Query;
            }
        }
        #endregion Methods

        #region Properties
        /// <summary>
        /// Query text
        /// </summary>
        public string Query
        {
            // A missing or empty "q" returns an empty string, which is how Page_Load detects that
            // no search was made.
            get
            {
                string val = Page.Request.QueryString["q"];
                if (string.IsNullOrEmpty(val))
                {
                    return string.Empty;
                }
                return HttpUtility.UrlDecode(val);

            }
        }

        /// <summary>
        /// Get Filter
        /// </summary>
        public string Filter
        {
            get
            {
                string val = Page.Request.QueryString["f"];
                if (string.IsNullOrEmpty(val))
                {
                    // With no "f" parameter, the filter defaults to "all".
                    return "all";
                }
                return HttpUtility.UrlDecode(val);
            }
        }

        /// <summary>
        /// Page Index
        /// </summary>
        public int PageIndex
        {
            get
            {
                // A missing "p" counts as "1". Unparsable text returns 1, because TryParse leaves
                // `index` at 0 on failure. Parsable values are returned as they are, so "p=0" or
                // "p=-3" come back unchanged.
                string val = Page.Request.QueryString["p"] ?? "1";
                int index = 1;
                if (!int.TryParse(val, out index))
                {
                    return 1;
                }
                return index;
            }
        }
        #endregion Properties

        /// <summary>
        /// Base for the filter links. It merges the current query and p=1 into the page's link, so
        /// switching filters always starts from the first page of results.
        /// </summary>
        private string SearchResultPageLink
        {
            get
            {
                var addedQueryParams = new NameValueCollection
                {
                    {"q", this.Query},
                    {"p", "1"}
                };

                var suffix = new UrlBuilder(this.CurrentPage.LinkURL);
                suffix.MergeQueryCollection(addedQueryParams);

                return suffix.ToString();
            }
        }
        /// <summary>
        /// Adds the filter to the base link. For query "cat" this gives the page link with q=cat,
        /// p=1 and f=all. The other link properties differ only in the "f" value.
        /// </summary>
        public string AllResultPageLink
        {
            get
            {
                return UriSupport.AddQueryString(SearchResultPageLink, "f", "all");
            }
        }

        public string ImagesResultPageLink
        {
            get
            {
                return UriSupport.AddQueryString(SearchResultPageLink, "f", "image");
            }
        }

        public string VideosResultPageLink
        {
            get
            {
                return UriSupport.AddQueryString(SearchResultPageLink, "f", "video");
            }
        }
        public string BlogsResultPageLink
        {
            get
            {
                return UriSupport.AddQueryString(SearchResultPageLink, "f", "blog");
            }
        }

        public string ForumResultPageLink
        {
            get
            {
                return UriSupport.AddQueryString(SearchResultPageLink, "f", "forum");
            }
        }

        public string MemberResultPageLink
        {
            get
            {
                return UriSupport.AddQueryString(SearchResultPageLink, "f", "member");
            }
        }

        public string ClubsResultPageLink
        {
            get
            {
                return UriSupport.AddQueryString(SearchResultPageLink, "f", "club");
            }
        }

        public string ArticleResultPageLink
        {
            get
            {
                return UriSupport.AddQueryString(SearchResultPageLink, "f", "article");
            }
        }

        public string FileResultPageLink
        {
            get
            {
                return UriSupport.AddQueryString(SearchResultPageLink, "f", "file");
            }
        }


        /// <summary>
        /// Each button reads its own text box, and both share `GetSearchPage`.
        /// </summary>
        protected void btnSearch_Click(object sender, EventArgs e)
        {
            this.GetSearchPage(this.tbSearch.Text);
        }

        protected void btnSearchBottom_Click(object sender, EventArgs e)
        {
            this.GetSearchPage(this.tbSearchBottom.Text);
        }

        private void GetSearchPage(string textSearch)
        {
            // Empty text does nothing, so the page simply renders again after the postback.
            if (!string.IsNullOrEmpty(textSearch))
            {
                string key = HttpUtility.UrlEncode(textSearch);
                // The URL-encoded text is passed to the base page's `GetSearchPageUrl`, which
                // builds the search page URL.
                string searchUrl = ((Base.PageBase)((Control)Page)).GetSearchPageUrl(key);
                if (!string.IsNullOrEmpty(this.hfFilter.Value))
                {
                    searchUrl = UriSupport.AddQueryString(searchUrl, "f", this.hfFilter.Value);
                }
                Page.Response.Redirect(searchUrl);
            }
        }

    }
}
