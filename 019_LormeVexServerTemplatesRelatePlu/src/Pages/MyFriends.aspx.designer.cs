namespace LormeVexServer.Templates.RelatePlus.Pages
{
    public partial class MyFriends
    {
        protected global::System.Web.UI.WebControls.Image imgMembersStartPage;
        protected global::LormeVexServer.Web.WebControls.Property propMainBody;
        protected global::System.Web.UI.UpdatePanel upMyFriends;
        protected global::LormeVexServer.Templates.RelatePlus.WebControls.TemplateBox tbMyFriends;
        protected global::System.Web.UI.WebControls.LinkButton lbMostRecentFriends;
        protected global::System.Web.UI.WebControls.LinkButton lbAllFriends;
        protected global::System.Web.UI.WebControls.LinkButton lbOnlineFriends;
        protected global::LormeVexServer.Templates.RelatePlus.UserControls.MemberUserControls.Members ucMembers;
        protected global::LormeVexServer.Templates.RelatePlus.UserControls.Tags ucMembersTagCloud;
        protected global::LormeVexServer.Templates.RelatePlus.UserControls.MyQuickLinks ucMyQuickLinks;
        protected global::LormeVexServer.Templates.RelatePlus.UserControls.MyCard ucMyCard;
    }
}
