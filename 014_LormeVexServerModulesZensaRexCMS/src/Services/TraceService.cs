using System;
using System.Collections.Generic;
using System.ServiceModel.Activation;
using LormeVexServer.Modules.ZensaRex.Models;
using LormeVexServer.Modules.ZensaRex.Services;

namespace LormeVexServer.Modules.ZensaRex.CMS.Services
{
    /// <summary>
    /// TraceService is a connection service that is called by client side code.
    /// 
    /// A standard connection service provides operations for clients to call via JSON requests.
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class TraceService : ITraceService
    {
        /// <summary>
        /// Uses the same shared tracker as the tracking handler, so queries see the same
        /// repositories.
        /// </summary>
        private ActivityTracker _tracker = ActivityTracker.GetTracker("LormeVexServer.CMS");

        /// <summary>
        /// Creates a trace service instance.
        /// </summary>
        public TraceService()
        {
            System.Diagnostics.Trace.WriteLine("TraceService::ctor");
        }

        /// <summary>
        /// Returns a page
        /// </summary>
        /// <param name="nodeId">ID of the page to return</param>
        /// <returns>The page</returns>
        public Node GetNode(int nodeId)
        {
            System.Diagnostics.Trace.WriteLine("Server: Giving start page");
            return _tracker.Pages.GetPage(nodeId);
        }

        /// <summary>
        /// Retrieve the children of a certain Node.
        /// </summary>
        /// <param name="parentId">ID of the Node whose children should be retrieved.</param>
        /// <returns>A list of child Nodes</returns>
        public IList<Node> GetChildNodes(int parentId)
        {
            System.Diagnostics.Trace.WriteLine("Server: Giving children of " + parentId);
            // Zero or negative parent IDs give an empty list rather than reaching the page store.
            if(parentId <= 0)
                return new List<Node>(); // parent id 0 returns all pages! Probably not what we want
            return _tracker.Pages.GetChildren(parentId);
        }

        /// <summary>
        /// Retrieve the visitors that are currently browsing.
        /// </summary>
        /// <returns>The current visitors, if any.</returns>
        public IList<VisitorMessageData> GetCurrentVisitors()
        {
            var current = _tracker.Transfers.GetRecentUsers();
            System.Diagnostics.Trace.WriteLine("Server: Giving " + current.Count + " visitors");
            return current;
        }

        /// <summary>
        /// Provides the client with domain names corresponding to IP addresses
        /// </summary>
        /// <param name="visitorId">ID of visitor to return as part of our response</param>
        /// <param name="visitorHostAddress">The IP address of the visitor</param>
        /// <returns>A response containing a VisitorInfo object</returns>
        public VisitorInfo GetVisitorInfo(string visitorId, string visitorHostAddress)
        {
            try
            {
                // Any failure, including an unparsable address or a failed lookup, is reported as
                // "(unknown)" instead of raising an error.
                var hostEntry = System.Net.Dns.GetHostByAddress(visitorHostAddress);
                return new VisitorInfo(visitorId, hostEntry.HostName);
            }
            catch (Exception)
            {
                return new VisitorInfo(visitorId, "(unknown)");
            }
        }


        #region ITransferStore Members

        /// <summary>
        /// Provides the client with the current statistics (number of visitors and hits per hour)
        /// </summary>
        public SiteStatistics GetCurrentStatistics()
        {
            // The figures cover only the last hour.
            var stats = _tracker.Transfers.GetStatistics();
            System.Diagnostics.Trace.WriteLine("Server: Giving " + stats);
            return stats;
        }

        #endregion

        #region ITransferStore Members

        /// <summary>
        /// Returns all of todays transfers
        /// </summary>
        public IList<Transfer> GetSiteTransfers()
        {
            // Covers transfers from midnight up to now.
            var tranfers = _tracker.Transfers.GetAllTransfers();
            System.Diagnostics.Trace.WriteLine("Server: Giving " + tranfers.Count + " transfers");
            return tranfers;
        }

        #endregion

        #region ITransferStore Members

        /// <summary>
        /// Get popular ways of navigating the site
        /// </summary>
        public IList<Transfer> GetSiteHighways()
        {
            var highways = _tracker.Transfers.GetHighways();
            System.Diagnostics.Trace.WriteLine("Server: Giving " + highways.Count + " highways");
            return highways;
        }

        #endregion
    }
}
