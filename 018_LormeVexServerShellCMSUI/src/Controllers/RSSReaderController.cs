using System;
using System.ComponentModel.Composition;
using System.Web.Mvc;
using LormeVexServer.Shell.Gadgets;
using LormeVexServer.Shell.CMS.UI.Models;
using LormeVexServer.Shell.Gadgets.Contracts;
using LormeVexServer.Shell.UI.Views.Shared;
using LormeVexServer.Shell.Web;

namespace LormeVexServer.Shell.CMS.UI.Controllers
{
    /// <summary>
    /// Gadget that shows the items of an RSS feed.
    /// </summary>
    [Gadget(Name = "RSS Feed Reader", Area = "CMS")]
    [CssResource("CMS/ClientResources/RSSReader/RSSReader.css")]
    [ScriptResource("CMS/ClientResources/RSSReader/RSSReader.js")]
    public class RSSReaderController : Controller
    {
        /// <summary>
        /// Get or set the gadget settings provider service.
        /// </summary>
        [Import]
        public IGadgetSettingsProvider GadgetSettingsProvider { get; set; }

        /// <summary>
        /// Displays the RSS feed.
        /// </summary>
        /// <returns></returns>
        public ActionResult Index(Guid gadgetId)
        {
            string defaultUrl = "http://blogs.example/en/Blogs/?feed=RSS";
            string defaultTitle = "LormeVexServer World RSS Feed!";
            int defaultFeedItemsToShow = 3;
            bool SaveSettings = false;

            //get username for settings
            string userName = "";
            userName = User.Identity.Name;

            //loads settings - if not available use default values and store data in database.
            RSSReaderData data = null;
            if (!GadgetSettingsProvider.TryLoad(gadgetId, userName, out data))
                data = new RSSReaderData();

            data.GadgetId = gadgetId;

            if (string.IsNullOrEmpty(data.RSSUrl))
            {
                data.RSSUrl = defaultUrl;
                SaveSettings = true;
            }

            if (string.IsNullOrEmpty(data.Title))
            {
                data.Title = defaultTitle;
                SaveSettings = true;
            }

            if (data.FeedItemsToShow < 1)
            {
                data.FeedItemsToShow = defaultFeedItemsToShow;
                SaveSettings = true;
            }

            if (SaveSettings)
            {
                GadgetSettingsProvider.Save(gadgetId, data, userName);
            }

            data.LoadFeed();

            return View(data);
        }

        /// <summary>
        /// Configure settings in rss reader
        /// </summary>
        /// <param name="gadgetId">Id of gadget</param>
        /// <returns>Returns the configuration</returns>
        [GadgetAction(Shell.Gadgets.Contracts.ActionType.PropertyAction, TextResourceKey = "Edit", ResourceType = typeof(SharedResources))]
        public ActionResult Configure(Guid gadgetId)
        {
            RSSReaderData data = null;
            if (!GadgetSettingsProvider.TryLoad(gadgetId, User.Identity.Name, out data))
                data = new RSSReaderData();

            return View("Configure", data);
        }

        /// <summary>
        /// Store the settigns to database.
        /// </summary>
        /// <param name="rssData">RSS settings data.</param>
        /// <returns>Returns the configuration</returns>
        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult StoreConfiguration(RSSReaderData rssData)
        {
            this.GadgetSettingsProvider.Save(rssData.GadgetId, rssData, User.Identity.Name);
            rssData.LoadFeed();
            ViewData["title"] = rssData.Title;
            return View("Index", rssData);
        }
    }
}
