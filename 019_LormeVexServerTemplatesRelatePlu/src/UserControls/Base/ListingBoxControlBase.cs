using System;
using LormeVexServer.Common;
using LormeVexServer.Templates.RelatePlus.Utils;

namespace LormeVexServer.Templates.RelatePlus.UserControls.Base
{
    /// <summary>
    /// Base of the listing boxes: a title, the list shown (kept across post-backs), the number of
    /// all items, and who may remove an item (administrators, moderators and the item's author).
    /// </summary>
    public class ListingBoxControlBase : UserControlBase
    {
        public virtual int TotalCount { get; set; }

        public ListingType ListingBoxFilter
        {
            get { return ViewState["listingBoxFilter"] == null ? ListingType.Alphabetical : (ListingType)ViewState["listingBoxFilter"]; }
            set { ViewState["listingBoxFilter"] = value; }
        }

        public string Title
        {
            get { return ViewState["title"] as string; }
            set { ViewState["title"] = value; }
        }

        public bool HasRemoveAccessRights(object entity)
        {
            if (entity == null)
                return false;
            if (IsAdminOrModerator)
                return true;
            System.Reflection.PropertyInfo author = entity.GetType().GetProperty("Author", typeof(IAuthor));
            return author != null && IsCurrentUserAdminOrOwner((IAuthor)author.GetValue(entity, null));
        }
    }
}
