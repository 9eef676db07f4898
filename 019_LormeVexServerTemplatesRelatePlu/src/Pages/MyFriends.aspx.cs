/*
 * Shows the friends of the user whose page is being viewed, as a paged list ordered
 * alphabetically, by newest contact, or limited to friends who are online. The first load sets the
 * page title, the profile card, the intro image, the tag cloud and the filter buttons' numeric
 * command names, then binds page 1 of the most recent listing. Both the filter buttons and the
 * list control's paging event end in BindFriends. It fetches contact relations for the chosen type
 * and page and hands the contact users to the list control in friends mode.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using LormeVexServer.Common;
using LormeVexServer.Common.Queries;
using LormeVexServer.Common.Security;
using LormeVexServer.Community;
using LormeVexServer.Community.Calendar;
using LormeVexServer.Community.Contact;
using LormeVexServer.Community.ImageGallery;
using LormeVexServer.Community.MyPage;
using LormeVexServer.Core;
using LormeVexServer.Data;
using LormeVexServer.Data.Dynamic;
using LormeVexServer.Templates.RelatePlus.Pages.Base;
using LormeVexServer.Templates.RelatePlus.UserControls;
using LormeVexServer.Templates.RelatePlus.UserControls.MemberUserControls;

using Calendar = LormeVexServer.Community.Calendar.Calendar;
using MyPageHandler = LormeVexServer.Community.MyPage.MyPageHandler;
using TagCloud = LormeVexServer.Common.Tags.TagCloud;
using TagHandler = LormeVexServer.Common.Tags.TagHandler;
using LormeVexServer.Templates.RelatePlus.Utils;
using LormeVexServer.Templates.RelatePlus.UserControls.ImageGalleryUserControls;

namespace LormeVexServer.Templates.RelatePlus.Pages
{
    public partial class MyFriends : Base.PageBase
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            if (!IsPostBack)
            {
                // The alias is passed through FormatContentTextNoHtml before it goes into the
                // browser title; the box title below uses the presentation name instead.
                CustomTitle = String.Format("{0}'s {1}", DisplayUser.Alias.FormatContentTextNoHtml(), Translate("/pagetitles/myfriends"));

                tbMyFriends.Title = String.Format("{0}'s Friends", DisplayUser.GetPresentationName());

                ucMyCard.DisplayUser = DisplayUser;
                ucMyCard.DataBind();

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

                // The first view is page 1 of the most recent listing, sorted by newest contact.
                BindFriends(1, ListingType.MostRecent);

                ucMembersTagCloud.TagCloud = TagHandler.Instance.GetTagCloud(ucMembersTagCloud.Limit);

                ucMembersTagCloud.DataBind();
                lbAllFriends.CommandName = ((int)ListingType.Alphabetical).ToString();
                lbOnlineFriends.CommandName = ((int)ListingType.Online).ToString();
                lbMostRecentFriends.CommandName = ((int)ListingType.MostRecent).ToString();
            }
            // This call sits outside the postback check, so the quick links are bound again on
            // every request, unlike the other controls here.
            ucMyQuickLinks.DataBind();
        }

        protected void ucMembers_OnMembersChanged(object sender, ItemsChangedEventArgs e)
        {
            // The list control reports both the new page and its current listing type, so paging
            // keeps whichever order was chosen.
            BindFriends(e.NewPageIndex, e.ListType);
        }

        /// <summary>
        /// Filter click handler
        /// </summary>
        protected void lbFilter_Command(object sender, CommandEventArgs e)
        {
            // Turns the numeric command name set in OnLoad back into a ListingType and restarts at
            // page 1.
            var filter = (ListingType)Convert.ToInt32(e.CommandName);

            BindFriends(1, filter);
        }

        private void BindFriends(int page, ListingType listType)
        {
            // Starts with an empty collection and a zero count, so a listing type that no case
            // matches binds an empty list with a total of 0.
            int totalItems = 0;
            var contactRelationCollection = new ContactRelationCollection();
            var members = new UserCollection();

            switch (listType)
            {
                case ListingType.Alphabetical:
                    // Fetches published relations seen from the displayed user as initiator,
                    // sorted by the friend's alias from A to Z; totalItems receives the full count
                    // for paging.
                    contactRelationCollection = ContactHandler.Instance.GetContacts(
                            DisplayUser,
                            Perspective.FromInitiator,
                            EntityStatus.Published,
                            null,
                            page,
                            ucMembers.PageSize,
                            out totalItems,
                            new ContactRelationSortOrder[] { new ContactRelationSortOrder(ContactRelationSortField.AliasFriend, LormeVexServer.Common.Sorting.SortingDirection.Ascending) });
                    break;
                case ListingType.MostRecent:
                    contactRelationCollection = ContactHandler.Instance.GetContacts(
                            DisplayUser,
                            Perspective.FromInitiator,
                            EntityStatus.Published,
                            null,
                            page,
                            ucMembers.PageSize,
                            out totalItems,
                            new ContactRelationSortOrder[] { new ContactRelationSortOrder(ContactRelationSortField.DateCreated, LormeVexServer.Common.Sorting.SortingDirection.Descending) });

                    break;
                case ListingType.Online:
                    // Online friends come from a separate call that takes the same arguments and
                    // also sorts by alias.
                    contactRelationCollection = ContactHandler.Instance.GetContactsOnline(
                            DisplayUser,
                            Perspective.FromInitiator,
                            EntityStatus.Published,
                            null,
                            page,
                            ucMembers.PageSize,
                            out totalItems,
                            new ContactRelationSortOrder[] { new ContactRelationSortOrder(ContactRelationSortField.AliasFriend, LormeVexServer.Common.Sorting.SortingDirection.Ascending) });
                    break;
            }
            // Only the contact user of each relation goes to the list; the rest of the relation
            // data is not passed on.
            foreach (var member in contactRelationCollection)
            {
                members.Add(member.ContactUser);
            }

            ucMembers.MemberCollection = members;
            ucMembers.TotalCount = totalItems;
            ucMembers.PageSize = ucMembers.PageSize;
            ucMembers.ListingBoxFilter = listType;
            ucMembers.Mode = UsersListMode.Friends;
            // Mode and DisplayUser are set again on every bind, together with the new data and
            // count.
            ucMembers.DisplayUser = DisplayUser;
            ucMembers.DataBind();
        }
    }
}
