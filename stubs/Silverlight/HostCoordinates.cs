// Stand-in for Silverlight's VisualTreeHelper.FindElementsInHostCoordinates, which WPF's
// VisualTreeHelper lacks: the elements under a point given in the plug-in's coordinates, topmost
// first, within subtree, done with WPF's hit testing from the top of subtree's visual tree.

using System.Collections.Generic;

namespace System.Windows.Media
{
    public static class HostVisualTreeHelper
    {
        public static IEnumerable<UIElement> FindElementsInHostCoordinates(Point intersectingPoint, UIElement subtree)
        {
            List<UIElement> elements = new List<UIElement>();
            Visual root = subtree;
            while (VisualTreeHelper.GetParent(root) is Visual)
            {
                root = (Visual)VisualTreeHelper.GetParent(root);
            }
            VisualTreeHelper.HitTest(root, null, delegate(HitTestResult result)
            {
                for (DependencyObject element = result.VisualHit; element != null; element = VisualTreeHelper.GetParent(element))
                {
                    UIElement uiElement = element as UIElement;
                    if (uiElement != null && !elements.Contains(uiElement) && (uiElement == subtree || subtree.IsAncestorOf(uiElement)))
                    {
                        elements.Add(uiElement);
                    }
                    if (element == subtree)
                    {
                        break;
                    }
                }
                return HitTestResultBehavior.Continue;
            }, new PointHitTestParameters(intersectingPoint));
            return elements;
        }
    }
}
