/*
 * Keeps visitors keyed by id. GetOrCreate resolves the message's current node through the shared
 * NodeCache, creates and numbers a visitor the first time its id is seen and raises
 * VisitorCreated, then refreshes activity time and current node on every call.
 * ClearInactiveVisitors drops visitors idle for more than ten minutes, so callers must keep
 * calling GetOrCreate for visitors they want to keep.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using LormeVexServer.Modules.ZensaRex.Models;

namespace LormeVexServer.Modules.ZensaRex.Silverlight.Models
{
    public class VisitorCache
    {
        public event Action<Visitor> VisitorCreated;

        private NodeCache nodeCache;

        private Dictionary<string, Visitor> visitors = new Dictionary<string, Visitor>();
        /// <summary>
        /// Next display number; it wraps from 999 back to 1, so two live visitors can share a
        /// number.
        /// </summary>
        private int visitorNumber = 1;

        public VisitorCache(NodeCache nodeCache)
        {
            this.nodeCache = nodeCache;
        }

        public void Set(Visitor visitor)
        {
            // Overwrites any entry with the same id, whereas GetOrCreate keeps an existing
            // visitor.
            visitors[visitor.Id] = visitor;
        }

        public Visitor Get(string visitorId)
        {
            Visitor visitor;
            if (!visitors.TryGetValue(visitorId, out visitor))
            {
                return null;
            }
            return visitor;
        }

        public Visitor GetOrCreate(VisitorMessageData message)
        {
            Visitor visitor;
            // Looked up before the id check because new and existing visitors both get this node.
            Node currentNode = nodeCache.Get(message.CurrentNodeId);

            if (!visitors.TryGetValue(message.VisitorId, out visitor))
            {
                visitor = new Visitor(message.VisitorId, "Visitor " + visitorNumber, currentNode, DateTime.Now, visitorNumber, message.Referrer);
                visitor.IP = message.VisitorHostAddress;
                visitors[visitor.Id] = visitor;

                visitorNumber++;
                // E.g. after visitor 999 is created the counter becomes 1000 and resets to 1.
                if (visitorNumber >= 1000)
                {
                    visitorNumber = 1;
                }

                if (VisitorCreated != null)
                {
                    VisitorCreated(visitor);
                }
            }

            visitor.LastActivity = DateTime.Now;
            visitor.CurrentNode = currentNode;

            return visitor;
        }

        public void ClearInactiveVisitors()
        {
            var deathTresholdTime = DateTime.Now.AddMinutes(-10);
            // ToList copies the matches first; removing from the dictionary while enumerating
            // Values would throw.
            var deadVisitors = visitors.Values.Where(v => v.LastActivity < deathTresholdTime).ToList();
            
            foreach (var visitor in deadVisitors)
            {
                visitors.Remove(visitor.Id);
            }
        }
    }
}
