using System.Collections.Generic;
using LormeVexServer.Modules.ZensaRex.Models;

namespace LormeVexServer.Modules.ZensaRex.CMS.Services
{
    /// <summary>
    /// ActivityTracker is responsible for capturing visitor and page visit information on visited pages.
    /// </summary>
    public class ActivityTracker
    {
        private static object _lockObject = new object();
        private static Dictionary<string, ActivityTracker> _trackers = new Dictionary<string, ActivityTracker>();

        /// <summary>
        /// Fetch a tracker for an application, or create a new one if necessary
        /// </summary>
        public static ActivityTracker GetTracker(string applicationId)
        {
            // The lock keeps concurrent callers for one application from each creating and adding
            // a tracker, which would make Add throw on the duplicate key.
            lock (_lockObject)
            {
                ActivityTracker tracker = null;
                if (!_trackers.TryGetValue(applicationId, out tracker))
                {
                    tracker = new ActivityTracker(applicationId);
                    _trackers.Add(applicationId, tracker);
                }
                return tracker;
            }
        }


        /// <summary>
        /// Create a new activity tracker for a specific application
        /// </summary>
        /// <param name="applicationId">The application whose visits are tracked</param>
        public ActivityTracker(string applicationId)
        {
            // Each application gets one page repository that it shares with its transfer
            // repository.
            Pages = new PageRepository();
            Transfers = new TransferRepository(applicationId, Pages);
        }

        /// <summary>
        /// Create a new activity tracker with specific repositories
        /// </summary>
        /// <param name="pages">The page repository to use</param>
        /// <param name="transfers">The transfer repository to use</param>
        public ActivityTracker(IPageRepository pages, ITransferRepository transfers)
        {
            Pages = pages;
            Transfers = transfers;
        }

        /// <summary>
        /// The repository to be used by the ZensaRex tracker
        /// </summary>
        public IPageRepository Pages { get; set; }

        /// <summary>
        /// The repository to be used by the ZensaRex tracker
        /// </summary>
        public ITransferRepository Transfers { get; set; }

        /// <summary>
        /// Registers visits to pages (to be used for ZensaRex).
        /// </summary>
        /// <param name="visitorKey">A key that uniquely identifies visitors</param>
        /// <param name="nodeId">The ID of the page being visited</param>
        /// <param name="visitorIP">The IP address of the visitor</param>
        /// <param name="referrer">The url of the site that sent the visitor to us</param>
        public virtual void RegisterHit(string visitorKey, string nodeId, string visitorIP, string referrer)
        {
            int pageId;
            // Hits with a non-numeric page ID, no visitor key or no address are dropped silently,
            // with no event and no database write.
            if (!int.TryParse(nodeId, out pageId) || string.IsNullOrEmpty(visitorKey) || string.IsNullOrEmpty(visitorIP))
            {
                return;
            }

            var data = new VisitorMessageData(visitorKey, pageId, visitorIP, referrer);
            // Listeners are notified before the database write, so a pushed visit can reach
            // clients even if the insert then fails.
            if (PageHit != null)
                PageHit(this, new VisitorEventArgs(data));

            Transfers.AddTransfer(data);
        }

        /// <summary>
        /// Notifies any listeners about page hits
        /// </summary>
        public event System.EventHandler<VisitorEventArgs> PageHit;
    }
}
