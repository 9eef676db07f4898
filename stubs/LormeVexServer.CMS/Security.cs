// Stand-in for the CMS engine: who the current user is and what the user may do. Edit and admin access
// follow the site's authorization rules for the edit and admin folders of the CMS user interface
// (<location path="LormeVexUI/edit"> and "LormeVexUI/admin" in web.config).

using System;
using System.Security.Principal;
using System.Threading;
using System.Web;
using System.Web.Security;

namespace LormeVexServer.Security
{
    [Flags]
    public enum AccessLevel
    {
        NoAccess = 0,
        Read = 1,
        Create = 2,
        Edit = 4,
        Delete = 8,
        Publish = 16,
        Administer = 32,
        FullAccess = 63
    }

    public static class PrincipalInfo
    {
        public static IPrincipal CurrentPrincipal
        {
            get { return HttpContext.Current != null && HttpContext.Current.User != null ? HttpContext.Current.User : Thread.CurrentPrincipal; }
        }

        public static bool HasEditAccess
        {
            get { return HasUIAccess("edit/"); }
        }

        public static bool HasAdminAccess
        {
            get { return HasUIAccess("admin/"); }
        }

        /// <summary>
        /// Whether an access entry's name ("Everyone", a user name or a role) applies to the principal.
        /// </summary>
        internal static bool Matches(IPrincipal principal, string name)
        {
            if (string.Equals(name, "Everyone", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (principal == null || !principal.Identity.IsAuthenticated)
            {
                return false;
            }
            return string.Equals(name, principal.Identity.Name, StringComparison.OrdinalIgnoreCase) || principal.IsInRole(name);
        }

        private static bool HasUIAccess(string folder)
        {
            IPrincipal principal = CurrentPrincipal;
            if (principal == null || !principal.Identity.IsAuthenticated)
            {
                return false;
            }
            return UrlAuthorizationModule.CheckUrlAccessForPrincipal(UriSupport.ResolveUrlFromUIBySettings(folder), principal, "GET");
        }
    }
}
