/*
 * Shows one image gallery of the displayed user, picked by the imageGalleryId query value,
 * together with that user's gallery list, a tag cloud, a profile card and a back link. On the
 * first load it checks that the gallery is the one on the user's MyPage and that the viewer may
 * see it, and redirects otherwise; with no query value, only the intro image is bound. The gallery
 * ID kept in view state lets BindImageGallery find the gallery again on postbacks, when the list
 * control reports a change. The create button shows the new-gallery control, and that control's
 * save event redirects to the new gallery.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

using LormeVexServer.Common;
using LormeVexServer.Community.ImageGallery;
using LormeVexServer.Core;
using LormeVexServer.Data.Dynamic;
using LormeVexServer.Templates.RelatePlus.Pages.Base;
using LormeVexServer.Templates.RelatePlus.UserControls;
using LormeVexServer.Templates.RelatePlus.UserControls.ImageGalleryUserControls;
using LormeVexServer.Templates.RelatePlus.Utils;
using LormeVexServer.Common.Tags;
using LormeVexServer.Community.MyPage;
using LormeVexServer.Web;

namespace LormeVexServer.Templates.RelatePlus.Pages
{
    public partial class MyImageGallery : Base.PageBase
    {
        private ImageGallery _currentGallery;
        /// <summary>
        /// Caches the gallery in a field for this request and stores only its ID in view state.
        /// After a postback the field starts out null, so the first get reloads the gallery by that
        /// ID. Setting null clears the stored ID, so later gets return null.
        /// </summary>
        public ImageGallery CurrentGallery
        {
            get
            {
                if (_currentGallery == null && ViewState["currentGalleryId"] != null)
                {
                    _currentGallery = ImageGalleryHandler.Instance.GetImageGallery(Convert.ToInt32(ViewState["currentGalleryId"]));
                }

                return _currentGallery;
            }
            set
            {
                _currentGallery = value;
                ViewState["currentGalleryId"] = value != null ? value.ID : (int?)null;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            if (!IsPostBack)
            {
                //Set the intro image
                var imageUrl = CurrentPage.GetPropertyValue<Url>("IntroImageUrl");
                var imageAlt = CurrentPage["IntroImageAlt"] as string;
                if (imageUrl != null && !String.IsNullOrEmpty(imageAlt))
                {
                    imgGalleryPresentation.ImageUrl = imageUrl.ToString();
                    imgGalleryPresentation.AlternateText = imageAlt;
                    imgGalleryPresentation.DataBind();
                }
                else
                {
                    imgGalleryPresentation.Visible = false;
                }


                //Get the current gallery to display
                if (!String.IsNullOrEmpty(Request.QueryString["imageGalleryId"]))
                {
                    //Get gallery
                    int gId;
                    // If the value does not parse, gId stays 0 and a gallery with ID 0 is looked
                    // up.
                    Int32.TryParse(Request.QueryString["imageGalleryId"], out gId);
                    CurrentGallery = ImageGalleryHandler.Instance.GetImageGallery(gId);

                    var myPage = MyPageHandler.Instance.GetMyPage(DisplayUser);

                    // A missing gallery, MyPage or MyPage gallery leads to the general error
                    // redirect; the ownership check runs only once all three exist.
                    if (CurrentGallery != null && myPage != null && myPage.ImageGallery != null)
                    {
                        //Security check
                        if (CurrentGallery.ID == myPage.ImageGallery.ID)
                        {
                            if (CurrentGallery.Status == Common.EntityStatus.Deleted)
                            {
                                //show error page
                                AccessViolationRedirect();
                            }

                            // Galleries that are not published pass only for an admin or the
                            // gallery's author.
                            if (CurrentGallery.Status != Common.EntityStatus.Published && !IsCurrentUserAdminOrOwner(CurrentGallery.Author))
                            {
                                AccessViolationRedirect();
                            } 

                            //Show/hide tools
                            phCreateGallery.Visible = IsLoggedInUser(DisplayUser);

                            //Set the tags
                            var tagCloud = Common.Tags.TagHandler.Instance.GetTagCloud(typeof(ImageGallery), null, DisplayUser, null, ucImageGalleryTags.Limit, EntityStatus.Published);
                            ucImageGalleryTags.TagCloud = tagCloud;
                            ucImageGalleryTags.DataBind();

                            tbImageGalleries.Title = String.Format("{0}{1}", DisplayUser.GetPresentationName(), Translate("/imagegallery/usersimagegalleries"));

                            ucMyCard.DisplayUser = DisplayUser;
                            ucMyCard.DataBind();

                            //Bind list of galleries
                            BindImageGallery();
                            phCreateGallery.DataBind();

                            //Back link
                            var galleriesPage = ImageGalleriesPage;
                            var uri = new UrlBuilder(galleriesPage.LinkURL);
                            // When friendly URLs are enabled, the back link is converted to its
                            // external form with UTF-8 before it is used.
                            if (UrlRewriteProvider.IsFurlEnabled)
                            {
                                Global.UrlRewriteProvider.ConvertToExternal(uri, galleriesPage.PageLink, System.Text.Encoding.UTF8);
                            }
                            hlBack.NavigateUrl = uri.Uri.ToString();

                            CustomTitle = String.Format("{0}'s {1}", DisplayUser.Alias.FormatContentTextNoHtml(), Translate("/pagetitles/imagegalleries"));
                            ucMyQuickLinks.DataBind();
                        }
                        else
                        {
                            AccessViolationRedirect();
                        }
                    }
                    else
                    {
                        GeneralErrorRedirect();
                    }
                }
            }
        }

        protected void btnNewImageGallery_Command(object sender, CommandEventArgs e)
        {
            ucNewImageGallery.DisplayUser = DisplayUser;
            ucNewImageGallery.Visible = true;
            ucNewImageGallery.DataBind();
        }

        protected void ucNewImageGallery_ImageGallerySaved(object sender, CommandEventArgs e)
        {
            //Go to the new gallery
            var gallery = (ImageGallery)e.CommandArgument;
            // The saved gallery arrives as the command argument and supplies the redirect target.
            Response.Redirect(gallery.GetImageGalleryUri().ToString());
        }

        protected void ucImageGalleries_ItemsChanged(object sender, ItemsChangedEventArgs e)
        {
            BindImageGallery();
        }

        private void BindImageGallery()
        {
            if (CurrentGallery != null)
            {
                var myPage = MyPageHandler.Instance.GetMyPage(DisplayUser);

                var galleries = myPage.GetImageGalleries();

                // Admins and moderators see every gallery; everyone else sees only the galleries
                // CanView allows.
                if (!IsAdminOrModerator)
                {
                    galleries = FilterImageGalleries(galleries);
                }

                ucImageGalleries.Galleries = galleries;
                // The page size equals the gallery count, so the whole list fits on one page; for
                // example, 4 visible galleries give a page size of 4 and a total of 4.
                ucImageGalleries.PageSize = ucImageGalleries.Galleries.Count;
                ucImageGalleries.TotalCount = ucImageGalleries.PageSize;
                ucImageGalleries.DisplayUser = DisplayUser;
                ucImageGalleries.ListingBoxFilter = ListingType.Alphabetical;
                ucImageGalleries.DataBind();
            }         
        }

        /// <summary>
        /// Determines whether the currently logged in user is the gallery owner,
        /// or if the gallery is published.
        /// </summary>
        private bool CanView(ImageGallery ig)
        {
            // The author can view a gallery in any status; anyone else can view it only when it is
            // published.
            if (IsLoggedInUser(ig.Author))
                return true;

            return ig.Status == EntityStatus.Published;
        }

        private ImageGalleryCollection FilterImageGalleries(ImageGalleryCollection galleries)
        {
            var filteredList = new ImageGalleryCollection();
            foreach (var gallery in galleries)
            {
                if (CanView(gallery))
                {
                    filteredList.Add(gallery);
                }
            }

            return filteredList;
        }

    }
}
