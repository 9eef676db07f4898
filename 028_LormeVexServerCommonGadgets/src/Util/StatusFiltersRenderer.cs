using System.Collections.Generic;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.UI;
using LormeVexServer.Common.Gadgets.Models.Shared;
using LormeVexServer.Shell.Web.Mvc.Html;

namespace LormeVexServer.Common.Gadgets.Util
{
    /// <summary>
    /// Renderer that encapsulates filters rendering.
    /// </summary>
    public class StatusFiltersRenderer<T>
    {
        /// <summary>
        /// Filter label: title followed by its count in a span, e.g. "Approved
        /// &lt;span&gt;(12)&lt;/span&gt;".
        /// </summary>
        private const string _itemLinkTextFormatString = "{0} <span>({1})</span>";

        private readonly HtmlHelper _helper;
        private readonly List<StatusFilterItem<T>> _items;
        private readonly RouteValueDictionary _routeValues;
        private readonly string _activeItemCssClassName;
        private readonly string _inactiveItemCssClassName;
        /// <summary>
        /// Render writes into this builder through _writer, so a second call on the same instance
        /// appends to the earlier output.
        /// </summary>
        private readonly System.Text.StringBuilder _result;
        private readonly HtmlTextWriter _writer;
        private readonly string _actionName;
        private string _selectedRouteParameterName;

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="helper">HtmlHelper instance where this is invoked from</param>
        /// <param name="items">A list of items that need to be rendered as filters</param>
        /// <param name="activeItemCssClassName">The css class name to apply for the item that is selected. Null if no class should be applied.</param>
        /// <param name="inactiveItemCssClassName">The css class name to apply for the item that is not selected (other items). Nul if no class should be applied.</param>
        /// <param name="routeValues">A anonymous object with all the route values that needs to be supplied for the state of the system when the link is cliked.</param>
        /// <param name="actionName">The name of the action on which the links will call</param>
        /// <param name="selectedRouteParameterName">The name of the route parameter that should be used for specifying the selected button in the public method</param>
        public StatusFiltersRenderer(HtmlHelper helper, 
            List<StatusFilterItem<T>> items, 
            string activeItemCssClassName, 
            string inactiveItemCssClassName,
            object routeValues,
            string actionName,
            string selectedRouteParameterName)
        {
            _helper = helper;
            _items = items;
            _selectedRouteParameterName = selectedRouteParameterName;
            _routeValues = new RouteValueDictionary(routeValues);
            // Add throws if routeValues already holds the selected parameter name; its value is
            // set per item in RenderLinkItem.
            _routeValues.Add(_selectedRouteParameterName, null);
            _activeItemCssClassName = activeItemCssClassName;
            _inactiveItemCssClassName = inactiveItemCssClassName;
            _result = new System.Text.StringBuilder();
            _writer = new HtmlTextWriter(new System.IO.StringWriter(_result));
            _actionName = actionName;
        }

        /// <summary>
        /// Renders the filter buttons as html formated string
        /// </summary>
        /// <returns>Returns html formatted string</returns>
        public string Render()
        {
            _writer.RenderBeginTag(HtmlTextWriterTag.Dl);

            foreach (var item in _items)
            {
                if (item.Selected)
                {
                    RenderSelectedItem(item);
                    continue;
                }

                RenderLinkItem(item);
            }

            _writer.RenderEndTag();

            return _result.ToString();
        }

        #region private methods

        private void RenderLinkItem(StatusFilterItem<T> item)
        {
            // The class is added only when given, so null or empty means no class attribute.
            if (!string.IsNullOrEmpty(_inactiveItemCssClassName))
            {
                _writer.AddAttribute(HtmlTextWriterAttribute.Class, _inactiveItemCssClassName);
            }
            _writer.RenderBeginTag(HtmlTextWriterTag.Dt);
            // The shared dictionary is overwritten per item; each link is rendered before the next
            // item changes it.
            _routeValues[_selectedRouteParameterName] = item.Status;
            var viewLink = _helper.ViewLink(string.Format(_itemLinkTextFormatString,
                                                          item.Title,
                                                          item.Count), item.Title, _actionName, "", new { }, _routeValues);
            _writer.Write(viewLink);
            _writer.RenderEndTag();
        }

        private void RenderSelectedItem(StatusFilterItem<T> item)
        {
            if (!string.IsNullOrEmpty(_activeItemCssClassName))
            {
                _writer.AddAttribute(HtmlTextWriterAttribute.Class, _activeItemCssClassName);
            }
            _writer.RenderBeginTag(HtmlTextWriterTag.Dt);
            // Title and count are written unencoded, matching the link text of unselected items.
            _writer.Write(string.Format(_itemLinkTextFormatString, item.Title, item.Count));
            _writer.RenderEndTag();
        }

        #endregion
    }
}
