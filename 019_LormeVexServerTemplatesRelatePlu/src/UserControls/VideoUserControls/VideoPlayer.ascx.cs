/*
 * Writes a video's title and an HTML video element for its file when DataBind runs. It does this
 * only when CurrentVideo has been set; otherwise the literals are left as they were.
 */
using System;
using System.Web.UI.WebControls;
using LormeVexServer.Community.VideoGallery;
using LormeVexServer.Templates.RelatePlus.UserControls.Base;

namespace LormeVexServer.Templates.RelatePlus.UserControls.VideoUserControls
{
    /// <summary>
    /// Plays a video: its title and the video element of its file.
    /// </summary>
    public partial class VideoPlayer : UserControlBase
    {
        protected Literal litTitle;
        protected Literal litPlayer;

        public Video CurrentVideo { get; set; }

        public override void DataBind()
        {
            if (CurrentVideo == null)
                return;
            // The title is HTML-encoded before it goes into the literal's markup.
            litTitle.Text = System.Web.HttpUtility.HtmlEncode(CurrentVideo.Header);
            // ResolveUrl turns an application-relative path starting with ~/ into a site path
            // before it is attribute-encoded into src.
            litPlayer.Text = "<video controls=\"controls\" src=\"" + System.Web.HttpUtility.HtmlAttributeEncode(ResolveUrl(CurrentVideo.Url)) + "\"></video>";
        }
    }
}
