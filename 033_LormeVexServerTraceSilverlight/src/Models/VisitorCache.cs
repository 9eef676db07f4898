/*
 * Keeps one Visitor per visitor id, built from hit messages. GetOrCreate creates, numbers and
 * announces a visitor the first time its id arrives, and on every hit refreshes its time and page.
 * The NodeSet handler fills in pages that load later, and ClearInactiveVisitors drops visitors
 * silent for ten minutes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LormeVexServer.Trace.Models;

namespace LormeVexServer.Trace.Silverlight.Models
{
    /// <summary>
    /// Visitors keyed by id; numbering starts at 1. The Trace form of the ZensaRex module's cache
    /// (015), for string page ids.
    /// </summary>
    public class VisitorCache
    {
        public event Action<Visitor> VisitorCreated;

        private NodeCache nodeCache;

        private Dictionary<string, Visitor> visitors = new Dictionary<string, Visitor>();
        private int visitorNumber = 1;

        public VisitorCache(NodeCache nodeCache)
        {
            this.nodeCache = nodeCache;
            // A visitor seen on a page that was not loaded yet gets the page once it loads.
            nodeCache.NodeSet += node =>
                                     {
                                         // This only touches visitors that still have no page and
                                         // are waiting for this id, so a visitor that has since
                                         // moved on keeps its newer page.
                                         foreach (Visitor visitor in visitors.Values.Where(v => v.CurrentNode == null && v.CurrentNodeId == node.Id))
                                         {
                                             visitor.CurrentNode = node;
                                         }
                                     };
        }

        public Visitor GetOrCreate(VisitorMessageData message)
        {
            Visitor visitor;
            // The page is looked up before the visitor and stored on every hit. If the lookup
            // gives null, the NodeSet handler above fills it in later.
            Node currentNode = nodeCache.Get(message.CurrentNodeId);

            if (!visitors.TryGetValue(message.VisitorId, out visitor))
            {
                visitor = new Visitor(message.VisitorId, "Visitor " + visitorNumber, currentNode, DateTime.Now, visitorNumber, message.Referrer);
                visitor.IP = message.VisitorHostAddress;
                visitors[visitor.Id] = visitor;

                // Numbers run from 1 to 999. After 999 the counter goes back to 1, so the next new
                // visitor is named "Visitor 1" again.
                visitorNumber++;
                if (visitorNumber >= 1000)
                {
                    visitorNumber = 1;
                }

                if (VisitorCreated != null)
                {
                    // Handlers run before this hit's page id is copied in below, so a new
                    // visitor's CurrentNodeId is still null when they see it.
                    VisitorCreated(visitor);
                }
            }

            visitor.LastActivity = DateTime.Now;
            visitor.CurrentNodeId = message.CurrentNodeId;
            visitor.CurrentNode = currentNode;

            return visitor;
        }

        public void ClearInactiveVisitors()
        {
            var deathTresholdTime = DateTime.Now.AddMinutes(-10);
            var deadVisitors = visitors.Values.Where(v => v.LastActivity < deathTresholdTime).ToList();

            foreach (var visitor in deadVisitors)
            {
                visitors.Remove(visitor.Id);
            }
        }
    }
}
