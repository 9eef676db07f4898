namespace LormeVexServer.Templates.RelatePlus.CommunityModules
{
    /// <summary>
    /// Used to create the correct uri for requests to FeedService.svc.
    /// </summary>
    public class FeedUriInfoContainer
    {
        /// <summary>
        /// Gets the entity type ID.
        /// </summary>
        /// <value>The entity type id.</value>
        public int EntityTypeId { get; private set; }
        /// <summary>
        /// Gets the entity ID.
        /// </summary>
        /// <value>The entity id.</value>
        public int EntityId { get; private set; }
        /// <summary>
        /// Gets the syndication item type ID.
        /// </summary>
        /// <value>The syndication item type id.</value>
        public int SyndicationItemTypeId { get; private set; }
        /// <summary>
        /// Gets the format.
        /// </summary>
        /// <value>The format.</value>
        public string Format { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FeedUriInfoContainer"/> class.
        /// </summary>
        /// <param name="entityTypeId">The entity type id.</param>
        /// <param name="entityId">The entity id.</param>
        /// <param name="syndicationItemTypeId">The syndication item type id  Blog = 1, Wall = 2, Friends = 128</param>
        /// <param name="format">The format. (atom,json,rss, or none)</param>
        public FeedUriInfoContainer(int entityTypeId, int entityId, int syndicationItemTypeId, string format)
        {
            // Values are set once here; FeedUriProvider writes them into the path in the order
            // type ID, entity ID, item type ID, format, e.g. (3, 42, 1, "rss") gives "3/42/1/rss".
            // A null format leaves the path ending in a slash.
            this.EntityTypeId = entityTypeId;
            this.EntityId = entityId;
            this.SyndicationItemTypeId = syndicationItemTypeId;
            this.Format = format;
        }
    }
}
