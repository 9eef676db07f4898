/*
 * Builds the forum start page on its first load: it shows the configured intro image, fills a tag
 * cloud from published forum topics, gives the rooms control the root forum with alphabetical
 * listing, and binds the quick links. All of this runs only when the request is not a postback, so
 * on postbacks nothing here is bound again.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using LormeVexServer.Common;
using LormeVexServer.Common.Tags;
using LormeVexServer.Templates.RelatePlus.Pages.Base;
using LormeVexServer.Templates.RelatePlus.UserControls.ForumUserControls;

using LormeVexServer.Community.Forum;
using LormeVexServer.Core;
using LormeVexServer.Data.Dynamic;
using LormeVexServer.Templates.RelatePlus.Utils;

namespace LormeVexServer.Templates.RelatePlus.Pages
{
    public partial class Forum : Base.PageBase
    {
        /// <summary>
        /// Root forum ID, read from the application settings once per page instance and passed to
        /// the rooms control as its current forum.
        /// </summary>
        private readonly int _rootForumId = Properties.Settings.Default.RootForumId;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            if (!IsPostBack)
            {
                //Set the intro image
                var imageUrl = CurrentPage.GetPropertyValue<Url>("IntroImageUrl");
                var imageAlt = CurrentPage["IntroImageAlt"] as string;
                // The intro image is shown only when the page has both a URL and non-empty alt
                // text; if either is missing, the image control is hidden instead of being
                // rendered half-filled.
                if (imageUrl != null && !String.IsNullOrEmpty(imageAlt))
                {
                    imgForumStartPage.ImageUrl = imageUrl.ToString();
                    imgForumStartPage.AlternateText = imageAlt;
                    imgForumStartPage.DataBind();
                }
                else
                {
                    imgForumStartPage.Visible = false;
                }

                //Set the tags
                ucForumTags.TagCloud = TagHandler.Instance.GetTagCloud(typeof(Community.Forum.Topic), null, null, DateTime.MinValue, ucForumTags.Limit, EntityStatus.Published);
                ucForumTags.DataBind();

                //Set the room usercontrol
                ucRooms.CurrentForum = ForumHandler.Instance.GetForum(_rootForumId);
                ucRooms.ListingBoxFilter = ListingType.Alphabetical;
                ucRooms.DataBind();
                
                //Set MyQuickLinks
                ucMyQuickLinks.DataBind();
            }
        }
    }
}
