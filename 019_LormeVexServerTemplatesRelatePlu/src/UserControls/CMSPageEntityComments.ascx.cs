/*
 * Lists, pages, adds and removes comments attached to a CMS page entity, which is identified by
 * page guid, language and work ID. DataBind checks provider support, then BindComments fetches one
 * page of active comments, oldest first, and binds it to the list view. Page size, page number and
 * total count all live in the pager control. Posting creates the stored page entity when the first
 * comment is made, and deleting goes through a confirm control before removal. The entity's three
 * keys are kept in ViewState across postbacks, so CurrentEntity must be set before view state is
 * saved.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using LormeVexServer.BaseLibrary;
using LormeVexServer.Common.Comments;
using LormeVexServer.Community;
using LormeVexServer.Core;
using LormeVexServer.Templates.RelatePlus.UserControls.Base;
using LormeVexServer.Templates.RelatePlus.Utils;
using LormeVexServer.Templates.RelatePlus.WebControls;
using LormeVexServer.Data.Querying;
using LormeVexServer.Data.Entity;
using LormeVexServer.Common;
using LormeVexServer.CommonLibrary;
using PageBase = LormeVexServer.Templates.RelatePlus.Pages.Base.PageBase;
using LormeVexServer.Data;
using LormeVexServer.Security;
using LormeVexServer.Templates.RelatePlus.Pages;
using LormeVexServer.Sample.DynamicDataStoreEntity;

namespace LormeVexServer.Templates.RelatePlus.UserControls
{
    public partial class CMSPageEntityComments : ListingBoxControlBase
    {
        /// <summary>
        /// Static, so the cached answer is shared by every instance of the control; it is filled on
        /// the first read of IsCMSPageEntitySupported.
        /// </summary>
        private static bool? _isCMSPageEntitySupported;
        /// <summary>
        /// Admins and moderators never need moderation. Others need it only when the page's
        /// CommentsNeedModeration value is true; a null value casts to null and counts as false.
        /// </summary>
        private bool CommentsNeedModeration
    {
        get
        {
            if (CurrentUser != null && CurrentUser.IsAdminOrModerator())
            {
                return false;
            }

            bool? value = (bool?)CurrentPage["CommentsNeedModeration"];

            return value == true;
        }
    }

        public virtual bool IsCMSPageEntitySupported
        {
            get
            {
                if (!_isCMSPageEntitySupported.HasValue)
                {
                    // Support means an entity provider is registered for CMSPageEntity; the lookup
                    // runs once and is then cached.
                    _isCMSPageEntitySupported = (EntityProviderHandler.Instance.GetEntityProvider(typeof(CMSPageEntity)) != null);
                }
                return _isCMSPageEntitySupported.Value;
            }
            set
            {
                // Writes the static cache, so the override changes the answer for every instance,
                // not just this one.
                _isCMSPageEntitySupported = value;
            }
        }

        #region Public Properties

        /// <summary>
        /// This property, TotalCount and PageNumber all delegate to the pager, so paging state is
        /// held by the pager control, not by this class.
        /// </summary>
        public virtual int PageSize
        {
            get { return this.pgrEntries.PageSize; }
            set { this.pgrEntries.PageSize = value; }
        }

        public override int TotalCount
        {
            get { return this.pgrEntries.ItemCount; }
            set { this.pgrEntries.ItemCount = value; }
        }

        public virtual int PageNumber
        {
            get { return this.pgrEntries.CurrentPage; }
            set { this.pgrEntries.CurrentPage = value; }
        }

        public virtual CMSPageEntity CurrentEntity { get; set; }

        public virtual CommentCollection Comments { get; set; }

        public virtual bool Enabled { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Does nothing when no provider exists. The title is copied only when non-empty. When
        /// Comments is still null, the list view is not rebound.
        /// </summary>
        public override void DataBind()
        {
            if (!IsCMSPageEntitySupported)
            {
                return;
            }

            BindComments();

            if (!string.IsNullOrEmpty(this.Title))
                this.tbPageDataCommentsBox.Title = this.Title;

            if (this.Comments != null)
            {
                this.lvEntries.DataSource = this.Comments;
                this.lvEntries.DataBind();
            }
        }

        protected virtual void BindComments()
        {
            if (this.CurrentEntity != null)
            {
                // If no stored entity exists yet, no comment has been posted for this page;
                // Comments and TotalCount then keep their previous values.
                CMSPageEntity dataStore = CMSPageEntityHandler.Instance.GetEntity(this.CurrentEntity.PageGuid, this.CurrentEntity.PageLanguage, this.CurrentEntity.PageWorkID);
                if (dataStore != null)
                {
                    int totalcount;
                    // Gets Active comments from any author over the full date range, for the
                    // current page, sorted by creation time ascending. The out count covers all
                    // pages and feeds the pager.
                    this.Comments = LormeVexServer.Common.Comments.CommentHandler.Instance.GetComments(EntityReference.ToEntityReference(dataStore), null, DateTime.MinValue, DateTime.MaxValue, EntityStatus.Active, this.PageNumber, this.PageSize, out totalcount, new CommentSortOrder(CommentSortField.Created, LormeVexServer.Common.Sorting.SortingDirection.Ascending));

                    this.TotalCount = totalcount;
                }
            }
        }

        #endregion

        #region Event Handlers

        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);
            // The post button is shown only when the control is enabled and a user is signed in.
            btnPostComment.Visible = this.Enabled && CurrentUser != null;
            
            // Hides the whole control when no CMSPageEntity provider is registered.
            this.Visible = this.IsCMSPageEntitySupported;
            
            this.valCommentTitle.ErrorMessage = GetErrorMessage("/cmspage/invalidcommenttitle");
        }

        protected virtual string GetAuthor(LormeVexServer.Common.Comments.IComment entry)
        {
            return entry.Author.GetPresentationName();
        }

        protected virtual string GetAuthorUrl(LormeVexServer.Common.Comments.IComment entry)
        {
            // Gives a link only for a UserAuthor whose status is Active; every other author gets
            // an empty string.
            UserAuthor author = entry.Author as UserAuthor;
            if (author != null && entry.Author.Status == EntityStatus.Active)
            {
                return author.User.GetMyPageUri().ToString();
            }
            return string.Empty;
        }

        protected virtual string GetPostedTime(LormeVexServer.Common.Comments.IComment entry)
        {
            return entry.Created.FormatTimeSince();
        }

        protected virtual string GetViews(LormeVexServer.Common.Comments.IComment entry)
        {
            return LormeVexServer.Common.Visits.VisitHandler.Instance.GetNumVisits(entry).ToString();
        }

        protected virtual string GetEntryTitle(LormeVexServer.Common.Comments.IComment entry)
        {
            // Words longer than 30 characters are split with spaces so long tokens can wrap; the
            // body below is also cropped to 250 first.
            return entry.Header.FormatOrEncodeContentText().SplitLongWords(30, " ");
        }

        protected virtual string GetEntryContent(LormeVexServer.Common.Comments.IComment entry)
        {
            return entry.Body.FormatContentTextNoHtml().Crop(250).SplitLongWords(30, " ");
        }


        /// <summary>
        /// Reloads the comment by the confirmed id and rechecks admin-or-owner rights before
        /// removing it, then adjusts the page and rebinds.
        /// </summary>
        protected void ucConfirm_Confirmed(object sender, ConfirmEventArgs e)
        {
            IComment comment = LormeVexServer.Common.Comments.CommentHandler.Instance.GetComment(Convert.ToInt32(e.EntityId));
            if (comment != null && IsCurrentUserAdminOrOwner(comment.Author))
            {
                LormeVexServer.Common.Comments.CommentHandler.Instance.RemoveComment(comment);
                this.UpdateCommentCounterAtRemove();
                this.DataBind();
            }
        }

        /// <summary>
        /// TotalCount still holds the count from before the removal. Example: page 3 with size 10
        /// gives 20 items before it; if TotalCount is 21, the removed comment was the only one on
        /// page 3, so the view steps back to page 2. Page 1 is never changed.
        /// </summary>
        protected virtual void UpdateCommentCounterAtRemove()
        {
            if (this.PageNumber > 1)
            {
                int itemsBeforeCurrentPage = this.PageSize * (this.PageNumber - 1);
                if (this.TotalCount == itemsBeforeCurrentPage + 1)
                {
                    this.PageNumber = this.PageNumber - 1;
                }
            }
        }

        protected void pgrEntries_CurrentPageChanged(object sender, PagerEventArgs e)
        {
            // The new page index must be set before DataBind, because BindComments reads
            // PageNumber.
            this.PageNumber = e.NewPageIndex;
            this.DataBind();
        }


        /// <summary>
        /// Only opens the confirm popup with the comment's id and rebinds; the actual removal waits
        /// for ucConfirm_Confirmed.
        /// </summary>
        protected void lbDelete_Command(object sender, System.Web.UI.WebControls.CommandEventArgs e)
        {
            LormeVexServer.Common.Comments.IComment entity = LormeVexServer.Common.Comments.CommentHandler.Instance.GetComment(Convert.ToInt32(e.CommandArgument.ToString()));

            if (this.HasRemoveAccessRights(entity))
            {
                ucConfirm.EntityId = entity.ID;
                ucConfirm.Visible = true;
                ucConfirm.DataBind();
                this.DataBind();
            }
        }

        protected void btnCancelComment_Click(object sender, EventArgs e)
        {
            this.txtCommentTitle.Text = string.Empty;
            this.txtCommentContent.Text = string.Empty;
            this.puComment.Visible = false;
        }

        protected void btnSendComment_Click(object sender, EventArgs e)
        {
            // Needs a signed-in user and a valid page, where the title validator must pass.
            if (CurrentUser != null && Page.IsValid)
            {
                if (this.CurrentEntity != null)
                {
                    CMSPageEntity dataStore = CMSPageEntityHandler.Instance.GetEntity(this.CurrentEntity.PageGuid, this.CurrentEntity.PageLanguage, this.CurrentEntity.PageWorkID);
                    
                    if (dataStore == null)
                    {
                        // The first comment on a page creates and stores the page entity, so the
                        // comment has something to reference.
                        dataStore = new CMSPageEntity(this.CurrentEntity.PageGuid, this.CurrentEntity.PageLanguage, this.CurrentEntity.PageWorkID);
                        CMSPageEntityHandler.Instance.AddEntity(dataStore);
                    }

                    // Read once, so the comment's status and the confirmation message agree.
                    bool commentsNeedModeration = this.CommentsNeedModeration;

                    Comment comment = new Comment(EntityReference.ToEntityReference(dataStore), txtCommentTitle.Text, txtCommentContent.Text, new UserAuthor(CurrentUser));
                    // Unchecked comments are not Active, so BindComments does not list them.
                    comment.Status = commentsNeedModeration ? EntityStatus.Unchecked : EntityStatus.Active;
                    LormeVexServer.Common.Comments.CommentHandler.Instance.AddComment(comment);

                    // Clean UP
                    txtCommentTitle.Text = string.Empty;
                    txtCommentContent.Text = string.Empty;
                    // Resets to the first page before rebinding.
                    this.PageNumber = 1;
                    this.DataBind();
                    if (commentsNeedModeration)
                    {
                        postConfirmed.Visible = true;
                        postConfirmed.DataBind();
                    }
                }
                // The popup closes even when CurrentEntity is null.
                puComment.Visible = false;
            }
        }

        protected void btnPostComment_Click(object sender, System.EventArgs e)
        {
            // Without an entity there is nothing to comment on, so the page redirects to its
            // general error page.
            if (this.CurrentEntity == null)
            {
                ((Pages.Base.PageBase)this.Page).GeneralErrorRedirect();
                return;
            }

            this.puComment.Visible = true;
            this.Page.SetFocus(this.txtCommentTitle);
        }

        

        protected override object SaveViewState()
        {
            // CurrentEntity must be set here, because its fields are read unconditionally.
            this.ViewState["PageGuid"] = this.CurrentEntity.PageGuid;
            this.ViewState["PageLanguage"] = this.CurrentEntity.PageLanguage;
            this.ViewState["PageWorkID"] = this.CurrentEntity.PageWorkID;
            
            return base.SaveViewState();
        }

        protected override void LoadViewState(object savedState)
        {
            base.LoadViewState(savedState);
            // Rebuilds CurrentEntity as a new in-memory object with the same keys. BindComments
            // and the send handler then look up the stored entity by those keys.
            Guid pageGuid = (Guid)this.ViewState["PageGuid"];
            int pageId = (int)this.ViewState["PageWorkID"];
            string pageLanguage =  (string)this.ViewState["PageLanguage"];
            this.CurrentEntity = new CMSPageEntity(pageGuid, pageLanguage, pageId);
        }
        #endregion
    }
}
