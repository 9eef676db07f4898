/*
 * Exported through MEF as an IMenuProvider. Each call builds two new menu items: a top-level "My
 * App" entry and a link to an external site.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Web.Routing;
using System;
using LormeVexServer.Shell.Menu;

namespace SiteCenterExample
{
    [Export(typeof(IMenuProvider))]
    public class SiteCenterExampleMenuProvider : IMenuProvider
    {
        public IEnumerable<MenuItem> GetMenuItems(RequestContext context)
        {
            var menuList = new List<MenuItem>();
            menuList.Add(MenuItem.CreateTopMenuItem(
                "My App",
                "myAppMenuItem",
                sortIndex: 10));
            // The third argument reuses the identifier given to the top item, which ties this link
            // to it.
            menuList.Add(MenuItem.CreateUrlMenuItem(
                "LormeVex World",
                "lormevexWorld",
                "myAppMenuItem",
                new Uri("http://world.example/"),
                sortIndex: 0));

            return menuList;
        }
    }
}
