/*
 * Edits the title, description and tags of one gallery image in a pop-up form. Only the image id
 * is kept in ViewState, and the image is reloaded from the gallery handler on the first
 * CurrentImage read of each request. DataBind fills the form from the image and shows the tag
 * fields only when the user holds the Tag right. Save writes a writable clone back through the
 * handler, hides the control and raises ImageSaved; Cancel only hides it.
 */
using System;
using LormeVexServer.Common.Security;
using LormeVexServer.Common.Tags;
using LormeVexServer.Core;
using LormeVexServer.Community.ImageGallery;
using LormeVexServer.Templates.RelatePlus.UserControls.Base;
using LormeVexServer.Templates.RelatePlus.WebControls;
using System.Web.UI.WebControls;
using Image = LormeVexServer.Community.ImageGallery.Image;

namespace LormeVexServer.Templates.RelatePlus.UserControls.ImageGalleryUserControls
{
    public partial class EditImage : UserControlBase
    {
        #region Private Methods

        private Image _currentImage;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the image that is possible to edit in the usercontrol
        /// </summary>
        /// <value>The current image.</value>
        public Image CurrentImage
        {
            get
            {
                // ViewState holds only the id, so after a postback the first read fetches the
                // image again; setting null stores a null id, and the getter then returns null.
                if (_currentImage == null && ViewState["currentImageId"] != null)
                    _currentImage = ImageGalleryHandler.Instance.GetImage(Convert.ToInt32(ViewState["currentImageId"]));
                return (_currentImage);
            }
            set
            {
                _currentImage = value;
                ViewState["currentImageId"] = (value != null ? value.ID : (int?)null);
            }
        }



        #endregion

        #region Public Methods
        public override void DataBind()
        {
            valTitleRequired.ErrorMessage = GetErrorMessage("/imagegallery/titlerequired");

            if (CurrentImage != null)
            {
                txtImageTitle.Text = CurrentImage.Header;
                txtImageDescription.Text = CurrentImage.Body;
                txtImageTags.Text = CurrentImage.Tags.GetTextBoxString();
                // The large thumbnail is used as the preview next to the form fields.
                imgCurrentImage.ImageUrl = CurrentImage.GetThumbnailUri(Utils.ImageSize.Large).ToString();
                imgCurrentImage.AlternateText = CurrentImage.Header;
            }

            FrameworkEntityAccessRights requiredRights = new FrameworkEntityAccessRights();
            requiredRights.Tag = true;
            // The tag label, box and hint are shown only when the user has the Tag right on this
            // image.
            bool TagAccess = CurrentUser.CheckAccess(CurrentImage, requiredRights);

            lblImageTags.Visible = TagAccess;
            txtImageTags.Visible = TagAccess;
            lblCommaSeparated.Visible = TagAccess;

            valTitleRequired.DataBind();
            // Focus moves to the title box each time the form is bound.
            this.Page.SetFocus(txtImageTitle);
        }
        #endregion

        #region Protected Methods
        protected void btnSave_Click(object sender, EventArgs e)
        {

            // Tags are parsed from the text box with TagValidator passed in, before Page.IsValid
            // is read.
            TagCollection tags = txtImageTags.GetTags(TagValidator);
            if (Page.IsValid)
            {
                //update the image
                Image image = CurrentImage.CreateWritableClone() as Image;
                // Changes go to the clone, not to CurrentImage, and the clone is what UpdateImage
                // receives; the description is trimmed but the title is not.
                image.Header = txtImageTitle.Text;
                image.Body = txtImageDescription.Text.Trim();
                // The parsed tags are handed to SelectiveAdd together with the current user.
                image.EntityTags.SelectiveAdd(tags, CurrentUser);


                ImageGalleryHandler.Instance.UpdateImage(image);
                // The form is hidden before ImageSaved is raised, and the Save button's sender and
                // arguments are passed through unchanged.
                Visible = false;

                OnImageSaved(sender, e);

            }



        }

        protected void btnCancel_Click(object sender, EventArgs e)
        {
            Visible = false;
        }
        #endregion

        #region Protected Events
        protected void OnImageSaved(object sender, EventArgs e)
        {
            if (ImageSaved != null)
                ImageSaved(sender, e);
        }
        #endregion

        #region Public Events
        public event EventHandler ImageSaved;
        #endregion
    }
}
