/*
 * Renders the video page. On first load it reads a video ID from the query string and loads the
 * video. Removed videos, and videos that are not active, are checked against admin or owner
 * rights. It then records a visit and binds the player, back link and tag cloud. A video still in
 * processing gets an encoding panel instead of the player, and an unknown ID goes to the general
 * error page. The quick links control is bound on every request, postbacks included.
 */
using System;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using LormeVexServer.Community.MyPage;
using LormeVexServer.Community.VideoGallery;
using LormeVexServer.Data.Entity;
using LormeVexServer.ServiceLocation;
using LormeVexServer.Templates.RelatePlus.CommunityModules;
using LormeVexServer.Templates.RelatePlus.Pages.Base;
using LormeVexServer.Templates.RelatePlus.UserControls;
using LormeVexServer.Templates.RelatePlus.Utils;
using LormeVexServer.Common.Tags;
using LormeVexServer.Common.Visits;
using LormeVexServer.Common;
using LormeVexServer.Web;
using LormeVexServer.Templates.RelatePlus.UserControls.VideoUserControls;

namespace LormeVexServer.Templates.RelatePlus.Pages
{
    public class VideoPlayer : Base.PageBase
    {
        protected HyperLink hlBack;
        protected Panel pnlDirectLink;
        protected HyperLink hlDirectLink;
        protected UserControls.VideoUserControls.VideoPlayer ucVideoPlayer;
        protected Panel pnlEncodingVideo;
        protected Label lblVideoEncoding;
        protected System.Web.UI.WebControls.Image imgVideoEncoding;
        protected UserControls.Tags ucVideoTags;
        protected UserControls.MyQuickLinks ucMyQuickLinks;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            if (!IsPostBack)
            {
                int videoId;
                // A missing or non-numeric videoId leaves videoId at 0, and 0 is still passed to
                // GetVideo; only a null result reaches the error branch below.
                int.TryParse(Request.QueryString["videoId"], out videoId);

                Video currentVideo = VideoGalleryHandler.Instance.GetVideo(videoId);

                if (currentVideo != null)
                {
                    //Blocked video
                    if (currentVideo.Status == EntityStatus.Removed)
                    {
                        AccessViolationRedirect();
                    }

                    // Any status other than Active is checked with IsCurrentUserAdminOrOwner
                    // against the video's author before the page goes on.
                    if (currentVideo.Status != EntityStatus.Active)
                    {
                        //Check Admin or Owner
                        if (!IsCurrentUserAdminOrOwner(currentVideo.Author))
                        {
                            AccessViolationRedirect();
                        }
                    }

                    // Visits are counted only for signed-in users who are not the author, so
                    // anonymous views and the author's own views add nothing.
                    if (CurrentUser != null && !CurrentUser.CompareUserId(currentVideo.Author))
                    {
                        VisitHandler.Instance.AddVisit(new Visit(currentVideo, new UserAuthor(CurrentUser)));
                    }

                    //Convert to FURL
                    UrlBuilder videoGalleryUrl = new UrlBuilder(VideoGalleryPage.LinkURL);

                    // With friendly URLs on, the gallery URL is rewritten in place to its external
                    // form before the back link reads it.
                    if (UrlRewriteProvider.IsFurlEnabled)
                    {
                        Global.UrlRewriteProvider.ConvertToExternal(videoGalleryUrl, VideoGalleryPage.PageLink, Encoding.UTF8);
                    }

                    hlBack.NavigateUrl = videoGalleryUrl.Uri.ToString();

                    if (currentVideo.ProcessingStage == ProcessingStage.Processing)
                    {
                        ucVideoPlayer.Visible = false;
                        pnlEncodingVideo.Visible = true;
                    }
                    else
                    {
                        ucVideoPlayer.CurrentVideo = currentVideo;
                        ucVideoPlayer.DataBind();
                    }

                    // None of these arguments depend on currentVideo, so the same Video tag cloud
                    // is shown whichever video is opened.
                    TagCloud tagCloud = TagHandler.Instance.GetTagCloud(typeof(Video), null, null, DateTime.MinValue, ucVideoTags.Limit, EntityStatus.Active);
                    ucVideoTags.TagCloud = tagCloud;
                    ucVideoTags.DataBind();
                }
                else
                {
                    GeneralErrorRedirect();
                }
            }

            ucMyQuickLinks.DataBind();
        }
    }
}
