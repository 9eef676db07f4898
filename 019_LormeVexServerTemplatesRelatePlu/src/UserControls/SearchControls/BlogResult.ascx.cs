/*
 * Renders blog search hits. DataBind binds the index response items to the list view and builds
 * the pager controls. The image and description overrides resolve each hit to a blog Entry or
 * EntryComment through its Guid id, and fall back to the base behaviour for other item types or
 * missing entities.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using LormeVexServer.BaseLibrary;
using LormeVexServer.Common.Search;
using LormeVexServer.Search;
using LormeVexServer.Templates.RelatePlus.Utils;
using LormeVexServer.Templates.RelatePlus.Pages.Base;
using LormeVexServer.Templates.RelatePlus.UserControls.Base;
using LormeVexServer.Community.Blog;
using LormeVexServer.Community;
using LormeVexServer.Common;

namespace LormeVexServer.Templates.RelatePlus.UserControls.SearchControls
{
	public partial class BlogResult : SearchControlBase
	{
		#region Search display info

		public override string ResultTitle
		{
			get { return this.lblResultTitle.InnerText; }
			set { this.lblResultTitle.InnerText = value; }
		}

		public override string ResultHitCount
		{
			get { return this.lblResultHitCount.InnerText; }
			set { this.lblResultHitCount.InnerText = value; }
		}
		
		#endregion

		public override void DataBind()
		{
            // With null results, neither the list nor the pager is bound.
            if (SearchResults != null)
            {
                lvSearchResult.DataSource = SearchResults.IndexResponseItems;
                lvSearchResult.DataBind();
                CreatePagerControls(this.searchPager);
            }
		}

        protected override string GetImageUrl(object dataItem)
        {
            IndexResponseItem indexItem = dataItem as IndexResponseItem;
            if (indexItem != null)
            {
                // Item types are compared against the search type string derived from Entry and
                // EntryComment.
                if (indexItem.ItemType == ExtensionMethods.GetSearchFieldItemType(typeof(Entry)))
                {
                    // Id must be a Guid string, because Guid.Parse throws on any other format. An
                    // entry is shown with its blog's image, and a comment with its author's
                    // portrait.
                    Entry entry = Guid.Parse(indexItem.Id).GetEntityFromGuid<Entry>();
                    if (entry != null)
                    {
                        return entry.Blog.GetPresentationImageUri().ToString();
                    }
                }
                else if (indexItem.ItemType == ExtensionMethods.GetSearchFieldItemType(typeof(EntryComment)))
                {
                    EntryComment entryComment = Guid.Parse(indexItem.Id).GetEntityFromGuid<EntryComment>();
                    if (entryComment != null)
                    {
                        return entryComment.Author.GetPortraitUri().ToString();
                    }
                }
            }
            return base.GetImageUrl(dataItem);
        }

        protected override string GetDesc(object dataItem)
        {
            IndexResponseItem indexItem = dataItem as IndexResponseItem;
            if (indexItem != null)
            {
                if (indexItem.ItemType == ExtensionMethods.GetSearchFieldItemType(typeof(Entry)))
                {
                    Entry entry = Guid.Parse(indexItem.Id).GetEntityFromGuid<Entry>();
                    if (entry != null)
                    {
                        // The description is the body with HTML stripped, cropped to 100, for both
                        // entries and comments.
                        return entry.Body.FormatContentTextNoHtml().Crop(100);
                    }
                }
                else if (indexItem.ItemType == ExtensionMethods.GetSearchFieldItemType(typeof(EntryComment)))
                {
                    EntryComment entryComment = Guid.Parse(indexItem.Id).GetEntityFromGuid<EntryComment>();
                    if (entryComment != null)
                    {
                        return entryComment.Body.FormatContentTextNoHtml().Crop(100);
                    }
                }
            }
            return base.GetDesc(dataItem);
        }
	}
}
