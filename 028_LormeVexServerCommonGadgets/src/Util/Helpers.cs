/*
 * Extension methods on the MVC HtmlHelper that build HTML strings for gadget views: action buttons
 * and links, sortable and plain table headers, status filter lists, pagers, hidden script data,
 * reported content bodies and view-mode links. Most methods assemble markup with TagBuilder and
 * return it as a string instead of writing to the response. Pager and status filter rendering are
 * handed to a PagerRenderer or StatusFiltersRenderer created on each call. Sortable headers,
 * filters and pagers build their links through ViewLink from a route value dictionary copied from
 * the caller's route values. Image paths start from CommonImagesFolder and are made absolute at
 * render time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using LormeVexServer.Common.Comments;
using LormeVexServer.Common.Gadgets.Models.Shared;
using LormeVexServer.Common.Reporting;
using LormeVexServer.Common.Sorting;
using LormeVexServer.HtmlParsing;
using LormeVexServer.Shell.Web.Mvc.Html;
using LormeVexServer.Web;
using System.Text;
using SiteUrlHelper = LormeVexServer.Common.Uri.UriProviderHandler;

namespace LormeVexServer.Common.Gadgets.Util
{
    /// <summary>
    /// Global helper methods for gadgets related rendering
    /// </summary>
    public static class Helpers
    {
        /// <summary>
        /// App-relative folder for shared gadget images; ViewModeLink and CommentIcon resolve it
        /// with VirtualPathUtilityEx.ToAbsolute and then append a file name, so the trailing slash
        /// is what places the file inside the folder.
        /// </summary>
        public const string CommonImagesFolder = "~/LormeVexServerCommon/ClientResources/SharedResources/Images/";

        /// <summary>
        /// This method returns the html markup for generating action buttons.
        /// Each ActionButton is rendered as a submit button having the name "actionButton".
        /// </summary>
        /// <param name="buttons">A list of action buttons.</param>
        /// <returns>Returns the html generated for the list of action buttons</returns>
        public static string ActionButtons<T>(this HtmlHelper helper, IList<ActionButton<T>> buttons)
        {
            // Every button becomes a submit input with the same name, actionButton, so the posted
            // form carries the value of the clicked one, which is the action's enum name; for
            // ApprovalAction.Approve the value is "Approve".
            var actionButtons = buttons.Select(button => helper.ShellSubmitButton(
                   "actionButton",
                   button.Title,
                   new
                       {
                           value = button.Action.ToString(),
                           title = button.Tooltip,
                           @class = "lormevex-button-gadget-small"
                       }
                   )).ToArray();

            // Buttons are separated by newlines; an empty list yields an empty string.
            return string.Join(Environment.NewLine, actionButtons);
        }

        /// <summary>
        /// Renders each action on a line of its own: disabled actions as plain span text and
        /// enabled ones as anchors, so only enabled actions can be clicked.
        /// </summary>
        public static string ActionLinks<T>(this HtmlHelper helper, List<ActionButton<T>> buttons)
        {
            StringBuilder buttonLinks = new StringBuilder();
            TagBuilder brElement = new TagBuilder("br");
            
            foreach (var button in buttons)
            {
                if (!button.IsEnabled)
                {
                    // A disabled action shows only its title, with no name, class or tooltip
                    // attached.
                    TagBuilder spanElement = new TagBuilder("SPAN");
                    spanElement.InnerHtml = button.Title;
                    buttonLinks.Append(spanElement.ToString(TagRenderMode.Normal));
                }
                else
                {
                    TagBuilder linkElement = new TagBuilder("A");
                    linkElement.InnerHtml = button.Title;
                    linkElement.AddCssClass("lormevex-commonGadget-linkBlue");
                    linkElement.AddCssClass("lormevex-actionLink");
                    linkElement.Attributes.Add("title", button.Tooltip);
                    // The name joins the enum type name and the action, e.g. ApprovalAction with
                    // Delete gives ApprovalActionDelete, so links from different action enums get
                    // different names.
                    linkElement.Attributes.Add("name", typeof(T).Name + button.Action);
                    // With href set to "#", following the link does not leave the page.
                    linkElement.Attributes.Add("href", "#");
                    buttonLinks.Append(linkElement.ToString(TagRenderMode.Normal));
                }
                    
                // One br TagBuilder is reused and rendered self-closing after every item, the last
                // one included.
                buttonLinks.Append(brElement.ToString(TagRenderMode.SelfClosing));   
            }
            return buttonLinks.ToString();
        }

        public static string Author(this HtmlHelper helper, IAuthor author) {
            // A missing author renders as an empty string.
            if(author == null) {
                return string.Empty;
            }
            return author.Name;
        }
        
        public static string FilterButtons<T>(
            this HtmlHelper helper,
            List<StatusFilterItem<T>> items,
            string actionName,
            string selectedButtonRouteParameterName,
            string activeItemCssClassName,
            string inactiveItemCssClassName,
            object routeValues)
        {
            // Arguments are reordered to match the renderer's constructor, which takes the route
            // values before the action name and the selected parameter name.
            var renderer = new StatusFiltersRenderer<T>(helper, items, activeItemCssClassName, inactiveItemCssClassName, routeValues, actionName, selectedButtonRouteParameterName);
            return renderer.Render();
        }
        
        public static string TableHeader<T>(
            this HtmlHelper helper,
            string headerText,
            string headerCssClass,
            int colSpan,
            SortingDirection currentSortDirection,
            T currentSortField,
            T columnSortField,
            string actionName,
            object routeValues)
        {
            // Copies the caller's route values and adds the sort parameters; by default a header
            // link asks for ascending order on this column.
            var col = new RouteValueDictionary(routeValues);
            col.Add("sortDirection", SortingDirection.Ascending);
            col.Add("sortField", columnSortField);
            // When this column is the current sort, the header gets a class for the current
            // direction and its link flips it: currently Descending gives lormevex-columnSortDesc
            // and a link to Ascending, currently Ascending gives lormevex-columnSortAsc and a link
            // to Descending. Any other column links to Ascending.
            var isSortedByField = currentSortField.Equals(columnSortField);

            var th = new TagBuilder("th");
            th.Attributes.Add("colspan", colSpan.ToString());
            th.AddCssClass(headerCssClass);
            if (isSortedByField)
            {
                var sortDirectionCssClass = currentSortDirection == SortingDirection.Descending ? "lormevex-columnSortDesc" : "lormevex-columnSortAsc";
                th.AddCssClass(sortDirectionCssClass);
                col["sortDirection"] = currentSortDirection == SortingDirection.Descending ? SortingDirection.Ascending : SortingDirection.Descending;
            }
            // The header text is wrapped in a padded span, and that span is the link content, with
            // the plain header text passed as the second ViewLink argument.
            var link = string.Format("<span class=\"lormevex-commonGadget-paddingRight-small\">{0}</span>", headerText);
            th.InnerHtml = helper.ViewLink(link, headerText, actionName, "", new { }, col);

            return th.ToString(TagRenderMode.Normal);
        }
        
        /// <summary>
        /// Non-sortable overload: the same th markup and padded span, but the text is not a link.
        /// </summary>
        public static string TableHeader(this HtmlHelper helper, string headerText, string headerCssClass, int colSpan)
        {
            TagBuilder th = new TagBuilder("th");
            th.Attributes.Add("colspan", colSpan.ToString());
            th.AddCssClass(headerCssClass);
            string link = string.Format("<span class=\"lormevex-commonGadget-paddingRight-small\">{0}</span>", 
                                        headerText);
            th.InnerHtml = link;
            return th.ToString(TagRenderMode.Normal);
        }

        public static string ScriptData(this HtmlHelper html, string dataName, string dataValue)
        {
            TagBuilder spanPlaceholder = new TagBuilder("span");
            // Emits an empty hidden span whose class list holds ScriptDataContainer plus dataName
            // and whose title attribute holds dataValue, so the value travels in the page markup.
            spanPlaceholder.Attributes["class"] = "lormevex-noDisplay ScriptDataContainer " + dataName;
            spanPlaceholder.Attributes["title"] = dataValue;
            spanPlaceholder.InnerHtml = string.Empty;
            return spanPlaceholder.ToString();
        }
        
        /// <summary>
		/// Use this method to strip away all HTML tags from a text message. It will preserve basic
		/// layout except for hyperlinks which will be converted to plain text.
		/// </summary>
		/// <param name="html">HtmlHelper instance where this is invoked from</param>
		/// <param name="htmlString">prepared html for insertion into the DOM</param>
		/// <returns>String with non-HTML content and basic layout preserved</returns>
		public static string StripHtml(this HtmlHelper html, string htmlString)
        {
            // Delegates to the StripHtml extension on string; the HtmlHelper argument is not used.
            return htmlString.StripHtml();
		}

        public static string Pager(
            this HtmlHelper helper,
            Paging pagingData,
            string actionName,
            string pagerInfoTemplate,
            string pageNumberRouteParameterName,
            object routeValues)
        {
            // A new PagerRenderer is built for each call because it rewrites its own route values
            // while rendering.
            var renderer = new PagerRenderer(helper, pagingData, actionName, pagerInfoTemplate, pageNumberRouteParameterName,
                                             routeValues);
            return renderer.Render();
        }

        public static string ReportedItemBody(this HtmlHelper helper, IReportedItemContent content)
        {
            // Content without XML yields an empty string before any parsing.
            if(string.IsNullOrEmpty(content.ContentXml))
            {
                return string.Empty;
            }

            var document = new XmlDocument();
            // With no XmlResolver the document does not fetch external DTDs or entities that the
            // stored XML refers to.
            document.XmlResolver = null;
            // Malformed XML makes LoadXml throw an XmlException, which propagates to the caller.
            document.LoadXml(content.ContentXml);
            // Only a Text element directly under a root ReportedContent element is used; any other
            // shape yields an empty string.
            var bodyNode = document.SelectSingleNode("/ReportedContent/Text");
            if (bodyNode == null)
            {
                return string.Empty;
            }
            var result = new StringBuilder();
            var filter = new HtmlFilter();
            // The element's InnerText, with XML entities already unescaped, is run through
            // HtmlFilter, whose output goes through the StringWriter into result; both readers are
            // disposed before result is read.
            using (var textReader = new StringReader(bodyNode.InnerText))
            using (var writer = new StringWriter(result))
            {
                filter.FilterHtml(textReader, writer);
            }

            return result.ToString();
        }

        public static string ViewModeLink(this HtmlHelper helper, IReportCase reportCase, string tooltipText, params string[] classes)
        {
            string url = null;
            // The URL comes from the current URI provider for the reported entity; with no
            // provider or no URI, url stays null and the string overload renders nothing.
            var siteUrlHelper = SiteUrlHelper.Instance.GetUriProvider();
            if (siteUrlHelper != null)
            {
                var uri = siteUrlHelper.GetUri(reportCase.ReportedEntity);
                if (uri != null)
                {
                    url = uri.ToString();
                }
            }

            return ViewModeLink(helper, url, tooltipText, classes);
        }
        
        public static string ViewModeLink(this HtmlHelper helper, IComment comment, string tooltipText, params string[] classes)
        {
            string url = null;
            
            // Permanently deleted comments get no link, and this is checked before the URI
            // provider is consulted.
            if(comment.Status == EntityStatus.PermanentlyDeleted)
            {
                return string.Empty;
            }

            var siteUrlHelper = SiteUrlHelper.Instance.GetUriProvider();
            if (siteUrlHelper != null)
            {
                // The URL looked up is that of the entity the comment belongs to.
                var uri = siteUrlHelper.GetUri(comment.CommentedEntity);
                if (uri != null)
                {
                    url = uri.ToString();
                }
            }

            return ViewModeLink(helper, url, tooltipText, classes);
        }
        
        public static string ViewModeLink(this HtmlHelper helper, string viewModeUrl, string tooltipText, params string[] classes)
        {
            // Both entity overloads end here; a null or empty URL renders an empty string.
            if(string.IsNullOrEmpty(viewModeUrl))
            {
                return string.Empty;
            }

            var image = new TagBuilder("img");
            // The eye icon's src is the absolute path of the shared images folder plus
            // icon-eye.png, and its alt repeats the tooltip.
            var src = VirtualPathUtilityEx.ToAbsolute(CommonImagesFolder) + "icon-eye.png";
            image.Attributes.Add("src", src);
            image.Attributes.Add("alt", tooltipText);

            var linkElement = new TagBuilder("a");
            // Each extra class passed in is added to the anchor; with none, the anchor gets no
            // class attribute.
            classes.ToList().ForEach(linkElement.AddCssClass);
            linkElement.Attributes.Add("title", tooltipText);
            linkElement.Attributes.Add("href", viewModeUrl);
            // The view-mode page opens in a new browser window or tab.
            linkElement.Attributes.Add("target", "_blank");
            linkElement.InnerHtml = image.ToString(TagRenderMode.SelfClosing);

            return linkElement.ToString(TagRenderMode.Normal);
        }
        
        public static string CommentIcon(this HtmlHelper helper)
        {
            var image = new TagBuilder("img");
            // Builds a Comment.png image from the shared folder with only a src attribute,
            // rendered with an explicit closing tag.
            var src = VirtualPathUtilityEx.ToAbsolute(CommonImagesFolder) + "Comment.png";
            image.Attributes.Add("src", src);
            
            return image.ToString(TagRenderMode.Normal);
        }
    }
}
