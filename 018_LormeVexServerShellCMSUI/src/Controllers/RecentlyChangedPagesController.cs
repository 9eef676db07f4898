/*
 * Implements a dashboard gadget that lists recently changed pages and publishes them as Atom or
 * RSS feeds. Gadget actions first load the Settings saved for this gadget and user, falling back
 * to defaults, then ask the imported finder for SmallNumberOfItems pages, optionally only those
 * changed by the current user. Configure and SaveSettings show and store those settings through
 * the imported settings provider. The feeds do not read gadget settings: they take the 20 latest
 * pages and build absolute links from the configured site URL.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Mvc;
using System.Xml;
using LormeVexServer.Core;
using LormeVexServer.Shell.CMS.UI.Models.RecentlyChangedPages;
using LormeVexServer.Shell.Gadgets;
using LormeVexServer.Shell.Web;
using LormeVexServer.Shell.UI.Views.Shared;
using LormeVexServer.Shell.Gadgets.Contracts;
using System.ServiceModel.Syndication;
using System.Collections.Generic;

namespace LormeVexServer.Shell.CMS.UI.Controllers
{
    [Gadget(Name = "Recently Changed Pages", ResourceType = typeof(RecentlyChangedPagesController), DefaultAction = "ShowGadget", Area = "CMS")]
    [ScriptResource("CMS/ClientResources/RecentlyChangedPages/RecentlyChangedPages.js")]
    [CssResource("CMS/ClientResources/RecentlyChangedPages/RecentlyChangedPages.css")]
    public class RecentlyChangedPagesController : Controller
    {
        /// <summary>
        /// Base for the feed's own link and for every item's absolute link.
        /// </summary>
        private Uri SiteUrl { get; set; }
        private string SiteDisplayName { get; set; }

        /// <summary>
        /// Both imports are filled by composition and must be set before any action that uses them
        /// runs.
        /// </summary>
        [Import]
        public IRecentlyChangedPagesFinder RecentlyChangedPagesFinder { get; set; }

        [Import]
        public IGadgetSettingsProvider GadgetSettingsProvider { get; set; }

        /// <summary>
        /// Defaults to the site URL and display name from the global configuration.
        /// </summary>
        public RecentlyChangedPagesController()
            : this(LormeVexServer.Configuration.Settings.Instance.SiteUrl, LormeVexServer.Configuration.Settings.Instance.SiteDisplayName)
        {
        }

        public RecentlyChangedPagesController(Uri siteUrl, string siteDisplayName)
        {
            SiteUrl = siteUrl;
            SiteDisplayName = siteDisplayName;
        }

        public static string Title
        {
            get { return LanguageManager.Instance.Translate("/shell/cms/recentlychangedpages/common/heading"); }
        }

        /// <summary>
        /// Unlike Index, the gadget view also receives the gadget id.
        /// </summary>
        public ActionResult ShowGadget(Guid gadgetId)
        {
            Settings settings = GetSettings(gadgetId);
            var viewData = GetViewData(settings);
            viewData.GadgetId = gadgetId;
            return View(viewData);
        }

        public ActionResult Index(int? pageSize, Guid gadgetId)
        {
            Settings settings = GetSettings(gadgetId);
            var viewData = GetViewData(settings);
            return View(viewData);
        }

        /// <summary>
        /// A null or false currentUserOnly lists changes by all users; true limits them to the
        /// signed-in user. The count still comes from SmallNumberOfItems.
        /// </summary>
        public ActionResult TableData(bool? currentUserOnly, Guid gadgetId)
        {
            var model = new RecentlyChangedPagesData();
            model.Settings = (model.Settings = GetSettings(gadgetId));
            if (currentUserOnly.HasValue && currentUserOnly.Value)
                model.RecentlyChangedPages = RecentlyChangedPagesFinder.Find(model.Settings.SmallNumberOfItems, User.Identity.Name).ToList();
            else
                model.RecentlyChangedPages = RecentlyChangedPagesFinder.Find(model.Settings.SmallNumberOfItems).ToList();

            return View("RenderTableBody", model);
        }

        [GadgetAction(ActionType.Edit, ResourceType = typeof(SharedResources), TextResourceKey = "Edit")]
        public ActionResult Configure(Guid gadgetId)
        {
            Settings settings = GetSettings(gadgetId);
            var viewData = new RecentlyChangedPagesData();
            viewData.Settings = settings;
            viewData.GadgetId = gadgetId;
            return View("Configure", viewData);
        }

        [HttpPost]
        public ActionResult SaveSettings(Settings settings, Guid gadgetId)
        {
            // Settings are stored under both the gadget id and the user name, the same keys
            // GetSettings loads with; the posted settings are shown again rather than reloaded.
            GadgetSettingsProvider.Save(gadgetId, settings, User.Identity.Name);
            var data = new RecentlyChangedPagesData();
            data.Settings = settings;
            data.GadgetId = gadgetId;

            return View("Configure", data);
        }

        /// <summary>
        /// Returns the recently changed pages as an Atom feed; offered in the gadget's action menu.
        /// </summary>
        [GadgetAction(ActionType.Menu)]
        public ActionResult Atom()
        {
            SyndicationFeed feed = CreateSyndicationFeed();

            var result = new StringBuilder();

            // Disposing the XmlWriter flushes it, which must happen before the builder is read for
            // the response.
            using (var writer = new StringWriter(result))
            using (XmlWriter xmlWriter = new XmlTextWriter(writer))
            {
                feed.SaveAsAtom10(xmlWriter);
            }

            return Content(result.ToString(), "application/atom+xml", System.Text.Encoding.UTF8);
        }

        /// <summary>
        /// Same steps as Atom, serialised as RSS 2.0.
        /// </summary>
        public ActionResult Rss()
        {
            SyndicationFeed feed = CreateSyndicationFeed();

            var result = new StringBuilder();

            using (var writer = new StringWriter(result))
            using (XmlWriter xmlWriter = new XmlTextWriter(writer))
            {
                feed.SaveAsRss20(xmlWriter);
            }

            return Content(result.ToString(), "application/rss+xml", System.Text.Encoding.UTF8);
        }

        private SyndicationFeed CreateSyndicationFeed()
        {
            var feed = new SyndicationFeed();

            // The title reads as the site name, " - " and the translated heading; the description
            // resource is a format string that receives the site name as {0}.
            feed.Title = new TextSyndicationContent(SiteDisplayName + " - " +
                LanguageManager.Instance.Translate("/shell/cms/recentlychangedpages/common/heading"));
            feed.LastUpdatedTime = DateTime.Now;
            feed.Links.Add(new SyndicationLink(SiteUrl));
            feed.Description = new TextSyndicationContent(string.Format(
                LanguageManager.Instance.Translate("/shell/cms/recentlychangedpages/rss/description"), SiteDisplayName));

            // Fixed at 20 pages, independent of any gadget settings.
            var pages = RecentlyChangedPagesFinder.Find(20);
            feed.Items = CreateSyndicationItems(pages);

            return feed;
        }

        private List<SyndicationItem> CreateSyndicationItems(IEnumerable<RecentlyChangedPage> pages)
        {
            SyndicationItem item = null;
            var items = new List<SyndicationItem>();
            foreach (RecentlyChangedPage page in pages)
            {
                // Arguments are title, summary, link, id and last-updated time; the link keeps
                // only scheme, host and port of SiteUrl, so a site URL ending in /cms/ contributes
                // no path and page.Url supplies the whole path.
                item = new SyndicationItem(
                    page.Name,
                    page.HoverText,
                    new Uri(UriHelper.Combine(SiteUrl.GetLeftPart(UriPartial.Authority), page.Url)),
                    page.ID,
                    page.Changed
                    );
                item.PublishDate = page.Changed;
                items.Add(item);
            }
            return items;
        }

        private RecentlyChangedPagesData GetViewData(Settings settings)
        {
            var viewData = new RecentlyChangedPagesData();
            viewData.Settings = settings;
            // ShowCurrentUserDefault chooses the user filter for the initial views, as
            // currentUserOnly does in TableData.
            if (settings.ShowCurrentUserDefault)
                viewData.RecentlyChangedPages = RecentlyChangedPagesFinder.Find(settings.SmallNumberOfItems, User.Identity.Name).ToList();
            else
                viewData.RecentlyChangedPages = RecentlyChangedPagesFinder.Find(settings.SmallNumberOfItems).ToList();
            return viewData;
        }

        private Settings GetSettings(Guid gadgetId)
        {
            Settings settings = null;
            // When nothing is saved for this gadget and user, a fresh Settings with its defaults
            // is used.
            if (!GadgetSettingsProvider.TryLoad(gadgetId, User.Identity.Name, out settings))
            {
                settings = new Settings();
            }
            return settings;
        }
    }
}
