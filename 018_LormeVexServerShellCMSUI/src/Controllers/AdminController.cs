using System;
using System.Web.Mvc;

namespace LormeVexServer.Shell.CMS.UI.Controllers
{
    /// <summary>
    /// Controller responsible for the Admin tab
    /// </summary>
    public class AdminController : Controller
    {
        /// <summary>
        /// Admin landing page
        /// </summary>
        public ActionResult Index(string id)
        {
            // The "~LormeVexUI" prefix routes this view to the legacy web-form Admin page.
            return View("~LormeVexUI/Admin/Default.aspx");
        }
    }
}
