using System;
using System.Collections.Generic;
using LormeVexServer.Trace.Models;

namespace LormeVexServer.Trace.Silverlight.Models
{
    /// <summary>
    /// The pages loaded so far, by id.
    /// </summary>
    public class NodeCache
    {
        private Dictionary<string, Node> nodes = new Dictionary<string, Node>();

        /// <summary>
        /// Raised when a page is stored.
        /// </summary>
        public event Action<Node> NodeSet;

        public void Set(Node node)
        {
            nodes[node.Id] = node;
            if (NodeSet != null)
            {
                NodeSet(node);
            }
        }

        /// <summary>
        /// Null for a page not loaded yet.
        /// </summary>
        public Node Get(string nodeId)
        {
            Node node;
            if (nodeId == null || !nodes.TryGetValue(nodeId, out node))
            {
                return null;
            }
            return node;
        }
    }
}
