/*
 * Shows one image, kept across post-backs by its id and its position, and read again from the
 * gallery handler on each get of CurrentImage. DataBind fills the title, large picture,
 * description, tags and 1-based position. It shows the edit button only to administrators,
 * moderators and the image's author. The editor's ImageSaved rebinds this view, so saved changes
 * appear at once.
 */
using System;
using System.Web.UI.WebControls;
using LormeVexServer.Community.ImageGallery;
using LormeVexServer.Templates.RelatePlus.UserControls.Base;
using LormeVexServer.Templates.RelatePlus.Utils;
using Image = LormeVexServer.Community.ImageGallery.Image;

namespace LormeVexServer.Templates.RelatePlus.UserControls.ImageGalleryUserControls
{
    /// <summary>
    /// An image in its large size with its title, description and tags; its owner (or an
    /// administrator) may open the editor.
    /// </summary>
    public partial class ViewImage : UserControlBase
    {
        protected Literal litTitle;
        protected System.Web.UI.WebControls.Image imgLarge;
        protected Literal litDescription;
        protected Literal litTags;
        protected Literal litIndex;
        protected System.Web.UI.WebControls.Button btnEditImage;
        protected EditImage ucEditImage;

        public Image CurrentImage
        {
            // Only the id is kept in view state, so every get fetches the image again; the methods
            // below read it once into a local.
            get { return ViewState["imageId"] == null ? null : ImageGalleryHandler.Instance.GetImage((int)ViewState["imageId"]); }
            set { ViewState["imageId"] = value == null ? (object)null : value.ID; }
        }

        public int CurrentIndex
        {
            get { return ViewState["index"] == null ? 0 : (int)ViewState["index"]; }
            set { ViewState["index"] = value; }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Subscribed on every load, since event handlers do not survive a post-back.
            ucEditImage.ImageSaved += delegate { DataBind(); };
        }

        public override void DataBind()
        {
            Image image = CurrentImage;
            if (image == null)
                return;
            litTitle.Text = image.Header.FormatOrEncodeContentText();
            imgLarge.ImageUrl = image.GetThumbnailUri(ImageSize.Large).ToString();
            imgLarge.AlternateText = image.Header;
            litDescription.Text = image.Body.FormatOrEncodeContentText();
            litTags.Text = image.Tags.GetTextBoxString().FormatOrEncodeContentText();
            // CurrentIndex counts from zero, so the first image shows as 1.
            litIndex.Text = (CurrentIndex + 1).ToString();
            btnEditImage.Visible = IsCurrentUserAdminOrOwner(image.Author);
        }

        protected void btnEditImage_Click(object sender, EventArgs e)
        {
            Image image = CurrentImage;
            // The rights check is repeated on the click, because it must hold on the post-back as
            // well, not only when the button was rendered.
            if (image == null || !IsCurrentUserAdminOrOwner(image.Author))
                return;
            ucEditImage.CurrentImage = image;
            ucEditImage.Visible = true;
            ucEditImage.DataBind();
        }
    }
}
