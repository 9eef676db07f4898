using System.Web.UI.WebControls;
using LormeVexServer.Templates.RelatePlus.WebControls;

namespace LormeVexServer.Templates.RelatePlus.UserControls.ForumUserControls
{
    public partial class Topics
    {
        protected TemplateBox tbTopics;
        protected ListView lvTopics;
        protected Pager pgrTopics;
        protected Confirm ucConfirm;
    }
}
