/*
 * Lists image galleries with paging and a confirmed delete. Galleries is bound as given, and
 * paging state lives in the pager, which PageSize, TotalCount and PageNumber forward to. A page
 * change raises ItemsChanged with the new index and the current listing filter. Deleting takes two
 * steps: the delete command checks the Remove right and opens the confirm control with the gallery
 * id. On confirmation the gallery is fetched and the right checked again, then the gallery is
 * removed and ItemsChanged is raised for the current page.
 */
using System;
using LormeVexServer.Common.Security;
using LormeVexServer.Community.ImageGallery;
using LormeVexServer.Community.ImageGallery.Security;
using LormeVexServer.Templates.RelatePlus.UserControls.Base;
using ScriptManager = System.Web.UI.ScriptManager;

using LormeVexServer.Templates.RelatePlus.WebControls;
using LormeVexServer.Templates.RelatePlus.Utils;
using LormeVexServer.Community.Configuration;

namespace LormeVexServer.Templates.RelatePlus.UserControls.ImageGalleryUserControls
{
    public partial class ImageGalleries : ListingBoxControlBase
    {
        #region Public Properties
        public ImageGalleryCollection Galleries { get; set; }

        public int PageSize
        {
            get { return pgrImageGalleries.PageSize; }
            set { pgrImageGalleries.PageSize = value; }
        }

        public override int TotalCount
        {
            get { return pgrImageGalleries.ItemCount; }
            set { pgrImageGalleries.ItemCount = value; }
        }

        public int PageNumber
        {
            get { return pgrImageGalleries.CurrentPage; }
            set { pgrImageGalleries.CurrentPage = value; }
        }
        #endregion

        #region Public Methods
        public override void DataBind()
        {
            // This control does not slice, sort or filter Galleries; it binds whatever collection
            // it was given.
            lvImageGalleries.DataSource = Galleries;
            lvImageGalleries.DataBind();
        }
        #endregion

        #region Protected Methods
        protected void pgrImageGalleries_CurrentPageChanged(object sender, PagerEventArgs e)
        {
            // The pager is passed as sender here, while the delete path passes this control.
            OnItemsChanged(sender, new ItemsChangedEventArgs(e.NewPageIndex, ListingBoxFilter));
        }

        protected void ucConfirm_Confirmed(object sender, ConfirmEventArgs e)
        {
            // The gallery and the Remove right are checked again at confirmation, because the id
            // comes back from the confirm control; a gallery that no longer exists yields null,
            // and nothing happens.
            var gallery = ImageGalleryHandler.Instance.GetImageGallery(e.EntityId);

            ImageGalleryAccessRights requiredRights = new ImageGalleryAccessRights();
            requiredRights.Remove = true;
            if (gallery != null && CurrentUser.CheckAccess(gallery, requiredRights))
            {
                ImageGalleryHandler.Instance.RemoveImageGallery(gallery);
                // ItemsChanged carries the current page index, so the host reloads the same page
                // after the removal.
                OnItemsChanged(this, new ItemsChangedEventArgs(pgrImageGalleries.CurrentPage, ListingBoxFilter));
            }
        }

        protected void lbDelete_Command(object sender, System.Web.UI.WebControls.CommandEventArgs e)
        {
            // CommandArgument holds the gallery id as text; Convert.ToInt32 throws if it is not
            // numeric.
            var gallery = ImageGalleryHandler.Instance.GetImageGallery(Convert.ToInt32(e.CommandArgument.ToString()));

            ImageGalleryAccessRights requiredRights = new ImageGalleryAccessRights();
            requiredRights.Remove = true;
            if (gallery != null && CurrentUser.CheckAccess(gallery, requiredRights))
            {
                // Nothing is removed here: the id is handed to the confirm control, which is then
                // shown and bound, and removal waits for ucConfirm_Confirmed.
                ucConfirm.EntityId = gallery.ID;
                ucConfirm.Visible = true;
                ucConfirm.DataBind();
            }
        }
        #endregion

        #region Protected Methods

        protected string GetLastUpdateDate(LormeVexServer.Community.ImageGallery.ImageGallery gallery)
        {
            // Modified is shown as time elapsed, while Created (below) is shown as a short date.
            return gallery.Modified.FormatTimeSince();
        }

        protected string GetImageUrl(LormeVexServer.Community.ImageGallery.ImageGallery imageGallery)
        {
            return imageGallery.GetPresentationImageUri().ToString();
        }

        protected string GetImageGalleryUrl(LormeVexServer.Community.ImageGallery.ImageGallery imageGallery)
        {
            return imageGallery.GetImageGalleryUri().ToString();
        }

        protected string GetImageGalleryCreateDate(LormeVexServer.Community.ImageGallery.ImageGallery imageGallery)
        {
            return imageGallery.Created.FormatShortDate();
        }

        protected string GetImageGalleryTitle(LormeVexServer.Community.ImageGallery.ImageGallery imageGallery)
        {
            // Titles are cut to 12 characters before HTML is removed.
            return imageGallery.Header.Crop(12).FormatContentTextNoHtml();
        }

        protected string GetCssClass(LormeVexServer.Community.ImageGallery.ImageGallery imageGallery)
        {
            // Any status other than Approved gets the "pending" class, not only a pending status.
            return imageGallery.Status == LormeVexServer.Common.EntityStatus.Approved ? "approved" : "pending";
        }



        #endregion

        #region Protected Events

        /// <summary>
        /// The event is raised only when a handler is attached, so without subscribers paging and
        /// deletes trigger no reload.
        /// </summary>
        protected void OnItemsChanged(Object sender, ItemsChangedEventArgs e)
        {
            if (ItemsChanged != null)
                ItemsChanged(sender, e);
        }

        #endregion

        #region Public Events
        public event EventHandler<ItemsChangedEventArgs> ItemsChanged;
        #endregion
    }
}
