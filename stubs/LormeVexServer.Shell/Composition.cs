// Stand-in for the Shell's composition: the MEF container the site builds at start (Global.asax) and
// the controller factory that fills the [Import] properties of the controllers it creates.

using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Web.Mvc;
using System.Web.Routing;

namespace LormeVexServer.Shell
{
    public static class ShellComposition
    {
        /// <summary>
        /// The container of the Shell's parts: menu and quick-link providers, services.
        /// </summary>
        public static CompositionContainer Container { get; set; }
    }

    /// <summary>
    /// Creates controllers as MVC does, then satisfies their imports from the Shell's container.
    /// </summary>
    public class ComposingControllerFactory : DefaultControllerFactory
    {
        protected override IController GetControllerInstance(RequestContext requestContext, Type controllerType)
        {
            IController controller = base.GetControllerInstance(requestContext, controllerType);
            if (controller != null && ShellComposition.Container != null)
            {
                ShellComposition.Container.SatisfyImportsOnce(controller);
            }
            return controller;
        }
    }
}

namespace LormeVexServer.Shell.Controllers
{
    /// <summary>
    /// The Shell's start page: its view shows the menu, the quick links and the site's gadgets.
    /// </summary>
    public class DashboardController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }
    }
}
