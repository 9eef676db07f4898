using System.Collections.Generic;
using LormeVexServer.Modules.ZensaRex.Models;

namespace LormeVexServer.Modules.ZensaRex.Silverlight.Models
{
    /// <summary>
    /// The pages loaded so far, by id.
    /// </summary>
    public class NodeCache
    {
        private Dictionary<int, Node> nodes = new Dictionary<int, Node>();

        public void Set(Node node)
        {
            nodes[node.Id] = node;
        }

        /// <summary>
        /// Null for a page not loaded yet.
        /// </summary>
        public Node Get(int nodeId)
        {
            Node node;
            if (!nodes.TryGetValue(nodeId, out node))
            {
                return null;
            }
            return node;
        }
    }
}
