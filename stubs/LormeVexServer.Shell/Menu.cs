// Stand-in for the Shell's menu: the provider interface the plug-ins export through MEF and the menu
// item they return. The Shell gathers the items of every provider and renders them (MenuRenderer).

using System;
using System.Collections.Generic;
using System.Web.Routing;

namespace LormeVexServer.Shell.Menu
{
    /// <summary>
    /// Gives menu items to the Shell menu; exported with [Export(typeof(IMenuProvider))].
    /// </summary>
    public interface IMenuProvider
    {
        IEnumerable<MenuItem> GetMenuItems(RequestContext context);
    }

    /// <summary>
    /// One item of the Shell menu: a top item (no parent), a link to a URL or to a controller action.
    /// </summary>
    public class MenuItem
    {
        public string Text { get; set; }
        public string Name { get; set; }
        public string ParentName { get; set; }
        public int SortIndex { get; set; }
        public Uri Url { get; set; }
        public string ActionName { get; set; }
        public string ControllerName { get; set; }
        public RouteValueDictionary RouteValues { get; set; }

        public static MenuItem CreateTopMenuItem(string text, string name, int sortIndex)
        {
            return new MenuItem { Text = text, Name = name, SortIndex = sortIndex };
        }

        public static MenuItem CreateUrlMenuItem(string text, string name, string parentName, Uri url, int sortIndex)
        {
            return new MenuItem { Text = text, Name = name, ParentName = parentName, Url = url, SortIndex = sortIndex };
        }

        public static MenuItem CreateRouteMenuItem(string text, string name, string parentName, string actionName, string controllerName, object routeValues, int sortIndex)
        {
            return new MenuItem
            {
                Text = text,
                Name = name,
                ParentName = parentName,
                ActionName = actionName,
                ControllerName = controllerName,
                RouteValues = new RouteValueDictionary(routeValues),
                SortIndex = sortIndex
            };
        }
    }
}
