using System.Web.UI.WebControls;
using LormeVexServer.Templates.RelatePlus.WebControls;

namespace LormeVexServer.Templates.RelatePlus.UserControls.MemberUserControls
{
    public partial class Members
    {
        protected ListView lvMembers;
        protected Pager pgrMembers;
        protected Confirm ucConfirmFriendship;
    }
}
