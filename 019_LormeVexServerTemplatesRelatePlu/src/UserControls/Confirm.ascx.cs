using System;
using System.Web.UI.WebControls;
using LormeVexServer.Templates.RelatePlus.UserControls.Base;

namespace LormeVexServer.Templates.RelatePlus.UserControls
{
    public class ConfirmEventArgs : EventArgs
    {
        public ConfirmEventArgs(int entityId)
        {
            EntityId = entityId;
        }

        public int EntityId { get; private set; }
    }

    /// <summary>
    /// Asks to confirm an action on an entity (its ID kept across the post-back); Yes raises
    /// Confirmed, No hides the box. Without a No button it is a plain notice.
    /// </summary>
    public partial class Confirm : UserControlBase
    {
        protected Label lblText;
        protected System.Web.UI.WebControls.Button btnYes;
        protected System.Web.UI.WebControls.Button btnNo;

        public event EventHandler<ConfirmEventArgs> Confirmed;

        public int EntityId
        {
            get { return ViewState["entityId"] == null ? 0 : (int)ViewState["entityId"]; }
            set { ViewState["entityId"] = value; }
        }

        public string Text { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (Text != null)
                lblText.Text = Text;
        }

        protected void btnYes_Click(object sender, EventArgs e)
        {
            Visible = false;
            if (Confirmed != null)
                Confirmed(this, new ConfirmEventArgs(EntityId));
        }

        protected void btnNo_Click(object sender, EventArgs e)
        {
            Visible = false;
        }
    }
}
