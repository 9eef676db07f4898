using System;
using System.Linq;
using System.Net;
using System.IO;
using System.Xml;
namespace LormeVexServer.Shell.CMS.UI.Models
{
    /// <summary>
    /// Basic rss reader sample implementation.
    /// </summary>
    public class RSSReaderModel
    {
        /// <summary>
        /// Creates a new rssreader setup class
        /// </summary>
        /// <param name="rssUrl">RSS url</param>
        /// <param name="title">Title of RSS</param>
        /// <param name="feedItemsToShow">How many items to show for RSS</param>
        /// <returns>Returns the actual RSS data</returns>
        public static RSSReaderData SetupRssReaderData(string rssUrl, string title, int feedItemsToShow) 
        {
            return new RSSReaderData()
            {
                RSSItems = RSSReaderModel.LoadRssItems(rssUrl),
                RSSUrl = rssUrl,
                FeedItemsToShow = feedItemsToShow,
                Title = title
            };
        }

        /// <summary>
        /// Download and parse RSS from url.
        /// </summary>
        /// <param name="rssurl">Url to download from</param>
        /// <returns>Returns a list of rss items.</returns>
        public static XmlNodeList LoadRssItems(string rssurl)
        {
            XmlDocument rssDoc;
            Uri feedUri;
            if (!Uri.TryCreate(rssurl, UriKind.Absolute, out feedUri)
                || (feedUri.Scheme != Uri.UriSchemeHttp && feedUri.Scheme != Uri.UriSchemeHttps))
            {
                rssDoc = new XmlDocument();
                return rssDoc.SelectNodes("rss/channel/item");
            }

            try
            {
                // Setup request for data
                WebRequest req = WebRequest.Create(feedUri);

                // Get response
                using (WebResponse s = req.GetResponse())
                {
                    // Load response stream
                    Stream RssDataStream = s.GetResponseStream();

                    // Consume XML data
                    rssDoc = new XmlDocument();
                    rssDoc.XmlResolver = null;
                    rssDoc.Load(RssDataStream);
                }
            }
            catch (Exception) //If an error occurs during creating a request, just fail silently.
            {
                rssDoc = new XmlDocument();
            }

            return rssDoc.SelectNodes("rss/channel/item");

        }
    }
}
