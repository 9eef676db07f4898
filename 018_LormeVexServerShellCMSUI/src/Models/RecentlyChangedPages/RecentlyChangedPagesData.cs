using System.Collections.Generic;
using System;

namespace LormeVexServer.Shell.CMS.UI.Models.RecentlyChangedPages
{
    /// <summary>
    /// RecentlyChangedPagesData
    /// </summary>
    public class RecentlyChangedPagesData
    {
        /// <summary>
        /// Gets or sets the gadget id
        /// </summary>
        /// <value>The gadget id.</value>
        public Guid GadgetId { get; set; }

        /// <summary>
        /// Gets or sets the recently changed pages.
        /// </summary>
        /// <value>The recently changed pages.</value>
        public IList<RecentlyChangedPage> RecentlyChangedPages { get; set; }

        /// <summary>
        /// Gets or sets the settings.
        /// </summary>
        /// <value>The settings.</value>
        public Settings Settings { get; set; }
    }
}
