/*
 * Adds a gallery under the displayed user's MyPage gallery, but only when the current user is that
 * user, and passes the new gallery to listeners of ImageGallerySaved.
 */
using System;
using System.Web.UI.WebControls;
using LormeVexServer.Community.ImageGallery;
using LormeVexServer.Community.MyPage;
using LormeVexServer.Templates.RelatePlus.UserControls.Base;

namespace LormeVexServer.Templates.RelatePlus.UserControls.ImageGalleryUserControls
{
    /// <summary>
    /// Creates a gallery of the displayed user (below the user's MyPage gallery) and raises
    /// ImageGallerySaved with the gallery as the command argument.
    /// </summary>
    public partial class NewImageGallery : UserControlBase
    {
        protected TextBox txtGalleryName;
        protected RequiredFieldValidator valGalleryName;
        protected System.Web.UI.WebControls.Button btnSaveGallery;

        public event CommandEventHandler ImageGallerySaved;

        protected void btnSaveGallery_Click(object sender, EventArgs e)
        {
            // Returns silently, raising nothing, when validation fails, no one is logged in, or
            // the gallery would go on another member's page.
            if (!Page.IsValid || CurrentUser == null || DisplayUser == null || CurrentUser.ID != DisplayUser.ID)
                return;
            MyPage myPage = MyPageHandler.Instance.GetMyPage(DisplayUser);
            // The trimmed name becomes the new gallery, which is added as a child of the MyPage's
            // own gallery.
            ImageGallery gallery = ImageGalleryHandler.Instance.AddImageGallery(new ImageGallery(txtGalleryName.Text.Trim()), DisplayUser, myPage.ImageGallery);
            // The gallery returned by the handler rides in CommandArgument, so listeners need not
            // load it again.
            if (ImageGallerySaved != null)
                ImageGallerySaved(this, new CommandEventArgs("ImageGallerySaved", gallery));
        }
    }
}
