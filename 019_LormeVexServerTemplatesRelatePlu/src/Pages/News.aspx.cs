/*
 * Renders a news entry page. On the first request it fills in the author, the creation date and
 * the average rating. On every request it binds the news list, related clubs, related forum
 * topics, tags, ratings and comments. Related clubs are found by matching the comma-separated
 * "CommunityTags" property against club tags. Related topics come from the forum room named in
 * "ForumRoomAssociation". A rating event from the ratings control refreshes the average shown in
 * `articleAverageRate`.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using LormeVexServer.Common.Entity;
using LormeVexServer.Community.Forum;
using LormeVexServer.Core;
using LormeVexServer.DataAbstraction;
using LormeVexServer.Web;
using LormeVexServer.Work;
using LormeVexServer.Common;
using System.Web.UI.HtmlControls;
using LormeVexServer.Community.Club.Queries;
using LormeVexServer.Common.Tags;
using LormeVexServer.Common.Queries;
using LormeVexServer.Community.Club;
using LormeVexServer.Templates.RelatePlus.WebControls;
using LormeVexServer.Templates.RelatePlus.Utils;
using LormeVexServer.Templates.RelatePlus.PageTypes;
using LormeVexServer.Templates.RelatePlus.UserControls;

namespace LormeVexServer.Templates.RelatePlus.Pages
{
    /// <summary>
    /// Represents the page News Entry
    /// </summary>
    public class News : Templates.RelatePlus.Pages.Base.PageBase, IRenderTemplate<Templates.RelatePlus.PageTypes.News>
    {
        #region Field

        /// <summary>
        /// Backing field for `CurrentEntity`. It is created on first read from the current page's
        /// guid, language and work ID, then reused for the rest of the request.
        /// </summary>
        private Sample.DynamicDataStoreEntity.CMSPageEntity _pageEntity;

        protected LormeVexServer.Web.WebControls.Property lormevexHeading;
        protected System.Web.UI.WebControls.Literal litAuthor;
        protected System.Web.UI.WebControls.Literal ltDate;
        /// <summary>
        /// Displays the average rating, which is read from the ratings control's entity in
        /// `UpdatePageAverageRating`.
        /// </summary>
        protected WebControls.AverageRate articleAverageRate;
        protected WebControls.LinkedTags ltNewsEntry;
        protected LormeVexServer.Web.WebControls.Property lormevexMainBody;
        protected UserControls.CMSPageEntityRatings cmsEntityPageRatings;
        protected UserControls.CMSPageEntityComments cmsPagedataComments;
        /// <summary>
        /// Box around the related clubs list. The whole box is hidden when the page has no tags or
        /// no club matches them.
        /// </summary>
        protected WebControls.TemplateBox tbRelatedClubs;
        protected UserControls.ClubUserControls.Clubs ucRelatedClubs;
        protected UserControls.NewsUserControls.RelatedTopics ucRelatedTopics;
        protected UserControls.Tags ucAllTags;
        protected UserControls.NewsUserControls.NewsList ucNewsList;

        #endregion Field

        #region Event Handle

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Author, date and the initial average are set only on the first request. On postbacks
            // the average changes only through the rating handler.
            if (!IsPostBack)
            {
                string author = CurrentPage["AuthorName"] as string;
                if (!string.IsNullOrEmpty(author))
                {
                    // Produces the translated author label, a space, then the name. When the
                    // property is empty, the literal keeps the visibility given in markup.
                    litAuthor.Text = string.Format("{0} {1}", Translate("/general/author"), author);
                    litAuthor.Visible = true;
                }
                ltDate.Text = CurrentPage.Created.FormatShortDate();
                UpdatePageAverageRating();
            }

            // These bindings run on postbacks as well, so the lists are rebuilt on every request.
            ucNewsList.DataBind();

            BindClubs();

            BindTopics();

            BindTags();

            // Subscribed on every request, postbacks included, so a rating made on a postback
            // updates the average shown.
            cmsEntityPageRatings.OnPageRated += new LormeVexServerCommonEventHandler(cmsEntityPageRatings_OnPageRated);

            BindCMSPageRatings();

            BindCMSPageComments();

        }

        #endregion Event Handle

        #region Methods

        private void BindTags()
        {
            // Tags are read from the stored entity for this page's guid, language and version, as
            // ratings and comments below are.
            ltNewsEntry.Entity = Sample.DynamicDataStoreEntity.CMSPageEntityHandler.Instance.GetEntity(CurrentEntity.PageGuid, CurrentEntity.PageLanguage, CurrentEntity.PageWorkID);
            ltNewsEntry.DataBind();

            ucAllTags.TagCloud = LormeVexServer.Common.Tags.TagHandler.Instance.GetTagCloud(ucAllTags.Limit);
            ucAllTags.DataBind();
        }

        /// <summary>
        /// Handler for the ratings control's `OnPageRated` event. It reloads the average so the new
        /// rating is reflected.
        /// </summary>
        private void cmsEntityPageRatings_OnPageRated(string sender, LormeVexServerCommonEventArgs e)
        {
            UpdatePageAverageRating();
        }

        private void BindCMSPageRatings()
        {
            cmsEntityPageRatings.Enabled = CurrentPage.IsCommentsAndRatingEnabled();
            // Left to the control, which loads (or stores) the page's entity: ratings are kept by the
            // stored entity's ID.
            cmsEntityPageRatings.CurrentEntity = null;
            cmsEntityPageRatings.DataBind();
        }

        private void UpdatePageAverageRating()
        {
            // The control's entity is cleared, so it is read anew (the stored one, whose ratings
            // count) after a rating.
            cmsEntityPageRatings.CurrentEntity = null;
            articleAverageRate.Rate = cmsEntityPageRatings.CurrentEntity.AvgRating;
        }

        private void BindCMSPageComments()
        {
            cmsPagedataComments.Title = string.Format("{0}", Translate("/cmspage/commentcontents"));
            // The comments control gets a new entity keyed by the page's guid, language and work
            // page ID, rather than the cached `CurrentEntity`.
            cmsPagedataComments.CurrentEntity = new Sample.DynamicDataStoreEntity.CMSPageEntity(CurrentPage.PageGuid, CurrentPage.LanguageID, CurrentPage.WorkPageID);
            cmsPagedataComments.Enabled = CurrentPage.IsCommentsAndRatingEnabled();
            cmsPagedataComments.DataBind();
        }


        private void BindTopics()
        {
            // A missing or non-integer property gives -1, which is passed to `GetRoom`. A null
            // room hides the topics control.
            int foruRoomId = CurrentPage["ForumRoomAssociation"] is int ? (int)CurrentPage["ForumRoomAssociation"] : -1;
            RoomBase room = ForumHandler.Instance.GetRoom(foruRoomId);
            if (room != null)
            {
                TopicSortOrder sort = new TopicSortOrder(TopicSortField.CreationDate, LormeVexServer.Common.Sorting.SortingDirection.Descending);
                ForumHandler forumHandler = ForumHandler.Instance;
                int total;
                // Asks for page 1 of the room's active topics, newest first, with at most
                // `ucRelatedTopics.Limit` items. `total` receives the full count, which may exceed
                // the number returned.
                MessageCollection topics = forumHandler.GetTopics(new RoomCollection
                {
                    room
                }, EntityStatus.Active, 1, ucRelatedTopics.Limit, out total, sort);
                // No topics hides only the topics control. Otherwise both the topics and the full
                // count go to the control.
                if (total > 0)
                {
                    ucRelatedTopics.Topics = topics;
                    ucRelatedTopics.TotalCount = total;
                    ucRelatedTopics.DataBind();
                }
                else
                {
                    ucRelatedTopics.Visible = false;
                }
            }
            else
            {
                this.ucRelatedTopics.Visible = false;
            }
        }

        private void BindClubs()
        {
            TagCollection tagCollection = GetNewsTags();
            if (tagCollection.Count > 0)
            {
                var t1 = new EntityTagCriterion
                {
                    Tag = new TagCriterion
                    {
                        Name = new StringCriterion
                        {
                            Includes = new StringInCriterion()
                        }
                    }
                };

                var t2 = new EntityTagCriterion
                {
                    Tag = new TagCriterion
                    {
                        Name = new StringCriterion
                        {
                            Includes = new StringInCriterion()
                        }
                    }
                };

                // Every page tag name goes into one "in" list. For "news, sports" the list is
                // {"news", "sports"}, so a club with either tag matches.
                foreach (Tag tag in tagCollection)
                {
                    t1.Tag.Name.Includes.Values.Add(tag.Name);
                    t2.Tag.Name.Includes.Values.Add(tag.Name);
                }
                ClubQuery q = new ClubQuery
                {
                    Tags = new TagCollectionCriterion
                    {
                        Containing = new MultipleEntityTagCriterion()
                    }
                };

                // Only `t1` is added to the club query.
                q.Tags.Containing.AddTag(t1);

                int total;
                // Fetches page 1 of matching clubs, at most `ucRelatedClubs.PageSize` of them. The
                // result is cached for the search timeout, and `total` receives the full match
                // count.
                ClubCollection clubItems = QueryHandler.Instance.GetQueryResult<Club, ClubCollection>(q, CacheTimeOut.Search, 1, ucRelatedClubs.PageSize, out total);
                if (total > 0)
                {
                    ucRelatedClubs.TotalCount = total;
                    ucRelatedClubs.clubItems = clubItems;
                    ucRelatedClubs.DataBind();
                }
                else
                {
                    this.tbRelatedClubs.Visible = false;
                }
            }
            else
            {
                this.tbRelatedClubs.Visible = false;
            }
        }

        /// <summary>
        /// Splits the "CommunityTags" property on commas and trims each part. Null or
        /// whitespace-only input gives an empty collection. Parts are not filtered, so "a,,b"
        /// yields three tags, the middle one with an empty name.
        /// </summary>
        private TagCollection GetNewsTags()
        {
            string tags = CurrentPage["CommunityTags"] as string;
            TagCollection tc = new TagCollection();
            if (tags != null && tags.Trim().Length > 0)
            {
                string[] tagList = tags.Split(new char[] { ',' });
                foreach (string tag in tagList)
                {
                    tc.Add(new Tag(tag.Trim()));
                }
            }

            return tc;
        }

        #endregion Methods

        #region Properties

        /// <summary>
        /// Created lazily, so every read in the same request returns the same instance unless the
        /// setter replaces it.
        /// </summary>
        protected virtual Sample.DynamicDataStoreEntity.CMSPageEntity CurrentEntity
        {
            get
            {
                if (_pageEntity == null)
                {
                    _pageEntity = new Sample.DynamicDataStoreEntity.CMSPageEntity(this.CurrentPage.PageGuid, this.CurrentPage.LanguageID, this.CurrentPage.WorkPageID);
                }
                return _pageEntity;
            }
            set
            {
                _pageEntity = value;
            }
        }
        #endregion Properties
    }
}
