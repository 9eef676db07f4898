namespace LormeVexServer.Templates.RelatePlus.UserControls.ImageGalleryUserControls
{
    public partial class EditImage
    {
        protected LormeVexServer.Templates.RelatePlus.WebControls.PopUp puEditImage;

        protected LormeVexServer.Templates.RelatePlus.WebControls.TemplateBox tbEditImage;

        protected System.Web.UI.WebControls.Panel pnlEditImage;

        protected System.Web.UI.WebControls.Label lblImageTitle;

        protected System.Web.UI.WebControls.TextBox txtImageTitle;

        protected System.Web.UI.WebControls.RequiredFieldValidator valTitleRequired;

        protected System.Web.UI.WebControls.Label lblImageDescription;

        protected System.Web.UI.WebControls.TextBox txtImageDescription;

        protected System.Web.UI.WebControls.Image imgCurrentImage;

        protected System.Web.UI.WebControls.Label lblImageTags;

        protected System.Web.UI.WebControls.TextBox txtImageTags;

        protected System.Web.UI.WebControls.Label lblCommaSeparated;

        protected System.Web.UI.WebControls.CustomValidator TagValidator;

        protected LormeVexServer.Templates.RelatePlus.WebControls.Button btnCancel;

        protected LormeVexServer.Templates.RelatePlus.WebControls.Button btnSave;
    }
}
