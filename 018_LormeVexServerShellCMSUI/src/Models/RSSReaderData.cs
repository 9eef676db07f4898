using System;
using System.Runtime.Serialization;
using System.Xml;
namespace LormeVexServer.Shell.CMS.UI.Models
{
    /// <summary>
    /// Class that describes data stored for rssreader sample (gadget).
    /// </summary>
    [DataContract]
    public class RSSReaderData
    {
        /// <summary>
        /// Gets/sets the gadget id
        /// </summary>
        [DataMember]
        public Guid GadgetId { set; get; }

        /// <summary>
        /// Gets/sets the RSS URL
        /// </summary>
        [DataMember]
        public string RSSUrl { set; get; }

        /// <summary>
        /// Gets/sets feed items to show
        /// </summary>
        [DataMember]
        public int FeedItemsToShow { set; get; }

        /// <summary>
        /// Gets/sets the title of feed.
        /// </summary>
        [DataMember]
        public string Title { set; get; }

        /// <summary>
        /// Gets/sets a list of rss items
        /// </summary>
        public XmlNodeList RSSItems { set; get; }


        /// <summary>
        /// Loads an RSS feed
        /// </summary>
        public void LoadFeed()
        {
            if (!string.IsNullOrEmpty(this.RSSUrl))
                RSSItems = RSSReaderModel.LoadRssItems(RSSUrl);
        }        
    }
}
