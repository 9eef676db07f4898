// Stand-in for the Shell's HTML helpers: links that load a view inside a gadget, the Shell's submit
// button, and the rendering of the Shell menu and quick links from the exported providers.

using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Mvc;
using System.Web.Routing;
using LormeVexServer.Shell.Menu;

namespace LormeVexServer.Shell.Web.Mvc.Html
{
    public static class ShellHtmlExtensions
    {
        /// <summary>
        /// A link to an action of the current controller; linkText is markup.
        /// </summary>
        public static string ViewLink(this HtmlHelper html, string linkText, string toolTip, string actionName, string cssClass, object htmlAttributes, RouteValueDictionary routeValues)
        {
            TagBuilder link = new TagBuilder("a");
            link.InnerHtml = linkText;
            link.MergeAttributes(new RouteValueDictionary(htmlAttributes));
            link.MergeAttribute("href", new UrlHelper(html.ViewContext.RequestContext).Action(actionName, routeValues));
            link.MergeAttribute("title", toolTip);
            if (!string.IsNullOrEmpty(cssClass))
            {
                link.AddCssClass(cssClass);
            }
            return link.ToString(TagRenderMode.Normal);
        }

        /// <summary>
        /// A submit button showing text; its value comes from htmlAttributes.
        /// </summary>
        public static string ShellSubmitButton(this HtmlHelper html, string name, string text, object htmlAttributes)
        {
            TagBuilder button = new TagBuilder("button");
            button.MergeAttributes(new RouteValueDictionary(htmlAttributes));
            button.MergeAttribute("type", "submit");
            button.MergeAttribute("name", name);
            button.SetInnerText(text);
            return button.ToString(TagRenderMode.Normal);
        }

        /// <summary>
        /// The Shell menu: the items of every exported IMenuProvider, top items with their children
        /// below them, each level by sort index.
        /// </summary>
        public static string ShellMenu(this HtmlHelper html)
        {
            List<MenuItem> items = new List<MenuItem>();
            foreach (IMenuProvider provider in ShellComposition.Container.GetExportedValues<IMenuProvider>())
            {
                items.AddRange(provider.GetMenuItems(html.ViewContext.RequestContext));
            }
            StringBuilder result = new StringBuilder("<ul class=\"shell-menu\">");
            foreach (MenuItem top in items.Where(i => i.ParentName == null).OrderBy(i => i.SortIndex))
            {
                result.Append("<li id=\"menu-").Append(top.Name).Append("\">").Append(MenuLink(html, top));
                List<MenuItem> children = items.Where(i => i.ParentName == top.Name).OrderBy(i => i.SortIndex).ToList();
                if (children.Count > 0)
                {
                    result.Append("<ul>");
                    foreach (MenuItem child in children)
                    {
                        result.Append("<li id=\"menu-").Append(child.Name).Append("\">").Append(MenuLink(html, child)).Append("</li>");
                    }
                    result.Append("</ul>");
                }
                result.Append("</li>");
            }
            return result.Append("</ul>").ToString();
        }

        /// <summary>
        /// The quick links of every exported IQuickLinksProvider, by sort index.
        /// </summary>
        public static string ShellQuickLinks(this HtmlHelper html)
        {
            List<QuickLinkBase> links = new List<QuickLinkBase>();
            foreach (IQuickLinksProvider provider in ShellComposition.Container.GetExportedValues<IQuickLinksProvider>())
            {
                links.AddRange(provider.GetQuickLinks(html.ViewContext.RequestContext));
            }
            StringBuilder result = new StringBuilder("<ul class=\"shell-quicklinks\">");
            foreach (QuickLinkBase link in links.OrderBy(l => l.SortIndex))
            {
                TagBuilder a = new TagBuilder("a");
                a.MergeAttribute("href", link.Url != null ? link.Url.ToString() : Action(html, link.ActionName, link.ControllerName, link.RouteValues));
                a.MergeAttribute("title", link.ToolTip);
                a.SetInnerText(link.Text);
                result.Append("<li>").Append(a.ToString()).Append("</li>");
            }
            return result.Append("</ul>").ToString();
        }

        private static string MenuLink(HtmlHelper html, MenuItem item)
        {
            TagBuilder a = new TagBuilder(item.Url == null && item.ActionName == null ? "span" : "a");
            if (item.Url != null)
            {
                a.MergeAttribute("href", item.Url.ToString());
            }
            else if (item.ActionName != null)
            {
                a.MergeAttribute("href", Action(html, item.ActionName, item.ControllerName, item.RouteValues));
            }
            a.SetInnerText(item.Text);
            return a.ToString();
        }

        private static string Action(HtmlHelper html, string actionName, string controllerName, RouteValueDictionary routeValues)
        {
            // A link without an area leads outside any area, whatever page it is shown on.
            RouteValueDictionary values = new RouteValueDictionary(routeValues);
            if (!values.ContainsKey("area"))
            {
                values["area"] = string.Empty;
            }
            return new UrlHelper(html.ViewContext.RequestContext).Action(actionName, controllerName, values);
        }
    }
}
