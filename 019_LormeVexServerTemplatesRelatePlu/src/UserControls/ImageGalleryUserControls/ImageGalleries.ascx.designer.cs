namespace LormeVexServer.Templates.RelatePlus.UserControls.ImageGalleryUserControls
{
    public partial class ImageGalleries
    {
        protected System.Web.UI.WebControls.ListView lvImageGalleries;

        protected LormeVexServer.Templates.RelatePlus.WebControls.Pager pgrImageGalleries;

        protected Confirm ucConfirm;
    }
}
