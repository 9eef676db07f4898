namespace LormeVexServer.Templates.RelatePlus.UserControls
{
    public partial class RssFeed
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl FeedHolder;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl spnFeeds;
        protected global::System.Web.UI.HtmlControls.HtmlAnchor aRssLink;
        protected global::System.Web.UI.WebControls.Literal Literal1;
        protected global::System.Web.UI.HtmlControls.HtmlAnchor aAtomLink;
        protected global::System.Web.UI.WebControls.Literal Literal2;
        protected global::System.Web.UI.WebControls.HyperLink hlRss;
        protected global::System.Web.UI.WebControls.HyperLink hlAtom;
    }
}
