/*
 * Renders a page navigator as an HTML string from a Paging object: an info line, an optional
 * previous link, one entry per page slot and an optional next link. The constructor copies the
 * caller's route values and makes sure the page parameter exists. Each link helper then overwrites
 * that one parameter just before calling ViewLink, so the links differ only in page number. The
 * route dictionary is shared across calls and keeps the last page number written.
 */
using System.Web.Mvc;
using System.Web.Routing;
using LormeVexServer.Common.Gadgets.Models.Shared;
using LormeVexServer.Shell.Web.Mvc.Html;

namespace LormeVexServer.Common.Gadgets.Util
{
    /// <summary>
    /// Renderer that encapsulates pager rendering.
    /// </summary>
    public class PagerRenderer
    {
        #region CSS and text constants

        private const string _splitterText = "...";
        private const string _splitterCssClass = "lormevex-gadget-pager-split";
        private const string _pagerPreviousCssClass = "lormevex-gadget-pager-prev";
        private const string _pageLinkCssClass = "lormevex-gadget-pager-page";
        private const string _pagerNextCssClass = "lormevex-gadget-pager-next";
        private const string _pagerCurrentCssClass = "lormevex-gadget-pager-current";

        #endregion

        #region private members

        private readonly HtmlHelper _helper;
        private readonly Paging _pagingData;
        private readonly string _actionName;
        private readonly string _pageNumberRouteParameterName;
        private readonly RouteValueDictionary _routeValues;
        private readonly string _pagerInfoTemplate;

        #endregion

        #region Constructors

        /// <summary>
        /// The pagerInfoTranslationKey argument is used directly as a format string with {0} first
        /// item index, {1} last item index and {2} total count; "{0}-{1} of {2}" with 11, 20 and 45
        /// gives "11-20 of 45".
        /// </summary>
        public PagerRenderer(HtmlHelper helper, Paging pagingData, string actionName, string pagerInfoTranslationKey,
            string pageNumberRouteParameterName, object routeValues)
        {
            _helper = helper;
            _pagerInfoTemplate = pagerInfoTranslationKey;
            _pagingData = pagingData;
            _actionName = actionName;
            _pageNumberRouteParameterName = pageNumberRouteParameterName;
            _routeValues = new RouteValueDictionary(routeValues);

            // Adds the page parameter as 0 only when it is absent, since Add throws on an existing
            // key; a caller-supplied value is kept until a link overwrites it.
            if (!_routeValues.ContainsKey(_pageNumberRouteParameterName))
            {
                _routeValues.Add(_pageNumberRouteParameterName, 0);
            }
        }

        #endregion

        public string Render()
        {
            // With zero or one page the whole pager, info line included, is omitted.
            string result = string.Empty;
            
            // No paging needed
            if (_pagingData.TotalPagesCount <= 1)
            {
                return result;
            }

            // The info div is emitted first, outside the pager wrapper.
            var pagerInfoDiv = new TagBuilder("div");
            pagerInfoDiv.AddCssClass("lormevex-floatRight lormevex-padding-small lormevex-gadget-pager-info");
            pagerInfoDiv.InnerHtml = string.Format(_pagerInfoTemplate, _pagingData.MinIndexOfItem, _pagingData.MaxIndexOfItem, _pagingData.TotalItemsCount);
            result += pagerInfoDiv.ToString(TagRenderMode.Normal);
            
            var wrapperDiv = new TagBuilder("div");
            wrapperDiv.AddCssClass("lormevex-padding-small lormevex-gadget-pager");
            // Wrapper and paging divs are written as start tags only and closed in reverse order
            // at the end, so everything appended in between is nested inside both.
            result += wrapperDiv.ToString(TagRenderMode.StartTag);

            var pagingDiv = new TagBuilder("div");
            pagingDiv.AddCssClass("lormevex-gadget-pager-paging");
            result += pagingDiv.ToString(TagRenderMode.StartTag);

            // Write previous page link if current page is not the first one
            if (_pagingData.PageNumber > 1)
            {
                // The previous link appears only from page 2 on.
                result += AddPreviousPage();
            }

            // A 0 in Pages marks a gap; for Pages 1, 0, 4, 5, 6 with PageNumber 5 the output is
            // link 1, "...", link 4, span 5, link 6.
            foreach (int i in _pagingData.Pages)
            {
                // Write splitter for gaps
                if (i == 0)
                {
                    result += AddSplitter();
                }
                // Write a span for the current page link
                else if (i == _pagingData.PageNumber)
                {
                    result += AddCurrentPage(result);
                }
                // Write a link for the page
                else
                {
                    result += AddPage(i);
                }
            }

            // Write next page link if current page is not the last one
            if (_pagingData.PageNumber < _pagingData.TotalPagesCount)
            {
                // On the last page PageNumber equals TotalPagesCount, so no next link is written.
                result += AddNextPage();
            }
            
            // Close pager wrapper div
            result += pagingDiv.ToString(TagRenderMode.EndTag);
            result += wrapperDiv.ToString(TagRenderMode.EndTag);
            return result;
        }

        #region private methods

        private string AddPreviousPage()
        {
            // Points the shared page parameter at the previous page; the second ViewLink argument
            // is the plain « character.
            _routeValues[_pageNumberRouteParameterName] = _pagingData.PageNumber - 1;
            return _helper.ViewLink("&laquo;", "«", _actionName, _pagerPreviousCssClass, new { }, _routeValues);
        }

        private string AddNextPage()
        {
            _routeValues[_pageNumberRouteParameterName] = _pagingData.PageNumber + 1;
            return _helper.ViewLink("&raquo;", "»", _actionName, _pagerNextCssClass, new { }, _routeValues);
        }

        private string AddCurrentPage(string result)
        {
            // Write current page number
            var spanElement = new TagBuilder("span");
            spanElement.AddCssClass(_pagerCurrentCssClass);
            
            // Reads PageNumber from the paging data, which equals the loop value because this runs
            // only when they match.
            spanElement.InnerHtml = _pagingData.PageNumber.ToString();
            return spanElement.ToString(TagRenderMode.Normal);
        }

        private string AddPage(int pageNumber)
        {
            // The page number is stored in the shared route values and read back as the link text,
            // so page 7 gives link text 7 pointing at page 7.
            _routeValues[_pageNumberRouteParameterName] = pageNumber;
            return _helper.ViewLink(_routeValues[_pageNumberRouteParameterName].ToString(),
                                    _routeValues[_pageNumberRouteParameterName].ToString(), _actionName,
                                    _pageLinkCssClass, new {}, _routeValues);
        }

       
        private string AddSplitter()
        {
            // The splitter is plain text in a span, not a link.
            var spanElement = new TagBuilder("span");
            spanElement.AddCssClass(_splitterCssClass);
            
            spanElement.InnerHtml = _splitterText;
            return spanElement.ToString(TagRenderMode.Normal);
        }

        #endregion
    }
}
