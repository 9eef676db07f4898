/*
 * Shows one gallery image. On first load it reads the image ID and an index from the query string,
 * and checks removed and non-active images against admin or owner rights. It then binds the
 * viewer, the owner's tag cloud, gallery list and card, a back link and RSS and Atom feed links.
 * Images whose author is not a UserAuthor, and unknown IDs, go to the general error page. The
 * image ID is kept in view state so CurrentImage can reload the image on postbacks, where this
 * page binds nothing itself.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using LormeVexServer.Common.Security;
using LormeVexServer.Community.ImageGallery;
using LormeVexServer.Data.Entity;
using LormeVexServer.Templates.RelatePlus;
using LormeVexServer.Templates.RelatePlus.CommunityModules;
using LormeVexServer.Templates.RelatePlus.MasterPages;
using LormeVexServer.Templates.RelatePlus.Pages.Base;
using LormeVexServer.ServiceLocation;
using LormeVexServer.Templates.RelatePlus.UserControls.ImageGalleryUserControls;
using LormeVexServer.Common.Tags;
using LormeVexServer.Common;
using LormeVexServer.Templates.RelatePlus.UserControls;
using Image = LormeVexServer.Community.ImageGallery.Image;

namespace LormeVexServer.Templates.RelatePlus.Pages
{
    public class ViewImage : Base.PageBase
    {
        /// <summary>
        /// Per-request cache behind CurrentImage; view state holds only the image ID.
        /// </summary>
        private Image _currentImage;

        protected HyperLink hlBack;
        protected UpdatePanel upImage;
        protected UserControls.ImageGalleryUserControls.ViewImage ucViewImage;
        protected UserControls.Tags ucImageTags;
        protected UserControls.MyQuickLinks ucMyQuickLinks;
        protected UserControls.MyCard ucMyCard;
        protected UserControls.ImageGalleryUserControls.ImageGalleryList ucGalleryList;

        public Image CurrentImage
        {
            get
            {
                // On a postback the field starts null, so the first read fetches the image again
                // by the stored ID; later reads in the same request reuse the field.
                if (_currentImage == null && ViewState["currentImageId"] != null)
                {
                    _currentImage = ImageGalleryHandler.Instance.GetImage(Convert.ToInt32(ViewState["currentImageId"]));
                }
                return _currentImage;
            }
            set
            {
                _currentImage = value;
                // Setting null stores null, so later reads return null instead of reloading an
                // earlier image.
                ViewState["currentImageId"] = value != null ? value.ID : (object)null;
            }
        }

        public int CurrentIndex
        {
            get
            {
                int index;
                // For example ?index=3 gives 3, while a missing or non-numeric value such as
                // ?index=abc gives 0.
                if (int.TryParse(Request.QueryString["index"], out index))
                {
                    return index;
                }
                return 0;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            if (!IsPostBack)
            {
                int id;
                int.TryParse(Request.QueryString["imageId"], out id);

                CurrentImage = ImageGalleryHandler.Instance.GetImage(id);

                // An image whose author is not a UserAuthor is handled like a missing image and
                // sent to the general error page.
                if (CurrentImage != null && CurrentImage.Author is UserAuthor)
                {
                    //Blocked picture
                    if (CurrentImage.Status == EntityStatus.Removed)
                    {
                        AccessViolationRedirect();
                    }

                    if (CurrentImage.Status != EntityStatus.Active)
                    {
                        //Check Admin or Owner
                        if (!IsCurrentUserAdminOrOwner(CurrentImage.Author))
                        {
                            AccessViolationRedirect();
                        }
                    }

                    // The image owner, not the viewer, scopes the tag cloud, gallery list and card
                    // bound below.
                    IUser imageUser = CurrentImage.Author.GetUser();

                    ucViewImage.CurrentImage = CurrentImage;
                    ucViewImage.CurrentIndex = CurrentIndex;
                    ucViewImage.DataBind();
                    ucImageTags.TagCloud = TagHandler.Instance.GetTagCloud(typeof(Image), null, imageUser, null, ucImageTags.Limit , EntityStatus.Active);
                    ucImageTags.DataBind();
                    ucGalleryList.DisplayUser = imageUser;
                    ucGalleryList.DataBind();
                    ucMyCard.DisplayUser = imageUser;
                    ucMyCard.DataBind();
                    hlBack.NavigateUrl = CurrentImage.ImageGallery.GetImageGalleryUri().ToString();
                    AddFeedLinks();

                }
                else
                {
                    GeneralErrorRedirect();
                }

                ucMyQuickLinks.DataBind();
            }
        }

        /// <summary>
        /// Reads CurrentImage.ImageGallery, so it is only called once the image has been loaded and
        /// checked in OnLoad.
        /// </summary>
        private void AddFeedLinks()
        {
            var commonConfig = LormeVexServer.Common.Configuration.LormeVexServerCommonSection.Instance;
            var uriProvider = LormeVexServer.Common.Uri.UriProviderHandler.Instance.GetUriProvider(commonConfig.SyndicationElement.FeedUriProvider);
            var entityTypeProvider = ServiceLocator.Current.GetInstance<IEntityTypeResolver>();

            int imageGalleryTypeId = entityTypeProvider.GetTypeID(typeof(LormeVexServer.Community.ImageGallery.ImageGallery), false);
            int imageTypeId = entityTypeProvider.GetTypeID(typeof(Image), false);

            // The two feed descriptions differ only in format; both target the image's gallery and
            // ask for Image entries.
            var rssUriInfoContainer = new FeedUriInfoContainer(imageGalleryTypeId, CurrentImage.ImageGallery.ID, imageTypeId, "rss");
            var atomUriInfoContainer = new FeedUriInfoContainer(imageGalleryTypeId, CurrentImage.ImageGallery.ID, imageTypeId, "atom");

            // Both links share this title and are added through the master page, which must be the
            // RelatePlus master or the casts below throw InvalidCastException.
            string title = "Images in image gallery '" + CurrentImage.ImageGallery.Header + "'";

            ((MasterPages.RelatePlus)Master).AddFeedLink(uriProvider.GetUri(rssUriInfoContainer), title, "rss");
            ((MasterPages.RelatePlus)Master).AddFeedLink(uriProvider.GetUri(atomUriInfoContainer), title, "atom");
        }
    }
}
