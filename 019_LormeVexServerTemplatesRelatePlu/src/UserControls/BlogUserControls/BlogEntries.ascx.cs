/*
 * Lists blog entries with paging and a confirmed delete, leaving data loading to the host. The
 * host sets Entries and calls DataBind. Page changes and deletes do not rebind the list; they
 * raise ItemsChanged with a page index and the current ListingBoxFilter so the host can fetch
 * entries and bind again. Page size, total count and page number live in the pager control.
 * Deleting takes two postbacks, a command that opens the confirm control and its Confirmed event,
 * with access rights checked at both.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using LormeVexServer.Templates.RelatePlus.UserControls.Base;
using LormeVexServer.Community.Blog;
using LormeVexServer.Common;
using LormeVexServer.Common.Security;
using LormeVexServer.Templates.RelatePlus.WebControls;
using LormeVexServer.Templates.RelatePlus.Utils;
using LormeVexServer.Common.Visits;
using LormeVexServer.Data.Entity;

namespace LormeVexServer.Templates.RelatePlus.UserControls.BlogUserControls
{
    public class BlogEntries : ListingBoxControlBase
    {
        protected ListView lvEntries;
        protected Pager pgrEntries;
        protected Confirm ucConfirm;

        #region Properties

        /// <summary>
        /// Assigned by the host before DataBind; this control never loads entries itself.
        /// </summary>
        public EntryCollection Entries
        {
            get;
            set;
        }

        public Blog CurrentBlog
        {
            get;
            set;
        }

        public int PageSize
        {
            get
            {
                return pgrEntries.PageSize;
            }
            set
            {
                pgrEntries.PageSize = value;
            }
        }

        public override int TotalCount
        {
            get
            {
                return pgrEntries.ItemCount;
            }
            set
            {
                pgrEntries.ItemCount = value;
            }
        }

        public int PageNumber
        {
            get
            {
                return pgrEntries.CurrentPage;
            }
            set
            {
                pgrEntries.CurrentPage = value;
            }
        }

        public bool IsSearch
        {
            get
            {
                // Reads as false when the value was never set.
                return ViewState["isSearch"] != null && Convert.ToBoolean(ViewState["isSearch"]);
            }
            set
            {
                ViewState["isSearch"] = value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Binds only the entry list, so Entries must be assigned before this call.
        /// </summary>
        public override void DataBind()
        {
            lvEntries.DataSource = Entries;
            lvEntries.DataBind();
        }

        protected void pgrEntries_CurrentPageChanged(object sender, PagerEventArgs e)
        {
            // Reports the new page index instead of rebinding; the host reloads Entries for that
            // page.
            OnItemsChanged(this, new ItemsChangedEventArgs(e.NewPageIndex, this.ListingBoxFilter));
        }

        #endregion

        #region Events

        public event EventHandler<ItemsChangedEventArgs> ItemsChanged;

        protected void ucConfirm_Confirmed(object sender, LormeVexServer.Templates.RelatePlus.UserControls.ConfirmEventArgs e)
        {
            // The entry is fetched again by the ID kept in the confirm control, and rights are
            // checked again here, not only when the dialog was opened.
            Entry entry = BlogHandler.Instance.GetEntry(e.EntityId);
            if (entry != null)
            {
                if (IsAdminOrModerator || HasRemoveAccessRights(entry))
                {
                    BlogHandler.Instance.RemoveEntry(entry);
                    // Raised with the current page so the host reloads that page without the
                    // removed entry.
                    OnItemsChanged(this, new ItemsChangedEventArgs(pgrEntries.CurrentPage, this.ListingBoxFilter));
                }
            }
        }

        protected void lbDelete_Command(object sender, CommandEventArgs e)
        {
            // The command argument must be a numeric entry ID; Convert.ToInt32 throws
            // FormatException otherwise.
            Entry entry = BlogHandler.Instance.GetEntry(Convert.ToInt32(e.CommandArgument.ToString()));
            if (entry != null)
            {
                if (IsAdminOrModerator || HasRemoveAccessRights(entry))
                {
                    // Nothing is removed yet; the confirm control holds the entry ID and raises
                    // Confirmed on a later postback.
                    ucConfirm.EntityId = entry.ID;
                    ucConfirm.Visible = true;
                    ucConfirm.DataBind();
                }
            }
        }

        #endregion

        #region Protected methods

        protected string GetAuthor(Entry entry)
        {
            return entry.Author.GetPresentationName(100, true);
        }

        protected string GetAuthorUrl(Entry entry)
        {
            var author = entry.Author as UserAuthor;

            //Blocked author
            if (author == null || author.Status != EntityStatus.Active)
            {
                return string.Empty;
            }

            return author.GetActionValueFromUserOrDefault(string.Empty, user => user.GetMyPageUri().ToString());
        }

        protected string GetPostedTime(Entry entry)
        {
            return ExtensionMethods.FormatTimeSince(entry.Created);
        }

        protected string GetBlogImageUrl(LormeVexServer.Community.Blog.Entry entry)
        {
            return entry.Blog.GetPresentationImageUri(LormeVexServer.Templates.RelatePlus.Utils.ImageSize.Medium).ToString();
        }

        protected string GetBlogImageAltText(LormeVexServer.Community.Blog.Entry entry)
        {
            return string.Format(Translate("/blog/presentationimagealttext"), LormeVexServer.Templates.RelatePlus.Utils.ExtensionMethods.GetPresentationName(entry.Author, 100, true));
        }

        protected string GetEntryTitle(LormeVexServer.Community.Blog.Entry entry)
        {
            // The header is formatted or encoded without cropping, while the body below has HTML
            // removed and is cropped before the same word splitting.
            return entry.Header.FormatOrEncodeContentText().SplitLongWords(30, " ");
        }

        protected string GetEntryContent(LormeVexServer.Community.Blog.Entry entry)
        {
            return entry.Body.FormatContentTextNoHtml().Crop(250).SplitLongWords(30, " ");
        }

        protected string GetViews(LormeVexServer.Community.Blog.Entry entry)
        {
            // Called for each rendered row, so one visit-count lookup is made per entry shown.
            return LormeVexServer.Common.Visits.VisitHandler.Instance.GetNumVisits(entry).ToString();
        }

        protected string GetEntryUrl(LormeVexServer.Community.Blog.Entry entry)
        {
            return entry.GetEntryUri().ToString();
        }
        #endregion

        protected void OnItemsChanged(object sender, ItemsChangedEventArgs e)
        {
            // With no handler attached, page changes and deletes leave the displayed list as it
            // was.
            if (ItemsChanged != null)
            {
                ItemsChanged(sender, e);
            }
        }
    }
}
