using System;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using LormeVexServer.Common;
using LormeVexServer.Community.Club;
using LormeVexServer.Community.Forum;
using LormeVexServer.Data;
using LormeVexServer.Templates.RelatePlus.Utils;
using LormeVexServer.Templates.RelatePlus.WebControls;
using LormeVexServer.Templates.RelatePlus.UserControls.Base;
using LormeVexServer.Common.Security;

namespace LormeVexServer.Templates.RelatePlus.UserControls.ForumUserControls
{
    /// <summary>
    /// Displays a list of the latest topics.
    /// </summary>
    /// <remarks>
    ///  Properties {TotalCount, Title and PageNumber} inherited from <see cref=" ListingBoxControlBase">ListingBoxControlBase</see>.
    ///  <para>
    ///  Properties unique to this user control are {RoomTopics, PageSize,ViewTopicUri, <see cref="CurrentClub"/> and CurrentPage}.
    /// </para></remarks>
    public partial class Topics : ListingBoxControlBase
    {
        
        /// <summary>
        /// Caches the club loaded from ViewState so the club is fetched at most once per request;
        /// only the club ID survives postbacks.
        /// </summary>
        private Club _currentClub;

        /// <summary>
        /// Occurs when the listed topics change.
        /// </summary>
        public event EventHandler<ItemsChangedEventArgs> ItemsChanged;

        /// <summary>
        /// Gets or sets the room topics.
        /// </summary>
        /// <value>
        /// The room topics.
        /// </value>
        public MessageCollection RoomTopics { get; set; }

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
                // Page size lives on the pager, so setting it before binding changes how the pager
                // splits TotalCount.
                return pgrTopics.PageSize;
            }
            set
            {
                pgrTopics.PageSize = value;
            }
        }

        /// <summary>
        /// Gets or sets the total count.
        /// </summary>
        /// <value>
        /// The total count.
        /// </value>
        /// <remarks>
        /// This property is inherited from <see cref=" ListingBoxControlBase">ListingBoxControlBase</see>.
        /// </remarks>
        public override int TotalCount
        {
            get
            {
                // The total count is held by the pager, which uses it with PageSize to work out
                // the page count, e.g. 45 items at 20 per page gives 3 pages.
                return pgrTopics.ItemCount;
            }
            set
            {
                pgrTopics.ItemCount = value;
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
                // The page number is read from the pager, so it reflects the page the user last
                // picked there.
                return pgrTopics.CurrentPage;
            }
            set
            {
                pgrTopics.CurrentPage = value;
            }
        }

        /// <summary>
        /// Gets or sets the view topic URI.
        /// </summary>
        /// <value>
        /// The view topic URI.
        /// </value>
        public Uri ViewTopicUri { get; set; }

        /// <summary>
        /// Gets or sets the current club.
        /// </summary>
        /// <value>
        /// The current club.
        /// </value>
        public Club CurrentClub
        {
            get
            {
                if (_currentClub == null && ViewState["clubId"] != null)
                {
                    // Runs only when the field is empty and an ID was stored, so after a postback
                    // the club is reloaded from its ID rather than kept as an object.
                    _currentClub = ClubHandler.Instance.GetClub(Convert.ToInt32(ViewState["clubId"]));
                }
                return _currentClub;
            }
            set
            {
                _currentClub = value;
                // Stores only the ID in ViewState; setting null clears it, so later reads return
                // null instead of reloading an old club.
                ViewState["clubId"] = value != null ? value.ID : (int?)null;
            }
        }

        /// <summary>
        /// Binds a data source to the invoked server control and all its child controls.
        /// </summary>
        public override void DataBind()
        {
            // Set up the title based on the topic type being displayed, Topics or New topics.
            if (!string.IsNullOrEmpty(Title))
            {
                // An explicit Title wins; otherwise the heading shows the translated label with
                // the total count in parentheses.
                tbTopics.Title = Title;
            }
            else
            {
                // Reads TotalCount, so the count must be set before DataBind or the heading shows
                // a stale number.
                tbTopics.Title = string.Format("{0} ({1})", Translate("/forum/topiclistingtitle"), TotalCount);
            }

            // RoomTopics is assigned as is; the caller supplies only the topics for the current
            // page.
            lvTopics.DataSource = RoomTopics;
            lvTopics.DataBind();
        }

        /// <summary>
        /// Event fired when a new page is selected in the pager.
        /// </summary>
        /// <param name="sender">The pager object that contains the event.</param>
        /// <param name="e">Event arguments.</param>
        protected void pgrTopics_CurrentPageChanged(object sender, PagerEventArgs e)
        {
            // The page change is only reported through the event; the owner of this control must
            // reload RoomTopics and call DataBind again.
            OnItemsChanged(sender, new ItemsChangedEventArgs(e.NewPageIndex, base.ListingBoxFilter));
        }

        /// <summary>
        /// Event fired when the admin/author clicks the delete button next to the title of topic in the topics list.
        /// </summary>
        /// <param name="sender">LinkButton sender object.</param>
        /// <param name="e">Command event arguments of the LinkButton.</param>
        /// <remarks>
        /// This event handler makes sure that the logged in user has the rights to delete the topic and then
        /// activates the confirmation control to get user's confirmation before deleting the topic.
        /// </remarks>
        protected void lbDelete_Command(object sender, CommandEventArgs e)
        {
            // The command argument is the topic ID; the topic is reloaded so a deleted topic or a
            // stale ID falls through to the refresh branch.
            int topicId = Convert.ToInt32(e.CommandArgument.ToString());
            Topic topic = ForumHandler.Instance.GetTopic(topicId);
            // Rights are checked before the confirmation is shown, and checked again on confirm,
            // because the confirmed ID comes back on a later postback.
            if (topic != null && HasRemoveAccessRights(topic))
            {
                ucConfirm.EntityId = topicId;
                ucConfirm.Visible = true;
                ucConfirm.DataBind();
            }
            else
            {
                // Refresh the list if the user have no rights to edit/delete the topic..
                OnItemsChanged(this, new ItemsChangedEventArgs(1, base.ListingBoxFilter));
            }
        }

        /// <summary>
        /// Event fired when the logged in user moderator/admin confirms the deletion of the topic.
        /// </summary>
        /// <param name="sender">Confirmation control object.</param>
        /// <param name="e">Event arguments for the confirmation delete operation.</param>
        protected void ucConfirm_Confirmed(object sender, ConfirmEventArgs e)
        {
            // Make sure that the admin/moderaor has appropriate rights and delete the topic.
            Topic topic = ForumHandler.Instance.GetTopic(e.EntityId);
            // The topic is fetched again by ID at confirm time, so a topic removed in the meantime
            // is skipped and access is checked against its current state.
            if (topic != null && HasRemoveAccessRights(topic))
            {
                ForumHandler.Instance.RemoveTopic(topic);
            } 
            
            // Update the topics list to reflect the changes made due to the topic deletion.
            OnItemsChanged(this, new ItemsChangedEventArgs(pgrTopics.CurrentPage, base.ListingBoxFilter));
        }

        /// <summary>
        /// Returns the topic topic subject depending on the scenario.
        /// </summary>
        /// <remarks>
        /// If there is a current page in display in a club then this user control displayed this club only topics, so subject in this 
        /// case is going to be the topic subject. 
        /// If no club in current page then the user control is displaying cross clubs forums, hence only special permission 
        /// user can check other club subject. for others "Club" label is shown beside other clubs topics.
        /// </remarks>
        /// <returns>
        /// The topic subject.
        /// </returns>
        protected string GetTopicSubject(Topic topic)
        {
            // no current club,so showing list of cross clubs and cant just disply this information until the logged in user have rights
            if (CurrentClub == null)
            {
                // get club and, if found, do further checks before displaying.
                Club topicClub = topic.GetBelongsToClub();
                // Topics that belong to no club are always shown by subject; only club topics can
                // be hidden.
                if (topicClub != null)
                {
                    // if the user is logged in and (is club member or an admin)
                    if (CurrentUser != null)
                    {
                        // Members of the topic's club and admins or moderators see the real
                        // subject; anyone else, including anonymous users, gets the club label.
                        if (topicClub.IsClubMember(CurrentUser) || CurrentUser.IsAdminOrModerator())
                        {
                            // Long words are broken every 20 characters so an unbroken subject
                            // cannot stretch the list layout.
                            return topic.Header.FormatContentTextNoHtml().SplitLongWords(20, " ");
                        }
                    }

                    // Return a "club Topic" in case the topic belongs to a club and the user have no rights to view the subject.
                    return Translate("/forum/clubtopic");
                }
            }

            // User have rights to view this topic subject.
            return Server.HtmlEncode(topic.Header).SplitLongWords(20, " ");
        }

        /// <summary>
        /// Get the url for each topic.
        /// </summary>
        /// <returns>
        /// The topic url.
        /// </returns>
        /// <param name="topic"></param>
        /// <remarks>This method is invoked for all the logged in/out users if they click the topic subject link.</remarks>
        protected string GetTopicUrl(Topic topic)
        {
            // With a configured view page the link points there with the topic ID; otherwise the
            // topic's own URI is used.
            if (ViewTopicUri != null)
            {
                var urlBuilder = new UrlBuilder(ViewTopicUri);
                urlBuilder.QueryCollection.Add("topicId", topic.ID.ToString());

                // With friendly URLs on, the query string link is rewritten into its external form
                // before it is returned.
                if (LormeVexServer.Web.UrlRewriteProvider.IsFurlEnabled)
                {
                    Global.UrlRewriteProvider.ConvertToExternal(urlBuilder, ViewTopicUri, System.Text.Encoding.UTF8);
                }

                // Returns the builder, which is turned into its URL string on return.
                return urlBuilder;
            }
            return topic.GetTopicUri().ToString();
        }

        /// <summary>
        /// Gets the date of latest post.
        /// </summary>
        /// <param name="topic">The topic.</param>
        /// <returns>
        /// The date of latest post.
        /// </returns>
        protected string GetDateOfLatestPost(Topic topic)
        {
            Reply lastReply = topic.LastReply;

            if (lastReply != null)
            {
                // An edited reply shows its modified time, so latest activity covers edits as well
                // as new replies.
                if (lastReply.Changed)
                {
                    return lastReply.Modified.FormatTimeSince();
                }
                else
                {
                    return lastReply.Created.FormatTimeSince();
                }
            }
            else
            {
                // A topic with no replies shows its own creation time.
                return topic.Created.FormatTimeSince();
            }
        }

        /// <summary>
        /// Gets the number of replies.
        /// </summary>
        /// <param name="topic">The topic.</param>
        /// <returns>
        /// Number of replies to a topic as a string.
        /// </returns>
        protected string GetNumOfReplies(Topic topic)
        {
            return topic.NumReplies.ToString();
        }

        /// <summary>
        /// Gets the name of the author of the last post in the topic.
        /// </summary>
        /// <param name="topic">The topic.</param>
        /// <returns>
        /// The name of the author.
        /// </returns>
        protected string GetAuthor(Topic topic)
        {
            Reply reply = topic.LastReply;

            if (reply != null)
            {
                // The name shown is the last replier's, or the topic starter's when there are no
                // replies; 100 is passed as the length argument.
                return reply.Author.GetPresentationName(100, true);
            }
            else
            {
                return topic.Author.GetPresentationName(100, true);
            }
        }

        /// <summary>
        /// Gets the correct url of the author of the topics or the last post, if the author is a user.
        /// </summary>
        /// <returns>
        /// The et author URL.
        /// </returns>
        /// <param name="topic"></param>
        protected string GetAuthorUrl(Topic topic)
        {
            Reply reply = topic.LastReply;

            if (reply != null)
            {
                UserAuthor author = reply.Author as UserAuthor;

                // Check if author is a user
                if (author != null)
                {
                    // Only user authors link to a member page; other author types, or a missing
                    // user, give an empty URL.
                    return author.GetActionValueFromUserOrDefault<string>(string.Empty, user => user.GetMyPageUri().ToString());
                }
            } 

            // Reached when there is no reply or the last reply's author is not a user, so the link
            // then follows the topic starter.
            UserAuthor newauthor = topic.Author as UserAuthor;

            return newauthor.GetActionValueFromUserOrDefault<string>(string.Empty, user => user.GetMyPageUri().ToString());
            
        }

        /// <summary>
        /// Raises the items changed event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="LormeVexServer.Templates.RelatePlus.Utils.ItemsChangedEventArgs"/> instance containing the event data.</param>
        protected void OnItemsChanged(object sender, ItemsChangedEventArgs e)
        {
            // With no subscribers the change is dropped and nothing rebinds the list.
            if (ItemsChanged != null)
            {
                ItemsChanged(sender, e);
            }
        }
    }
}
