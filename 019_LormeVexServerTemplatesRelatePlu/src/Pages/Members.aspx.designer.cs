namespace LormeVexServer.Templates.RelatePlus.Pages
{
    public partial class Members
    {
        protected global::System.Web.UI.WebControls.Image imgMembersStartPage;
        protected global::LormeVexServer.Web.WebControls.Property propMainBody;
        protected global::LormeVexServer.Templates.RelatePlus.WebControls.TemplateBox tbMembers;
        protected global::System.Web.UI.WebControls.LinkButton lbMostRecentMembers;
        protected global::System.Web.UI.WebControls.LinkButton lbAlphabeticalMembers;
        protected global::System.Web.UI.WebControls.LinkButton lbMostViewedMembers;
        protected global::LormeVexServer.Templates.RelatePlus.UserControls.MemberUserControls.Members ucMembers;
        protected global::LormeVexServer.Templates.RelatePlus.UserControls.Tags ucMembersTagCloud;
        protected global::LormeVexServer.Templates.RelatePlus.UserControls.MyQuickLinks ucMyQuickLinks;
    }
}
