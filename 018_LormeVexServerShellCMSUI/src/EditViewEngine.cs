using System.IO;
using System.Linq;
using System.Web.Mvc;

namespace LormeVexServer.Shell.CMS.UI
{
    /// <summary>
    /// A simple view engine to map old web form views to MVC.
    /// </summary>
    public class EditViewEngine : IViewEngine
    {
        #region IViewEngine Members

        /// <summary>
        /// Partial views are never served by this engine, so other engines handle them.
        /// </summary>
        public ViewEngineResult FindPartialView(ControllerContext controllerContext, string partialViewName, bool useCache)
        {
            return new ViewEngineResult(Enumerable.Empty<string>());
        }

        public ViewEngineResult FindView(ControllerContext controllerContext, string viewName, string masterName, bool useCache)
        {
            // Only view names prefixed "~LormeVexUI" are claimed; returning an empty result lets other
            // engines try the name.
            if (!viewName.StartsWith("~LormeVexUI"))
            {
                return new ViewEngineResult(Enumerable.Empty<string>());
            }

            // Skips the 12 characters of "~LormeVexUI/" and resolves the rest against the UI path, e.g.
            // "~LormeVexUI/Edit/Default.aspx" becomes "Edit/Default.aspx" under the UI folder.
            string path = LormeVexServer.UriSupport.ResolveUrlFromUIBySettings(viewName.Substring(12));

            return new ViewEngineResult(new LegacyWebFormsView(path), this);
        }

        public void ReleaseView(ControllerContext controllerContext, IView view)
        {
        }
        #endregion

        class LegacyWebFormsView : IView
        {
            string _path;

            public LegacyWebFormsView(string path)
            {
                _path = path;
            }

            public void Render(ViewContext viewContext, TextWriter writer)
            {
                // Runs the web-form page in the current request; its output goes to the response
                // rather than to the given writer.
                viewContext.RequestContext.HttpContext.Server.Execute(_path);
            }
        }
    }
}
