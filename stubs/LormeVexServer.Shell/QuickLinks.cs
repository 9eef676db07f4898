// Stand-in for the Shell's quick links: the provider interface the plug-ins export through MEF and the
// link they return, to a URL or to a controller action.

using System;
using System.Collections.Generic;
using System.Web.Routing;

namespace LormeVexServer.Shell
{
    /// <summary>
    /// Gives quick links to the Shell; exported with [Export(typeof(IQuickLinksProvider))].
    /// </summary>
    public interface IQuickLinksProvider
    {
        IEnumerable<QuickLinkBase> GetQuickLinks(RequestContext context);
    }

    /// <summary>
    /// One quick link.
    /// </summary>
    public class QuickLinkBase
    {
        public string Text { get; set; }
        public string ToolTip { get; set; }
        public int SortIndex { get; set; }
        public Uri Url { get; set; }
        public string ActionName { get; set; }
        public string ControllerName { get; set; }
        public RouteValueDictionary RouteValues { get; set; }

        public static QuickLinkBase Create(string text, string toolTip, Uri url, int sortIndex)
        {
            return new QuickLinkBase { Text = text, ToolTip = toolTip, Url = url, SortIndex = sortIndex };
        }

        public static QuickLinkBase Create(string text, string toolTip, string actionName, string controllerName, object routeValues, int sortIndex)
        {
            return new QuickLinkBase
            {
                Text = text,
                ToolTip = toolTip,
                ActionName = actionName,
                ControllerName = controllerName,
                RouteValues = new RouteValueDictionary(routeValues),
                SortIndex = sortIndex
            };
        }
    }
}
