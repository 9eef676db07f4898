/*
 * Serves the ZensaRex page view, passing the shell's resolved Site.Master path as the second View
 * argument.
 */
using LormeVexServer.Shell;
using System.Web.Mvc;

namespace LormeVexServer.Modules.ZensaRex.ClientComponents.ZensaRex
{
    public class ZensarexController : Controller
    {
        public ActionResult Index()
        {
            return View("~/ZensaRex/ZensaRex.aspx", UriHelper.ResolveShellPath("/Shell/Views/Shared/Site.Master"));
        }
    }
}
