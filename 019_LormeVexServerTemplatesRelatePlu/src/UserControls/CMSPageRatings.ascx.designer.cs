namespace LormeVexServer.Templates.RelatePlus.UserControls
{
    public partial class CMSPageEntityRatings
    {
        protected System.Web.UI.WebControls.PlaceHolder phYourRate;

        protected AjaxControlToolkit.Rating pageRating;
    }
}
