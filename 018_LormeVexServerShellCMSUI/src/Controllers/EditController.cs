using System;
using System.Web.Mvc;

namespace LormeVexServer.Shell.CMS.UI.Controllers
{
    /// <summary>
    /// Controller responsible for the Edit tab
    /// </summary>
    public class EditController : Controller
    {
        /// <summary>
        /// Edit landing page
        /// </summary>
        public ActionResult Index(string id)
        {
            // The "~LormeVexUI" prefix routes this view to the legacy web-form Edit page.
            return View("~LormeVexUI/Edit/Default.aspx");
        }
    }
}
