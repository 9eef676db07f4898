/*
 * Shows RSS and Atom feed links: each write-only URL property sets its anchor's href and makes the
 * shared FeedHolder container visible, so the container appears as soon as either URL is given.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using LormeVexServer.Common.IO;
using LormeVexServer.Templates.RelatePlus.UserControls.Base;
using LormeVexServer.Templates.RelatePlus.WebControls;
using LormeVexServer.Templates.RelatePlus.Utils;
using LormeVexServer.Common.Configuration;
using LormeVexServer.Common.Feeds;
using LormeVexServer.Community;
using LormeVexServer.CommonLibrary;
using LormeVexServer.Configuration;

namespace LormeVexServer.Templates.RelatePlus.UserControls
{
	public partial class RssFeed : UserControlBase
	{
		
		protected void Page_Load(object sender, System.EventArgs e)
		{
		}

        public string RssUrl
		{
			set
			{
				// A null URL leaves both the anchor and the container as they were, so the
				// container keeps the visibility it had before.
				if (value != null)
				{
					this.aRssLink.HRef = value;
					this.FeedHolder.Visible = true;
				}
			}
		}

		public string AtomUrl
		{
			set
			{
				if (value != null)
				{
					this.aAtomLink.HRef = value;
					this.FeedHolder.Visible = true;
				}
			}
		}
	}
}
