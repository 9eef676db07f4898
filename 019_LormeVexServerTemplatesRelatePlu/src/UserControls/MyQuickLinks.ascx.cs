/*
 * Fills three links for the logged-in user when DataBind runs: the user's own page, the friends
 * page and the user's image gallery. The friends and gallery links carry the user's ID in their
 * query strings. A link whose target page type cannot be found is hidden rather than left pointing
 * nowhere. The gallery link is also hidden when the user's MyPage has no gallery.
 */
using System;
using System.Web.UI.WebControls;
using LormeVexServer.Templates.RelatePlus.UserControls.Base;
using LormeVexServer.Templates.RelatePlus.Utils;

namespace LormeVexServer.Templates.RelatePlus.UserControls
{
    /// <summary>
    /// Links of the current user: the user's page, friends and image galleries.
    /// </summary>
    public partial class MyQuickLinks : UserControlBase
    {
        protected HyperLink hlMyPage;
        protected HyperLink hlMyFriends;
        protected HyperLink hlMyImageGallery;

        public override void DataBind()
        {
            // For anonymous visitors the whole control hides and returns at once, because every
            // later line reads CurrentUser.
            Visible = CurrentUser != null;
            if (!Visible)
                return;
            hlMyPage.NavigateUrl = CurrentUser.GetMyPageUri().ToString();
            Core.PageData friends = Pages.Base.PageBase.GetPageOfType("MyFriends");
            hlMyFriends.Visible = friends != null;
            if (friends != null)
                hlMyFriends.NavigateUrl = UriSupport.AddQueryString(friends.LinkURL, "userId", CurrentUser.ID.ToString());
            Community.MyPage.MyPage myPage = Community.MyPage.MyPageHandler.Instance.GetMyPage(CurrentUser);
            Core.PageData galleries = Pages.Base.PageBase.GetPageOfType("MyImageGallery");
            // The gallery link needs both the gallery page type and a gallery on the user's
            // MyPage; its address gets userId and then imageGalleryId appended.
            hlMyImageGallery.Visible = galleries != null && myPage.ImageGallery != null;
            if (hlMyImageGallery.Visible)
                hlMyImageGallery.NavigateUrl = UriSupport.AddQueryString(UriSupport.AddQueryString(galleries.LinkURL, "userId", CurrentUser.ID.ToString()), "imageGalleryId", myPage.ImageGallery.ID.ToString());
        }
    }
}
