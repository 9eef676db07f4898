namespace LormeVexServer.Templates.RelatePlus.Pages
{
    public partial class MyImageGallery
    {
        protected global::System.Web.UI.WebControls.HyperLink hlBack;
        protected global::System.Web.UI.UpdatePanel upMyImageGallery;
        protected global::System.Web.UI.WebControls.Image imgGalleryPresentation;
        protected global::LormeVexServer.Web.WebControls.Property lormevexMainBody;
        protected global::System.Web.UI.WebControls.PlaceHolder phCreateGallery;
        protected global::LormeVexServer.Templates.RelatePlus.WebControls.Button btnNewImageGallery;
        protected global::LormeVexServer.Templates.RelatePlus.WebControls.TemplateBox tbImageGalleries;
        protected global::LormeVexServer.Templates.RelatePlus.UserControls.ImageGalleryUserControls.ImageGalleries ucImageGalleries;
        protected global::LormeVexServer.Templates.RelatePlus.UserControls.ImageGalleryUserControls.NewImageGallery ucNewImageGallery;
        protected global::LormeVexServer.Templates.RelatePlus.UserControls.Tags ucImageGalleryTags;
        protected global::LormeVexServer.Templates.RelatePlus.UserControls.MyQuickLinks ucMyQuickLinks;
        protected global::LormeVexServer.Templates.RelatePlus.UserControls.MyCard ucMyCard;
    }
}
