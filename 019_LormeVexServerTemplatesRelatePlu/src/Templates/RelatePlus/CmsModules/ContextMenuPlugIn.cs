/*
 * Adds community moderation and administration entries to the page right-click menu. Initialize
 * subscribes to the global page setup event; for each page set up while the plug-in is enabled, a
 * handler is attached to that page's Init event. That handler adds a moderation item for
 * moderators or admins and an admin item for admins only, skipping any name already in the menu.
 * Nothing is added unless Initialize has run first.
 */
using System;
using LormeVexServer.Common.Security;
using LormeVexServer.Community;
using LormeVexServer.Community.Security;
using LormeVexServer.Framework.Localization;
using LormeVexServer.PlugIn;
using LormeVexServer.Web;

namespace LormeVexServer.Templates.RelatePlus.CmsModules
{

    [PagePlugIn(DisplayName = "Community context menu", Description = "Adds Community item to page context menu.", SortIndex = 2000, RequireLicenseForLoad = false)]
    public class ContextMenuPlugIn
    {
        /// <summary>
        /// Absolute paths are resolved once, when the type is first used, and shared by all pages.
        /// </summary>
        private static readonly string _moderatePagePath = VirtualPathUtilityEx.ToAbsolute("~/LormeVexServerCommunity/Moderate.aspx");
        private static readonly string _adminPagePath = VirtualPathUtilityEx.ToAbsolute("~/LormeVexServerCommunity/Admin.aspx");
        private const string _menuItemNameAdmin = "CommunityMenuItemAdmin";
        private const string _menuItemNameModerate = "CommunityMenuItemModerate";

        public static void Initialize(int optionFlag)
        {            
            // A static handler is used, so no plug-in instance exists or is needed.
            PageBase.PageSetup += PageSetupHandler;
        }

        private static bool Enabled
        {
            get
            {
                // The descriptor is loaded on every check; a missing descriptor counts as
                // disabled.
                var plugInDescriptor = PlugInDescriptor.Load(typeof(ContextMenuPlugIn));
                return plugInDescriptor != null && plugInDescriptor.Enabled;
            }
        }

        public static void PageSetupHandler(PageBase page, PageSetupEventArgs e)
        {
            // The enabled state is read per page setup, so a change affects pages set up
            // afterwards.
            if (!Enabled)
            {
                return;
            }

            page.Init += PageInitHandler;
        }

        private static void PageInitHandler(object sender, EventArgs e)
        {
            var page = sender as PageBase;

            // Any missing or disabled menu part ends the handler without touching the menu.
            if (page == null || page.ContextMenu == null || !page.ContextMenu.IsMenuEnabled ||
                (page.ContextMenu.Menu.Items == null))
            {
                return;
            }

            IUser currentUser = CommunitySystem.CurrentContext.DefaultSecurity.CurrentUser;

            // Checking the item name first keeps a repeated Init from adding the same entry twice.
            if (!page.ContextMenu.Menu.Items.Contains(_menuItemNameModerate) && CanAccessModeratorMode(currentUser))
            {
                var menu = new RightClickMenuItem(LocalizationService.Current.GetString("/contextmenuplugin/moderationmode"),
                                                  _moderatePagePath,
                                                  null,
                                                  "true",
                                                  VirtualPathUtilityEx.ToAbsolute("~/Templates/RelatePlus/Styles/Images/icons/CommunityModeration.png"),
                                                  default(RightClickMode));
                page.ContextMenu.Menu.Add(_menuItemNameModerate, menu);
            }

            if (!page.ContextMenu.Menu.Items.Contains(_menuItemNameAdmin) && currentUser.IsCommunityAdmin())
            {

                var menu = new RightClickMenuItem(LocalizationService.Current.GetString("/contextmenuplugin/adminmode"),
                                                  _adminPagePath,
                                                  null,
                                                  "true",
                                                  VirtualPathUtilityEx.ToAbsolute("~/Templates/RelatePlus/Styles/Images/icons/CommunityAdmin.png"),
                                                  default(RightClickMode));
                page.ContextMenu.Menu.Add(_menuItemNameAdmin, menu);
            }
        }

        private static bool CanAccessModeratorMode(IUser currentUser)
        {
            // Admins pass this check too, so an admin gets both the moderation and admin items.
            return currentUser.IsCommunityModerator() || currentUser.IsCommunityAdmin();
        }
    }
}
