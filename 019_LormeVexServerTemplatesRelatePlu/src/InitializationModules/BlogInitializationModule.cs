/*
 * Creates a single BlogPartialRouter from the MyPage handler and the community's default security
 * handler at startup. It registers that one instance on the global route table twice, once for
 * blogs and once for blog entries below the MyBlog page.
 */
using LormeVexServer.Community.Blog;
using LormeVexServer.Community.MyPage;
using LormeVexServer.Framework;
using LormeVexServer.Framework.Initialization;
using LormeVexServer.Templates.RelatePlus.Blogs;
using LormeVexServer.Templates.RelatePlus.PageTypes;
using LormeVexServer.Web;
using LormeVexServer.Web.Routing;
using System.Web.Routing;

namespace LormeVexServer.Templates.RelatePlus.InitializationModules
{
    [ModuleDependency(typeof(LormeVexServer.Web.InitializationModule))]
    public class BlogInitializationModule : IInitializableModule
    {
        public void Initialize(InitializationEngine context)
        {
            BlogPartialRouter blogPartialRouter =
                new BlogPartialRouter(LormeVexServer.Community.MyPage.MyPageHandler.Instance, LormeVexServer.Community.CommunitySystem.CurrentContext.DefaultSecurity);
            // The inner call registers the Blog router, and its result is passed to the outer
            // call, which adds the Entry router with the same instance.
            RouteCollectionExtensions.RegisterPartialRouter<MyBlog, LormeVexServer.Community.Blog.Entry>(
                RouteCollectionExtensions.RegisterPartialRouter<MyBlog, Blog>(RouteTable.Routes, blogPartialRouter),
                blogPartialRouter);
        }
             
        public void Preload(string[] parameters)
        {
        }

        /// <summary>
        /// Does nothing, so the registered routers stay in the route table.
        /// </summary>
        public void Uninitialize(InitializationEngine context)
        {
        }
    }
}
