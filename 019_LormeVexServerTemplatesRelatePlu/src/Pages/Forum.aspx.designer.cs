namespace LormeVexServer.Templates.RelatePlus.Pages
{
    public partial class Forum
    {
        protected global::System.Web.UI.UpdatePanel upForum;
        protected global::System.Web.UI.WebControls.Image imgForumStartPage;
        protected global::LormeVexServer.Web.WebControls.Property lormevexMainBody;
        protected global::LormeVexServer.Templates.RelatePlus.UserControls.ForumUserControls.Rooms ucRooms;
        protected global::LormeVexServer.Templates.RelatePlus.UserControls.Tags ucForumTags;
        protected global::LormeVexServer.Templates.RelatePlus.UserControls.MyQuickLinks ucMyQuickLinks;
    }
}
