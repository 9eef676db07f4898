using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Web.Routing;
using LormeVexServer.Shell.Menu;

namespace LormeVexServer.Modules.ZensaRex.ClientComponents.ZensaRex
{
    /// <summary>
    /// The shell discovers this provider through the MEF export, so no manual registration is
    /// needed.
    /// </summary>
    [Export(typeof(IMenuProvider))]
    public class MenuProvider : IMenuProvider
    {
        public IEnumerable<MenuItem> GetMenuItems(RequestContext context)
        {
            // Routes to the Index action of the Zensarex controller; 400 sets the item's position
            // among other menu entries.
            return new[]
            {
                MenuItem.CreateRouteMenuItem("ZensaRex", "zensarex", "cms", "Index", "Zensarex", new { }, 400)
            };
        }
    }
}
