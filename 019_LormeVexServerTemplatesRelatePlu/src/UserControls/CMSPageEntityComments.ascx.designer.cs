namespace LormeVexServer.Templates.RelatePlus.UserControls
{
    public partial class CMSPageEntityComments
    {
        protected global::LormeVexServer.Templates.RelatePlus.WebControls.Button btnPostComment;
        protected global::LormeVexServer.Templates.RelatePlus.WebControls.TemplateBox tbPageDataCommentsBox;
        protected global::System.Web.UI.WebControls.ListView lvEntries;
        protected global::LormeVexServer.Templates.RelatePlus.WebControls.Pager pgrEntries;
        protected Confirm ucConfirm;
        protected global::LormeVexServer.Templates.RelatePlus.WebControls.PopUp puComment;
        protected global::LormeVexServer.Templates.RelatePlus.WebControls.TemplateBox tbNewComment;
        protected global::System.Web.UI.WebControls.Label lblCommentTitle;
        protected global::System.Web.UI.WebControls.TextBox txtCommentTitle;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator valCommentTitle;
        protected global::System.Web.UI.WebControls.Label lblCommentContent;
        protected global::System.Web.UI.WebControls.TextBox txtCommentContent;
        protected global::LormeVexServer.Templates.RelatePlus.WebControls.Button btnCancelComment;
        protected global::LormeVexServer.Templates.RelatePlus.WebControls.Button btnSendComment;
        protected Confirm postConfirmed;
    }
}
