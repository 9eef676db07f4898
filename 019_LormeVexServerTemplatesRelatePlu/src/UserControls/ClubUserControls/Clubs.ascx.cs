using System;
using System.Web.UI.WebControls;
using LormeVexServer.Community.Club;
using LormeVexServer.Community.NewsFeed;
using LormeVexServer.Templates.RelatePlus.UserControls.Base;
using LormeVexServer.Templates.RelatePlus.Utils;
using LormeVexServer.Templates.RelatePlus.WebControls;
using LormeVexServer.Web.WebControls;

namespace LormeVexServer.Templates.RelatePlus.UserControls.ClubUserControls
{
    /// <summary>
    /// The code behind for the Clubs user control.
    /// </summary>
    public partial class Clubs : ListingBoxControlBase
    {
        #region Properties

        /// <summary>
        /// Gets or sets the list of clubs.
        /// </summary>
        public ClubCollection clubItems { get; set; }

        /// <summary>
        /// Gets or sets the page size
        /// </summary>
        public int PageSize
        {
            get
            {
                return this.pgrClubs.PageSize;
            }
            set
            {
                this.pgrClubs.PageSize = value;
            }
        }

        /// <summary>
        /// Gets or sets the total clubs
        /// </summary>
        public override int TotalCount
        {
            // The total lives on the pager, which uses it with PageSize to work out the page
            // count.
            get
            {
                return this.pgrClubs.ItemCount;
            }
            set
            {
                this.pgrClubs.ItemCount = value;
            }
        }

        /// <summary>
        /// Gets or sets the page number
        /// </summary>
        public int PageNumber
        {
            get
            {
                return this.pgrClubs.CurrentPage;
            }
            set
            {
                this.pgrClubs.CurrentPage = value;
            }
        }

        /// <summary>
        /// Gets or sets whether or not this page is currently being used for search results
        /// </summary>
        public bool IsSearch
        {
            get
            {
                // Before the first set, ViewState holds nothing and the control counts as not a
                // search.
                if (this.ViewState["isSearch"] != null)
                {
                    return Convert.ToBoolean(this.ViewState["isSearch"]);
                } 
                
                return false;
            }
            set
            {
                this.ViewState["isSearch"] = value;
            }
        }

        #endregion

        #region LormeVexServerControlBase Overrides

        /// <summary>
        /// LormeVexServerControlBase DataBind method.
        /// </summary>
        public override void DataBind()
        {
            // The list shows only what the host put in clubItems; this control does no fetching or
            // paging itself.
            this.lvClubs.DataSource = this.clubItems;
            this.lvClubs.DataBind();
        }
        #endregion

        #region Events

        /// <summary>
        /// ItemsChanged event handler.
        /// </summary>
        public event EventHandler<ItemsChangedEventArgs> ItemsChanged;

        #endregion

        #region Private Methods

        /// <summary>
        /// Gets the club owner's name string.
        /// </summary>
        /// <param name="club">The club.</param>
        /// <returns>The string.</returns>
        protected string GetClubOwner(Club club)
        {
            // Clubs can lose their owner when the owner leaves, so a missing owner shows a
            // translated placeholder.
            if (club.Owner == null)
            {
                return Translate("/club/noowner");
            }

            return club.Owner.GetPresentationName(100, true);
        }

        /// <summary>
        /// Gets the club owner's profile page url.
        /// </summary>
        /// <param name="club">The club.</param>
        /// <returns>The link.</returns>
        protected string GetOwnerUrl(Club club)
        {
            // With no owner there is no profile page, and an empty link is returned.
            if (club.Owner == null)
            {
                return string.Empty;
            }

            return club.Owner.GetMyPageUri().ToString();
        }

        /// <summary>
        /// Gets the club url.
        /// </summary>
        /// <param name="club">The club.</param>
        /// <returns>The url.</returns>
        protected string GetClubUrl(Club club)
        {
            return club.GetClubUri().ToString();
        }

        /// <summary>
        /// Gets the club creation date.
        /// </summary>
        /// <param name="club">The club.</param>
        /// <returns>The formated date string.</returns>
        protected string GetCreatedDate(Club club)
        {
            return club.Created.FormatShortDate();
        }

        /// <summary>
        /// Gets the club presentation image.
        /// </summary>
        /// <param name="club">The club.</param>
        /// <returns>The url.</returns>
        protected string GetClubImageUrl(Club club)
        {
            return club.GetPresentationImageUri(ImageSize.Small).ToString();
        }

        /// <summary>
        /// Gets the club presentation image alt text.
        /// </summary>
        /// <param name="club">The club.</param>
        /// <returns>The text.</returns>
        protected string GetClubImageAltText(Club club)
        {
            return string.Format(Translate("/club/presentationimagealttext"), club.Header.FormatContentTextNoHtml());
        }

        /// <summary>
        /// Gets the club name string.
        /// </summary>
        /// <param name="club">The club.</param>
        /// <returns>The text.</returns>
        protected string GetClubName(Club club)
        {
            // Words over 30 characters are split with a space so long names cannot stretch the
            // layout.
            return club.Header.FormatContentTextNoHtml().SplitLongWords(30, " ");
        }

        /// <summary>
        /// Gets the club description.
        /// </summary>
        /// <param name="club">The club.</param>
        /// <returns>The text.</returns>
        protected string GetDescription(Club club)
        {            
            // The body is cropped to 250 characters before HTML is stripped, so markup counts
            // toward the limit and the visible text can be shorter.
            return club.Body.Crop(250).FormatContentTextNoHtml();
        }

        /// <summary>
        /// Gets the security status.
        /// </summary>
        /// <param name="club">The club.</param>
        /// <returns>The status.</returns>
        protected string GetSecurityStatus(Club club)
        {
            return club.SecurityStatus.ToString();
        }

        /// <summary>
        /// Determines whether the current user can join the club.
        /// </summary>
        /// <param name="club">The club.</param>
        /// <returns>True if the user is not already a member of the club and has not requested membership.</returns>
        protected bool IsJoinable(Club club)
        {
            // Any membership record, including a pending request, makes the club not joinable;
            // anonymous visitors can never join.
            return CurrentUser != null && ClubHandler.Instance.GetMembership(club, CurrentUser) == null;
        }

        /// <summary>
        /// Determines whether the current user's membership request is pending.
        /// </summary>
        /// <param name="club">The club.</param>
        /// <returns>True if the user's membership request is still pending.</returns>
        protected bool IsRequested(Club club)
        {
            // Anonymous visitors have no membership, so there is never a pending request to show.
            if (CurrentUser == null)
            {
                return false;
            }

            LormeVexServer.Community.Club.Membership membership = ClubHandler.Instance.GetMembership(club, CurrentUser);
            if (membership == null)
            {
                return false;
            }

            return membership.MembershipType == MembershipType.RequestForMembership;
        }

        /// <summary>
        /// Determines whether the club is accessable for the user.
        /// </summary>
        /// <param name="club">The club.</param>
        /// <returns>True if the club security status is Open, or if the user is a member of the club, or if current user is admin or moderator.</returns>
        protected bool IsClubAccessable(Club club)
        {
            // Closed clubs stay hidden from non-members unless the user is an admin or moderator.
            return club.SecurityStatus == SecurityStatus.Open || IsMember(club) || IsAdminOrModerator;
        }

        /// <summary>
        /// Determines whether the current user is member of the club.
        /// </summary>
        /// <param name="club">The club.</param>
        /// <returns>True if the current user is member of the club.</returns>
        protected bool IsMember(Club club)
        {
            return club.IsClubMember(CurrentUser);
        }

        /// <summary>
        /// Pager events OnItemsChanged
        /// </summary>
        /// <param name="sender">The control which is manipulating the page number or page size.</param>
        /// <param name="e">Page change event args.</param>
        protected void OnItemsChanged(object sender, ItemsChangedEventArgs e)
        {
            // Copying is not done here; the handler is invoked only when a listener is attached.
            if (this.ItemsChanged != null)
            {
                this.ItemsChanged(sender, e);
            }
        }
        
        /// <summary>
        /// Pager events OnCurrentPageChanged
        /// </summary>
        /// <param name="sender">The control which is manipulating the page number or page size.</param>
        /// <param name="e">Page change event args.</param>
        protected void pgrClubs_CurrentPageChanged(object sender, PagerEventArgs e)
        {
            // The new page index goes to the host through ItemsChanged; this control does not
            // reload its own list.
            this.OnItemsChanged(this, new ItemsChangedEventArgs(e.NewPageIndex, ListingBoxFilter));
        }

        /// <summary>
        /// Called on delete confirmation.
        /// </summary>
        /// <param name="sender">Source caller.</param>
        /// <param name="e">Event args.</param>
        protected void ucConfirm_Confirmed(object sender, ConfirmEventArgs e)
        {
            // The confirm dialog only carries the entity id, so the club is reloaded and the
            // admin-or-owner check is repeated; a postback that skips lbDelete_Command still
            // cannot delete without it.
            Club club = ClubHandler.Instance.GetClub(e.EntityId);
            if (club != null
                && IsCurrentUserAdminOrOwner(club.Owner))
            {
                ClubHandler.Instance.RemoveClub(club);
                // After removal the host is asked to rebind the same page and filter, so the
                // deleted club disappears.
                this.OnItemsChanged(this, new ItemsChangedEventArgs(this.pgrClubs.CurrentPage, ListingBoxFilter));
            }
        }

        /// <summary>
        /// LinkButton deletes the club
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">Contains the club's ID</param>
        protected void lbDelete_Command(object sender, CommandEventArgs e)
        {
            if (this.CurrentUser == null)
            {
                return;
            }

            // CommandArgument holds the club ID as text; a value that is not an integer makes
            // Convert.ToInt32 throw.
            Club club = ClubHandler.Instance.GetClub(Convert.ToInt32(e.CommandArgument.ToString()));
            if (club != null 
                && IsCurrentUserAdminOrOwner(club.Owner))
            {
                // Nothing is deleted here; the id is parked on the confirm control and deletion
                // happens only in ucConfirm_Confirmed.
                this.ucConfirm.EntityId = club.ID;
                this.ucConfirm.Visible = true;
                this.ucConfirm.DataBind(); 
            }
        }

        /// <summary>
        /// LinkButton handler adding the current user as a member of the selected club
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">Contains the club's ID</param>
        protected void lbJoin_Command(object sender, CommandEventArgs e)
        {
            if (this.CurrentUser == null)
            {
                return;
            }

            Club club = ClubHandler.Instance.GetClub(Convert.ToInt32(e.CommandArgument.ToString()));
            // Members are ignored, so a repeated Join click on a member does not add a second
            // membership.
            if (club != null
                && !club.IsClubMember(this.CurrentUser))
            {
                // Open clubs grant full membership at once and post a news item; any other status
                // only records a request that needs approval.
                if (club.SecurityStatus == SecurityStatus.Open)
                {
                    // Become member
                    LormeVexServer.Community.Club.Membership membership = new LormeVexServer.Community.Club.Membership(this.CurrentUser, club);
                    // The membership returned by AddMembership is the stored one, and it is the
                    // entity attached to the story below.
                    membership = ClubHandler.Instance.AddMembership(membership);

                    // Publish in to the users newsfeed
                    LormeVexServer.Common.EntityCollection entities = new LormeVexServer.Common.EntityCollection();
                    entities.Add(membership);
                    // The story goes to the joining user's Buddy feed, with the user as author and
                    // the club as the story's object.
                    NewsFeed newsFeed = NewsFeedHandler.Instance.GetNewsFeedByUser(membership.User, NewsFeedType.Buddy);

                    NewsFeedStory story = new NewsFeedStory(
                        new NewsFeedAction(Properties.Settings.Default.ActionClubMembership, NewsFeedActionCapability.NounVerbObject), 
                        LormeVexServer.Common.AuthorHandler.Instance.ChangeAuthor(null, new LormeVexServer.Common.UserAuthor(membership.User)), 
                        entities, 
                        club);

                    // The story must be added first so that PublishStory receives the stored
                    // instance.
                    story = NewsFeedHandler.Instance.AddStory(story);
                    NewsFeedHandler.Instance.PublishStory(newsFeed, story);

                    this.OnItemsChanged(this, new ItemsChangedEventArgs(this.pgrClubs.CurrentPage, ListingBoxFilter));
                }
                else
                {
                    // Membership is quickly requested
                    LormeVexServer.Community.Club.Membership memberRequest = new LormeVexServer.Community.Club.Membership(this.CurrentUser, club);
                    // Marking the request type is what makes IsRequested report true and keeps
                    // IsJoinable false for this user.
                    memberRequest.MembershipType = MembershipType.RequestForMembership;
                    ClubHandler.Instance.AddMembership(memberRequest);

                    this.OnItemsChanged(this, new ItemsChangedEventArgs(this.pgrClubs.CurrentPage, ListingBoxFilter));
                }
            }
        }

        /// <summary>
        /// LinkButton handler for removing the current user as member of the club
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">Contains the club's ID</param>
        protected void lbLeave_Command(object sender, CommandEventArgs e)
        {
            // Unlike Join and Delete, this does not check CurrentUser first; the IsClubMember
            // check is the only gate before the confirm is shown.
            Club club = ClubHandler.Instance.GetClub(Convert.ToInt32(e.CommandArgument.ToString()));
            if (club != null
                && club.IsClubMember(this.CurrentUser))
            {
                this.ucConfirmLeaveClub.EntityId = club.ID;
                this.ucConfirmLeaveClub.Visible = true;
                this.ucConfirmLeaveClub.DataBind(); 
            }
        }

        /// <summary>
        /// Called on leave club confirmation.
        /// </summary>
        /// <param name="sender">Source caller.</param>
        /// <param name="e">Event args.</param>
        protected void ucConfirmLeaveClub_Confirmed(object sender, ConfirmEventArgs e)
        {
            // The membership is checked again on confirm because it may have changed between
            // showing the dialog and confirming.
            Club result = ClubHandler.Instance.GetClub(e.EntityId);
            if (result != null
                && result.IsClubMember(this.CurrentUser))
            {
                // Club from GetClub is read-only; Owner can only be cleared on a writable clone,
                // which UpdateClub then persists.
                Club club = result.CreateWritableClone() as Club;

                // If the current user is owner of the club, remove the ownership.
                if (club.Owner != null && club.Owner.ID == this.CurrentUser.ID)
                {
                    club.Owner = null;
                    ClubHandler.Instance.UpdateClub(club);
                }

                // The membership is fetched again right before removal rather than reused from the
                // check, since only the club and user identify it here.
                LormeVexServer.Community.Club.Membership memberShip = ClubHandler.Instance.GetMembership(club, this.CurrentUser);
                ClubHandler.Instance.RemoveMembership(memberShip);

                this.OnItemsChanged(this, new ItemsChangedEventArgs(this.pgrClubs.CurrentPage, ListingBoxFilter));
            }
        }

        #endregion
    }
}
