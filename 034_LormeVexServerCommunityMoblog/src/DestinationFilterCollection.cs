using System;
using System.Collections;

using LormeVexServer.Common;
using LormeVexServer.Common.Cache;
using LormeVexServer.Common.Queries;

namespace LormeVexServer.Community.Moblog
{
    /// <summary>
    /// Represents a collection of <see cref="IMessageDestinationFilter" /> instances.
    /// </summary>
    [Serializable]
    public class DestinationFilterCollection : CacheableCollectionBase<IMessageDestinationFilter, DestinationFilterCollection>
    {
        /// <summary>
        /// Creates an instance of a DestinationFilterCollection.
        /// </summary>
        public DestinationFilterCollection ()
        {
        }

        /// <summary>
        /// Creates an instance of a DestinationFilterCollection and adds
        /// all the specified items.
        /// </summary>
        /// <param name="copyCollection">The collection that should be added to the new collection.</param>
        public DestinationFilterCollection (ICollection copyCollection) 
            : base(copyCollection)
        {
        }
    }
}
