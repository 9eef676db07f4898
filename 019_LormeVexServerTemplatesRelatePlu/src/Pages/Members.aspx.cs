/*
 * Drives the members listing page: one paged member list ordered alphabetically, by newest account
 * or by most visits, plus an intro image, a tag cloud and quick links. The three filter link
 * buttons carry the listing type as a number in their command name. lbFilter_Command turns that
 * number back into a ListingType and rebinds from page 1, while ucMembers_OnMembersChanged rebinds
 * the page the list control asks for under its current type. Each Bind method runs its own query,
 * records the page number and passes the result to BindMembers, which sets the box title and binds
 * the list.
 */
using System;
using System.Web.UI.WebControls;

using LormeVexServer.Common;
using LormeVexServer.Common.Queries;
using LormeVexServer.Common.Security;
using LormeVexServer.Common.Visits;
using LormeVexServer.Community.Calendar;
using LormeVexServer.Community.MyPage;
using LormeVexServer.Core;
using LormeVexServer.Data.Dynamic;
using LormeVexServer.Templates.RelatePlus.Pages.Base;
using LormeVexServer.Templates.RelatePlus.UserControls;
using LormeVexServer.Templates.RelatePlus.UserControls.MemberUserControls;
using LormeVexServer.Templates.RelatePlus.UserControls.ImageGalleryUserControls;

using Calendar = LormeVexServer.Community.Calendar.Calendar;
using MyPageHandler = LormeVexServer.Community.MyPage.MyPageHandler;
using TagCloud = LormeVexServer.Common.Tags.TagCloud;
using TagHandler = LormeVexServer.Common.Tags.TagHandler;
using LormeVexServer.Templates.RelatePlus.Utils;

namespace LormeVexServer.Templates.RelatePlus.Pages
{
    public partial class Members : Base.PageBase
    {
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // The first load always starts on page 1 of the most recent listing; later requests
            // reach the list only through the two event handlers.
            if (!IsPostBack)
            {
                var imageUrl = CurrentPage.GetPropertyValue<Url>("IntroImageUrl");
                var imageAlt = CurrentPage["IntroImageAlt"] as string;
                if (imageUrl != null && !String.IsNullOrEmpty(imageAlt))
                {
                    imgMembersStartPage.ImageUrl = imageUrl.ToString();
                    imgMembersStartPage.AlternateText = imageAlt;
                    imgMembersStartPage.DataBind();
                }
                else
                {
                    imgMembersStartPage.Visible = false;
                }

                ucMembersTagCloud.TagCloud = TagHandler.Instance.GetTagCloud(ucMembersTagCloud.Limit);
                ucMembersTagCloud.DataBind();

                // Command names are set only on the first load because LinkButton keeps them in
                // view state across postbacks. For example, Alphabetical is stored as its integer
                // value written as text and is parsed back in lbFilter_Command.
                lbAlphabeticalMembers.CommandName = ((int)ListingType.Alphabetical).ToString();
                lbMostRecentMembers.CommandName = ((int)ListingType.MostRecent).ToString();
                lbMostViewedMembers.CommandName = ((int)ListingType.MostViewed).ToString();

                BindMostRecentMembers(1);

                ucMyQuickLinks.DataBind();
            }
        }

        protected void ucMembers_OnMembersChanged(object sender, ItemsChangedEventArgs e)
        {
            // A list type not matched by any case leaves the list as it was.
            switch (e.ListType)
            {
                case ListingType.MostRecent:
                    BindMostRecentMembers(e.NewPageIndex);
                    break;
                case ListingType.Alphabetical:
                    BindAlphaBeticalMembers(e.NewPageIndex);
                    break;
                case ListingType.MostViewed:
                    BindMostViewedMembers(e.NewPageIndex);
                    break;
            }
        }

        /// <summary>
        /// Filter click handler
        /// </summary>
        protected void lbFilter_Command(object sender, CommandEventArgs e)
        {
            // Convert.ToInt32 throws on a non-numeric command name; the names set in OnLoad are
            // numeric.
            var filter = (ListingType)Convert.ToInt32(e.CommandName);

            switch (filter)
            {
                case ListingType.MostViewed:
                    BindMostViewedMembers(1);
                    break;
                case ListingType.MostRecent:
                    BindMostRecentMembers(1);
                    break;
                case ListingType.Alphabetical:
                    BindAlphaBeticalMembers(1);
                    break;
            }
        }

        private void BindAlphaBeticalMembers(int page)
        {
            // Selects published users only; the alias criterion has a trailing wildcard and no
            // value, and it serves as the ascending sort key.
            var query = new UserQuery
            {
                Alias = new StringCriterion { WildCardType = WildCardType.AfterValue },
                Status = new EntityStatusCriterion { Value = EntityStatus.Published }
            };

            query.OrderBy.Add(new CriterionSortOrder(query.Alias, LormeVexServer.Common.Sorting.SortingDirection.Ascending));

            int totalItems;

            // Fetches one page of ucMembers.PageSize users, with the full match count returned
            // through totalItems, using the cache timeout set for this listing.
            var members = Common.Queries.QueryHandler.Instance.GetQueryResult<IUser, UserCollection>(query, CacheTimeOut.Alphabetical, page, ucMembers.PageSize, out totalItems);

            ucMembers.PageNumber = page;
            BindMembers(members, totalItems, ListingType.Alphabetical);
        }

        private void BindMostRecentMembers(int page)
        {
            // Uses the same status and alias criteria as the alphabetical query, plus an empty
            // creation-date criterion that exists only so the results can be sorted newest first.
            var query = new UserQuery();
            query.Status = new EntityStatusCriterion { Value = EntityStatus.Published };
            query.Alias = new StringCriterion { WildCardType = WildCardType.AfterValue };
            query.CreateDate = new DateTimeCriterion();
            query.OrderBy.Add(new CriterionSortOrder(query.CreateDate, LormeVexServer.Common.Sorting.SortingDirection.Descending));

            int totalItems;
            var members = Common.Queries.QueryHandler.Instance.GetQueryResult<IUser, UserCollection>(query, CacheTimeOut.MostRecent, page, ucMembers.PageSize, out totalItems);

            ucMembers.PageNumber = page;
            BindMembers(members, totalItems, ListingType.MostRecent);
        }

        private void BindMostViewedMembers(int page)
        {
            int totalItems;

            // Gets one page of published MyPage entries sorted by visit count, highest first;
            // totalItems is the count of visited entries, not of users.
            var visits = Common.Visits.VisitHandler.Instance.GetVisitedItems(typeof(MyPage), EntityStatus.Published, page, ucMembers.PageSize, CacheTimeOut.MostViewed, out totalItems,
                                 new VisitableEntitySortOrder[] { new VisitableEntitySortOrder(VisitableEntitySortField.VisitCount, LormeVexServer.Common.Sorting.SortingDirection.Descending) });

            var members = new UserCollection();
            foreach (MyPage myPage in visits)
            {
                // Only users whose own status is published are kept, so a page can hold fewer
                // users than the page size while totalItems still comes from the visit query.
                if (myPage.User.Status == EntityStatus.Published)
                    members.Add(myPage.User);
            }

            ucMembers.PageNumber = page;
            BindMembers(members, totalItems, ListingType.MostViewed);
        }

        private void BindMembers(UserCollection members, int totalItems, ListingType listType)
        {
            // Example: with 42 total items, the title is the translated members text followed by
            // "(42)".
            tbMembers.Title = String.Format("{0} ({1})", Translate("/member/members"), totalItems);
            ucMembers.MemberCollection = members;
            ucMembers.TotalCount = totalItems;
            ucMembers.ListingBoxFilter = listType;
            ucMembers.Mode = UsersListMode.Members;
            ucMembers.DataBind();

        }

    }
}
