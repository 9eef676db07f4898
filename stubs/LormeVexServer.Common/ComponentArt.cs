// Stand-in for the tree view of the third-party web controls the Common framework carries under its
// own namespace (LormeVexServer.Common.ComponentArt.Web.UI): a TreeView of TreeViewNodes, rendered as
// nested lists of links (each opening in the node's target frame, else the tree's DefaultTarget).

using System.Collections;
using System.Web;
using System.Web.UI;

namespace LormeVexServer.Common.ComponentArt.Web.UI
{
    public class TreeViewNodeCollection : CollectionBase
    {
        public void Add(TreeViewNode node)
        {
            List.Add(node);
        }

        public TreeViewNode this[int index]
        {
            get { return (TreeViewNode)List[index]; }
        }
    }

    public class TreeViewNode
    {
        private readonly TreeViewNodeCollection m_nodes = new TreeViewNodeCollection();
        private string m_text;
        private string m_navigateUrl;
        private string m_imageUrl;
        private string m_target;
        private bool m_expanded;

        public string Text
        {
            get { return m_text; }
            set { m_text = value; }
        }

        public string NavigateUrl
        {
            get { return m_navigateUrl; }
            set { m_navigateUrl = value; }
        }

        public string ImageUrl
        {
            get { return m_imageUrl; }
            set { m_imageUrl = value; }
        }

        public string Target
        {
            get { return m_target; }
            set { m_target = value; }
        }

        public bool Expanded
        {
            get { return m_expanded; }
            set { m_expanded = value; }
        }

        public TreeViewNodeCollection Nodes
        {
            get { return m_nodes; }
        }
    }

    public class TreeView : Control
    {
        private readonly TreeViewNodeCollection m_nodes = new TreeViewNodeCollection();
        private string m_defaultTarget;

        public string DefaultTarget
        {
            get { return m_defaultTarget; }
            set { m_defaultTarget = value; }
        }

        public TreeViewNodeCollection Nodes
        {
            get { return m_nodes; }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<div class=\"treeview\" id=\"" + ClientID + "\">");
            RenderNodes(writer, m_nodes);
            writer.Write("</div>");
        }

        private void RenderNodes(HtmlTextWriter writer, TreeViewNodeCollection nodes)
        {
            if (nodes.Count == 0)
                return;
            writer.Write("<ul>");
            foreach (TreeViewNode node in nodes)
            {
                writer.Write("<li>");
                if (node.ImageUrl != null)
                    writer.Write("<img src=\"" + HttpUtility.HtmlAttributeEncode(node.ImageUrl) + "\" alt=\"\" /> ");
                if (node.NavigateUrl != null)
                    writer.Write("<a href=\"" + HttpUtility.HtmlAttributeEncode(node.NavigateUrl) + "\" target=\"" + HttpUtility.HtmlAttributeEncode(node.Target ?? m_defaultTarget) + "\">"
                        + HttpUtility.HtmlEncode(node.Text) + "</a>");
                else
                    writer.Write(HttpUtility.HtmlEncode(node.Text));
                // Children are written whatever the node's Expanded says, so every level is shown;
                // in the ComponentArt TreeView, a node that is not expanded keeps its children
                // collapsed until it is opened.
                RenderNodes(writer, node.Nodes);
                writer.Write("</li>");
            }
            writer.Write("</ul>");
        }
    }
}
