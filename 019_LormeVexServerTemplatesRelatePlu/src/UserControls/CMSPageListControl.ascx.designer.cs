namespace LormeVexServer.Templates.RelatePlus.UserControls
{
    public partial class CMSPageListControl
    {
        protected LormeVexServer.Templates.RelatePlus.WebControls.TemplateBox tbNewsList;

        protected System.Web.UI.WebControls.ListView lormevexCMSPageList;

        protected LormeVexServer.Templates.RelatePlus.WebControls.Pager pgrEntries;
    }
}
