/*
 * Lists the CMS pages that share a tag. Each entity in TagCollection that is a CMSPageEntity is
 * turned into its page and passed through the visitor filter, and the results are bound newest
 * first to the list view. Paging state lives in the pager control, and the PageSize, TotalCount
 * and PageNumber properties only forward to it. A page change is re-raised as ItemsChanged with
 * the new page index and the current listing filter, so the host can reload the data. GetTitle
 * reads CurrentTag.Name, so CurrentTag has to be set before the title is rendered.
 */
using System;
using System.Linq;
using LormeVexServer.Common.Security;
using LormeVexServer.Common.Tags;
using LormeVexServer.Community.Contact;
using LormeVexServer.Community.Blog;
using LormeVexServer.Community.Club;
using LormeVexServer.Community.ImageGallery;
using LormeVexServer.Community.OnlineStatus;
using LormeVexServer.Templates.RelatePlus.UserControls.Base;
using LormeVexServer.Templates.RelatePlus.Utils;
using LormeVexServer.Templates.RelatePlus.WebControls;
using System.Web.UI;
using System.Web.UI.WebControls;
using LormeVexServer.Community.Configuration;
using LormeVexServer.Community.NewsFeed;
using LormeVexServer.Common;
using LormeVexServer.Community.Search;
using RelatePlusPager = LormeVexServer.Templates.RelatePlus.WebControls.Pager;
using SortOrder = LormeVexServer.Common.SortOrder;
using ListView = System.Web.UI.WebControls.ListView;
using LormeVexServer.Community.VideoGallery;
using LormeVexServer.Community;
using LormeVexServer.Community.Forum;
using LormeVexServer.Common.Data;
using System.Security.Cryptography;
using LormeVexServer.Sample.DynamicDataStoreEntity;
using LormeVexServer.Core;
using LormeVexServer.Filters;

namespace LormeVexServer.Templates.RelatePlus.UserControls
{
    public partial class CMSPageListControl : ListingBoxControlBase
    {

        #region Public Methods
        public override void DataBind()
        {
            base.DataBind();

            // Sorting by Created descending puts a page created later before one created earlier;
            // the sort runs on the already filtered collection.
            lormevexCMSPageList.DataSource = GetPages().OrderByDescending(p => p.Created);
            lormevexCMSPageList.DataBind();
        }
        #endregion

        #region Public Properties

        public virtual TaggableEntityCollection TagCollection
        {
            get;
            set;
        }

        public virtual Tag CurrentTag
        {
            get;
            set;
        }

        public virtual string GetTitle()
        {
            // Joins the pager's item count, a translated phrase and the tag name with spaces, e.g.
            // a count of 3 and tag "travel" give "3 <phrase> travel".
            return string.Format("{0} {1} {2}", TotalCount, Translate("/cmspage/tags/cmspagetagwith"), CurrentTag.Name);
        }

        public virtual double GetAverageRate(PageData page)
        {
            // The rating comes from the entity attached to the page, not from the page itself.
            return page.GetCMSPageEntity().AvgRating;
        }

        public CMSPageEntity GetEntity(PageData currentPage)
        {
            return currentPage.GetCMSPageEntity();
        }



        public int PageSize
        {
            // These properties hold no state of their own, so the pager and this listing always
            // report the same paging values.
            get { return pgrEntries.PageSize; }
            set { pgrEntries.PageSize = value; }
        }

        public override int TotalCount
        {
            get { return pgrEntries.ItemCount; }
            set { pgrEntries.ItemCount = value; }
        }

        public int PageNumber
        {
            get { return pgrEntries.CurrentPage; }
            set { pgrEntries.CurrentPage = value; }
        }
        #endregion
        #region Protected Methods

        protected string GetPageUrl(string pageLink)
        {
            // pageLink must be a page id written as an integer; int.Parse throws FormatException
            // for anything else, including an empty string.
            return GetPage(new PageReference(int.Parse(pageLink))).LinkURL;
        }

        protected string GetPageHeaderShort(string header)
        {
            // Cropping happens before HTML is removed, so the 35-character limit (60 for
            // introductions below) applies to the raw text.
            return header.Crop(35).FormatContentTextNoHtml();
        }

        protected string GetIntroduction(string introduction)
        {
            return introduction.Crop(60).FormatContentTextNoHtml();
        }
        
        protected string GetPostedTime(DateTime postedTime)
        {
            return postedTime.FormatShortDate();
        }
        
        protected void pgrEntries_CurrentPageChanged(object sender, PagerEventArgs e)
        {
            // Carries the pager's new index together with the current ListingBoxFilter, so a
            // listener can load that page under the same filter.
            OnItemsChanged(this, new ItemsChangedEventArgs(e.NewPageIndex, ListingBoxFilter));
        }

        #endregion

        #region Private methods
        protected virtual PageDataCollection GetPages() {
            PageDataCollection pages = GetPagesByTag();

            // The visitor filter runs after the tag lookup, so pages the visitor may not see are
            // dropped before sorting and binding.
            pages = FilterForVisitor.Filter(pages);

            return pages;
        }

        private PageDataCollection GetPagesByTag() {
            PageDataCollection pages = new PageDataCollection();
            // The if without braces guards the whole foreach: a null TagCollection yields an empty
            // collection, and entities that are not CMSPageEntity or whose page resolves to null
            // are skipped.
            if(TagCollection!=null)
            foreach (ITaggableEntity entityTag in TagCollection) {
                CMSPageEntity entity = entityTag as CMSPageEntity;
                if (entity != null)
                {
                    PageData page = entity.GetPage();
                    if (page != null)
                    {
                        pages.Add(page);
                    }
                }
            }
            return pages;
        }
        #endregion
        #region Events

        /// <summary>
        /// The event is raised only when a handler is attached; with no subscribers a page change
        /// has no effect here.
        /// </summary>
        protected void OnItemsChanged(Object sender, ItemsChangedEventArgs e)
        {
            if (ItemsChanged != null)
                ItemsChanged(sender, e);
        }
        #endregion

        #region Public Events
        public event EventHandler<ItemsChangedEventArgs> ItemsChanged;
        #endregion

    }
}
