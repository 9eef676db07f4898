/*
 * Serves a tracking image and records a page hit. Every request first gets the fixed image bytes
 * with caching disabled. Then, if a pageId query value is present, the visitor is identified by a
 * cookie, which is created with a new GUID when absent. The hit is passed, with the client address
 * and the referrer query value, to the shared tracker for the CMS application.
 */
using System;
using System.Web;
using LormeVexServer.Modules.ZensaRex.CMS.Services;

namespace LormeVexServer.Modules.ZensaRex.CMS.Handlers
{
    /// <summary>
    /// This handler records tracking information about visitors by listening to a tracking script included on pages.
    /// </summary>
    public class TrackerHandler : IHttpHandler
    {
        private static string TraceCookieName = ".ZensaRex";
        private static readonly byte[] transparentGiF = new byte[] { 0x47, 0x49, 0x46, 0x38, 0x39, 0x61, 0x1, 0x0, 0x1, 0x0, 0xf0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x21, 0xf9, 0x4, 0x1, 0x0, 0x0, 0x0, 0x0, 0x2c, 0x0, 0x0, 0x0, 0x0, 0x1, 0x0, 0x1, 0x0, 0x0, 0x2, 0x2, 0x44, 0x1, 0x0, 0x3b, 0x0 };

        /// <summary>
        /// Returns true always because stateless request handler.
        /// </summary>
        public bool IsReusable
        {
            get { return true; }
        }

        /// <summary>
        /// Handles the incoming requests by returning a transparent gif and recording visitor information.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            // The image is written before any check, so even a request without a pageId gets a
            // complete image response.
            WriteGifResponse(context);
            string nodeId = context.Request.QueryString["pageId"];
            if (string.IsNullOrEmpty(nodeId))
            {
                return;
            }
            string visitorId = GetOrCreateTrackingId(context);
            var referrer = context.Request.QueryString["referrer"];
            ActivityTracker.GetTracker("LormeVexServer.CMS").RegisterHit(visitorId, nodeId, context.Request.UserHostAddress, referrer);
        }

        private static void WriteGifResponse(HttpContext context)
        {
            // NoCache keeps browsers from reusing a stored copy. Without it, repeat page views
            // could skip this request and go unrecorded.
            context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            context.Response.ContentType = "image/gif";
            context.Response.BinaryWrite(transparentGiF);
        }

        private static string GetOrCreateTrackingId(HttpContext context)
        {

            var cookie = context.Request.Cookies[TraceCookieName];
            // A first visit has no cookie yet. The new ID is also set on the response, so later
            // hits from the same browser reuse it.
            if (cookie == null)
            {
                return CreateTrackingId(context);
            }
            return cookie.Value;
        }

        private static string CreateTrackingId(HttpContext context)
        {
            var cookie = new HttpCookie(TraceCookieName, Guid.NewGuid().ToString());
            context.Response.SetCookie(cookie);
            return cookie.Value;
        }
    }
}
