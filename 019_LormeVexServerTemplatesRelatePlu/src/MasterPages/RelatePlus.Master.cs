using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace LormeVexServer.Templates.RelatePlus.MasterPages
{
    /// <summary>
    /// The master page of the templates: the site's header, the login box, the feeds of the page shown
    /// (links in the head and in the feed box) and the page's content.
    /// </summary>
    public partial class RelatePlus : MasterPage
    {
        protected PlaceHolder phFeedLinks;
        protected LormeVexServer.Templates.RelatePlus.UserControls.RssFeed ucRssFeed;
        protected LormeVexServer.Templates.RelatePlus.UserControls.Login ucLogin;

        protected void Page_Load(object sender, EventArgs e)
        {
            ucLogin.DataBind();
        }

        /// <summary>
        /// Adds a feed of the page (format "rss" or "atom"); a null address adds nothing.
        /// </summary>
        public void AddFeedLink(Uri feedUri, string title, string format)
        {
            if (feedUri == null)
                return;
            HtmlLink link = new HtmlLink();
            link.Attributes["rel"] = "alternate";
            link.Attributes["type"] = format == "atom" ? "application/atom+xml" : "application/rss+xml";
            link.Attributes["title"] = title;
            link.Href = feedUri.ToString();
            phFeedLinks.Controls.Add(link);
            if (format == "atom")
                ucRssFeed.AtomUrl = feedUri.ToString();
            else
                ucRssFeed.RssUrl = feedUri.ToString();
        }
    }
}
