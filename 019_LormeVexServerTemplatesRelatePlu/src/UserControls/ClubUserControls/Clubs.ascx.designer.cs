using System.Web.UI.WebControls;
using LormeVexServer.Templates.RelatePlus.WebControls;
using LormeVexServer.Web.WebControls;

namespace LormeVexServer.Templates.RelatePlus.UserControls.ClubUserControls
{
    public partial class Clubs
    {
        /// <summary>
        /// lvClubs control.
        /// </summary>
        protected ListView lvClubs;

        /// <summary>
        /// pgrClubs control.
        /// </summary>
        protected Pager pgrClubs;

        /// <summary>
        /// ucConfirm control.
        /// </summary>
        protected Confirm ucConfirm;

        /// <summary>
        /// ucConfirmLeaveClub control.
        /// </summary>
        protected Confirm ucConfirmLeaveClub;
    }
}
