using LormeVexServer.Configuration;
using LormeVexServer.Core;
using LormeVexServer.DataAbstraction;
using LormeVexServer.LinkAnalyzer.Providers;
using LormeVexServer.PlugIn;
using LormeVexServer.Security;
using LormeVexServer.Shell.CMS.Reports.BrokenLinks;
using LormeVexServer.Shell.Extensions;
using System.Linq;
using System.Web.Mvc;
using System.Net;
using System;

namespace LormeVexServer.Shell.CMS.UI.Controllers.Reports
{
    /// <summary>
    /// Controller for BrokenLinks report
    /// </summary>
    [GuiPlugIn(Area = PlugInArea.Reports, DisplayName = "Broken Links", Category = "pagereports")]
    public class BrokenLinksController : Controller
    {
        /// <summary>
        /// Gets or sets the link repository.
        /// </summary>
        /// <value>The repository.</value>
        protected ILinkRepository Repository { get; set; }

        /// <summary>
        /// Gets or sets the page factory.
        /// </summary>
        /// <value>The page factory.</value>
        protected IPageSource PageFactory { get; set; }

        /// <summary>
        /// Gets or sets the translator.
        /// </summary>
        /// <value>The translator.</value>
        protected LanguageManager Translator { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="BrokenLinksController"/> class.
        /// </summary>
        public BrokenLinksController()
        {
            Repository = new LinkRepository();
            PageFactory = DataFactory.Instance;
            Translator = LanguageManager.Instance;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BrokenLinksController"/> class.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="pageFactory">The page factory.</param>
        /// <param name="translator">The translator.</param>
        public BrokenLinksController(ILinkRepository repository, IPageSource pageFactory, LanguageManager translator)
        {
            Repository = repository;
            PageFactory = pageFactory;
            Translator = translator;
        }

        /// <summary>
        /// Indexes the specified paging.
        /// </summary>
        /// <param name="paging">The paging.</param>
        /// <returns>Returns the broken links</returns>
        public ActionResult Index([Bind] Pager paging)
        {
            var broken = Repository.GetBrokenLinks();
            var items = broken.SelectRange(paging.SkipCount, paging.PageSize);

            var pageable = new Pageable<LinkViewData>();
            pageable.Pages = paging;
            pageable.Pages.TotalItemsCount = broken.TotalCount;
            pageable.Items = items.Select(sl => GetAccessibleLinkViewData(sl)).Where(lvd => lvd != null);
            return View(pageable);
        }

        /// <summary>
        /// Gets the accessible link view data.
        /// </summary>
        /// <param name="softLink">The soft link.</param>
        /// <returns>ViewData linke</returns>
        private LinkViewData GetAccessibleLinkViewData(SoftLink softLink)
        {
            var page = PageFactory.GetPage(softLink.OwnerPageLink);
            if (!page.ACL.QueryDistinctAccess(User, AccessLevel.Read))
            {
                return null;
            }
            return new LinkViewData
            {
                PageName = page.PageName,
                EditUrl = UriSupport.ResolveUrlFromUIBySettings("edit/default.aspx?id=" + page.PageLink),
                ToolTip = string.Format(Translator.Translate("/shell/cms/brokenlinks/controller/tooltip"), page.PageTypeName, page.PageLink),
                LastChecked = softLink.LastCheckedDate,
                BrokenSince = softLink.FirstDateBroken,
                ReferredUrl = softLink.Url,
                StatusText = ErrorTextFromStatus(softLink.LinkStatus, softLink.HttpStatusCode)
            };

        }

        /// <summary>
        /// Errors the text from status.
        /// </summary>
        /// <param name="exceptionStatus">The exception status.</param>
        /// <param name="statusCode">The status code.</param>
        /// <returns></returns>
        private string ErrorTextFromStatus(WebExceptionStatus? exceptionStatus, HttpStatusCode? statusCode)
        {
            if (exceptionStatus.HasValue && statusCode.HasValue)
            {
                return Translate(exceptionStatus, statusCode);
            }

            if (exceptionStatus.HasValue)
            {
                return Translate(exceptionStatus);
            }

            return "";
        }

        /// <summary>
        /// Translates from the specified exception and httpCode
        /// </summary>
        /// <param name="exceptionStatus">The exception status.</param>
        /// <param name="statusCode">The status code.</param>
        /// <returns></returns>
        private string Translate(WebExceptionStatus? exceptionStatus, HttpStatusCode? statusCode)
        {
            var exceptionMessage = Translator.TranslateFallback("/shell/cms/brokenlinks/controller/webExceptions/status[@name='" + (int)exceptionStatus.Value + "']/httpStatus[@name='" + (int)statusCode.Value + "']", null);

            exceptionMessage = exceptionMessage ?? Translate(exceptionStatus);

            return exceptionMessage + string.Format(" ({0})", (int)statusCode.Value);
        }

        /// <summary>
        /// Translates from the specified exception status.
        /// </summary>
        /// <param name="exceptionStatus">The exception status.</param>
        /// <returns></returns>
        private string Translate(WebExceptionStatus? exceptionStatus)
        {
            return Translator.TranslateFallback("/shell/cms/brokenlinks/controller/webExceptions/status[@name='" + (int)exceptionStatus.Value + "']/fallback", null)
                ?? Translator.Translate("/shell/cms/brokenlinks/controller/webExceptions/fallback");
        }

    }
}
