// Stand-in for the Shell's URL helper: where the Shell is mounted in the site (appSetting
// "LormeVexServer.Shell.Path", "~/" by default) and the joining of URL parts.

using System.Configuration;
using System.Web;

namespace LormeVexServer.Shell
{
    public static class UriHelper
    {
        /// <summary>
        /// The app-relative path of the Shell, ending in a slash.
        /// </summary>
        public static string ShellUrl
        {
            get { return VirtualPathUtility.AppendTrailingSlash(ConfigurationManager.AppSettings["LormeVexServer.Shell.Path"] ?? "~/"); }
        }

        /// <summary>
        /// Resolves a path given relative to the Shell's root, e.g. "/Shell/Views/Shared/Site.Master".
        /// </summary>
        public static string ResolveShellPath(string path)
        {
            return Combine(ShellUrl, path);
        }

        /// <summary>
        /// Joins two URL parts with one slash between them.
        /// </summary>
        public static string Combine(string first, string second)
        {
            return first.TrimEnd('/') + "/" + second.TrimStart('/');
        }
    }
}
