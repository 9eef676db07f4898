/*
 * Contract for a control holding a tree of NodeShape nodes, with a selected node, visitor data,
 * two on/off flags, and UI elements added or removed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using LormeVexServer.Trace.Silverlight.Models;

namespace LormeVexServer.Trace.Silverlight.Controls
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
