/*
 * Builds the quick-link list for a request: a translated forum link for everyone, then, for users
 * with edit access, one link per configured page guide and a link to the CMS Edit area. Each guide
 * link gets -101 as its last argument, the Edit link -100 and the forum link 1.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Web;
using System.Web.Routing;
using LormeVexServer.Core;
using LormeVexServer.DataAbstraction;
using LormeVexServer.Security;
using LormeVexServer.Shell.CMS.PageGuide;


namespace LormeVexServer.Shell.CMS.UI
{
    /// <summary>
    /// Provider that returns a list of quick links
    /// </summary>
    [Export(typeof(IQuickLinksProvider))]
    public class CmsQuickLinksProvider : IQuickLinksProvider
    {
        /// <summary>
        /// Query-string key under which each guide's destination page id is sent.
        /// </summary>
        const string PageSettingTag = "parent";
        public IEnumerable<QuickLinkBase> GetQuickLinks(RequestContext context)
        {
            List<QuickLinkBase> quickLinks = new List<QuickLinkBase>();

            quickLinks.Add(QuickLinkBase.Create(LanguageManager.Instance.Translate("/shell/cms/quicklinks/episerverworldforum/text"),
                                LanguageManager.Instance.Translate("/shell/cms/quicklinks/episerverworldforum/tooltip"),
                                new Uri("http://community.example/Forum/"), 1));

            // Load menus from pageGuide.config
            if (PrincipalInfo.HasEditAccess)
            {
                // A guide whose page type name does not load gets no link.
                foreach (PageGuideSettings setting in PageGuideSettingsProvider.Instance.ListGuides())
                {
                    PageType pageType = PageType.Load(setting.PageTypeName);
                    if (pageType != null)
                    {
                        // The shell URL is URL-encoded so it travels as one query value inside the
                        // guide URL.
                        var pageGuideStartUrl = HttpUtility.UrlEncode(UriSupport.ResolveUrlBySettings(UriHelper.ShellUrl));
                        // For a guide named N with destination 5 and page type id 7 this yields
                        // edit/default.aspx?mode=pageguide&parent=5&type=7&guideName=N&pageGuideStartUrl=
                        // followed by the encoded shell URL.
                        string url = String.Concat("edit/default.aspx", "?", "mode=", "pageguide", "&",
                                                   PageSettingTag, "=", setting.DestinationPageId,
                                                   "&type=", pageType.ID, "&guideName=", setting.Name, "&pageGuideStartUrl=", pageGuideStartUrl);
                        // Resolved against the UI folder and kept relative; the guide title serves
                        // as both text and tooltip.
                        quickLinks.Add(QuickLinkBase.Create(setting.Title, setting.Title, new Uri(UriSupport.ResolveUrlFromUIBySettings(url), UriKind.Relative), -101));
                    }
                }

                // Add Edit link
                quickLinks.Add(QuickLinkBase.Create(LanguageManager.Instance.Translate("/shell/cms/quicklinks/cmsedit/text"),
                                LanguageManager.Instance.Translate("/shell/cms/quicklinks/cmsedit/tooltip"), "Index", "Edit", new { area = "CMS" }, -100));
            }

            return quickLinks;
        }
    }
}
