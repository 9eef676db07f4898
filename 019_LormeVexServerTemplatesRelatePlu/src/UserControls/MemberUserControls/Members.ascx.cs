using System;
using System.Linq;
using System.Web.UI.WebControls;
using LormeVexServer.Common.Security;
using LormeVexServer.Community.Contact;
using LormeVexServer.Community.MyPage;
using LormeVexServer.Templates.RelatePlus.Utils;
using LormeVexServer.Templates.RelatePlus.WebControls;
using LormeVexServer.Templates.RelatePlus.UserControls.Base;
using LormeVexServer.Common.Cache;
using LormeVexServer.Community;

namespace LormeVexServer.Templates.RelatePlus.UserControls.MemberUserControls
{
    /// <summary>
    /// Displays either a list of a member responsible depending on the  <see cref="UsersListMode" />.
    /// </summary>
    /// <remarks>
    /// Properties {TotalCount and PageNumber} inherited from <see cref=" ListingBoxControlBase">ListingBoxControlBase</see>.
    /// <para>
    /// Properties unique to this user control are {PageSize, Mode and MemberCollection}.
    /// </para></remarks>
    public partial class Members : ListingBoxControlBase
    {
        /// <summary>
        /// Occurs when the listed members change.
        /// </summary>
        public event EventHandler<ItemsChangedEventArgs> MembersChanged;

        #region Properties

        /// <summary>
        /// Gets or sets the display mode.
        /// </summary>
        /// <value>
        /// The display mode.
        /// </value>
        public UsersListMode Mode
        {
            get
            {
                // With nothing stored, the list defaults to Members mode.
                if (ViewState["userListMode"] != null)
                {
                    return (UsersListMode)ViewState["userListMode"];
                }

                return UsersListMode.Members; 
            }
            set
            {
                // Kept in ViewState so the mode survives postbacks, which the confirm handler
                // depends on when it checks for Friends mode.
                ViewState["userListMode"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the member collection.
        /// </summary>
        /// <value>
        /// The member collection.
        /// </value>
        public UserCollection MemberCollection { get; set; }

        /// <summary>
        /// Gets or sets the size of the page.
        /// </summary>
        /// <value>
        /// The size of the page.
        /// </value>
        public int PageSize
        {
            get
            {
                // Page size lives on the pager, so it affects paging as soon as TotalCount is set.
                return pgrMembers.PageSize;
            }
            set
            {
                pgrMembers.PageSize = value;
            }
        }

        /// <summary>
        /// Gets or sets the total count.
        /// </summary>
        /// <value>
        /// The total item count.
        /// </value>
        /// <remarks>
        /// This property is inherited from <see cref=" ListingBoxControlBase">ListingBoxControlBase</see>.
        /// </remarks> 
        public override int TotalCount
        {
            get
            {
                // The total count is stored on the pager, which uses it with PageSize to work out
                // the page count.
                return pgrMembers.ItemCount;
            }
            set
            {
                pgrMembers.ItemCount = value;
            }
        }

        /// <summary>
        /// Gets or sets the current page number.
        /// </summary>
        /// <value>
        /// The page number.
        /// </value>
        /// <remarks>
        /// This property is inherited from <see cref=" ListingBoxControlBase">ListingBoxControlBase</see>.
        /// </remarks> 
        public int PageNumber
        {
            get
            {
                return pgrMembers.CurrentPage;
            }
            set
            {
                pgrMembers.CurrentPage = value;
            }
        }

        #endregion

        /// <summary>
        /// Binds a data source to the invoked server control and all its child controls.
        /// </summary>
        public override void DataBind()
        {            
            // With no collection the list is not rebound and keeps whatever it already showed.
            if (MemberCollection != null)
            {
                lvMembers.DataSource = MemberCollection;
                lvMembers.DataBind();
            }
        }

        /// <summary>
        /// Event fired when the owner/admin clicks the remove friendship button, displayed only for the owner/admin when the users 
        /// is in the Friends mode.
        /// </summary>
        /// <param name="sender">LinkButton object.</param>
        /// <param name="e">CommandEventArgs object.</param>
        protected void lbDeleteFriendship_Command(object sender, CommandEventArgs e)
        {
            // Only the page owner or an admin gets the confirmation; other users' clicks do
            // nothing.
            if (IsCurrentUserAdminOrOwner(DisplayUser))
            {
                // The command argument is the friend's user ID, which the confirm handler later
                // uses for lookup.
                ucConfirmFriendship.EntityId = Convert.ToInt32(e.CommandArgument);
                ucConfirmFriendship.Visible = true;
                ucConfirmFriendship.DataBind();
            }
        }

        /// <summary>
        /// Event fire when the owner/admin confirms the deletion of the friendship.
        /// </summary>
        /// <param name="sender">Confirmation control object.</param>
        /// <param name="e">Event arguments for the confirmation delete operation.</param>
        protected void ucConfirmFriendship_Confirmed(object sender, ConfirmEventArgs e)
        {
            // Both the mode and the owner or admin check are repeated on confirm, since the ID
            // comes back on a separate postback.
            if (Mode == UsersListMode.Friends && IsCurrentUserAdminOrOwner(DisplayUser))
            {
                // The stored ID is resolved to the friend user, and the relation between that user
                // and the displayed user's page contact is removed.
                User user = (User)CommunitySystem.CurrentContext.DefaultSecurity.GetUser(e.EntityId);
                LormeVexServer.Community.MyPage.MyPage myPage = MyPageHandler.Instance.GetMyPage(DisplayUser);
                ContactRelation contactRelation = ContactHandler.Instance.GetContactRelation(myPage.Contact, user);
                ContactHandler.Instance.RemoveContactRelation(contactRelation);
                
                // Returns to page 1 after removal because the member count, and with it the page
                // count, has shrunk.
                OnMembersChanged(sender, new ItemsChangedEventArgs(1, base.ListingBoxFilter));
            }
        }

        /// <summary>
        /// Determines whether this instance can remove the relation between MyPage/Contact and the given user, friend/blocked user.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <returns>
        /// True if the current user is the owner or an admin, otherwise false.
        /// </returns>
        protected bool CanRemoveRelation(IUser user)
        {
            // The user argument is not used; removal rights depend only on whether the current
            // user owns the displayed page or is an admin.
            return IsCurrentUserAdminOrOwner(DisplayUser);
        }

        /// <summary>
        /// Event fired when a new page is selected in the pager.
        /// </summary>
        /// <param name="sender">The pager object that contains the event.</param>
        /// <param name="e">Event arguments.</param>
        protected void pgrMembers_CurrentPageChanged(object sender, PagerEventArgs e)
        {
            // Page changes keep the current listing filter; the owner of the event reloads the
            // collection.
            OnMembersChanged(sender, new ItemsChangedEventArgs(e.NewPageIndex, base.ListingBoxFilter));
        }

        /// <summary>
        /// Get the user presentation name to be used in the list names.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="formatText">if set to <c>true</c> the text is HTML encoded and white spaces are removed.</param>
        /// <returns>
        /// Returns the text string member name
        /// </returns>
        /// <remarks>
        /// The format text flag is used when the text presented is in a title (does not show HTML) or it is to be 
        /// used AJAX and some chracters must be encoded (work around).
        /// </remarks>
        protected string GetPresentationName(IUser user, bool formatText)
        {
            // Names are cut at 100 characters and words split every 15 characters so long names
            // wrap in the list.
            return user.GetPresentationName(100, formatText).SplitLongWords(15, " ");
        }

        /// <summary>
        /// Gets the user URL.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <returns>
        /// The user URL.
        /// </returns>
        protected string GetPortraitUrl(IUser user)
        {
            // Uses the tiny portrait size for list entries.
            return user.GetPortraitUri(ImageSize.Tiny).ToString();
        }

        /// <summary>
        /// Gets the member page URL.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <returns>
        /// The member page URL.
        /// </returns>
        protected string GetMyPageUrl(IUser user)
        {
            return user.GetMyPageUri().ToString();
        }

        /// <summary>
        /// Raises the members changed event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="LormeVexServer.Templates.RelatePlus.Utils.ItemsChangedEventArgs"/> instance containing the event data.</param>
        protected void OnMembersChanged(object sender, ItemsChangedEventArgs e)
        {
            // With no subscribers the change is dropped and the list is not reloaded.
            if (MembersChanged != null)
            {
                MembersChanged(sender, e);
            }
        }    
    }
}
