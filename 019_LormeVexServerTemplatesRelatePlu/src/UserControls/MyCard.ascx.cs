/*
 * Shows the displayed user's small portrait and presentation name, linked to the user's MyPage,
 * and hides itself when there is no displayed user.
 */
using System;
using System.Web.UI.WebControls;
using LormeVexServer.Templates.RelatePlus.UserControls.Base;
using LormeVexServer.Templates.RelatePlus.Utils;

namespace LormeVexServer.Templates.RelatePlus.UserControls
{
    /// <summary>
    /// The card of the displayed user: portrait and name, linked to the user's page.
    /// </summary>
    public partial class MyCard : UserControlBase
    {
        protected HyperLink hlMyCard;
        protected System.Web.UI.WebControls.Image imgPortrait;
        protected Literal litName;

        public override void DataBind()
        {
            // Visibility is set on every bind, so a card hidden for lack of a user shows again
            // once a user is available.
            Visible = DisplayUser != null;
            if (!Visible)
                return;
            hlMyCard.NavigateUrl = DisplayUser.GetMyPageUri().ToString();
            imgPortrait.ImageUrl = DisplayUser.GetPortraitUri(ImageSize.Small).ToString();
            imgPortrait.AlternateText = DisplayUser.GetPresentationName();
            litName.Text = DisplayUser.GetPresentationName(100, true);
        }
    }
}
