using System;

namespace LormeVexServer.Shell.CMS.UI.Models.RecentlyChangedPages
{
    /// <summary>
    /// Recently changed page
    /// </summary>
    public class RecentlyChangedPage
    {
        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        /// <value>The ID.</value>
        public string ID { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the URL.
        /// </summary>
        /// <value>The URL.</value>
        public string Url { get; set; }

        /// <summary>
        /// Gets or sets the changed.
        /// </summary>
        /// <value>The changed.</value>
        public DateTime Changed { get; set; }

        /// <summary>
        /// Gets or sets the name of the changed by.
        /// </summary>
        /// <value>The name of the changed by.</value>
        public string ChangedBy { get; set; }

        /// <summary>
        /// Gets or sets the path.
        /// </summary>
        /// <value>The path.</value>
        public string Path { get; set; }

        /// <summary>
        /// Gets or sets the name of the type.
        /// </summary>
        /// <value>The name of the type.</value>
        public string TypeName { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>The status.</value>
        public string Status { get; set; }

        /// <summary>
        /// Gets the hover text.
        /// </summary>
        /// <value>The hover text.</value>
        public string HoverText
        {
            get
            {
                return string.Format("Path: {0}, Page type: {1}, ID: {2}, Modified by: {3}, Modified date: {4}",
                                     new object[] { System.Web.HttpUtility.HtmlEncode(Path), System.Web.HttpUtility.HtmlEncode(TypeName), ID, System.Web.HttpUtility.HtmlEncode(ChangedBy), Changed });
            }
        }
    }
}
