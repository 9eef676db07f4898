using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Web.Routing;
using LormeVexServer.Core;
using LormeVexServer.Security;
using LormeVexServer.Shell.Menu;

namespace LormeVexServer.Shell.CMS.UI
{
    /// <summary>
    /// Manages menu items within "CMS" top menu
    /// </summary>
    [Export(typeof(IMenuProvider))]
    public class CmsMenuProvider : IMenuProvider
    {
        /// <summary>
        /// Parent id that the Edit and Admin items attach to; must match the id of the top menu
        /// item created below.
        /// </summary>
        public const string CmsMenuId = "cms";

        #region IMenuProvider Members

        /// <summary>
        /// Gets a list of menu items initialized from the request context
        /// </summary>
        /// <param name="context">Request context for the current request</param>
        /// <returns>Enumeration of menu items</returns>
        public IEnumerable<MenuItem> GetMenuItems(RequestContext context)
        {
            var result = new List<MenuItem>();
            // Users with neither edit nor admin access get an empty list, so not even the "CMS"
            // top menu is shown.
            if (!PrincipalInfo.HasEditAccess && !PrincipalInfo.HasAdminAccess)
            {
                return result;
            }

            // Add "CMS" top menu
            result.Add(MenuItem.CreateTopMenuItem(LanguageManager.Instance.Translate("/shell/cms/menu/cms"), CmsMenuId, 1));

            if (PrincipalInfo.HasEditAccess)
            {
                // Add "Edit" item
                var editText = LanguageManager.Instance.Translate("/shell/cms/menu/edit");
                // Sort order -100 places Edit before Admin (100) under the CMS top menu; both
                // route to the "CMS" area.
                var editItem = MenuItem.CreateRouteMenuItem(editText, "cmsEdit", CmsMenuId, "Index", "Edit", new { area = "CMS" }, -100);

                result.Add(editItem);
            }

            if (PrincipalInfo.HasAdminAccess)
            {
                // Add "Admin" item
                var adminText = LanguageManager.Instance.Translate("/shell/cms/menu/admin");
                var adminItem = MenuItem.CreateRouteMenuItem(adminText, "cmsAdmin", CmsMenuId, "Index", "Admin", new { area = "CMS" }, 100);
                result.Add(adminItem);
            }

            return result;
        }

        #endregion
    }
}
