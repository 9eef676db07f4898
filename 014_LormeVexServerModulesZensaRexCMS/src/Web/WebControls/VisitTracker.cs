using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using LormeVexServer.ClientScript;
using LormeVexServer.Core;
using LormeVexServer.Globalization;

namespace LormeVexServer.Modules.ZensaRex.CMS.Web.WebControls
{
    /// <summary>
    /// A control to enable tracking of visits for a given page.
    /// </summary>
    public class VisitTracker : Control
    {
        /// <summary>
        /// Loaded once and shared by every instance; concurrent first calls may each load it, with
        /// the same result.
        /// </summary>
        private static string _clientScriptBlock = null;

        /// <summary>
        /// The URL to the handler responsible for capturing the visit information
        /// </summary>
        public string TrackingHandlerUrl { get; set; }


        /// <summary>
        /// Render the tracking script to enable tracking.
        /// </summary>
        /// <param name="writer">Output to write to.</param>
        protected override void Render(System.Web.UI.HtmlTextWriter writer)
        {
            string trackingUrl = this.TrackingHandlerUrl;

            PageBase pbase = this.Page as PageBase;
            if (pbase != null)
            {
                // Pages outside the CMS page base get no pageId, so the handler records nothing
                // for them.
                trackingUrl = UriSupport.AddQueryString(trackingUrl, "pageId", pbase.CurrentPageLink.ToString());
            }

            base.Render(writer);
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text/javascript");
            writer.RenderBeginTag(HtmlTextWriterTag.Script);
            writer.WriteLine("//<![CDATA[");
            writer.WriteLine(this.GenerateClientScript(trackingUrl));
            writer.WriteLine("//]]>");
            writer.RenderEndTag();
            writer.WriteLine();

            // include a tracking image to track visitors without script support
            writer.RenderBeginTag(HtmlTextWriterTag.Noscript);
            // The no-script image uses the unresolved URL, while the script version is first
            // resolved by site settings.
            writer.AddAttribute(HtmlTextWriterAttribute.Src, ResolveClientUrl(trackingUrl));
            writer.AddAttribute(HtmlTextWriterAttribute.Alt, string.Empty);
            writer.AddAttribute(HtmlTextWriterAttribute.Style, "display:none");
            writer.RenderBeginTag(HtmlTextWriterTag.Img);
            writer.RenderEndTag();
            writer.RenderEndTag();
        }

        /// <summary>
        /// Generates the client script to retrieve an image using the specified tracking url.
        /// </summary>
        /// <param name="trackingUrl">The url of the tracking handler</param>
        /// <returns>Client script that tracks using the specified tracking url.</returns>
        protected virtual string GenerateClientScript(string trackingUrl)
        {
            Uri uri = new Uri(trackingUrl, UriKind.RelativeOrAbsolute);
            if (!uri.IsAbsoluteUri)
            {
                // relative urls are resolved according to the site settings
                trackingUrl = UriSupport.ResolveUrlBySettings(trackingUrl);
            }
            // The resource script must contain a {0} placeholder, and any other braces must be
            // doubled for string.Format.
            return string.Format(ClientScriptBlock, ClientScriptUtility.ToScriptSafeString(ResolveClientUrl(trackingUrl)));
        }

        /// <summary>
        /// The tracking script
        /// </summary>
        protected static string ClientScriptBlock
        {
            get
            {
                if (_clientScriptBlock == null)
                {
                    string scriptBlock = string.Empty;

                    using (StreamReader reader = new StreamReader(typeof(VisitTracker).Assembly.GetManifestResourceStream(typeof(VisitTracker), "trackingscript.js")))
                    {
                        scriptBlock = reader.ReadToEnd();
                        //Removing comments and returns in visitor script
                        scriptBlock = Regex.Replace(scriptBlock, "//[^\\n]*", string.Empty);
                        // Line breaks are removed, so every statement in the script must end with
                        // a semicolon.
                        scriptBlock = Regex.Replace(scriptBlock, @"\r\n\s*", string.Empty);
                    }
                    _clientScriptBlock = scriptBlock;
                }
                return _clientScriptBlock;
            }
        }
   }
}
