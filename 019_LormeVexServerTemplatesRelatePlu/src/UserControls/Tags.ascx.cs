using System;
using System.Web;
using System.Web.UI.WebControls;
using LormeVexServer.Common.Tags;
using LormeVexServer.Templates.RelatePlus.UserControls.Base;

namespace LormeVexServer.Templates.RelatePlus.UserControls
{
    /// <summary>
    /// A tag cloud: each tag a link to the search for it, sized by its weight.
    /// </summary>
    public partial class Tags : UserControlBase
    {
        protected Repeater rptTags;

        public TagCloud TagCloud { get; set; }

        public int Limit
        {
            get { return ViewState["limit"] == null ? 30 : (int)ViewState["limit"]; }
            set { ViewState["limit"] = value; }
        }

        public override void DataBind()
        {
            rptTags.DataSource = TagCloud == null ? null : TagCloud.Items;
            rptTags.DataBind();
        }

        protected string GetTagUrl(TagCloudItem item)
        {
            return PageBase.GetSearchPageUrl(HttpUtility.UrlEncode(item.Tag.Name));
        }
    }
}
