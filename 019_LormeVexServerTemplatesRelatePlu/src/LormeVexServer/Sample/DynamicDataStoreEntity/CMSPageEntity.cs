/*
 * Defines a data-store entity that links a stored record to a page through the page's GUID,
 * language and work ID. Extension methods go from the entity back to its page, and from a page to
 * its stored entity. They also read a page's comma-separated "CommunityTags" property into a
 * TagCollection.
 */
using System;
using LormeVexServer.Core;
using LormeVexServer.Web;
using LormeVexServer.Common.Tags;
using LormeVexServer.Data.Dynamic;
using LormeVexServer.Data.Entity;
using System.Runtime.Serialization;
using LormeVexServer.Community.Search.Indexable;

namespace LormeVexServer.Sample.DynamicDataStoreEntity
{
    [LormeVexServerDataStore(AutomaticallyRemapStore = true)]
    [DataContract]
    public class CMSPageEntity : DynamicDataStoreEntity
    {

        /// <summary>
        /// Copies the three identifying values straight from the page.
        /// </summary>
        public CMSPageEntity(PageData pageData)
        {
            PageGuid = pageData.PageGuid;
            PageLanguage = pageData.LanguageID;
            PageWorkID = pageData.WorkPageID;
        }
        public CMSPageEntity(Guid pageGuid, string pageLanguage, int pageWorkID)
        {
            PageGuid = pageGuid;
            PageLanguage = pageLanguage;
            PageWorkID = pageWorkID;
        }
        /// <summary>
        /// Guid.Empty, an empty language and -1 are the unset values. In
        /// CMSPageEntityHandler.GetEntity, an empty language and a work ID of -1 both mean "do not
        /// filter on this".
        /// </summary>
        public CMSPageEntity()
            : this(Guid.Empty, string.Empty, -1)
        {}

        [DataMember]
        public Guid PageGuid { get; private set; }

        [DataMember]
        public int PageWorkID { get; private set; }

        [DataMember]
        public string PageLanguage { get; private set; }

        #region Down

        /// <summary>
        /// Pairs the full type name with the stored ID, e.g.
        /// {"LormeVexServer.Sample.DynamicDataStoreEntity.CMSPageEntity", "5"}.
        /// </summary>
        public override string[] CacheKey
        {
            get { return new string[]{typeof(CMSPageEntity).FullName, ID.ToString()}; }
        }
        #endregion
    }
    
    #region Helpful_extension_methods
    public static class CMSPageExtensions
    {
        /// <summary>
        /// Gets the page this entity belongs to.
        /// </summary>
        /// <param name="pageEntity"></param>
        /// <returns></returns>
        public static PageData GetPage(this CMSPageEntity pageEntity)
        {
            // Resolves the stored GUID through the permanent link map, then loads that content ID
            // and provider at the stored work ID. It returns null when the map is missing or is
            // not a content link map.
            PageData foundPage = null;
            PermanentContentLinkMap permanentLinkMap = PermanentLinkMapStore.Find(pageEntity.PageGuid) as PermanentContentLinkMap;
            if (permanentLinkMap != null)
            {
                foundPage = DataFactory.Instance.GetPage(new PageReference(permanentLinkMap.ContentReference.ID, pageEntity.PageWorkID, permanentLinkMap.ContentReference.ProviderName));
            }
            return foundPage;
        }

        // Tag
        public static TagCollection GetTags(this PageData pageData)
        {
            TagCollection existing = new TagCollection();
            string communityTags = (string)pageData["CommunityTags"];

            // A null or empty property value gives an empty collection.
            if (string.IsNullOrEmpty(communityTags))
            {
                return existing;
            }

            // A value made only of whitespace also ends with an empty collection.
            if (!string.IsNullOrEmpty(communityTags.Trim()))
            {
                string[] strTags = communityTags.Split(',');
                foreach (string tagName in strTags)
                {
                    // Length is checked before trimming. For "  news , ,x" the pieces are "  news
                    // ", " " and "x". The blank " " is skipped, and the others become the tags
                    // "news" and "x". Any piece of 50 or more characters, counting its spaces, is
                    // dropped.
                    if (tagName.Length > 0 && tagName.Length < 50 && !string.IsNullOrEmpty(tagName.Trim()))
                    {
                        existing.Add(new Tag(tagName.Trim()));
                    }
                }
            }

            return existing;
        }

        // Get CMSPageEntity
        public static CMSPageEntity GetCMSPageEntity(this PageData pageData)
        {
            // Matches on all three values of the page and returns null when no stored entity
            // matches.
            return CMSPageEntityHandler.Instance.GetEntity(pageData.PageGuid, pageData.LanguageID, pageData.WorkPageID);
        }
    }
    #endregion
}
