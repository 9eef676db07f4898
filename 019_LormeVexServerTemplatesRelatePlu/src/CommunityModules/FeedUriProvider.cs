/*
 * Builds the address of the public feed service from a FeedUriInfoContainer. Its four values are
 * joined with slashes and appended to a fixed service path on the provider's base URI.
 */
using System;
using LormeVexServer.Common.Uri;
using LormeVexServer.Common;

namespace LormeVexServer.Templates.RelatePlus.CommunityModules
{
    public class FeedUriProvider : UriProvider
    {

        /// <summary>
        /// Gets the URI.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns></returns>
        public override System.Uri GetUri(object obj)
        {
            if (obj is FeedUriInfoContainer)
            {
                FeedUriInfoContainer feedFormatContainer = (FeedUriInfoContainer) obj;

                // For entity type 3, entity 12, item type 1 and format "rss", this gives
                // "3/12/1/rss". An empty or null format leaves a trailing slash: "3/12/1/".
                string format = String.Format("{0}/{1}/{2}/{3}", feedFormatContainer.EntityTypeId.ToString(),
                                              feedFormatContainer.EntityId.ToString(),
                                              feedFormatContainer.SyndicationItemTypeId.ToString(), feedFormatContainer.Format);
                UriBuilder builder = new UriBuilder(BaseUri)
                                         {
                                            Path = "/LormeVexServerCommunity/Public/FeedService.svc/" + format
                                         };
                return builder.Uri;

            }
            // Any other argument, including null, returns null instead of throwing.
            return null;
        }
    }
}
