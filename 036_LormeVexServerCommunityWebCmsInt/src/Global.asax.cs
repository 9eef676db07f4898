/*
 * This HTTP module sets the UI culture to the community profile's language for requests under the
 * community path, whenever profiles are enabled.
 */
using System;
using System.Web;
using LormeVexServer.Globalization;
using LormeVexServer.Personalization;

namespace LormeVexServer.Community.Web.CmsIntegration
{
    public class HttpModule : IHttpModule
    {
        public void Dispose()
        {

        }

        public void Init(HttpApplication context)
        {
            // It runs at AcquireRequestState, when session state is available.
            context.AcquireRequestState += new EventHandler(Context_AcquireRequestState);
        }

        private void Context_AcquireRequestState(object sender, EventArgs e)
        {
            //This section overwrites CMS session language variable
            if (LormeVexServerProfile.Enabled && HttpContext.Current.Request.Path.Contains("/LormeVexServerCommunity"))
                UserInterfaceLanguage.Instance.SetCulture(LormeVexServerProfile.Current.Language);
        }
    }
}
