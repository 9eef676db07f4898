/*
 * Binds the displayed user's image galleries, taken from the user's MyPage, to a repeater.
 */
using System;
using System.Web.UI.WebControls;
using LormeVexServer.Community.MyPage;
using LormeVexServer.Templates.RelatePlus.UserControls.Base;
using LormeVexServer.Templates.RelatePlus.Utils;

namespace LormeVexServer.Templates.RelatePlus.UserControls.ImageGalleryUserControls
{
    /// <summary>
    /// The galleries of the displayed user, as links.
    /// </summary>
    public partial class ImageGalleryList : UserControlBase
    {
        protected Repeater rptGalleries;

        public override void DataBind()
        {
            // With no displayed user the data source is null, and the repeater binds no items.
            rptGalleries.DataSource = DisplayUser == null ? null : MyPageHandler.Instance.GetMyPage(DisplayUser).GetImageGalleries();
            rptGalleries.DataBind();
        }
    }
}
