/*
 * Shows photos from an RSS feed in a dashboard gadget. Index looks up the settings for the gadget,
 * downloads and parses the feed in GetImages, and renders the photo list. If anything throws, it
 * shows an Error view instead. Configure and StoreConfiguration read and write the same settings
 * through a static dictionary keyed by gadget id, so every controller instance shares them and
 * they do not outlive the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Xml;
using System.Xml.Linq;
using System.Text.RegularExpressions;
using SiteCenterExample.Models;
using LormeVexServer.Shell.Gadgets;
using LormeVexServer.Shell.Gadgets.Contracts;

namespace SiteCenterExample.Controllers
{
    [Gadget(Name = "Fresh from flickr")]
    public class FlickrGadgetController : Controller
    {
        /// <summary>
        /// Only SaveSettingsToSomeWhere adds entries, so a gadget that has never been saved gets
        /// new defaults on each lookup.
        /// </summary>
        private static Dictionary<Guid, FlickrSettings> store = new Dictionary<Guid, FlickrSettings>();

        public ActionResult Index(Guid gadgetId)
        {
            FlickrSettings settings = GetSettingsFromSomeWhere(gadgetId);
            try
            {
                IList<FlickrPhoto> flickrPhotoList = GetImages(settings.RSSUrl);
                return View(flickrPhotoList);
            }
            catch (Exception) 
            {
                // Catches every exception, including the ArgumentException for a bad feed address
                // and any download or XML error, and hands the settings, not photos, to the Error
                // view.
                return View("Error", settings);
            }
        }

        [GadgetAction(ActionType.Settings, Text = "Edit Settings")]
        public ActionResult Configure(Guid gadgetId)
        {
            FlickrSettings settings = GetSettingsFromSomeWhere(gadgetId);
            return View(settings);
        }

        public ActionResult StoreConfiguration([Bind] FlickrSettings settings)
        {
            // Replaces any earlier settings with the same GadgetId; the reply is always JSON true.
            SaveSettingsToSomeWhere(settings);
            return Json(true);
        }

        private IList<FlickrPhoto> GetImages(string url)
        {
            List<FlickrPhoto> list = new List<FlickrPhoto>();
            Uri feedUri;
            // Rejects relative addresses and any scheme other than http or https before a request
            // is made.
            if (!Uri.TryCreate(url, UriKind.Absolute, out feedUri) ||
                (feedUri.Scheme != Uri.UriSchemeHttp && feedUri.Scheme != Uri.UriSchemeHttps))
            {
                throw new ArgumentException("The feed address must be an absolute http or https URL.", "url");
            }
            // With DTDs ignored and no resolver, DTD and external entity references in the feed
            // are not fetched.
            XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            XDocument xml;
            using (XmlReader reader = XmlReader.Create(feedUri.AbsoluteUri, readerSettings))
            {
                xml = XDocument.Load(reader);
            }
            foreach (XElement element in xml.Descendants("item"))
            {
                string title = (string)element.Element("title");
                string link = (string)element.Element("link");
                string htmlContent = HttpUtility.HtmlDecode((string)element.Element("description"));
                // Lazily takes the first quoted src after "img": a decoded description of <a><img
                // src="p.jpg" /></a> yields p.jpg. Items without a match are left out of the list.
                Match imgUrlMatch = Regex.Match(htmlContent, @"img.*?src=""(.+?)""");
                if (imgUrlMatch.Success)
                {
                    FlickrPhoto entry = new FlickrPhoto()
                    {
                        Alt = HttpUtility.HtmlEncode(title),
                        Url = link,
                        ImageUrl = imgUrlMatch.Groups[1].Value
                    };
                    list.Add(entry);
                }
            }
            return list;
        }

        private FlickrSettings GetSettingsFromSomeWhere(Guid gadgetId)
        {
            // here one want to fetch 
            // settings for this gadget instance
            // from for eks. db.
            if (store.ContainsKey(gadgetId)) return store[gadgetId];
            // This default is returned but not stored.
            return new FlickrSettings() { GadgetId = gadgetId, RSSUrl = "http://feeds.feedburner.com/flickrinterestingness" };
        }

        private void SaveSettingsToSomeWhere(FlickrSettings settings)
        {
            // here one want to save the settings somewhere, eks. to a db.
            store[settings.GadgetId] = settings;
        }
    }
}
