<%@ Application Language="C#" %>
<%@ Import Namespace="System.ComponentModel.Composition.Hosting" %>
<%@ Import Namespace="LormeVexServer.Shell" %>
<script runat="server">
    // The sample site's start: the MEF composition of the Shell's parts found in bin, the controller
    // factory that fills the controllers' imports, and the routes of the Shell and of its CMS area
    // (views of the area under ~/Areas/CMS/Views).
    void Application_Start(object sender, EventArgs e)
    {
        ShellComposition.Container = new CompositionContainer(new DirectoryCatalog(Server.MapPath("~/bin"), "*.dll"));
        ControllerBuilder.Current.SetControllerFactory(new ComposingControllerFactory());

        RouteCollection routes = RouteTable.Routes;
        routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
        Route cms = routes.MapRoute("CMS", "CMS/{controller}/{action}/{gadgetId}",
            new { action = "Index", gadgetId = UrlParameter.Optional },
            new[] { "LormeVexServer.Shell.CMS.UI.Controllers", "LormeVexServer.Shell.CMS.UI.Controllers.Reports" });
        cms.DataTokens["area"] = "CMS";
        cms.DataTokens["UseNamespaceFallback"] = false;
        routes.MapRoute("Shell", "{controller}/{action}/{gadgetId}",
            new { controller = "Dashboard", action = "Index", gadgetId = UrlParameter.Optional });
    }
</script>
