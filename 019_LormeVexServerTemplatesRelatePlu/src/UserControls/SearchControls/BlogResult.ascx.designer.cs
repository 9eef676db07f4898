namespace LormeVexServer.Templates.RelatePlus.UserControls.SearchControls
{
    public partial class BlogResult
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl lblResultTitle;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl lblResultHitCount;
        protected global::System.Web.UI.WebControls.ListView lvSearchResult;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl searchPager;
    }
}
