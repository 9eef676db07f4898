/*
 * Lists the CMS pages that carry one tag, ten to a page, through the page list control. The tag
 * comes from the "tag" query parameter, or else from the current page's first tag; with neither,
 * the control hides itself. A page change raised by the list stores the new page number and runs
 * DataBind again, which reads the tagged entities anew.
 */
using System;
using System.Linq;
using LormeVexServer.Common.Tags;
using LormeVexServer.Sample.DynamicDataStoreEntity;
using LormeVexServer.Templates.RelatePlus.UserControls.Base;
using LormeVexServer.Templates.RelatePlus.Utils;

namespace LormeVexServer.Templates.RelatePlus.UserControls.NewsUserControls
{
    /// <summary>
    /// The articles carrying a tag (the query string's tag, else the first of the article's
    /// CommunityTags), in the CMS page list.
    /// </summary>
    public partial class NewsList : UserControlBase
    {
        protected CMSPageListControl ucPageList;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The handler is attached on every load, so the list's page-change postbacks, raised
            // after Load, reach it.
            ucPageList.ItemsChanged += delegate(object sender, ItemsChangedEventArgs args)
            {
                ucPageList.PageNumber = args.NewPageIndex;
                DataBind();
            };
        }

        public override void DataBind()
        {
            string tag = Request.QueryString["tag"];
            if (string.IsNullOrEmpty(tag))
                tag = CurrentPage.GetTags().Select(t => t.Name).FirstOrDefault();
            Visible = !string.IsNullOrEmpty(tag);
            if (!Visible)
                return;
            TaggableEntityCollection tagged = new TaggableEntityCollection();
            // IDs whose entity no longer loads are skipped, so TotalCount counts the entities
            // found, not every tagged ID.
            foreach (int id in TagHandler.Instance.GetEntityIds(typeof(CMSPageEntity), tag))
            {
                CMSPageEntity entity = CMSPageEntityHandler.Instance.GetEntity(id);
                if (entity != null)
                    tagged.Add(entity);
            }
            ucPageList.CurrentTag = new Tag(tag);
            ucPageList.TagCollection = tagged;
            ucPageList.PageSize = 10;
            ucPageList.TotalCount = tagged.Count;
            ucPageList.DataBind();
        }
    }
}
