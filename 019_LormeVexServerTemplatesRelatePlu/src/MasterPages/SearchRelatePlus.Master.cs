using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace LormeVexServer.Templates.RelatePlus.MasterPages
{
    /// <summary>
    /// The master page of the search page: as the templates' master, with a search box in the header
    /// that the search page may hide.
    /// </summary>
    public partial class SearchRelatePlus : MasterPage
    {
        protected Panel pnlSearchBox;

        public bool ShowSearchBox
        {
            get { return pnlSearchBox.Visible; }
            set { pnlSearchBox.Visible = value; }
        }
    }
}
