/*
 * Abstracts a tree view of node shapes with their visitors, letting callers read or change the
 * root and selection, set layout and filter flags, and host UI elements.
 */
using System.Windows;
using LormeVexServer.Modules.ZensaRex.Models;
using LormeVexServer.Modules.ZensaRex.Silverlight.Models;

namespace LormeVexServer.Modules.ZensaRex.Silverlight.Controls
{
    public interface ISiteTree
    {
        NodeShape Root { get; set; }
        VisitorsViewModel Visitors { get; }
        NodeShape SelectedNode { get; set; }
        bool UseSavedLayout { get; set; }
        bool FilterVisitors { get; set; }
        void Add(UIElement element);
        void Remove(UIElement element);
    }
}
